/// <summary>
/// Camera modes, valued 0 (Menu) through 7 (AirStrike) in declaration order.
/// </summary>
public enum CameraState
{
    Menu,
    MenuEnd,
    Normal,
    Dash,
    Motobot,
    Suprise,
    SwipeDown,
    AirStrike
}
