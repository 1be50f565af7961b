/*
 * Drives the player character of a side-scrolling run: UpdateState reads the one-shot flags set by
 * Jump, JumpDown and Dash, steps a state machine (idle, move, jump, dash, die, reincarnate, search
 * ground), and sets the physics body's velocity, gravity, friction and collision mask to match.
 * InitAnimationExtraInfo builds three AnimatorLayerController layers for body actions, attacks and
 * faces. Update steps those layers and PostUpdate chains each finished clip to its follow-up,
 * while attack animation hit boxes are copied onto pooled sensor bodies that damage level objects.
 * Timed power-ups count down in UpdatePowerups. After a death, a probe-ship sequence either
 * revives the player or ends in capture, as chosen from outside through SetRevivableStatus.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player : Character {
    /// <summary>
    /// Index i is the clip id of ActionType value i: InitAnimationExtraInfo adds clips in this
    /// array order and SetActionType plays (int)type, so an entry added here needs an enum member
    /// at the same position.
    /// </summary>
    public static readonly string[] actionNames =  {
        "Idle", "Run", "Jump", "Fall", "Land", "Death", "Dash",
        "SlamJump", "SlamFall", "SlamLand",
        "Revive", "AttackUFO", "CageLock", "UFOLock", "HangMoto",
    };

    /// <summary>
    /// Ordered like FaceType, so NORMAL (0) plays "Face_Idle" and ANGRY (3) plays "Angry".
    /// </summary>
    public static readonly string[] faceNames = {
        "Face_Idle", "Laugh", "Surprised", "Angry",
    };

    /// <summary>
    /// NULL (-1) has no entry in faceNames and is never played by this class.
    /// </summary>
    public enum FaceType  {
        NULL = -1,
        NORMAL = 0,
        LAUGH,
        SURPRISED,
        ANGRY,
    };

    /// <summary>
    /// Seconds the dead player must spend on the ground before UpdateState starts reincarnation.
    /// </summary>
    private const float DEAD_WAIT_TIME = 1.0f;
    /// <summary>
    /// World y below which a playing character counts as fallen out of the level and dies.
    /// </summary>
    private const float DEAD_Y = -4.5f;
    /// <summary>
    /// Extra invincibility after a dash; a dash of 2 s gives 2.8 s of invincibility.
    /// </summary>
    private const float DASH_INVINCIBLE_OFFSET_TIME = 0.8f;
    /// <summary>
    /// Horizontal velocity for a motobot dash (type 1), used in place of dashSpeed.
    /// </summary>
    private const float DASH_MOTO_SPEED = 170.0f;
    /// <summary>
    /// A negative gravity scale makes the body rise, both in the UP step of reincarnation and while
    /// searching for ground.
    /// </summary>
    private const float REINCARNATE_UP_GRAVITY_SCALE = -3.0f;
    /// <summary>
    /// Horizontal velocity while the probe ship carries the player and while searching for ground.
    /// </summary>
    private const float REINCARNATE_FLY_SPEED = 14.0f;
    private const float REINCARNATE_FLY_DISTANCE = 35.0f;
    private const float REINCARNATE_INVINCIBLE_TIME = 3.0f;
    /// <summary>
    /// Offset from the screen top where the probe ship appears and where the rising player is
    /// caught.
    /// </summary>
    private const float REINCARNATE_PLAYER_OFFSET = -15.0f;
    private const float INVINCIBLE_BLINK_PERIOD = 0.1f;
    /// <summary>
    /// Largest vertical spread allowed between ground hits before CheckGround rejects the ground as
    /// uneven.
    /// </summary>
    private const float FIND_GROUND_MAX_Y_DIFF = 0.1f;
    /// <summary>
    /// Width of ground ahead of the player's left edge that CheckGround samples.
    /// </summary>
    private const float FIND_GROUND_LENGTH = 10.0f;
    /// <summary>
    /// Minimum seconds after a ground or air jump before Jump accepts new input.
    /// </summary>
    private const float JUMP_DELAY = 0.2f;
    /// <summary>
    /// A slam that starts on the ground drops through the one-way platform only if ground contact
    /// has lasted longer than this.
    /// </summary>
    private const float JUMP_DOWN_GROUND_TIME = 0.05f;
    /// <summary>
    /// After this long in the air, a jump stops ignoring the platform it left.
    /// </summary>
    private const float JUMP_DOWN_AIR_TIME = 0.15f;
    private const float JUMP_DOWN_EXPLOSIVE_TIME = 0.12f;
    /// <summary>
    /// Strength of the camera shake when a slam lands hard enough to explode.
    /// </summary>
    private const float JUMP_DOWN_SHAKE_AMOUNT = 1f;

    /// <summary>
    /// The dash gauge runs from 0 to dashValueMax; Reset loads the maximum from GameSettingMgr.
    /// </summary>
    private int dashValueMax = 0;
    private float currentDashValue = 0;

    /// <summary>
    /// colorMixTime is the total length of a tint fade and colorMixTimer the time left; Update
    /// turns them into the shader's "_MixRatio".
    /// </summary>
    private float colorMixTime = 0;
    private float colorMixTimer = 0;
    private int colorMixType = 0;

    /// <summary>
    /// Values are clip ids on the action layer and match actionNames by position.
    /// </summary>
    protected enum ActionType {
        NULL = -1,
        IDLE = 0,
        RUN,
        JUMP,
        FALL,
        LAND,
        DEATH,
        DASH,
        SLAM_JUMP,
        SLAM_FALL,
        SLAM_LAND,
        REVIVE,
        ATTACK_UFO,
        CAGE_LOCK,
        UFO_LOCK,
        HANG_MOTO,
    };

    /// <summary>
    /// Layers 0, 1 and 2 of the same Animator; faceActionController stays null when the model level
    /// option is 0, so every face call checks it.
    /// </summary>
    protected AnimatorLayerController actionController = null;
    protected AnimatorLayerController attackActionController = null;
    protected AnimatorLayerController faceActionController = null;

    /// <summary>
    /// Read from the current attack clip's "Damage" property whenever the attack layer changes
    /// clip, and when a normal dash starts.
    /// </summary>
    protected int attackDamage;
    /// <summary>
    /// Maps an attack clip name to its clip id on the attack layer; id 0 is "Attack_Idle".
    /// </summary>
    protected Dictionary<string, int> attackNameMap = new Dictionary<string, int>();
    /// <summary>
    /// One sensor body per hit-box bodyId used by any attack clip; the shape count stored for each
    /// body is the most shapes that body needs in any single frame.
    /// </summary>
    protected List<RALNELIO.Body> attackHitBoxBodies = new List<RALNELIO.Body>();
    protected List<int> attackHitBoxShapeCounts = new List<int>();
    protected int numAttackHitBoxBodies = 0;

    /// <summary>
    /// Rectangle around the hit-box shapes at a clip's melee detect frame, relative to the player
    /// position, with hitTime as seconds to that frame and prepareTime as seconds to the first
    /// hit-box frame.
    /// </summary>
    public class MeleeAttackDetectInfo {
        public Vector2 min;
        public Vector2 max;
        public float hitTime;
        public float prepareTime;
    };

    protected Dictionary<string, MeleeAttackDetectInfo> meleeAttackDetectInfos = new Dictionary<string, MeleeAttackDetectInfo>();
    /// <summary>
    /// Result slot written by MeleeAttackDetectCheck during a query and read back by
    /// CanDoMeleeAttack.
    /// </summary>
    protected bool shouldDoMeleeAttack = false;
    /// <summary>
    /// Body categories that count as melee targets (bits 4 and 32).
    /// </summary>
    protected int attackMask = 4 | 32;

    /// <summary>
    /// Set by the "CanCancelAttack" animation event and cleared in Update whenever the attack layer
    /// changes clip.
    /// </summary>
    protected bool canCancelAttack = false;

    /// <summary>
    /// Sensor mask used outside invincibility; StopInvincible restores it.
    /// </summary>
    protected int defaultSensorMask = 0;

    /// <summary>
    /// Actual run speed, which UpdateState moves toward targetSpeed by 50 units per second.
    /// </summary>
    private float speed;
    private float targetSpeed = 0;
    private float mass = 1f;
    
    private float jumpHeight = 0;
    /// <summary>
    /// airJumpCount comes from the object definition; curAirJump is the number of air jumps left
    /// and is refilled on each update with ground contact.
    /// </summary>
    private int airJumpCount = 0;
    private float airJumpHeight = 0;
    private int curAirJump = 0;
    /// <summary>
    /// Counts down in UpdateState; Jump ignores input while it is positive.
    /// </summary>
    private float jumpDelayTimer = 0;

    /// <summary>
    /// While true, UpdateState skips UpdateAttackControl.
    /// </summary>
    private bool lockAttack = false;

    /// <summary>
    /// Steps of the revive sequence: UP, then CHECK_REVIVE, then either FLY and DROP, or CAPTURED
    /// and DONE_CAPTURED.
    /// </summary>
    protected enum ReincarnateStep {
        NONE = 0,
        UP,
        CHECK_REVIVE,
        CAPTURED,
        DONE_CAPTURED,
        FLY,
        DROP
    };
    protected ReincarnateStep reincarnateStep = ReincarnateStep.NONE;

    /// <summary>
    /// Shared countdown: the ground wait after death, then the flight length during reincarnation.
    /// </summary>
    protected float timer = 0;

    protected bool enableReincarnate = true;
    /// <summary>
    /// -1 means undecided; UpdateReincarnate revives on 1 and starts capture on any other value.
    /// </summary>
    protected int revivableStatus = -1;
    /// <summary>
    /// Set when the player dies by falling below DEAD_Y; it keeps the fall check from firing again
    /// and makes the death state wait for the body to leave the screen bottom.
    /// </summary>
    protected bool hasFallenOutOfScreen = false;

    /// <summary>
    /// jumpTime longer than 0.35 s at landing counts as a heavy landing with dust and a landing
    /// sound.
    /// </summary>
    protected float jumpStartY = 0;
    protected float jumpTime = 0;

    /// <summary>
    /// True during a slam (jump type 3); Jump and JumpDown ignore input while it is set.
    /// </summary>
    protected bool isFastFalling = false;

    /// <summary>
    /// While set, ShouldCollideEnvironment lets the body pass through the one-way platform whose y
    /// equals ignoreGroundY.
    /// </summary>
    protected bool shouldIgnoreGround = false;
    protected float ignoreGroundY = 0;

    /// <summary>
    /// One-shot input requests, read by UpdateState and cleared at its end.
    /// </summary>
    private bool needJump = false;
    private bool needJumpDown = false;

    protected enum State {
        IDLE = 0,
        MOVE,
        JUMP,
        DIE,
        REINCARNATE,
        DASH,
        SEARCH_GROUND
    };
    protected State state = State.MOVE;

    /// <summary>
    /// Collision bits for normal play; the invincible mask is the same without bits 6 and 8, and
    /// the dead mask keeps only bit 0.
    /// </summary>
    private int normalCollisionMask = (1 << 0) | (1 << 2) | (1 << 3) | (1 << 4) | (1 << 5) | (1 << 6) | (1 << 8) | (1 << 9);
    private int invincibleCollisionMask = (1 << 0) | (1 << 2) | (1 << 3) | (1 << 4) | (1 << 5) | (1 << 9);
    private int deadCollisionMask = (1 << 0);

    private Material material = null;
    protected Animator animator = null;
    protected DragonBone.DragonBoneArmature armature = null;

    /// <summary>
    /// During SEARCH_GROUND, the body first rises while this is true, then flies level and looks
    /// for ground.
    /// </summary>
    protected bool needGoUpWhenSearchGround = false;

    private bool isInvincible = false;
    private float invincibleTime = 0f;

    /// <summary>
    /// Medal lock pulls medals within medalLockRadius toward the player until medalLockTime runs
    /// out.
    /// </summary>
    private bool hasMedalLock = false;
    private float medalLockRadius = 0;
    private float medalLockSpeed = 0;
    private float medalLockTime = 0;

    protected bool hasSpeedBoost = false;
    private float speedBoostAmount = 0f;
    private float speedBoostTime = 0f;

    private bool isInFrenzy = false;
    private float frenzyTime = 0;

    /// <summary>
    /// The bonus multiplier applies only while hasMedalBonus is set; baseMedalMultiplier always
    /// applies.
    /// </summary>
    protected bool hasMedalBonus = false;
    private float medalBonusMuliplier = 1f;
    private float medalBonusTime = 0f;
    private float baseMedalMultiplier = 1f;
    
    protected bool hasDamageBonus = false;
    private float damageBonusMuliplier = 1f;
    private float damageBonusTime = 0f;

    /// <summary>
    /// Slam explosion tuning: an extra fall speed from 6.5 to 10 beyond jumpDownSpeed scales the
    /// explosion from 1 to 2.
    /// </summary>
    private const string JUMP_DOWN_EXPLOSION_PATH = "ImpactBBB";
    private const int JUMP_DOWN_EXPLOSION_DAMAGE = 10;
    private const float JUMP_DOWN_EXPLOSION_MIN_SPEED_OFFSET = 6.5f;
    private const float JUMP_DOWN_EXPLOSION_MAX_SPEED_OFFSET = 10f;
    private const float JUMP_DOWN_EXPLOSION_MIN_SCALE = 1.0f;
    private const float JUMP_DOWN_EXPLOSION_MAX_SCALE = 2.0f;

    /// <summary>
    /// needDash is the one-shot dash request; dashDir is the vertical direction of a normal dash;
    /// dashDropSpeedValue is the gauge drain per second.
    /// </summary>
    private bool needDash = false;
    private int dashDir = 0;
    private float dashDistance;
    private float dashDropSpeedValue;
    private float dashSpeed;
    protected int dashType = 0;
    protected float dashTime = 0;
 
    /// <summary>
    /// One dust particle object, spawned on first use and replayed at each heavy landing or small
    /// slam.
    /// </summary>
    private GameObject dustBurst = null;

    private float jumpDownSpeed;

    protected CharacterSoundpackDef soundPack = null;

    /// <summary>
    /// Visual effects shown while invincible: dashEffect during a normal dash, shieldEffect
    /// otherwise.
    /// </summary>
    private PlayerShield dashEffect = null;
    private PlayerShield shieldEffect = null;
    private Color shieldColor;
    private Color shieldColor2;

    private ProbeShip probeShip = null;

    /// <summary>
    /// Last velocity seen while airborne, so CheckJumpDownExplosion can measure how fast the slam
    /// was falling.
    /// </summary>
    private Vector2 airVelocity;

    /// <summary>
    /// Restarts the child named "Particle" from time 0 when a pooled flash object is used again.
    /// </summary>
    public static void ResetFlashPool(GameObject obj) {
        ParticleSystem particleSystem = obj.transform.Find("Particle").GetComponent<ParticleSystem>();
        particleSystem.time = 0;
        particleSystem.Play();
    }

    /// <summary>
    /// Returns the pooled player to a fresh state: clears the attack tables, drops animation
    /// references, destroys spawned effects, zeroes timers and power-ups, reloads the dash maximum
    /// and starts in MOVE with ground contact.
    /// </summary>
    public override void Reset() {
        base.Reset();
        attackHitBoxBodies.Clear();
        attackHitBoxShapeCounts.Clear();
        attackNameMap.Clear();
        meleeAttackDetectInfos.Clear();
        canCancelAttack = false;

        actionController = null;
        attackActionController = null;
        faceActionController = null;
        material = null;
        animator = null;
        armature = null;

        if (dashEffect != null) {
            ObjectSpawner.Instance.DestroyGameObject(dashEffect.gameObject);
        }
        dashEffect = null;
        if (shieldEffect != null) {
            ObjectSpawner.Instance.DestroyGameObject(shieldEffect.gameObject);
        }
        shieldEffect = null;
        dustBurst = null;
        soundPack = null;

        probeShip = null;

        colorMixTimer = 0;
        colorMixTime = 0;
        timer = 0;
        speed = 0;
        groundContact = true;
        curAirJump = 0;
        jumpDelayTimer = 0;
        isFastFalling = false;
        shouldIgnoreGround = false;
        ignoreGroundY = 0;
        probeShip = null;
        motobot = null;

        mass = 1f;

        hasFallenOutOfScreen = false;

        enableReincarnate = true;
        reincarnateStep = ReincarnateStep.NONE;
        revivableStatus = -1;

        isInvincible = false;
        invincibleTime = 0f;

        hasMedalLock = false;
        medalLockTime = 0;

        hasSpeedBoost = false;
        speedBoostTime = 0f;
        
        isInFrenzy = false;
        frenzyTime = 0;

        hasMedalBonus = false;
        medalBonusTime = 0f;
        medalBonusMuliplier = 1f;
        baseMedalMultiplier = 1f;
        
        hasDamageBonus = false;
        damageBonusTime = 0f;

        // The gauge starts empty, so a dash needs IncDashValue or StartFrenzy before CanActiveDash
        // returns true.
        dashValueMax = GameSettingMgr.Instance.MaxDashValue;
        currentDashValue = 0f;
        dashDropSpeedValue = 0;
        lockAttack = false;
        shieldColor   = Color.white;
        shieldColor2 = Color.white;

        state = State.MOVE;
    }

    /// <summary>
    /// Takes over motion, gauge and power-up state from another Player so play continues from where
    /// that one left off. Horizontal velocity and speed use the other's targetSpeed, so this player
    /// starts at full speed. Invincibility goes through StartInvincible so the sensor mask and UI
    /// booster are set up here. Jump fields are copied only when the other was in JUMP, and then
    /// the fall or slam-fall clip is chosen to match.
    /// </summary>
    public void CopyData(Player other) {
        body.SetVelocity(new Vector2(other.targetSpeed, other.body.GetVelocity().y));
        currentDashValue = other.currentDashValue;
        groundContact = other.groundContact;
        isGroundOneWay = other.isGroundOneWay;
        groundAngle = other.groundAngle;
        speed = other.targetSpeed;
        targetSpeed = other.targetSpeed;
        if (other.isInvincible)
            StartInvincible(other.invincibleTime);
        jumpDelayTimer = other.jumpDelayTimer;
        if (other.state == State.JUMP) {
            curAirJump = other.curAirJump;
            isFastFalling = other.isFastFalling;
            jumpStartY = other.jumpStartY;
            jumpTime = other.jumpTime;
            if (isFastFalling)
                SetActionType(ActionType.SLAM_FALL);
            else
                SetActionType(ActionType.FALL);
            SetState(State.JUMP);
        }
        currentDashValue = other.currentDashValue;
        dashValueMax = other.dashValueMax;
        hasMedalLock = other.hasMedalLock;
        medalLockTime = other.medalLockTime;
        hasSpeedBoost = other.hasSpeedBoost;
        speedBoostTime = other.speedBoostTime;
        isInFrenzy = other.isInFrenzy;
        frenzyTime = other.frenzyTime;
        if (isInFrenzy) {
            // recover dash value when playing frenzy
            currentDashValue = dashValueMax;
        }
        hasMedalBonus = other.hasMedalBonus;
        medalBonusTime = other.medalBonusTime;
        hasDamageBonus = other.hasDamageBonus;
        damageBonusTime = other.damageBonusTime;
        baseMedalMultiplier = other.baseMedalMultiplier;
    }
        
    /// <summary>
    /// Takes the first armature among the children; its first material, if any, is used for tinting
    /// and the "_MixRatio" fade, and every use of material checks for null.
    /// </summary>
    protected override void SetGameObject(GameObject gameObject) {
        base.SetGameObject(gameObject);
        armature = gameObject.GetComponentInChildren<DragonBone.DragonBoneArmature>();
        animator = armature.aniamtor;
        if (armature.materials.Length > 0) {
            material = armature.materials[0];
        }
        else
            material = null;
    }

    /// <summary>
    /// The player body is category 2, collides through normalCollisionMask, has no friction until
    /// SetState changes it, and filters environment contacts through ShouldCollideEnvironment.
    /// </summary>
    protected override void SetupBody() {
        base.SetupBody();
        body.SetCategory(2);
        body.SetMask(normalCollisionMask);
        body.SetStatic(false);
        body.SetMass(mass);
        body.SetFriction(0f);
        body.SetShouldCollideCheck(ShouldCollideEnvironment);
    }

    /// <summary>
    /// Rejects a contact only when all of these hold: the other body is category 1, ground ignoring
    /// is on, its y is within 1e-5 of ignoreGroundY, and its first shape is one-way. Example: a
    /// jump from a one-way platform at y 2 sets ignoreGroundY to 2, so that platform is passed
    /// through while platforms at other heights still collide.
    /// </summary>
    protected bool ShouldCollideEnvironment(RALNELIO.Body other) {
        if (other.GetCategory() == 1) {
            if (shouldIgnoreGround) {
                if (Mathf.Abs(other.GetPosition().y - ignoreGroundY) < 1e-05f) {
                    if (other.GetShape(0).IsOneWay())
                        return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Detaches from any parent, such as the motobot attach node, before the base unspawn. It then
    /// clears the tint, removes the hit-box bodies from the world, ends the probe ship and motobot,
    /// destroys effects and dust, and unloads the shared, character and environment sound packs.
    /// </summary>
    public override void Unspawn() {
        transform.SetParent(null);
        base.Unspawn();
        if (material != null) {
            material.SetFloat("_MixRatio", 0);
        }

        if (numAttackHitBoxBodies > 0) {
            for (int i = 0; i < numAttackHitBoxBodies; ++i) {
                Game.Instance.RemoveBody(attackHitBoxBodies[i]);
            }
            attackHitBoxBodies.Clear();
        }

        if (probeShip != null) {
            probeShip.Destroy();
            probeShip = null;
        }

        if (motobot != null) {
            motobot.End();
            motobot = null;
        }

        if (shieldEffect != null) {
            ObjectSpawner.Instance.DestroyGameObject(shieldEffect.gameObject);
            shieldEffect = null;
        }
        if (dashEffect != null) {
            ObjectSpawner.Instance.DestroyGameObject(dashEffect.gameObject);
            dashEffect = null;
        }

        if (dustBurst != null) {
            GameObject.Destroy(dustBurst);
            dustBurst = null;
        }

        if (material != null) {
            material.color = Color.white;
            material = null;
        }

        SoundMgr.Instance.UnloadSoundPack("Player");
        SoundMgr.Instance.UnloadSoundPack("Player_" + name);
        SoundMgr.Instance.UnloadSoundPack("Player_" + name + "_" + Game.Instance.GetEnvironmentName());
    }

    public override float GetUserMass() {
        return mass;
    }

    /// <summary>
    /// Reads movement, jump, dash and shield tuning from the object definition; targetSpeed is
    /// where the speed ramp in UpdateState heads.
    /// </summary>
    protected override void InitObjectDef(ObjectDef objectDef) {
        base.InitObjectDef(objectDef);
        targetSpeed = GetObjectPropertyAsFloat("Speed");
        jumpHeight = GetObjectPropertyAsFloat("JumpHeight");
        airJumpCount = GetObjectPropertyAsInt("AirJumpCount");
        airJumpHeight = GetObjectPropertyAsFloat("AirJumpHeight");
        dashDistance = GetObjectPropertyAsFloat("DashDistance");
        dashSpeed = GetObjectPropertyAsFloat("DashSpeed");
        jumpDownSpeed = GetObjectPropertyAsFloat("JumpDownSpeed");
        shieldColor = GetObjectPropertyAsColor("ShieldColor");
        shieldColor2 = GetObjectPropertyAsColor("ShieldColor2");
    }

    /// <summary>
    /// Attack clip order sets attack clip ids, and "Attack_Idle" must stay first because code
    /// elsewhere treats id 0 as no attack running; overrides add more clips after these.
    /// </summary>
    protected virtual void PopulateAttackClipInfos(ref List<AnimatorLayerController.ClipInfo> clipInfos, Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping) {
        AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Attack_Idle");
        AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Push");
    }

    /// <summary>
    /// Leaves extraInfo null when the clip has no extra info, so clips without hit boxes or melee
    /// data are still playable.
    /// </summary>
    protected void AddClipInfo(ref List<AnimatorLayerController.ClipInfo> clipInfos, Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping, string name) {
        AnimatorLayerController.ClipInfo clipInfo = new AnimatorLayerController.ClipInfo();
        clipInfo.animName = name;
        if (!clipExtraInfoMapping.TryGetValue(clipInfo.animName, out clipInfo.extraInfo)) {
            clipInfo.extraInfo = null;
        }
        clipInfos.Add(clipInfo);

    }

    /// <summary>
    /// Builds the three animation layers from the clip extra info, records melee detection
    /// rectangles, works out how many hit-box bodies and shapes the attack clips need, creates
    /// those bodies disabled, and starts the run, idle-attack and normal-face clips.
    /// </summary>
    public override void InitAnimationExtraInfo(AnimationExtraInfo animationExtraInfo) {
        base.InitAnimationExtraInfo(animationExtraInfo);
        Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping = new Dictionary<string, AnimationClipExtraInfo>();
        if (animationExtraInfo != null) {
            foreach (AnimationClipExtraInfo ci in animationExtraInfo.clips) {
                string clipName = ci.name;
                // Dictionary.Add throws on a duplicate clip name, so each clip name in the extra
                // info must be unique.
                clipExtraInfoMapping.Add(clipName, ci);
            }
        }

        List<AnimatorLayerController.ClipInfo> actionClipInfos = new List<AnimatorLayerController.ClipInfo>();
        for (int i = 0; i < actionNames.Length; ++i) {
            AddClipInfo(ref actionClipInfos, clipExtraInfoMapping, actionNames[i]);
        }
        actionController = new AnimatorLayerController(animator, 0, actionClipInfos);
        actionController.SetCallEventAction(ProcessAnimationEvent);

        List<AnimatorLayerController.ClipInfo> attackClipInfos = new List<AnimatorLayerController.ClipInfo>();
        PopulateAttackClipInfos(ref attackClipInfos, clipExtraInfoMapping);
        // Attack clip names must also be unique, or Add throws here.
        for (int i = 0; i < attackClipInfos.Count; ++i) {
            attackNameMap.Add(attackClipInfos[i].animName, i);
        }
        attackActionController = new AnimatorLayerController(animator, 1, attackClipInfos);
        attackActionController.SetCallEventAction(ProcessAnimationEvent);

        // The face layer is built only when the model level option is above 0.
        int modelLevel = GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.MODEL_LEVEL);
        if (modelLevel > 0) {
            List<AnimatorLayerController.ClipInfo> faceClipInfos = new List<AnimatorLayerController.ClipInfo>();
            for (int i = 0; i < faceNames.Length; ++i) {
                AddClipInfo(ref faceClipInfos, clipExtraInfoMapping, faceNames[i]);
            }
            faceActionController = new AnimatorLayerController(animator, 2, faceClipInfos);
            faceActionController.SetCallEventAction(ProcessAnimationEvent);
        }

        // shapesPerBody counts shapes per bodyId in the current hit-box frame. After each frame,
        // every body keeps the largest count seen. Example: a frame with bodyIds [0,0,1] gives
        // body 0 two shapes and body 1 one; a later frame [1,1,1] raises body 1 to three.
        numAttackHitBoxBodies = 0;
        List<int> shapesPerBody = new List<int>();
        for (int ci = 0, cNum = attackClipInfos.Count; ci < cNum; ++ci) {
            AnimationClipExtraInfo extraInfo = attackClipInfos[ci].extraInfo;
            if (extraInfo == null)
                continue;
            // -1 means the clip has no melee detect frame; such a clip still contributes its hit
            // boxes below.
            int meleeDetectFrame = extraInfo.GetIntProperty("MeleeDetectFrame", -1);
            if (meleeDetectFrame >= 0) {
                AnimationClipHitBoxInfo hitboxInfo = extraInfo.GetHitBoxInfoAtFrame(meleeDetectFrame);
                HitBoxShapeInfo[] shapeInfos = hitboxInfo.shapes;
                int shapeNum = shapeInfos.Length;
                if (shapeNum > 0) {
                    MeleeAttackDetectInfo di = new MeleeAttackDetectInfo();
                    // prepareTime is the time to the first hit-box frame, and hitTime the time to
                    // the detect frame.
                    di.prepareTime = extraInfo.hitBoxes[0].frame / extraInfo.fps;
                    di.hitTime = meleeDetectFrame / (float)extraInfo.fps;
                    // Grows the first shape's rectangle to enclose every shape in that frame.
                    Vector2 min = shapeInfos[0].min;
                    Vector2 max = shapeInfos[0].max;
                    for (int i = 1; i < shapeNum; ++i) {
                        float x = shapeInfos[i].min.x;
                        float r = shapeInfos[i].max.x;
                        if (x < min.x) {
                            min.x = x;
                        }
                        if (r > max.x) {
                            max.x = r;
                        }

                        float l = shapeInfos[i].min.y;
                        float t = shapeInfos[i].max.y;
                        if (l < min.y) {
                            min.y = l;
                        }
                        if (t > max.y) {
                            max.y = t;
                        }
                    }
                    di.min = min;
                    di.max = max;
                    meleeAttackDetectInfos.Add(extraInfo.name, di);
                }
            }
            // attack hitbox
            AnimationClipHitBoxInfo[] hitBoxes = extraInfo.hitBoxes;
            if (hitBoxes == null)
                continue;
            int numHitBoxes = hitBoxes.Length;
            if (numHitBoxes == 0)
                continue;
            for (int i = 0; i < numHitBoxes; ++i) {
                HitBoxShapeInfo[] shapes = hitBoxes[i].shapes;
                // Counts restart for every hit-box frame, so the stored maximum is per frame and
                // not a total over the clip.
                for (int j = 0; j < numAttackHitBoxBodies; ++j) {
                    shapesPerBody[j] = 0;
                }
                int numShapes = shapes.Length;
                for (int j = 0; j < numShapes; ++j) {
                    HitBoxShapeInfo si = shapes[j];
                    int bid = si.bodyId;
                    // Grows the body lists until bodyId is a valid index; a bodyId of 2 on an
                    // empty list adds bodies 0, 1 and 2.
                    while (bid >= numAttackHitBoxBodies) {
                        attackHitBoxShapeCounts.Add(0);
                        shapesPerBody.Add(0);
                        numAttackHitBoxBodies += 1;
                    }
                    shapesPerBody[bid] += 1;
                }
                for (int j = 0; j < numAttackHitBoxBodies; ++j) {
                    attackHitBoxShapeCounts[j] = Mathf.Max(attackHitBoxShapeCounts[j], shapesPerBody[j]);
                }
            }
        }
        // attack hitbox body
        if (numAttackHitBoxBodies > 0) {
            // Each body gets as many zero-size boxes as its largest frame needs;
            // UpdateAttackHitBoxes resizes and enables them while attacks play. Bodies are
            // gravity-free sensors in category 128 with mask 52, and they start disabled.
            for (int i = 0; i < numAttackHitBoxBodies; ++i) {
                RALNELIO.Body body = Game.Instance.GetBody();
                body.Setup();
                body.SetEnabled(false);
                attackHitBoxBodies.Add(body);
                int numShapes = attackHitBoxShapeCounts[i];
                for (int j = 0; j < numShapes; ++j) {
                    RALNELIO.Shape shape = Game.Instance.GetShape();
                    shape.SetupBox(Vector2.zero, Vector2.zero, 0f);
                    shape.SetEnabled(false);
                    body.AddShape(shape);
                }
                body.Init(position);
                body.SetCategory(128);
                body.SetMask(52);
                body.SetStatic(false);
                body.SetGravityScale(0);
                body.SetSensor(true);
                body.SetEnabled(false);
                body.SetCollisionNotifyCallback(HitBoxCollisionCheck);
                Game.Instance.AddBody(body);
            }
            // Only registered when some attack clip has hit boxes.
            attackActionController.SetUpdateHitBoxesAction(UpdateAttackHitBoxes);
        }

        // Starts the action, attack and face layers on their default clips.
        SetActionType(ActionType.RUN);
        SetAttackName("Attack_Idle");
        SetFaceType(FaceType.NORMAL);
    }

    /// <summary>
    /// Sets the default sensor mask 36, which StopInvincible restores, and loads the sound packs by
    /// shared name, character name, environment and laugh.
    /// </summary>
    protected override void PostInit() {
        base.PostInit();
        soundPack = SoundMgr.Instance.GetSoundPackCharacter(name);
        defaultSensorMask = 36;
        body.AddSensorMask(defaultSensorMask);

        SoundMgr.Instance.LoadSoundPack("Player");
        SoundMgr.Instance.LoadSoundPack("Player_" + name);
        SoundMgr.Instance.LoadSoundPack("Player_" + name + "_" + Game.Instance.GetEnvironmentName());
        SoundMgr.Instance.LoadSoundPack("Player_" + name + "_Laugh");
    }

    /// <summary>
    /// Acts only on the first contact (existingTime 0), so one overlap deals damage once. Targets
    /// are bodies with category bit 32 set or category exactly 4 whose user data is a LevelObject,
    /// and damage goes through GetFinalDamage.
    /// </summary>
    private void HitBoxCollisionCheck(RALNELIO.CollisionInfo info) {
        if (info.existingTime > 0f)
            return;
        int category = info.other.GetCategory();
        if ((category & 32) != 0) {
            LevelObject lo = info.other.GetUserData() as LevelObject;
            if (lo != null) {
                lo.GetHit(GetFinalDamage(attackDamage), info);
            }
        } else if (category == 4) {
            LevelObject lo = info.other.GetUserData() as LevelObject;
            if (lo != null) {
                lo.GetHit(GetFinalDamage(attackDamage), info);
            }
        }
    }

    /// <summary>
    /// Plays "Push", forced so it restarts, unless the player is not playing, is dashing, the
    /// attack layer is blending, or a non-idle attack is running that has not yet reached its
    /// CanCancelAttack event.
    /// </summary>
    public void HitDestroyableObstacle() {
        if (!IsPlaying())
            return;
        if (state == State.DASH)
            return;
        if (attackActionController.IsInTransition())
            return;
        if (attackActionController.GetCurrentClipId() > 0 && !canCancelAttack)
            return;
        SetAttackName("Push", true);
    }

    /// <summary>
    /// Returns early when already laughing so the laugh sound does not replay; does nothing without
    /// a face layer.
    /// </summary>
    public void SetLaugh() {
        if (faceActionController != null) {
            if (faceActionController.GetCurrentClipId() == (int)FaceType.LAUGH)
                return;
            PlaySFX(SoundDefine.CHARACTER.LAUGH);
            SetFaceType(FaceType.LAUGH);
        }
    }

    public void SetSurprised() {
        if (faceActionController != null) {
            PlaySFX(SoundDefine.CHARACTER.SUPRISE);
            SetFaceType(FaceType.SURPRISED);
        }
    }

    /// <summary>
    /// During a dash or reincarnation the angry face is shown without its sound.
    /// </summary>
    public void SetAngry() {
        if (faceActionController != null) {
            if (state != State.DASH && state != State.REINCARNATE) {
                PlaySFX(SoundDefine.CHARACTER.ANGRY);
            }
            SetFaceType(FaceType.ANGRY);
        }
    }

    /// <summary>
    /// Enters SEARCH_GROUND only when CheckGround finds no flat ground below and ahead.
    /// </summary>
    public void SearchGround() {
        if (!CheckGround()) {
            SetState(State.SEARCH_GROUND);
        }
    }

    /// <summary>
    /// Any hit is handed to Game.KillPlayer, whose result is returned; the damage and contact are
    /// not used here.
    /// </summary>
    public override bool GetHit(int damage, RALNELIO.CollisionInfo info) {
        return Game.Instance.KillPlayer();
    }

    /// <summary>
    /// Returns false without changing state once unspawn is pending. The death record counts only
    /// on the first entry to DIE and only while reincarnation is enabled.
    /// </summary>
    public override bool Die() {
        if (needUnspawn)
            return false;

        if (state != State.DIE && enableReincarnate)
            Singleton<RunRecord>.Instance.Increase(RecordElement.DIE);

        SetState(State.DIE);
        return true;
    }

    public void PlaySoundDie() {
        PlaySFX(SoundDefine.CHARACTER.DIE);
    }

    public string GetStateName() {
        return state.ToString();
    }

    public float GetTargetSpeed() {
        return targetSpeed;
    }

    public float GetSpeed() {
        return speed;
    }

    public void SetTargetSpeed(float speed) {
        targetSpeed = speed;
    }

    public void SetSpeed(float speed) {
        this.speed = speed;
    }

    /// <summary>
    /// Ignored while dashing. The gauge is clamped at the maximum, and the laugh plays only on the
    /// call that fills it. Example: max 100, value 95, +10 gives 100 and a laugh; another +10 stays
    /// at 100 with no laugh.
    /// </summary>
    public void IncDashValue(int val) {
        if (state != State.DASH) {
            float oldDashValue = currentDashValue;
            currentDashValue = Mathf.Min(currentDashValue + val, dashValueMax);
            if (oldDashValue < dashValueMax && currentDashValue >= dashValueMax) {
                SetLaugh();
            }
        }
    }

    public float GetDashPercentage() {
        return currentDashValue / dashValueMax;
    }

    public float GetDashValue() {
        return currentDashValue;
    }

    public void SetDashValue(float val) {
        currentDashValue = val;
    }

    /// <summary>
    /// True only when the gauge is full.
    /// </summary>
    public bool CanActiveDash() {
        return currentDashValue >= dashValueMax;
    }

    /// <summary>
    /// Overrides can return false so a normal dash shows no dash effect at all.
    /// </summary>
    protected virtual bool HasDashShieldEffect() {
        return true;
    }

    public override bool IsAlive() {
        return state != State.DIE;
    }

    public bool IsReincarnating() {
        return state == State.REINCARNATE;
    }

    public void SetEnableReincarnate(bool value) {
        enableReincarnate = value;
    }

    /// <summary>
    /// Outside code polls this and answers through SetRevivableStatus, which UpdateReincarnate
    /// reads in the CHECK_REVIVE step.
    /// </summary>
    public bool ShouldCheckRevive() {
        return IsReincarnating() && reincarnateStep == ReincarnateStep.CHECK_REVIVE;
    }
    public bool HasBeenCaptured() {
        return IsReincarnating() && reincarnateStep == ReincarnateStep.DONE_CAPTURED;
    }

    public void SetRevivableStatus(int value) {
        revivableStatus = value;
    }

    public void SetLockAttack(bool value) {
        lockAttack = value;
    }

    public virtual void GetRescued () {

    }

    /// <summary>
    /// Plays the clip whose id is the enum value; force is passed to the controller's Play.
    /// </summary>
    protected virtual void SetActionType(ActionType type, bool force = false) {
        actionController.Play((int)type, force);
    }

    /// <summary>
    /// Names missing from attackNameMap are ignored.
    /// </summary>
    protected void SetAttackName(string name, bool force = false) {
        int val;
        if (!attackNameMap.TryGetValue(name, out val))
            return;
        attackActionController.Play(val, force);
    }

    /// <summary>
    /// The UI emoticon updates even when there is no face layer.
    /// </summary>
    protected void SetFaceType(FaceType type) {
        if (faceActionController != null) {
            faceActionController.Play((int)type, false);
        }
        UIManager.Instance.SetCharacterEmoticon(type);
    }

    /// <summary>
    /// Callback for QueryMovingRect. After the first accepted body it returns at once. Bodies in
    /// attackMask count as targets unless they are Characters that are no longer alive.
    /// </summary>
    protected void MeleeAttackDetectCheck(RALNELIO.Body body, float t) {
        if (shouldDoMeleeAttack)
            return;
        if ((body.GetCategory() & attackMask) != 0) {
            Character character = body.GetUserData() as Character;
            if (character != null && !character.IsAlive())
                return;
            shouldDoMeleeAttack = true;
        }
    }

    /// <summary>
    /// Clears the flag and runs the sweep only when prepareTime is not positive or
    /// CollideMovingBody returns a negative value. The sweep moves the melee rectangle along the
    /// current velocity for hitTime seconds. The result is true only if the sweep found a target.
    /// </summary>
    protected bool CanDoMeleeAttack(MeleeAttackDetectInfo info) {
        shouldDoMeleeAttack = false;
        if (info.prepareTime <= 0 || body.CollideMovingBody(body, info.prepareTime) < 0)
            Game.Instance.QueryMovingRect(position + info.min, position + info.max, body.GetVelocity(), info.hitTime, MeleeAttackDetectCheck);
        return shouldDoMeleeAttack;
    }

    /// <summary>
    /// False for clips with no melee detect info.
    /// </summary>
    protected bool CanDoMeleeAttack(string name) {
        MeleeAttackDetectInfo info = null;
        if (!meleeAttackDetectInfos.TryGetValue(name, out info))
            return false;
        return CanDoMeleeAttack(info);
    }

    /// <summary>
    /// Handles "PlaySound" animation events; nothing plays while the game is paused, and unknown
    /// names are ignored.
    /// </summary>
    protected void PlaySound(string soundName) {
        if (Game.Instance.IsPause())
            return;
        if (soundName.Equals("Footstep")) {
            PlaySFX(SoundDefine.CHARACTER.FOOTSTEP);
        } else if (soundName.Equals("Attack")) {
            PlaySFX(soundPack.shoot, SoundDefine.GroupName.PlayerShooting);
        }

    }

    /// <summary>
    /// Disables every hit-box body, then enables one body per bodyId in the frame and sizes its
    /// boxes in order. Shapes of one body are expected to be contiguous: [b0, b0, b1] gives b0
    /// boxes 0 and 1 and b1 box 0. Each new body first disables all its boxes, so boxes from a
    /// larger earlier frame stay off.
    /// </summary>
    protected void UpdateAttackHitBoxes(HitBoxShapeInfo[] shapes) {
        for (int i = 0; i < numAttackHitBoxBodies; ++i) {
            attackHitBoxBodies[i].SetEnabled(false);
        }
        int lastBodyId = -1;
        int shapeOffset2 = -1;
        for (int i = 0, n = shapes.Length; i < n; ++i) {
            HitBoxShapeInfo si = shapes[i];
            int bodyId = si.bodyId;
            RALNELIO.Body body = attackHitBoxBodies[bodyId];
            if (bodyId != lastBodyId) {
                lastBodyId = bodyId;
                shapeOffset2 = 0;
                body.SetEnabled(true);
                body.SetAllShapeEnabled(false);
            } else {
                ++shapeOffset2;
            }
            body.UpdateShapeBox(shapeOffset2, si.min, si.max);
            body.SetShapeEnabled(shapeOffset2, true);
        }
    }

    /// <summary>
    /// Returns true for events handled here; overrides can check the base result and handle their
    /// own events.
    /// </summary>
    protected virtual bool ProcessAnimationEvent(string name, string parameter) {
        if (name.Equals("CanCancelAttack")) {
            canCancelAttack = true;
            return true;
        } else if (name.Equals("PlaySound")) {
            PlaySound(parameter);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ignores a repeat of the current state unless forced. Moving and jumping use zero friction
    /// and other states use 0.2. Exit work for the old state runs before state changes and entry
    /// work for the new one runs after, so the body settings come from the new state.
    /// </summary>
    protected void SetState(State newState, bool force = false) {
        if (newState == state && !force)
            return;
        if (newState == State.MOVE || newState == State.JUMP) {
            body.SetFriction(0);
        } else {
            body.SetFriction(0.2f);
        }
        // Leaving a dash restores gravity and solid contacts; in frenzy the gauge refills so
        // another dash is ready at once.
        if (state == State.DASH) {
            body.SetGravityScale(1);
            body.SetSensor(false);
            if (isInFrenzy) {
                currentDashValue = dashValueMax;
            }
        } else if (state == State.REINCARNATE) {
            // Leaving reincarnation restores normal gravity and stops the body so the drop starts
            // from rest.
            hasFallenOutOfScreen = false;
            body.SetGravityScale(1);
            body.SetVelocity(Vector2.zero);
        } else if (state == State.JUMP) {
            isFastFalling = false;
            shouldIgnoreGround = false;
        }

        State lastState = state;
        state = newState;
        // Dash entry: no gravity or vertical speed, fixed horizontal speed, sensor contacts, and a
        // full gauge that UpdateState then drains.
        if (state == State.DASH) {
            body.SetGravityScale(0f);
            body.SetVelocityY(0f);
            body.SetVelocityX(dashType == 1 ? DASH_MOTO_SPEED : dashSpeed);
            body.SetSensor(true);
            currentDashValue = dashValueMax;
            dashTime = 0;
            SetActionType(dashType == 1 ? ActionType.HANG_MOTO : ActionType.DASH);
        } else if (state == State.IDLE) {
            // Coming from JUMP plays the landing clip first; PostUpdate switches it to idle or run
            // when it ends.
            SetActionType(lastState == State.JUMP ? ActionType.LAND : ActionType.IDLE);
        } else if (state == State.MOVE) {
            SetActionType(lastState == State.JUMP ? ActionType.LAND : ActionType.RUN);
        } else if (state == State.DIE) {
            StopInvincible();
            timer = DEAD_WAIT_TIME;
            body.SetVelocityX(0f);
            SetActionType(ActionType.IDLE);
        } else if (state == State.REINCARNATE) {
            if (material != null) {
                material.color = Color.white;
            }
            reincarnateStep = ReincarnateStep.UP;
            revivableStatus = -1;
            body.SetGravityScale(REINCARNATE_UP_GRAVITY_SCALE);
            body.SetVelocity(Vector2.zero);

            probeShip = ObjectSpawner.Instance.SpawnGameObject("ProbeShip", null).GetComponent<ProbeShip>();
            Vector2 shipPosition = position;
            shipPosition.y = Game.Instance.GetScreenTop() + REINCARNATE_PLAYER_OFFSET;
            probeShip.Appear(shipPosition);

            SetActionType(ActionType.DEATH);
        } else if (state == State.SEARCH_GROUND) {
            body.SetVelocity(Vector2.zero);
            body.SetGravityScale(REINCARNATE_UP_GRAVITY_SCALE);
            needGoUpWhenSearchGround = true;
            SetActionType(ActionType.FALL);
        }
    }

    /// <summary>
    /// Jump types: 0 falls without a push (walking off an edge or ending a sequence), 1 is a ground
    /// jump, 2 an air jump that uses up one curAirJump, and 3 a slam down. Type 2 with no air jumps
    /// left does nothing.
    /// </summary>
    private void StartJump(int jumpType) {
        if (jumpType == 2) {
            if (curAirJump <= 0)
                return;
            --curAirJump;
            if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0) {
                GameObject dustJump = ObjectSpawner.Instance.SpawnGameObject("DustJumpBBB", null);
                dustJump.transform.localPosition = position;
            }
            PlaySFX(soundPack.doubleJump, SoundDefine.GroupName.PlayerJump2nd);
            Singleton<RunRecord>.Instance.Increase(RecordElement.DOUBLE_JUMP);
        } else if (jumpType != 0) { 
            PlaySFX(soundPack.jump, SoundDefine.GroupName.PlayerJump);
        }

        // Ground and air jumps take the current run speed plus any boost as horizontal velocity,
        // and the launch speed Game derives for the chosen height.
        if (jumpType == 1 || jumpType == 2) {
            body.SetVelocityX((speed + (hasSpeedBoost ? speedBoostAmount : 0)) * direction);
            body.SetVelocityY(Game.Instance.GetJumpSpeed(body, jumpType == 2 ? airJumpHeight : jumpHeight));
        } else if (jumpType == 3) {
            body.SetVelocityY(Mathf.Min(body.GetVelocity().y, -jumpDownSpeed));
        }

        isFastFalling = jumpType == 3;
        jumpStartY = position.y;
        jumpTime = 0;
        // A ground jump ignores the platform it left so a one-way platform does not catch it on
        // the way up. A slam in the air keeps whatever ignoring was already set.
        if (jumpType == 1) {
            shouldIgnoreGround = true;
            ignoreGroundY = position.y;
        } else if (!isFastFalling) {
            shouldIgnoreGround = false;
        } else if (groundContact && groundTime > JUMP_DOWN_GROUND_TIME) {
            shouldIgnoreGround = true;
            ignoreGroundY = position.y;
        }
        // Only ground and air jumps start the input delay.
        if (jumpType == 1 || jumpType == 2)
            jumpDelayTimer = JUMP_DELAY;
        if (jumpType == 3) {
            SetActionType(ActionType.SLAM_FALL);
            SoundMgr.Instance.PlaySFX_CharacterShared(SoundDefine.CHARACTER_SHARED.DOWN_ATTACK_WHOOSE);
            Singleton<RunRecord>.Instance.Increase(RecordElement.SWIPE_DOWN);
        }
        else if (jumpType == 0) {
            SetActionType(ActionType.FALL);
            Singleton<RunRecord>.Instance.Increase(RecordElement.SWIPE_DOWN);
        }
        else
            SetActionType(ActionType.JUMP, true);
        // Stops the landing dust so it does not keep emitting after the player leaves the ground.
        if (dustBurst != null) {
            dustBurst.GetComponent<ParticleSystem>().Stop();
        }

        // For air jumps and slams in the air the state is already JUMP, so this call changes
        // nothing; from reincarnation it runs the exit step that restores gravity.
        SetState(State.JUMP);
    }

    /// <summary>
    /// Widens the running min and max with y and accepts while their spread stays under
    /// FIND_GROUND_MAX_Y_DIFF. Example: min 2.00 and max 2.00 with y 2.05 is accepted (spread
    /// 0.05); y 2.12 is rejected (spread 0.12). The range carries over, so every sample must fit
    /// one 0.1 band.
    /// </summary>
    private bool IsAcceptY(ref float min, ref float max, float y) {
        min = Mathf.Min(min, y);
        max = Mathf.Max(max, y);
        if (max - min < FIND_GROUND_MAX_Y_DIFF)
            return true;
        return false;
    }

    /// <summary>
    /// Ray-casts straight down from the player to the screen bottom at the body's left and right
    /// edges, then at points across FIND_GROUND_LENGTH. Ground is accepted only if every ray hits
    /// and all hits lie within one 0.1 band.
    /// </summary>
    private bool CheckGround() {
        float x1 = position.x + leftOffset;
        float x2 = position.x + rightOffset;
        bool ground = true;
        float y0 = Game.Instance.GetScreenBottom();
        float y1 = position.y;

        float min = y0;
        float max = y0;

        float checkY = y1;

        RALNELIO.RayCastInfo info = new RALNELIO.RayCastInfo();
        ground = FindGround(x1, y0, y1, ref info);
        if (ground) {
            // Later rays start from checkY, just above the first ground found, so they do not hit
            // platforms above it.
            min = max = info.point.y;
            ground = FindGround(x2, y0, y1, ref info);
            ground &= IsAcceptY(ref min, ref max, info.point.y);
            checkY = min + FIND_GROUND_MAX_Y_DIFF;
        }
        if (!ground)
            return false;
        float baseLength = FIND_GROUND_LENGTH;
        // Splits the sampled width into steps no wider than the body. Example: width 2 gives
        // checkNum 5 and checkLength 2, and the loop samples x1+4, x1+6 and x1+8.
        int checkNum = Mathf.CeilToInt(baseLength / (rightOffset - leftOffset));
        float checkLength = baseLength / checkNum;
        for (int i = 2; i < checkNum; ++i) {
            ground = FindGround(x1 + checkLength * i, y0, checkY, ref info);
            ground &= IsAcceptY(ref min, ref max, info.point.y);
            if (!ground)
                break;
        }
        return ground;

    }

    /// <summary>
    /// Advances the revive sequence by one step per update. UP lifts the body until it reaches the
    /// ship height, then attaches it and freezes it. CHECK_REVIVE waits for revivableStatus. FLY
    /// carries the player for 2.5 s and then until flat ground is below. DROP waits for
    /// UpdateReincarnateDrop, then releases the player with invincibility into a fall.
    /// </summary>
    private void UpdateReincarnate(float dt) {
        if (reincarnateStep == ReincarnateStep.UP) {
            float topY = Game.Instance.GetScreenTop() + REINCARNATE_PLAYER_OFFSET;
            if (position.y > topY) {
                SetPosition(new Vector2(position.x, topY));
                probeShip.AttachPlayer(transform);
                SetLockDisplay(true);
                body.SetGravityScale(0f);
                body.SetVelocity(Vector2.zero);

                reincarnateStep = ReincarnateStep.CHECK_REVIVE;
            }
        } else if (reincarnateStep == ReincarnateStep.CHECK_REVIVE) {
            if (revivableStatus != -1) {
                if (revivableStatus == 1) {
                    body.SetVelocityX(REINCARNATE_FLY_SPEED);
                    body.SetVelocityY(0f);
                    reincarnateStep = ReincarnateStep.FLY;
                    // The shared timer now measures the flight; the revive also refills the dash
                    // gauge.
                    timer = 2.5f;
                    currentDashValue = dashValueMax;
                    SetActionType(ActionType.REVIVE);

                    probeShip.Fly();
                } else {
                    reincarnateStep = ReincarnateStep.CAPTURED;
                    probeShip.Away();
                }
            }
        } else if (reincarnateStep == ReincarnateStep.CAPTURED) {
            // Capture ends once the ship reports it has gone; HasBeenCaptured then returns true.
            if (probeShip.HasGotAway()) {
                reincarnateStep = ReincarnateStep.DONE_CAPTURED;
            }
        } else if (reincarnateStep == ReincarnateStep.FLY) {
            if (timer > 0) {
                timer -= dt;
            } else {
                // Keeps flying past the timer until CheckGround finds somewhere to land.
                if (CheckGround()) {
                    probeShip.Drop();
                    reincarnateStep = ReincarnateStep.DROP;
                    body.SetVelocityX (0f);
                    StartReincarnateDrop();
                }
            }
        } else if (reincarnateStep == ReincarnateStep.DROP) {
            if (UpdateReincarnateDrop(dt)) {
                transform.SetParent(null);
                SetLockDisplay(false);
                probeShip.Explode();
                probeShip = null;
                StartInvincible(REINCARNATE_INVINCIBLE_TIME);
                // StartJump(0) moves the state to JUMP, whose SetState exit step for REINCARNATE
                // restores gravity.
                StartJump(0);
                PlaySFX(soundPack.revive, SoundDefine.GroupName.SFX);
            }
        }
    }

    /// <summary>
    /// By default the drop fires a shot and plays the attack-UFO clip; overrides may change it.
    /// </summary>
    protected virtual void StartReincarnateDrop() {
        PlaySFX(soundPack.shoot, SoundDefine.GroupName.SFX);
        SetActionType(ActionType.ATTACK_UFO);
    }

    /// <summary>
    /// By default the drop ends when the action clip finishes.
    /// </summary>
    protected virtual bool UpdateReincarnateDrop(float dt) {
        return actionController.IsAtEndAnimation();
    }

    /// <summary>
    /// Runs once per update: timers and speed ramp, attack control, air-jump refill, pending dash,
    /// then the current state's logic. After that come the fall-out check, death pose, power-ups,
    /// shield effect and collision mask. Input flags are cleared at the end.
    /// </summary>
    protected override void UpdateState(float dt) {
        if (jumpDelayTimer > 0) {
            jumpDelayTimer -= dt;
        }
        // Ramps speed toward targetSpeed at 50 units per second: from 0 toward 10 with dt 0.1,
        // speed goes to 5 and then 10.
        if (speed < targetSpeed) {
            speed = Mathf.Min(targetSpeed, speed + 50f * dt);
        } else if (speed > targetSpeed) {
            speed = Mathf.Max(targetSpeed, speed - 50f * dt);
        }

        if (IsPlaying() && !lockAttack) {
            // Attacks are controlled outside a dash, and during a normal dash only when
            // CanAttackWhileDashing allows.
            if (state != State.DASH || (dashType != 1 && CanAttackWhileDashing()))
                UpdateAttackControl(dt);
        }

        if (groundContact) {
            curAirJump = airJumpCount;
        }
        if (needDash && IsPlaying()) {
            // A requested normal dash lasts dashDistance / dashSpeed seconds: 30 / 60 gives 0.5 s.
            StartDash(dashDistance / dashSpeed, 0);
        }
        if (state == State.DASH) {
            if (dashType == 1) {
                // Sets the vertical velocity so one step brings the body to y 0: from y 2 with dt
                // 0.02 that is -100.
                body.SetVelocityY(-position.y / dt);
            } else if (position.y < Game.Instance.GetScreenTop() - topOffset) {
                if (position.y < 0)
                    dashDir = 1;
                body.SetVelocityY(dashDir * 15.0f);
            } else {
                body.SetVelocityY(0f);
            }
            dashTime += dt;
            // The drain rate was set as dashValueMax / time, so the gauge empties after the dash
            // time and EndDash runs.
            currentDashValue -= dashDropSpeedValue * dt;
            if (currentDashValue <= 0) {
                EndDash();
            }
        } else if (state == State.IDLE || state == State.MOVE) {
            if (groundContact) {
                if (needJumpDown) {
                    // A slam from the ground needs a one-way platform and no upward motion;
                    // otherwise the request is dropped.
                    if (isGroundOneWay && body.GetVelocity().y <= 0)
                        StartJump(3);
                } else if (needJump) {
                    StartJump(1);
                } else {
                    // Zero or less from GetMoveGroundSpeed, such as when blocked, switches to
                    // IDLE.
                    float tempSpeed = GetMoveGroundSpeed(speed + (hasSpeedBoost ? speedBoostAmount : 0.0f));
                    if (tempSpeed > 0f) {
                        body.SetVelocityX(tempSpeed);
                        SetState(State.MOVE);
                    } else {
                        SetState(State.IDLE);
                    }
                }
            } else {
                // Losing ground contact while idle or running starts a plain fall.
                StartJump(0);
            }
        } else if (state == State.JUMP) {
            jumpTime += dt;
            Vector2 vel = body.GetVelocity();
            // Ignoring the platform ends after JUMP_DOWN_AIR_TIME in the air, so later landings on
            // that platform's height collide.
            if (shouldIgnoreGround && airTime > JUMP_DOWN_AIR_TIME) {
                shouldIgnoreGround = false;
            }

            if (needJumpDown) {
                StartJump(3);
            } else if (!groundContact && curAirJump > 0 && needJump) {
                StartJump(2);
            } else if (vel.y <= 0 && groundContact) {
                CheckJumpDownExplosion();
                bool wasFastFalling = isFastFalling;
                if (!isFastFalling) {
                    if (jumpTime > 0.35f) {
                        if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0) {
                            if (dustBurst == null)
                                dustBurst = ObjectSpawner.Instance.SpawnGameObject("DustBurstBBB", null);
                            dustBurst.transform.localPosition = position;
                            dustBurst.GetComponent<ParticleSystem>().Play();
                        }
                        SoundMgr.Instance.PlaySFX_Environment(SoundDefine.ENVIRONMENT.LANDING);
                    }
                    else
                        PlaySFX(SoundDefine.CHARACTER.FOOTSTEP);
                }
                float tempSpeed = GetMoveGroundSpeed(speed + (hasSpeedBoost ? speedBoostAmount : 0.0f));
                if (tempSpeed > 0f) {
                    body.SetVelocityX(tempSpeed);
                    SetState(State.MOVE);
                } else {
                    SetState(State.IDLE);
                }
                // Set after SetState so a slam landing shows SLAM_LAND instead of the landing clip
                // SetState picked.
                SetActionType(wasFastFalling ? ActionType.SLAM_LAND : ActionType.LAND);
            }
        } else if (state == State.DIE) {
            if (enableReincarnate) {
                // A body lying on the ground waits DEAD_WAIT_TIME; a body that fell out starts
                // reincarnating once it is below the screen bottom.
                if (groundContact) {
                    timer -= dt;
                    if (timer <= 0) {
                        SetState(State.REINCARNATE);
                    }
                } else if (hasFallenOutOfScreen && position.y + topOffset < Game.Instance.GetScreenBottom()) {
                    SetState(State.REINCARNATE);
                }
            }
        } else if (state == State.SEARCH_GROUND) {
            // While rising, invincibility is renewed every update; once y reaches 0 the body flies
            // level with gravity off.
            if (needGoUpWhenSearchGround) {
                if (position.y >= 0) {
                    needGoUpWhenSearchGround = false;
                    body.SetVelocityX(REINCARNATE_FLY_SPEED);
                    body.SetVelocityY(0f);
                    body.SetGravityScale(0f);
                }
                StartInvincible(REINCARNATE_INVINCIBLE_TIME);
            } else {
                // On finding ground, gravity returns and the player falls with fresh
                // invincibility; otherwise level flight continues.
                if (CheckGround()) {
                    reincarnateStep = ReincarnateStep.DROP;
                    body.SetVelocityX(0f);
                    body.SetGravityScale(1);
                    StartInvincible(REINCARNATE_INVINCIBLE_TIME);
                    StartJump(0);
                } else {
                    body.SetVelocityX(REINCARNATE_FLY_SPEED);
                }
            }
        } else if (state == State.REINCARNATE) {
            UpdateReincarnate(dt);
        }

        // Falling below DEAD_Y kills a player that is not dashing or in a rescue state, and only
        // once until the flag is cleared on leaving reincarnation.
        if (state != State.REINCARNATE && state != State.SEARCH_GROUND && state != State.DASH && !hasFallenOutOfScreen && position.y < DEAD_Y) {
            SoundMgr.Instance.PlaySFX_Environment(SoundDefine.ENVIRONMENT.FALL_HOLE);
            hasFallenOutOfScreen = true;
            Die();
        }
        // The death pose waits for ground contact; a player who fell out of the screen never shows
        // it.
        if (state == State.DIE && groundContact && !hasFallenOutOfScreen) {
            SetActionType(ActionType.DEATH);
        }
        // Kept only while airborne, so after landing it still holds the fall velocity.
        if (!groundContact)
            airVelocity = body.GetVelocity();
        UpdatePowerups(dt);
        UpdateShield();
        UpdateBodyMask();

        // Requests that were not used this update are dropped instead of being kept for later.
        needJump = false;
        needJumpDown = false;
        needDash = false;
    }

    /// <summary>
    /// Starts a tint fade of time seconds with the given type; without a material the call is
    /// ignored.
    /// </summary>
    public void SetColorMix(float time, int type) {
        if (material != null) {
            colorMixTime = time;
            colorMixTimer = time;
            colorMixType = type;
        }
    }

    /// <summary>
    /// Overrides return true to keep attack control running during normal dashes.
    /// </summary>
    protected virtual bool CanAttackWhileDashing() {
        return false;
    }

    private Motobot motobot = null;
    public void SetMotobot(Motobot motobot) {
        this.motobot = motobot;
    }

    /// <summary>
    /// Needs a motobot set through SetMotobot first. Starts a type 1 dash, parents the player to
    /// the motobot's attach node, swaps the environment sound for the helicopter loop and locks the
    /// display.
    /// </summary>
    public void StartMotobotDash(float time) {
        StartDash(time, 1);
        Transform attachNode = motobot.GetAttachNode();
        transform.SetParent(attachNode);
        transform.localPosition = Vector3.zero;
        SoundMgr.Instance.StopEnvironmentSound(0.1f);
        SoundMgr.Instance.PlaySharedEnvironmentSound(SoundDefine.ENVIRONMENT_SHARED.HELICOPTER, 0.1f);
        SetLockDisplay(true);
    }

    /// <summary>
    /// Ignored while already dashing. A normal dash resets the attack to idle unless attacks are
    /// allowed while dashing, and sets the dash camera; a motobot dash sets its own camera. The
    /// gauge drains over time seconds, and invincibility lasts time plus
    /// DASH_INVINCIBLE_OFFSET_TIME.
    /// </summary>
    public virtual void StartDash(float time, int type) {
        if (state == State.DASH)
            return;
        if (type == 1) {
            Game.Instance.SetGameCameraState(CameraState.Motobot, 1f);
        } else {
            if (!CanAttackWhileDashing()) {
                SetAttackName("Attack_Idle");
                attackDamage = attackActionController.GetIntProperty("Damage", 1);
            }
            Game.Instance.SetGameCameraState(CameraState.Dash, 1f);
        }
        dashType = type;
        dashDropSpeedValue = dashValueMax / time;
        SetState(State.DASH);
        if (type == 0)
            SetAngry();

        StartInvincible(time + DASH_INVINCIBLE_OFFSET_TIME);
        if (dashType == 0) {
            Singleton<RunRecord>.Instance.Increase(RecordElement.DASH);
            // During frenzy, normal dashes add no dash booster to the UI.
            if (!isInFrenzy)
                UIManager.Instance.AddBooster(UI_BOOSTER_TYPE.DASH, time, BoosterItem.APPEAR_TYPE.FLY_FROM_LEFT, default(Vector3));
        }
        if (isInFrenzy) {
            Singleton<RunRecord>.Instance.Increase(RecordElement.DASH_IN_FRENZY);
        }

        if (dashType == 0) {
            PlaySFX(soundPack.dash, SoundDefine.GroupName.SFX);
        }
    }

    /// <summary>
    /// Refills air jumps, then returns to running or falling and restores run velocity in the
    /// facing direction. A motobot dash also laughs, ends the motobot, detaches the player and
    /// restores the environment sound.
    /// </summary>
    protected virtual void EndDash() {
        curAirJump = airJumpCount;
        if (groundContact)
            SetState(State.MOVE);
        else
            StartJump(0);
        body.SetVelocityX((speed + (hasSpeedBoost ? speedBoostAmount : 0.0f)) * direction);
        if (dashType == 1) {
            SetLaugh();
            if (motobot != null) {
                motobot.End();
                motobot = null;
            }
            transform.SetParent(null);
            SetLockDisplay(false);
            SoundMgr.Instance.StopEnvironmentSound(1.5f);
            SoundMgr.Instance.PlayEnvironmentSound(1.5f);
        }
    }

    /// <summary>
    /// Empty by default; overrides drive attacks here while playing and not locked.
    /// </summary>
    protected virtual void UpdateAttackControl(float dt) {

    }

    /// <summary>
    /// Casts downward from (x, y1) to (x, y0) against mask 1; fraction is set to 1 before each
    /// cast.
    /// </summary>
    private bool FindGround(float x, float y0, float y1, ref RALNELIO.RayCastInfo rayCastInfo) {
        rayCastInfo.fraction = 1f;
        return Game.Instance.RayCast(new Vector2(x, y1), new Vector2(x, y0), 1, ref rayCastInfo);
    }

    /// <summary>
    /// False while dead, reincarnating or searching for ground, when input and attacks are ignored.
    /// </summary>
    public bool IsPlaying() {
        return state != State.DIE && state != State.REINCARNATE && state != State.SEARCH_GROUND;
    }

    public bool IsInvincible() {
        return isInvincible;
    }

    public bool IsDashing() {
        return state == State.DASH;
    }

    public bool IsRunning() {
        return state == State.MOVE;
    }

    public bool IsJumping() {
        return state == State.JUMP;
    }

    public float GetDashTime() {
        if (state == State.DASH)
            return dashTime;
        else
            return 0;
    }

    /// <summary>
    /// Limits x to the range [x - 100, x], so the player cannot pass x.
    /// </summary>
    public void BlockX(float x) {
        body.SetLimitX(x - 100, x);
    }

    public void UnblockX() {
        body.UnsetLimitX();
    }

    /// <summary>
    /// Restores the default sensor mask; does nothing if not invincible.
    /// </summary>
    private void StopInvincible() {
        if (isInvincible) {
            isInvincible = false;
            invincibleTime = 0f;
            body.ClearSensorMask();
            body.AddSensorMask(defaultSensorMask);
        }
    }

    /// <summary>
    /// While already invincible the time only extends: 1 s left with a new 3 s gives 3 s, but 4 s
    /// left stays 4 s. The sensor mask 308 and the UI booster are set only when invincibility
    /// starts.
    /// </summary>
    public void StartInvincible(float time) {
        if (isInvincible) {
            invincibleTime = Mathf.Max(time, invincibleTime);
        } else {
            isInvincible = true;
            body.ClearSensorMask();
            body.AddSensorMask(308);
            invincibleTime = time;
            UIManager.Instance.AddBooster(UI_BOOSTER_TYPE.SHIELD, invincibleTime, BoosterItem.APPEAR_TYPE.FLY_FROM_LEFT, default(Vector3));
        }
    }

    /// <summary>
    /// Radius and speed are replaced; the time only extends.
    /// </summary>
    public void StartMedalLock(float radius, float speed, float time) {
        hasMedalLock = true;
        medalLockRadius = radius;
        medalLockSpeed = speed;
        medalLockTime = Mathf.Max(medalLockTime, time);
    }

    /// <summary>
    /// The boost amount is replaced; the time only extends.
    /// </summary>
    public void StartSpeedBoost(float amount, float time) {
        hasSpeedBoost = true;
        speedBoostAmount = amount;
        speedBoostTime = Mathf.Max(time, speedBoostTime);
    }

    /// <summary>
    /// Fills the gauge and extends frenzy; while frenzy lasts, the gauge refills whenever a dash
    /// ends.
    /// </summary>
    public void StartFrenzy(float time, Vector3 startPosition) {
        isInFrenzy = true;
        frenzyTime = Mathf.Max(frenzyTime, time);
        currentDashValue = dashValueMax;
        UIManager.Instance.AddBooster(UI_BOOSTER_TYPE.FULLDASH, frenzyTime, BoosterItem.APPEAR_TYPE.FLY_FROM_GROUND, startPosition);
        Singleton<RunRecord>.Instance.Increase(RecordElement.FRENZY);
    }

    public void StartMedalBonus(float multiplier, float time) {
        hasMedalBonus = true;
        medalBonusMuliplier = multiplier;
        medalBonusTime = Mathf.Max(time, medalBonusTime);
    }

    public void SetBaseMedalMultiplier(float multiplier) {
        baseMedalMultiplier = multiplier;
    }

    /// <summary>
    /// Also shows the angry face; GetFinalDamage uses the multiplier until the time runs out.
    /// </summary>
    public void StartDamageBonus(float multiplier, float time) {
        hasDamageBonus = true;
        damageBonusMuliplier = multiplier;
        damageBonusTime = Mathf.Max(time, damageBonusTime);
        SetAngry();
    }

    /// <summary>
    /// Counts down each timed effect. Invincibility ends at zero or below, and the others once
    /// their time goes negative. Medal lock runs a circle query around the player on every update
    /// while active.
    /// </summary>
    private void UpdatePowerups(float dt) {
        if (isInvincible) {
            invincibleTime -= dt;
            if (invincibleTime <= 0f) {
                StopInvincible();
            }
        }

        if (hasMedalLock) {
            Game.Instance.QueryCircle(position, medalLockRadius, QueryMedalLockCallback);
            medalLockTime -= dt;
            if (medalLockTime < 0) {
                hasMedalLock = false;
                medalLockTime = 0;
            }
        }

        if (hasSpeedBoost) {
            speedBoostTime -= dt;
            if (speedBoostTime < 0) {
                hasSpeedBoost = false;
                speedBoostTime = 0;
            }
        }

        if (isInFrenzy) {
            frenzyTime -= dt;
            if (frenzyTime < 0) {
                isInFrenzy = false;
                frenzyTime = 0;
            }
        }

        if (hasMedalBonus) {
            medalBonusTime -= dt;
            if (medalBonusTime < 0) {
                hasMedalBonus = false;
                medalBonusTime = 0;
            }
        }

        if (hasDamageBonus) {
            damageBonusTime -= dt;
            if (damageBonusTime < 0) {
                hasDamageBonus = false;
                damageBonusTime = 0;
            }
        }
    }

    /// <summary>
    /// While invincible, a normal dash shows the dash effect, or none if HasDashShieldEffect
    /// returns false; any other state shows the shield. Swapping destroys the other effect at once.
    /// When invincibility ends, both effects are asked to End.
    /// </summary>
    private void UpdateShield() {
        if (isInvincible) {
            if (state == State.DASH && dashType == 0) {
                if (shieldEffect != null) {
                    ObjectSpawner.Instance.DestroyGameObject(shieldEffect.gameObject);
                    shieldEffect = null;
                }
                //Show dash effect instead shield effect
                if (HasDashShieldEffect()) {
                    if (dashEffect == null) {
                        dashEffect = ObjectSpawner.Instance.SpawnGameObject("Dash_FX", null).GetComponent<PlayerShield>();
                        dashEffect.Setup(shieldColor, shieldColor2);
                        dashEffect.transform.parent = transform;
                        dashEffect.transform.localPosition = centerOffset;
                    }
                } else {
                    //not have dash effect
                    if (dashEffect != null) {
                        ObjectSpawner.Instance.DestroyGameObject(dashEffect.gameObject);
                        dashEffect = null;
                    }
                }
            } else {
                if (shieldEffect == null) {
                    shieldEffect = ObjectSpawner.Instance.SpawnGameObject("Shield_FX", null).GetComponent<PlayerShield>();
                    shieldEffect.Setup(shieldColor, shieldColor2);
                    shieldEffect.transform.parent = transform;
                    shieldEffect.transform.localPosition = centerOffset;
                }
                if (dashEffect != null) {
                    ObjectSpawner.Instance.DestroyGameObject(dashEffect.gameObject);
                    dashEffect = null;
                }
            }
        } else {
            if (shieldEffect != null) {
                shieldEffect.End();
                shieldEffect = null;
            }

            if (dashEffect != null) {
                dashEffect.End();
                dashEffect = null;
            }
        }
    }

    /// <summary>
    /// Picks the mask by priority: dead, then rescue states (bit 3 only), then invincible, then
    /// normal.
    /// </summary>
    private void UpdateBodyMask() {
        if (state == State.DIE) {
            body.SetMask(deadCollisionMask);
        } else if (state == State.REINCARNATE || state == State.SEARCH_GROUND) {
            body.SetMask((1 << 3));
        } else if (isInvincible) {
            body.SetMask(invincibleCollisionMask);
        } else {
            body.SetMask(normalCollisionMask);
        }
    }

    /// <summary>
    /// Scales and rounds damage while a damage bonus is active: 7 with a 1.4 multiplier gives 9.8,
    /// rounded to 10.
    /// </summary>
    protected int GetFinalDamage(int damage) {
        if (hasDamageBonus) {
            return Mathf.RoundToInt(damage * damageBonusMuliplier);
        }
        return damage;
    }

    /// <summary>
    /// Example: a bonus of 2 over a base of 1.5 returns 3; with no bonus the base of 1.5 is
    /// returned.
    /// </summary>
    public float GetMedalBonusMuliplier() {
        if (hasMedalBonus) {
            return medalBonusMuliplier * baseMedalMultiplier;
        } else {
            return baseMedalMultiplier;
        }
    }

    /// <summary>
    /// Each medal found by the query is pulled toward the player at medalLockSpeed.
    /// </summary>
    private void QueryMedalLockCallback(RALNELIO.Body body) {
        Medal medal = body.GetUserData() as Medal;
        if (medal != null) {
            medal.SetLockToPlayer(medalLockSpeed);
        }
    }

    /// <summary>
    /// Advances the tint fade. Type 0 ramps "_MixRatio" toward 1 and type 1 ramps it toward 0: with
    /// time 1 and 0.25 s left, type 0 gives 0.75 and type 1 gives 0.25. When the fade ends only
    /// type 1 resets the ratio to 0. It then steps the animation layers.
    /// </summary>
    public override void Update(float dt) {
        base.Update(dt);
        if (material != null && colorMixTimer > 0) {
            colorMixTimer -= dt;
            if (colorMixTimer <= 0) {
                colorMixTime = 0;
                colorMixTimer = 0;
                if (colorMixType == 1) {
                    material.SetFloat("_MixRatio", 0);
                }
            } else {
                if (colorMixType == 0) {
                    material.SetFloat("_MixRatio", 1.0f - colorMixTimer / colorMixTime);
                } else {
                    material.SetFloat("_MixRatio", colorMixTimer / colorMixTime);
                }
            }
        }

        bool actionLayerUpdated;
        actionController.Update(out actionLayerUpdated);
        // A new action clip re-applies the armature's draw order and pose.
        if (actionLayerUpdated) {
            armature.ResetZOrder();
            armature.SetToPose();
        }

        bool attackLayerUpdated;
        attackActionController.Update(out attackLayerUpdated);
        // A new attack clip refreshes its damage, disables all hit boxes until its frames enable
        // them again, and clears the cancel flag.
        if (attackLayerUpdated) {
            attackDamage = attackActionController.GetIntProperty("Damage", 1);
            for (int i = 0; i < numAttackHitBoxBodies; ++i) {
                attackHitBoxBodies[i].SetEnabled(false);
            }
            canCancelAttack = false;
        }

        if (faceActionController != null) {
            bool faceActionLayerUpdated;
            faceActionController.Update(out faceActionLayerUpdated);
        }
    }

    /// <summary>
    /// Chains finished clips: jump to fall, slam jump to slam fall, landings to idle or run, revive
    /// to the held-by-UFO pose, any finished attack back to idle, and any finished face back to
    /// normal. It then keeps the ship or motobot on the player's display position.
    /// </summary>
    public override void PostUpdate() {
        base.PostUpdate();
        actionController.PostUpdate();
        if (actionController.IsAtEndAnimation()) {
            ActionType cur = (ActionType)actionController.GetCurrentClipId();
            if (cur == ActionType.JUMP) {
                SetActionType(ActionType.FALL);
            } else if (cur == ActionType.SLAM_JUMP) {
                SetActionType(ActionType.SLAM_FALL);
            } else if (cur == ActionType.LAND || cur == ActionType.SLAM_LAND) {
                SetActionType(state == State.IDLE ? ActionType.IDLE : ActionType.RUN);
            } else if (cur == ActionType.REVIVE) {
                SetActionType(ActionType.UFO_LOCK);
            }
        }

        attackActionController.PostUpdate();
        if (attackActionController.IsAtEndAnimation()) {
            int cur = attackActionController.GetCurrentClipId();
            if (cur > 0) {
                SetAttackName("Attack_Idle");
            }
        }

        if (faceActionController != null) {
            faceActionController.PostUpdate();
            if (faceActionController.IsAtEndAnimation()) {
                FaceType cur = (FaceType)faceActionController.GetCurrentClipId();
                if (cur != FaceType.NORMAL) {
                    SetFaceType(FaceType.NORMAL);
                }
            }
        }

        if (state == State.REINCARNATE) {
            if (reincarnateStep == ReincarnateStep.FLY) {
                probeShip.SetPositon(displayPosition);
            }
        } else if (state == State.DASH && dashType == 1 && motobot != null) {
            motobot.SyncPosition(displayPosition);
        }
    }

    /// <summary>
    /// Keeps every hit-box body on the player's position and velocity after the physics step.
    /// </summary>
    public override void PostRun(float dt) {
        base.PostRun(dt);
        if (numAttackHitBoxBodies > 0) {
            for (int i = 0; i < numAttackHitBoxBodies; ++i) {
                RALNELIO.Body body = attackHitBoxBodies[i];
                body.SetVelocity(this.body.GetVelocity());
                body.SetPosition(this.body.GetPosition());
            }
        }
    }

    public void SetDashDir(int dir) {
        dashDir = dir;
    }

    /// <summary>
    /// Acted on at the next UpdateState only while playing; the request is dropped otherwise.
    /// </summary>
    public void Dash() {
        needDash = true;
    }

    /// <summary>
    /// Ignored during the jump delay and during a slam.
    /// </summary>
    public void Jump() {
        if (jumpDelayTimer <= 0 && !isFastFalling)
            needJump = true;
    }

    public void JumpDown() {
        if (!isFastFalling)
            needJumpDown = true;
    }

    protected void PlaySFX(SoundDefine.SoundInfo soundName, SoundDefine.GroupName mixerGroupName = SoundDefine.GroupName.SFX) {
        SoundMgr.Instance.PlaySFX(soundName, mixerGroupName, false, false);
    }

    protected void PlaySFX(SoundDefine.SoundInfo[] soundName, SoundDefine.GroupName mixerGroupName = SoundDefine.GroupName.SFX) {
        SoundMgr.Instance.PlaySFX(soundName, mixerGroupName);
    }

    public void PlaySFX(SoundDefine.CHARACTER type) {
        SoundMgr.Instance.PlaySFX_Character(type, soundPack);
    }

    /// <summary>
    /// Only slams count. speedOffset is how much faster than jumpDownSpeed the last airborne update
    /// fell. Below 6.5 there is only a small sound and dust. Otherwise an explosion spawns, scaled
    /// from 1 to 2. Example: jumpDownSpeed 20 and fall speed 28 give offset 8, ratio about 0.43,
    /// scale about 1.43 and camera strength about 1.86.
    /// </summary>
    protected void CheckJumpDownExplosion() {
        if (!isFastFalling)
            return;
        float speedOffset = -airVelocity.y - jumpDownSpeed;
        if (speedOffset < JUMP_DOWN_EXPLOSION_MIN_SPEED_OFFSET) {
            SoundMgr.Instance.PlaySFX_CharacterShared(SoundDefine.CHARACTER_SHARED.DOWN_ATTACK_SMALL);
            if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0) {
                if (dustBurst == null)
                    dustBurst = ObjectSpawner.Instance.SpawnGameObject("DustBurstBBB", null);
                dustBurst.transform.localPosition = position;
                dustBurst.GetComponent<ParticleSystem>().Play();
            }
            return;
        }
        SoundMgr.Instance.PlaySFX_CharacterShared(SoundDefine.CHARACTER_SHARED.DOWN_ATTACK_LAND);
        float ratio = Mathf.Clamp01((speedOffset - JUMP_DOWN_EXPLOSION_MIN_SPEED_OFFSET) / (JUMP_DOWN_EXPLOSION_MAX_SPEED_OFFSET - JUMP_DOWN_EXPLOSION_MIN_SPEED_OFFSET));
        float scale = JUMP_DOWN_EXPLOSION_MIN_SCALE + ratio * (JUMP_DOWN_EXPLOSION_MAX_SCALE - JUMP_DOWN_EXPLOSION_MIN_SCALE);
        Game.Instance.ShakeCamera(JUMP_DOWN_SHAKE_AMOUNT, 0.25f);
        Game.Instance.SetGameCameraState(CameraState.SwipeDown, 1f + 2f * ratio);
        Explosion explosion = ObjectSpawner.Instance.SpawnLevelObject(JUMP_DOWN_EXPLOSION_PATH, position, 0, scale * Vector2.one) as Explosion;
        explosion.SetMode(Explosion.EMODE.PLAYER);
        explosion.SetDamage(JUMP_DOWN_EXPLOSION_DAMAGE);
    }

    /// <summary>
    /// Destroys both invincibility effects at once.
    /// </summary>
    public void ClearEffect() {
        if (shieldEffect != null) {
            ObjectSpawner.Instance.DestroyGameObject(shieldEffect.gameObject);
        }
        shieldEffect = null;
        if (dashEffect != null) {
            ObjectSpawner.Instance.DestroyGameObject(dashEffect.gameObject);
        }
        dashEffect = null;
    }
}
