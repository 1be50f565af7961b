// Older names of the physics categories, each taken from Game.PhysicsGroup by what its use site
// needs. They are const ints, so they pass straight to Body.SetCategory/SetMask and also take the
// enum-style (int) casts of their callers.
namespace RALNELIO
{
    public static class Category
    {
        public const int CATEGORY_NONE = 0;
        public const int CATEGORY_MAP = (int)Game.PhysicsGroup.ENVIRONMENT;
        public const int CATEGORY_PLAYER = (int)Game.PhysicsGroup.PLAYER;
        public const int CATEGORY_ENEMY = (int)Game.PhysicsGroup.ENEMY;
        public const int CATEGORY_POWERUP = (int)Game.PhysicsGroup.PICKUP;
        public const int CATEGORY_BULLET = (int)Game.PhysicsGroup.BULLET;
        public const int CATEGORY_NET = (int)Game.PhysicsGroup.ENEMY_BULLET; // the enemy's thrown net
        public const int PLAYER = (int)Game.PhysicsGroup.PLAYER;
        public const int ENEMY = (int)Game.PhysicsGroup.ENEMY;
        public const int CHARACTER = (int)Game.PhysicsGroup.ENEMY; // enemies are the Character bodies
        public const int SPINNING_ENEMY = (int)Game.PhysicsGroup.OBSTACLE_NON_DESTROYABLE; // wheels
        public const int PLAYER_PROJECTILE = (int)Game.PhysicsGroup.BULLET;
        public const int SENSOR = (int)Game.PhysicsGroup.PICKUP; // a trigger the player touches
    }

    public static class CollisionMask
    {
        public const int PLAYER = (int)Game.PhysicsGroup.PLAYER;
        public const int ENEMY = (int)Game.PhysicsGroup.ENEMY;
        public const int DYNAMIC = (int)Game.PhysicsGroup.BULLET; // the player's shots and hit boxes
        public const int SENSOR = (int)Game.PhysicsGroup.ENVIRONMENT; // a dead enemy keeps only this and rests on the ground
    }
}

public static class CategoryBits
{
    public const int WALL = (int)Game.PhysicsGroup.ENVIRONMENT;
    public const int PLAYER = (int)Game.PhysicsGroup.PLAYER;
    public const int ENEMY = (int)Game.PhysicsGroup.ENEMY;
    public const int HITABLE_CRATE = (int)Game.PhysicsGroup.OBSTACLE_DESTROYABLE;
    public const int WEAPON = (int)Game.PhysicsGroup.BULLET;
}

public static class BODY_TYPE
{
    public const int LEVEL_STATIC = (int)Game.PhysicsGroup.ENVIRONMENT;
    public const int SOLID = (int)Game.PhysicsGroup.ENVIRONMENT; // a FallingPlatform is ground only as ENVIRONMENT
    public const int SOLID_DESTRUCTIBLE = (int)Game.PhysicsGroup.OBSTACLE_DESTROYABLE;
    public const int PLAYER = (int)Game.PhysicsGroup.PLAYER;
    public const int PLAYER_WEAPON = (int)Game.PhysicsGroup.BULLET;
    public const int ENEMY = (int)Game.PhysicsGroup.ENEMY;
}

public static class CollisionCategories
{
    public const int GROUND = (int)Game.PhysicsGroup.ENVIRONMENT;
    public const int PLAYER = (int)Game.PhysicsGroup.PLAYER;
    public const int MONSTER = (int)Game.PhysicsGroup.ENEMY;
    public const int HARMFUL_ERUPTION = (int)Game.PhysicsGroup.PICKUP; // completes the ground mask 62 of LevelObject, so medals land
    public const int BULLET_WALL = (int)Game.PhysicsGroup.OBSTACLE_NON_DESTROYABLE;
    public const int USABLE_ROCKET = (int)Game.PhysicsGroup.OBSTACLE_DESTROYABLE;
    public const int BULLET = (int)Game.PhysicsGroup.BULLET;
}

public static class COLLISION_CATEGORIES
{
    public const int CATEGORY_PLAYER = (int)Game.PhysicsGroup.PLAYER;
    public const int CATEGORY_ENEMY = (int)Game.PhysicsGroup.ENEMY;
    public const int CATEGORY_STOMPER = (int)Game.PhysicsGroup.OBSTACLE_NON_DESTROYABLE; // the electric rod
}

public static class ObjectCategory
{
    public const int PLAYER = (int)Game.PhysicsGroup.PLAYER;
    public const int ROCK = (int)Game.PhysicsGroup.OBSTACLE_DESTROYABLE;
}
