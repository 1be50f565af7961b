/// <summary>
/// The layer a spawned level object gets, used as its z position: a larger value is further back.
/// </summary>
public enum SortingLayerID
{
    GROUND,
    BACKGROUND
}
