/*
 * Global tuning values for the physics code; as static fields rather than const they can be
 * changed at run time. TIME_STEP pads body bounds, and MAX_INDEX_VALUE spaces collision pair keys.
 */
namespace RALNELIO {
	public static class Constants {
		public static float GRAVITY = 9.81f;
    public static float EPSILON = 0.00001f;
    public static float ONE_WAY_PENETRATION_LIMIT = 0.2f;
    public static float TIME_STEP = 1 / 30f;
    public static float MIN_TIME_STEP = TIME_STEP / 8;
    public static int MAX_NUM_POLYGON_POINT = 16;
    public static int VELOCITY_ITERATIONS = 4;
    public static int POSITION_ITERATIONS = 2;
    public static float FAT_AABB_EXTENSION = 0.1f;
    public static float FAT_AABB_DISPLACEMENT_MULTIPLIER = 2f;
    public static int MAX_INDEX_VALUE = 1024;
	}
}
