/// <summary>
/// Boot stages; TITLE shares BOOT's value, so the two compare equal.
/// </summary>
public enum BootLoaderType
{
    BOOT,
    TITLE = BOOT,
    GAME
}
