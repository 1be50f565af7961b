/// <summary>
/// Booster indicators on the HUD; UIManager.BoosterImageList holds a sprite for each.
/// </summary>
public enum UI_BOOSTER_TYPE
{
    DASH,
    FULLDASH,
    SHIELD,
    INVINICIBLE_SHIELD,
    AIRSTRIKE,
    HELI,
    DBCOIN
}
