/// <summary>
/// Rewards an enemy can drop; parsed by name, ignoring case, from the enemy reward table.
/// </summary>
public enum MedalType
{
    Medal,
    BigMedal,
    MegaMedal,
    PowerUp,
    PowerUp_AirStrike,
    PowerUp_Frenzy
}
