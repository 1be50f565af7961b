/// <summary>
/// Two anchor values: TOP is 0 and BOTTOM is 1.
/// </summary>
public enum VerticalAnchor
{
    TOP,
    BOTTOM
}
