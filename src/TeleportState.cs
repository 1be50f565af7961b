/// <summary>
/// Three states whose values are 0, 1 and 2, in the order declared.
/// </summary>
public enum TeleportState
{
    SCALEUP,
    HOLD,
    SCALEDOWN
}
