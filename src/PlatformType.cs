/// <summary>
/// Parsed by name from the second property of a ground or platform in the section data.
/// </summary>
public enum PlatformType
{
    LOW_PLATFORM,
    HIGH_PLATFORM
}
