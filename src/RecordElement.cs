/// <summary>
/// Counters kept by RunRecord, one slot each. The values index RunRecord's 38 slots and its save
/// string, so members keep their order and new ones go at the end.
/// </summary>
public enum RecordElement
{
    DISTANCE,
    DISTANCE_BEST,
    DISTANCE_STREAK,
    DISTANCE_JUNGLE,
    DISTANCE_DESERT,
    DISTANCE_SPACE_SHIP,
    TIME,
    STAGE,
    MEDAL,
    DIE,
    REVIVE,
    TRY_AGAIN_TIME,
    CHARACTER_UNLOCK,
    RESCUE_CHARACTER,
    ENEMY_KILL,
    ENEMY_KILL_BY_DASH,
    OBSTACLE_DESTROY,
    DESTROY_BARREL,
    DASH,
    DASH_IN_FRENZY,
    DOUBLE_JUMP,
    SWIPE_DOWN,
    FRENZY,
    GET_FRENZY,
    GET_AIRSTRIKE,
    GET_POWER_UP,
    USE_BOOSTER,
    USE_DOUBLE_MEDAL,
    USE_HELICOPTER,
    RUN_IN_JUNGLE,
    RUN_IN_DESERT,
    RUN_IN_SPACE_SHIP,
    CHANGE_ENVIROMENT,
    MINIMISSION_COMPLETED
}
