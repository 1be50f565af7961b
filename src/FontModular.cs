/// <summary>
/// Font families; FontSettingMgr maps each Language to one.
/// </summary>
public enum FontModular
{
    ENGLISH,
    ASIAN,
    ASIAN_THAI
}
