/*
 * Declares sound identifiers and the serializable layout for sound packs: one container class, a
 * small per-sound struct, and enums for character, shared, enemy, environment, object and UI
 * sounds plus mixer group names. No behavior lives here; other code selects sounds by these enum
 * values.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SoundDefine
{
    [Serializable]
    public class SoundInfoData
    {
        /// <summary>
        /// The constructor creates both list fields empty, so a new container starts with non-null
        /// lists.
        /// </summary>
        public SoundInfoData()
        {
            this.characterSoundPacks = new List<CharacterSoundpackDef>();
            this.environmentSoundPacks = new List<EnvironmentSoundpackDef>();
        }

        public List<CharacterSoundpackDef> characterSoundPacks;
        public CharacterSharedSoundpackDef characterSharedSoundPack;
        public EnemySoundpackDef enemySoundPack;
        public List<EnvironmentSoundpackDef> environmentSoundPacks;
        public UISoundpackDef uiSoundPack;
        public GameObjectSoundpackDef gameObjectSoundPack;
        public EnvironmentSharedSoundpackDef environmentSharedSoundPack;
    }

    /// <summary>
    /// Enum values are positional, and Unity stores serialized enums as integers. Inserting or
    /// reordering members therefore changes what saved scenes, prefabs and assets refer to.
    /// </summary>
    public enum CHARACTER
    {
        FOOTSTEP,
        SHOOT,
        WEAPON_HIT_OBSTACLE,
        JUMP,
        DOUBLE_JUMP,
        LANDING,
        DIE,
        REVIVE,
        DASH,
        SLAM,
        LAUGH,
        ANGRY,
        SUPRISE
    }

    public enum CHARACTER_SHARED
    {
        ENTER_POTAL,
        IMPACT_HIT_OBSTACLE,
        SHIELD_HIT_OBSTACLE,
        SHIELD_HIT_ENEMY,
        DOWN_ATTACK_WHOOSE,
        DOWN_ATTACK_LAND,
        DOWN_ATTACK_SMALL,
        MC_RESCUE,
        MC_FALL_WATER,
        ENTER_PORTAL_TRANSITION
    }

    public enum ENEMY
    {
        ALIEN_DIE,
        MINIMONSTER_DIE,
        PIRATEMINION_DIE,
        MEGAPROBE_DIE,
        PROBE_ENEMY_DIE,
        PROBE_ENEMY_LOOP
    }

    public enum ENVIRONMENT
    {
        CRATE_EXPLODE,
        SPECIAL_CRATE_EXPLODE,
        FALL_HOLE,
        LANDING
    }

    public enum ENVIRONMENT_SHARED
    {
        MAIN_MENU,
        HELICOPTER,
        STORY_BGM
    }

    [Serializable]
    public enum ENVIRONMENT_TYPE
    {
        /// <summary>
        /// Unlike the object and UI enums, NONE here is the zero value and therefore the default.
        /// </summary>
        NONE,
        DESERT,
        JUNGLE,
        SPACESHIP
    }

    public enum GAMEOBJECT
    {
        COLLECTED_ENERGY,
        COLLECTED_BIG_ENERGY,
        COLLECTED_MAGNET,
        COLLECTED_SHIELD,
        COLLECTED_MEGACASH,
        EXPLOSION,
        EXPLOSION_SLAM,
        BOULDER_SMALL_FALL,
        BOULDER_SMALL_SCROLL,
        OBSTACLE_FLYING,
        CRATE_EXPLODE,
        SANDBAG_EXPLODE,
        SKULL_EXPLODE,
        TREESTUMP_EXPLODE,
        /// <summary>
        /// NONE sits in the middle here, at value 14, so it is not this enum's default value.
        /// </summary>
        NONE,
        COLLECTED_AIRSTRIKE,
        AIRSTRIKE_FALLING,
        PROBE_START,
        PROBE_LOOP,
        PROBE_END,
        BOULDER_BIG_FALL,
        BOULDER_BIG_SCROLL_WATER,
        COLLECTED_FRENZY,
        FIREWORK
    }

    public enum GroupName
    {
        SFX,
        UI,
        PlayerFootstep,
        PlayerShooting,
        PlayerJump,
        PlayerJump2nd,
        PlayerLanding,
        PlayerFallHole,
        PlayerDie,
        PlayerRevive,
        ShieldHit,
        WeaponHitObstacle,
        LoseMusic,
        EnemyDie,
        RollingWheel,
        FlyingRocket,
        CollectedCoin,
        CollectedBooster,
        Explosion,
        SFX3D,
        MaxVolumeSFX,
        Facial,
        UseMusicMixer
    }

    /// <summary>
    /// This is a value type, so copies taken from arrays or lists are independent of the stored
    /// entry.
    /// </summary>
    [Serializable]
    public struct SoundInfo
    {
        public string name;
        public bool loop;
        public bool pitch;
    }

    public enum UI
    {
        CLICK_BUTTON,
        PAUSE,
        UNPAUSE,
        START_AP,
        END_AP,
        COUNTDOWN,
        POWERBAR_READY,
        POWERUP_MOTOBOT,
        BUY_ITEM,
        CLAIM,
        OBJECTIVE_COMPLETE_IN,
        OBJECTIVE_COMPLETE_OUT,
        COUNTDOWN_UNPAUSE,
        POPUP,
        OBJECTIVE_START_AP,
        BACK,
        CONFIRM,
        RESCUE_BANNER,
        RESCUE_LIGHT,
        /// <summary>
        /// NONE is value 19 here. CustomButton treats it as silence, while the zero value is
        /// CLICK_BUTTON.
        /// </summary>
        NONE,
        NEW_RECORD_IN,
        NEW_RECORD_OUT,
        DEBRIEF,
        TUTORIAL_CHECKMARK,
        ERROR,
        SPLASH
    }
}
