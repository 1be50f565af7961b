/*
 * Runs the main loop of an endless side-scrolling runner. Unity's Update clamps the frame time,
 * steps the RALNELIO world in fixed steps until it catches up with the accumulated run time, then
 * interpolates the drawn positions by the leftover fraction. Coroutines handle the staged load,
 * the booster and tutorial sequences, restarts, character swaps when a life is lost or a friend is
 * rescued, environment portals and fireworks. Flags such as needRestart, isRestarting and the
 * transition booleans decide which of these may start. Pause requests are counted under a lock and
 * applied on the next Update. Ad and application-pause callbacks feed into the same pause and mute
 * paths.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using BNFScript;

using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Bit categories for physics bodies. OBSTACLE is the union of two bits, so a test against it
    /// must mask the bits rather than compare for equality. The single-bit members can be compared
    /// directly, as WaterCollisionCheck does with ENEMY and PLAYER.
    /// </summary>
    [System.Flags]
    public enum PhysicsGroup : int
    {
        ENVIRONMENT         = (1 << 0), // platforms
        PLAYER              = (1 << 1),
        ENEMY               = (1 << 2),
        PICKUP              = (1 << 3), // medals and powerups
        OBSTACLE_NON_DESTROYABLE = (1 << 4),
        OBSTACLE_DESTROYABLE     = (1 << 5),
        OBSTACLE            = (OBSTACLE_NON_DESTROYABLE | OBSTACLE_DESTROYABLE), // enemy projectiles + barriers

        EXPLOSION           = (1 << 6),
        BULLET              = (1 << 7), // player's bullets

        ENEMY_BULLET        = (1 << 8),

        BACKGROUND          = (1 << 9),
    }

    /// <summary>
    /// Input kinds that can be locked through LockKeyMasks. A set bit in keyMask disables that
    /// gesture in UpdatePlayerControl. ALL clears or sets all three bits at once.
    /// </summary>
    [System.Flags]
    public enum KeyType : int
    {
        NONE                = 0,
        JUMP                = (1 << 0),
        DOWN                = (1 << 1),
        DASH                = (1 << 2),
        ALL                = JUMP | DOWN | DASH
    }

    /// <summary>
    /// Sequences that StartSequence can run, one at a time, tracked in curSequenceType.
    /// TUTORIAL_MAIN shares the value 100 with TUTORIAL_START. CAGE, AIRSTRIKE, FRENZY and END
    /// follow as 101 to 104. The tutorial tracking calls pass the same ids, 101 to 103.
    /// </summary>
    public enum SequenceType : int
    {
        NONE = -1,

        BOOSTER = 0,

        TUTORIAL_START = 100,
        TUTORIAL_MAIN = TUTORIAL_START,
        TUTORIAL_CAGE,
        TUTORIAL_AIRSTRIKE,
        TUTORIAL_FRENZY,
        TUTORIAL_END,
    }

    /// <summary>
    /// Completed-tutorial bits. They are saved as an int in GameSave.IsCompletedStepTutorial and
    /// read back in Init, where a saved -1 becomes NONE. ALL is used by FinishAllTutorial to
    /// require every bit.
    /// </summary>
    [System.Flags]
    public enum TutorialStep : int
    {
        NONE = 0,

        BASIC_TUTORIAL = (1 << 0),
        CAGE_TUTORIAL = (1 << 1),
        AIRSTRIKE_TUTORIAL = (1 << 2),
        FRENZY_TUTORIAL = (1 << 3),

        ALL = BASIC_TUTORIAL | CAGE_TUTORIAL | AIRSTRIKE_TUTORIAL | FRENZY_TUTORIAL,
    }

    /// <summary>
    /// Replacement drop list for one enemy name. SpawnReward uses rewardList instead of the normal
    /// enemy reward only when the dead enemy's mapped name equals name.
    /// </summary>
    public class OverrideRewardData
    {
        public string name;
        public List<RewardResult> rewardList;
    }

    /// <summary>
    /// Static switch read by Update. While it is false, distance does not add to normalDist and
    /// friend targets are not looked up. The booster sequence and the end of the main tutorial turn
    /// it on. The main tutorial and a restart turn it off.
    /// </summary>
    public static bool EnableRecord = false;

    public string[] environmentNameList;
    public string[] sectionGeneratorNameList;
    public static Game Instance;
    public Vector2 playerStartPosition;

    /// <summary>
    /// Guards pauseCount and pauseAction, which Pause, Unpause and the check in Update read and
    /// write together.
    /// </summary>
    private object pauseLock = new object();
    private FacebookFriendTargetReceiver facebookFriendTargetReceiver;
    /// <summary>
    /// Number of outstanding Pause calls. The game counts as paused while this is above zero, so
    /// each Pause needs a matching Unpause.
    /// </summary>
    private int pauseCount = 0;

    private Transform environmentNode;
    private RALNELIO.World world;
    private GameCamera gameCamera;

    private float screenLeft;
    private float screenRight;
    private float screenTop;
    private float screenBottom;

    private GameInputManager inputManager;

    private Background background;

    private bool hasStarted = false;

    /// <summary>
    /// Run time since the current run began. Restart_Coroutine sets it back to zero, while
    /// totalRunTime is reset only in Init.
    /// </summary>
    private float runTime;
    /// <summary>
    /// Also the clock the physics loop chases. Update keeps calling Run until world.runTime catches
    /// up with this value.
    /// </summary>
    private float totalRunTime = 0.0f; // include all the run time for the play session

    /// <summary>
    /// Seconds spent with no sequence running. CheckTutorialSequence compares it against its
    /// delays, and it is zeroed when a tutorial finishes or a run restarts.
    /// </summary>
    private float tutorialWaitTime;
    
    /// <summary>
    /// runDist is the farthest x reached past playerStartPosition in this run. normalDist grows by
    /// the same amounts, but only while EnableRecord is set. bestDist is the recorded best, loaded
    /// in StartRun.
    /// </summary>
    private float runDist;
    private float normalDist;
    private float bestDist;

    /// <summary>
    /// World time at the start of the last physics step. Update uses it for the interpolation
    /// ratio.
    /// </summary>
    private float prevTime;
    /// <summary>
    /// Step length that the world reported after its last Run. Objects and the air strike advance
    /// by this value on the next step, so they lag the world by one step's length.
    /// </summary>
    private float lastTimeStep = RALNELIO.Constants.TIME_STEP;

    private SequenceType curSequenceType = SequenceType.NONE;

    /// <summary>
    /// Counts calls to GetNextEnvironmentName, which picks from different parts of
    /// environmentNameList for counts 0, 1 and 2. It starts at -1 so that the first call sees 0.
    /// Init and Restart_Coroutine reset it to -1 before calling.
    /// </summary>
    private int environmentRunCount = -1;
    private const int UNLOCKED_MOTHERSHIP_RUN_COUNT = 2;

    //Overriding Reward storage
    private Dictionary<string, OverrideRewardData> overrideRewardCollection;
    private string overrideRewardName;

    //Tutorial
    private TutorialStep tutorialStep = TutorialStep.NONE;
    private TutorialManager tutorialManager;

    //user action
    private string actionName;

    /// <summary>
    /// SECTION_LENGTH also sets the section spawn offset and the notice arrow range. Several of
    /// these constants are read elsewhere in this class as plain numbers. OBJECT_UNSPAWN_OFFSET
    /// (10) serves as the cage tutorial delay in seconds and the smallest bomb angle.
    /// MAGNET_MEDAL_LOCK_SPEED (20) is the air strike and frenzy tutorial delay and the rescue fly
    /// speed. FIREWORK_MIN_WAIT_TIME (0.2) is the dash steering delay and a bomb wait bound.
    /// FIREWORK_MAX_SCREEN_RATIO (0.9) is the lower bound of the pause between bomb volleys.
    /// </summary>
    public const float SECTION_LENGTH = 35.0f;
    public const float GROUND_MOVE_ANGLE_LIMIT = 60.0f;
    public const float OBJECT_SPAWN_OFFSET = 5.0f;
    public const float OBJECT_UNSPAWN_OFFSET = 10.0f;
    public const float SECTION_SPAWN_OFFSET = SECTION_LENGTH;
    public const float GROUND_BOUND_OFFSET = 5.0f;
    public const float NOTICE_ARROW_MAX_DISTANCE = SECTION_LENGTH;
    public const float MAGNET_MEDAL_LOCK_SPEED = 20.0f;
    private const float LAUGH_RUN_LENGTH = 1000;
    private const float ROCKET_BOOST_TIME = 3.0f;
    private const float AIR_STRIKE_TIME = 3.5f;
    private const int MAX_REVIVE_PER_RUN = 3;
    private const float ENV_TRANSITION_TIME = 0.8f;
    private const float ENV_TRANSITION_MIN_SPLIT = 0.005f;
    private const int FIREWORK_COUNT = 15;
    private const float FIREWORK_MIN_SCREEN_RATIO = 0.4f;
    private const float FIREWORK_MAX_SCREEN_RATIO = 0.9f;
    private const float FIREWORK_MIN_WAIT_TIME = 0.2f;
    private const float FIREWORK_MAX_WAIT_TIME = 0.3f;
    private const float FIREWORK_MIN_HEIGHT = 12.0f;
    private const float FIREWORK_MAX_HEIGHT = 18.0f;

    private string startPlayerName;
    private string curPlayerName;
    /// <summary>
    /// True while PopPlayer_Coroutine or PushPlayer_Coroutine runs. KillPlayer, PushPlayer,
    /// ChangeEnvironment and the restart check in Update all back off while it is set.
    /// </summary>
    private bool isInPlayerTransition = false;
    private string curEnvironmentName;
    private bool isInEnvTransition = false;
    /// <summary>
    /// Set by RestartGame. Update starts Restart_Coroutine only once no transition, sequence or
    /// firework is active. The running sequences, WaitSequence and the firework loop watch this
    /// flag so they can end early.
    /// </summary>
    private bool needRestart = false;
    private bool isFirstRun = true;

    private string restartEnvironment;

    private Player player;
    private PlayerMenuController playerMenuController;
    /// <summary>
    /// playerOriginalNameList holds every character from the shop and is used to clear prefab
    /// definitions. playerNameList holds the characters not yet in play, which are the candidates
    /// for the next random pick. playerNameStack holds the characters gathered in this run, and its
    /// count is the remaining lives.
    /// </summary>
    private List<string> playerOriginalNameList;
    private Stack<string> playerNameStack;
    private List<string> playerNameList;
    /// <summary>
    /// Next rescuable character, spawned inactive ahead of time so that a rescue does not have to
    /// load it. It is null when no names remain.
    /// </summary>
    private GameObject nextPlayerGameObject;
    private RescueEffect rescueEffect;

    private PlayerSpeedController playerSpeedController;
    private bool isWaitingForPlayerSpeedRecovery = false;
    private bool isRestarting;

    private float lastTimeScale;
    /// <summary>
    /// Pause change waiting for Update: -1 none, 0 apply a pause, 1 apply an unpause. Pause and
    /// Unpause only write this value. Update calls Pause_Internal or Unpause_Internal.
    /// </summary>
    private int pauseAction = -1;

    //AirStrikeMechanism
    private bool isInAirStrike;
    private float airStrikeTimer;
    /// <summary>
    /// Counts down to the next bomb. airStrikeBombCount is the number of bombs left before the
    /// longer pause between volleys.
    /// </summary>
    private float airStrikeWaitTimer;
    private int airStrikeBombCount;
    private AirStrikeBomb lastAirStrikeBomb;
    private bool isQuitting;
    /// <summary>
    /// Starts at LAUGH_RUN_LENGTH and moves forward 1000 units each time the player's x passes it.
    /// </summary>
    private float laughRunTargetX;
    private bool isShowingFirework = false;
    private int revivableStatus = -1; //-1 not set, 1 revivable, 0 not revivable
    /// <summary>
    /// Stage of the revive flow in UpdatePlayer: 0 alive, 1 waiting to ask, 2 waiting for an
    /// answer, 4 waiting for capture before results, 3 waiting for reincarnation to end.
    /// </summary>
    private int reviveStep = 0;
    /// <summary>
    /// Revives used in this run. CanRevive allows one more while this is below MAX_REVIVE_PER_RUN
    /// (3).
    /// </summary>
    private int reviveNumber = 0;

    //user action
    private Dictionary<string, Vector2> markers = new Dictionary<string, Vector2>();
    private Boolean isInBootLoader = true;
    private bool isAdPauseUserMusic = false;
    private bool isAdOnScreen = false;
    /// <summary>
    /// Starts true, so the first application resume after launch does not trigger the resume ad
    /// pointcut. See OnApplicationPause.
    /// </summary>
    private bool isResumeFrom3rdPartyAd = true; 

    /// <summary>
    /// Builds everything that must exist before Init runs: the singleton reference, the physics
    /// world with gravity 40, camera and environment lookups, the name containers, the two tutorial
    /// reward overrides and the ad callbacks.
    /// </summary>
    void Awake()
    {
        // Set first so that objects created later in Awake and in Init can already reach the game
        // through Game.Instance.
        Instance = this;       
        
        hasStarted = false;
        laughRunTargetX = LAUGH_RUN_LENGTH;
        facebookFriendTargetReceiver = new FacebookFriendTargetReceiver();
        inputManager = new GameInputManager();
        playerSpeedController = new PlayerSpeedController();

        world = new RALNELIO.World();
        world.SetGravity(40.0f);
        gameCamera = GameObject.Find("GameCamera").GetComponent<GameCamera>();

        environmentNode = GameObject.Find("Environment").transform;

        reviveStep = 0;
        revivableStatus = -1;

        playerOriginalNameList = new List<string>();
        playerNameStack = new Stack<string>();
        playerNameList = new List<string>();
       
        //user action
        markers = new Dictionary<string, Vector2>();
        
        pauseCount = 0;
        pauseAction = -1;
        
        overrideRewardCollection = new Dictionary<string, OverrideRewardData>();
        OverrideRewardData overrideRewardData;

        // Both overrides replace the drop of "BigStaticEnemy" with one power-up, air strike for
        // the air strike tutorial and frenzy for the frenzy tutorial. They take effect only after
        // SetOverrideRewardName selects them.
        overrideRewardData = new OverrideRewardData();
        overrideRewardData.name = "BigStaticEnemy";
        {
            List<RewardResult> rewardList = new List<RewardResult>();
            rewardList.Add(new RewardResult(MedalType.PowerUp_AirStrike, 1));
            overrideRewardData.rewardList = rewardList;
        }
        overrideRewardCollection.Add("TutorialAirStrike", overrideRewardData);

        overrideRewardData = new OverrideRewardData();
        overrideRewardData.name = "BigStaticEnemy";
        {
            List<RewardResult> rewardList = new List<RewardResult>();
            rewardList.Add(new RewardResult(MedalType.PowerUp_Frenzy, 1));
            overrideRewardData.rewardList = rewardList;
        }
        overrideRewardCollection.Add("TutorialFrenzy", overrideRewardData);
        
        // Registers handlers for the ad and music callbacks of the wrapper. The ad handlers pair
        // Pause and Unpause, and the music handlers pair mute and unmute.
        GartaNix.LoopWrapper gartaNix = Singleton<GartaNix.LoopWrapper>.Instance;

        gartaNix.RegisterPauseUserMusicCallback(OnAdPauseUserMusic);
        gartaNix.RegisterResumeUserMusicCallback(OnAdResumeUserMusic);

        gartaNix.RegisterFullScreenAdOnScreenCallback(OnFullscreenAdOnScreen);
        gartaNix.RegisterFullScreenAdFinishCallback(OnFullScreenAdHide);
        gartaNix.RegisterInternetStatusCallback(OnInternetStatusChanged);
    }

    public Vector2 GetPlayerStartPosition()
    {
        return playerStartPosition;
    }

    public void MakePlayerJump()
    {
        player.Jump();
    }

    public void SetGameCameraState(CameraState state, float extra = 1.0f)
    {
        gameCamera.SetState(state, extra);
    }

    public Vector2 GetCameraFollowTargetOffset()
    {
        return gameCamera.GetFollowTargetOffset();
    }

    public void SetCameraFollowTargetOffset(Vector2 offset)
    {
        gameCamera.SetFollowTargetOffset(offset);
    }

    /// <summary>
    /// Coroutine that loads the game in stages, yielding one frame between them and reporting 0.2,
    /// 0.4, 0.6, 0.8 and 1.0 through progressCallback when one is given. It resets run counters,
    /// loads the first environment, fetches the character list, initialises the spawners and
    /// camera, puts the first character on the menu, restores tutorial progress, starts the opening
    /// sequence and lets the spawners run.
    /// </summary>
    public IEnumerator Init(System.Action<float> progressCallback = null)
    {
        isFirstRun = true;

        facebookFriendTargetReceiver.Init();
        
        runTime = 0.0f;
        totalRunTime = 0.0f;
        tutorialWaitTime = 0.0f;

        prevTime = 0.0f;
        runDist = 0.0f;
        normalDist = 0.0f;
        bestDist = 0.0f;

        isShowingFirework = false;
        overrideRewardName = null;
        isRestarting = false;
        
        lastTimeStep = RALNELIO.Constants.TIME_STEP;

        environmentRunCount = -1;
        // curEnvironmentName and background are cleared before InitEnvironmentData.
        // PostSetEnvironment then treats the chosen environment as new and skips unloading, and
        // ReplaceBackground finds no old background to kill.
        curEnvironmentName = null;
        isInEnvTransition = false;
        needRestart = false;

        background = null;

        // init environment data
        InitEnvironmentData(GetNextEnvironmentName());

        if (progressCallback != null)
        {
            progressCallback(0.2f);
        }

        yield return null;

        BadassDatabase.Init();

        // playerNameList gets a copy of the full list. StartRun and the rescue code remove names
        // from it as characters come into play.
        ShopMgr.Instance.GetAllCharacter(playerOriginalNameList);
        playerNameList.AddRange(playerOriginalNameList);
        
        curPlayerName = string.Empty;
        startPlayerName = string.Empty;
        nextPlayerGameObject = null;

        isInPlayerTransition = false;
        player = null;
        playerMenuController = null;

        if (progressCallback != null)
        {
            progressCallback(0.4f);
        }

        yield return null;
        
        SectionSpawner.Instance.Init(sectionGeneratorNameList);
        ObjectSpawner.Instance.Init();

        if (progressCallback != null)
        {
            progressCallback(0.6f);
        }

        yield return null;

        gameCamera.Init();
        gameCamera.HideCamera();

        // Assumes the shop returned at least one character. Index 0 is the menu character until
        // the player picks another.
        startPlayerName = playerOriginalNameList[0];
        CreatePlayerMenuController(startPlayerName);
        SetGameCameraState(CameraState.Menu);


        if (progressCallback != null)
        {
            progressCallback(0.8f);
        }

        yield return null;

        curSequenceType = SequenceType.NONE;

        // A saved value of -1 means no progress and becomes TutorialStep.NONE. Any other value is
        // restored as the bit set stored by RunTutorialSequence.
        tutorialStep = (TutorialStep)(GameSave.Instance.IsCompletedStepTutorial == -1 ? 0 : GameSave.Instance.IsCompletedStepTutorial);
        reviveNumber = 0;

        tutorialManager = new TutorialManager();

        gameCamera.Run(0.0f, true);
        // background was set by InitEnvironmentData earlier in this coroutine. CheckStartSequence
        // runs before the spawners start so that a sequence can set its section override first.
        background.Run(0.0f);

        CheckStartSequence();

        SectionSpawner.Instance.Run();
        ObjectSpawner.Instance.Run();

        if (progressCallback != null)
        {
            progressCallback(1.0f);
        }

        yield return null;
    }

    /// <summary>
    /// Starts the booster sequence for players who finished the basic tutorial, or the main
    /// tutorial otherwise. StartSequence ignores both if a sequence is already running.
    /// </summary>
    private void CheckStartSequence()
    {
        if (FinishBasicTutorial())
        {
            StartSequence(SequenceType.BOOSTER);
        }
        else
        {
            StartSequence(SequenceType.TUTORIAL_START);
        
        }
       
    }

    /// <summary>
    /// Runs every unpaused Update and starts the next unfinished tutorial once enough quiet time
    /// has passed. For example, with the cage tutorial not done, it starts after tutorialWaitTime
    /// exceeds 10 seconds. Air strike and frenzy come afterwards, in that order. They also need at
    /// least one recorded try-again and more than 20 seconds of waiting. Nothing starts while any
    /// sequence is active.
    /// </summary>
    private void CheckTutorialSequence()
    {
        if (curSequenceType == SequenceType.NONE)
        {
            if (!FinishCageTutorial())
            {
                if (tutorialWaitTime > Game.OBJECT_UNSPAWN_OFFSET)
                {
                    StartSequence(SequenceType.TUTORIAL_CAGE);
                }
            }
            else if (Singleton<RunRecord>.Instance.Get(RecordElement.TRY_AGAIN_TIME) > 0)
            {
                if (!FinishAirStrikeTutorial())
                {
                    if (tutorialWaitTime > Game.MAGNET_MEDAL_LOCK_SPEED)
                    {
                        StartSequence(SequenceType.TUTORIAL_AIRSTRIKE);
                    }
                }
                else if (!FinishFrenzyTutorial())
                {
                    if (tutorialWaitTime > Game.MAGNET_MEDAL_LOCK_SPEED)
                    {
                        StartSequence(SequenceType.TUTORIAL_FRENZY);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Switches the section spawner to asynchronous spawning 35 units ahead, then hands over to
    /// DelayInit. hasStarted becomes true only at the end, and Update does nothing until then.
    /// </summary>
    public IEnumerator StartGame()
    {
        SectionSpawner.Instance.SetSyncMode(false);
        SectionSpawner.Instance.SetSpawnOffset(Game.SECTION_SPAWN_OFFSET);

        // wait some frames to let the camera scale
        // for preventing the lag of spawning something on screen
        yield return DelayInit();
    }

    /// <summary>
    /// Spreads HUD and effect loading over several frames. The HUD is loaded hidden and shown only
    /// after the rescue effect is added. hasStarted is set last.
    /// </summary>
    private IEnumerator DelayInit()
    {
        SoundMgr.Instance.LoadSoundPack("Menu_Action_SFX");
        SoundMgr.Instance.LoadSoundPack("Menu_Action_SFX2");

        yield return null;

        UIManager.Instance.LoadHUD();
        UIManager.Instance.SetActiveHUD(false);

        yield return null;

        rescueEffect = UIManager.Instance.AddUIElement("UI/RescueEffect", UIManager.ElementLayer.BACK) as RescueEffect;

        yield return null;

        UIManager.Instance.SetActiveHUD(true);

        UIManager.Instance.StartGame();
        
        ObjectSpawner.Instance.DelayInit(); // pre spawn enemies
        
        gameCamera.SetCameraEnvName(curEnvironmentName, false);

        yield return null;

        hasStarted = true;
    }

    public SequenceType GetCurrentSequenceType()
    {
        return curSequenceType;
    }
   
    /// <summary>
    /// Only one sequence may run. A request made while curSequenceType is not NONE is dropped. Each
    /// sequence coroutine sets curSequenceType before its first yield, so StartCoroutine has
    /// already claimed the slot by the time this method returns. TUTORIAL_END reaches
    /// RunTutorialSequence, which exits at once for it.
    /// </summary>
    private void StartSequence(SequenceType type)
    {
        if (!(curSequenceType == SequenceType.NONE))
        {
            return;
        }        
       
        switch (type)
        {
            case SequenceType.BOOSTER:
            {
                StartCoroutine(RunBoosterSequence());
            }
            break;

            case SequenceType.TUTORIAL_START:
            case SequenceType.TUTORIAL_CAGE:
            case SequenceType.TUTORIAL_AIRSTRIKE:
            case SequenceType.TUTORIAL_FRENZY:
            case SequenceType.TUTORIAL_END:
            {
                StartCoroutine(RunTutorialSequence(type));
            }
            break;

            default:
            {
                // do nothing
            }
            break;
        }
    }

    /// <summary>
    /// Waits up to sec seconds of scaled time and ends early once needRestart is set. While
    /// Time.timeScale is 0, deltaTime is 0 and the wait does not advance.
    /// </summary>
    private IEnumerator WaitSequence(float sec)
    {
        while (sec > 0 && !needRestart)
        {
            sec -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Opening sequence for players past the basic tutorial. It turns recording on, shows the
    /// booster popup over a "Menu" section and waits for the player to be spawned by StartRun.
    /// After a one-second wait it polls the popup's static result each frame and applies a double
    /// medal multiplier or spawns a Motobot. A restart hides the popup, and the popup is destroyed
    /// on every path.
    /// </summary>
    private IEnumerator RunBoosterSequence()
    {
        curSequenceType = SequenceType.BOOSTER;

        EnableRecord = true;
        Singleton<RunRecord>.Instance.RecordEnvironment(GetEnvironmentName());

        PopupBooster popupBooster = UIManager.Instance.AddUIElement("UI/PopupBooster", UIManager.ElementLayer.BACK) as PopupBooster;

        SectionSpawner.Instance.SetOverrideSection("Menu", -1);
        // The player is created only when StartRun runs, so this loop can wait for as long as the
        // menu stays open.
        while (player == null)
        {
            yield return null;
        }

        SoundMgr.Instance.LoadSoundPack("Motobot_SFX");

        // hide dashbar
        UIManager.Instance.SetDashbarActive(false);

        yield return WaitSequence(1.0f);

        SectionSpawner.Instance.SetOverrideSection("MenuEnd", 1);

        if (!needRestart)
        {
            UIManager.Instance.ShowMissionList();

            popupBooster.UpdateLocalization();
            popupBooster.Show();

            // Makes each choice apply at most once. After a result has been handled, later frames
            // only wait for the popup to ask to be destroyed.
            bool waitingForBooster = true;
            while (!popupBooster.NeedDestroy())
            {
                // Hide is called on every remaining frame of a restart, until the popup reports
                // NeedDestroy.
                if (needRestart)
                {
                    popupBooster.Hide();
                }

                if (waitingForBooster)
                {
                    if (PopupBooster.boosterResult == PopupBooster.BoosterType.DOUBLE_MEDAL)
                    {
                        waitingForBooster = false;

                        Singleton<RunRecord>.Instance.RecordBooster(RecordElement.USE_DOUBLE_MEDAL);

                        player.SetBaseMedalMultiplier(2.0f);
                        UIManager.Instance.AddBooster(UI_BOOSTER_TYPE.DBCOIN, -1.0f, BoosterItem.APPEAR_TYPE.FLY_FROM_LEFT);
                        player.SetLaugh();
                    }
                    else if (PopupBooster.boosterResult == PopupBooster.BoosterType.HELICOPTER)
                    {
                        waitingForBooster = false;
                        Singleton<RunRecord>.Instance.RecordBooster(RecordElement.USE_HELICOPTER);

                        GameObject motobotGameObject = ObjectSpawner.Instance.SpawnGameObject("Motobot", null);
                        Motobot motobot = motobotGameObject.GetComponent<Motobot>();
                        motobot.Init();
                    }
                }
            
                yield return null;
            }

            Object.Destroy(popupBooster.gameObject);
        }
        else
        {
            Object.Destroy(popupBooster.gameObject);
        }

        SoundMgr.Instance.UnloadSoundPack("Helicopter_SFX");

        // show dashbar
        UIManager.Instance.SetDashbarActive(true);

        // Clearing the type frees the slot for StartSequence and lets tutorialWaitTime accumulate
        // again.
        curSequenceType = SequenceType.NONE;
    }

    /// <summary>
    /// While paused, the requested scale is stored in lastTimeScale, which Unpause_Internal later
    /// restores. Otherwise it takes effect at once. For example, SetTimeScale(1) during an ad pause
    /// leaves time stopped, and time resumes at 1 when the pause ends.
    /// </summary>
    public void SetTimeScale(float timeScale)
    {
        if (IsPause())
        {
            lastTimeScale = timeScale;
        }
        else
        {   
            Time.timeScale = timeScale;
        }
    }

    /// <summary>
    /// These checks test single bits of tutorialStep. FinishAllTutorial needs all four bits set.
    /// </summary>
    public bool FinishBasicTutorial()
    {
        return (tutorialStep & TutorialStep.BASIC_TUTORIAL) != 0;
    }

    public bool FinishAllTutorial()
    {
        return (tutorialStep & TutorialStep.ALL) == TutorialStep.ALL;
    }

    public bool FinishCageTutorial()
    {
        return (tutorialStep & TutorialStep.CAGE_TUTORIAL) != 0;
    }

    public bool FinishAirStrikeTutorial()
    {
        return (tutorialStep & TutorialStep.AIRSTRIKE_TUTORIAL) != 0;
    }

    public bool FinishFrenzyTutorial()
    {
        return (tutorialStep & TutorialStep.FRENZY_TUTORIAL) != 0;
    }

    /// <summary>
    /// Loads the tutorial script for the given type and drives the TutorialManager each frame until
    /// Update returns false, which counts as finished. A restart ends the loop early and does not
    /// count. Only a finished tutorial sets its bit in tutorialStep and saves the result. Any other
    /// type exits before claiming the sequence slot.
    /// </summary>
    private IEnumerator RunTutorialSequence(SequenceType type)
    {
        if (type == SequenceType.TUTORIAL_START)
        {
            Game.EnableRecord = false;
            tutorialManager.LoadTutorial("TutorialMainScript");
        }
        else if (type == SequenceType.TUTORIAL_CAGE)
        {
            Singleton<TrackingMgr>.Instance.TutorialInteraction(TrackingEvents.TRACKING_TUTORIAL_ACTION.TRACKING_TUTORIAL_ACTION_TUTORIAL_STARTED, 101);
            tutorialManager.LoadTutorial("TutorialCageScript");
        }
        else if (type == SequenceType.TUTORIAL_AIRSTRIKE)
        {
            Singleton<TrackingMgr>.Instance.TutorialInteraction(TrackingEvents.TRACKING_TUTORIAL_ACTION.TRACKING_TUTORIAL_ACTION_TUTORIAL_STARTED, 102);
            tutorialManager.LoadTutorial("TutorialAirStrikeScript");
        }
        else if (type == SequenceType.TUTORIAL_FRENZY)
        {
            Singleton<TrackingMgr>.Instance.TutorialInteraction(TrackingEvents.TRACKING_TUTORIAL_ACTION.TRACKING_TUTORIAL_ACTION_TUTORIAL_STARTED, 103);
            tutorialManager.LoadTutorial("TutorialFrenzyScript");
        }
        else
        {
            yield break;
        }

        // Claimed before the first yield, so StartSequence sees the slot as taken as soon as this
        // coroutine starts.
        curSequenceType = type;

        bool finished = false;
        while (true)
        {
            float dt = Time.deltaTime;

            //Tutorial is running
            if (!tutorialManager.Update(dt))
            {
                finished = true;
                break;
            }

            if (needRestart)
            {
                // An aborted tutorial may have locked input through LockKeyMasks. Clearing every
                // bit here keeps the next run from starting with locked gestures.
                keyMask &= ~KeyType.ALL;
                break;
            }

            yield return null;
        }

        // Unload runs for both a finished and an aborted tutorial.
        tutorialManager.Unload();

        if (finished)
        {
            tutorialWaitTime = 0.0f;

            if (type == SequenceType.TUTORIAL_START)
            {
                Game.EnableRecord = true;
                tutorialStep |= TutorialStep.BASIC_TUTORIAL;
                Singleton<RunRecord>.Instance.RecordEnvironment(GetEnvironmentName());
            }
            else if (type == SequenceType.TUTORIAL_CAGE)
            {
                Singleton<TrackingMgr>.Instance.TutorialInteraction(TrackingEvents.TRACKING_TUTORIAL_ACTION.TRACKING_TUTORIAL_ACTION_TUTORIAL_COMPLETED, 101);

                tutorialStep |= TutorialStep.CAGE_TUTORIAL;
            }
            else if (type == SequenceType.TUTORIAL_AIRSTRIKE)
            {
                Singleton<TrackingMgr>.Instance.TutorialInteraction(TrackingEvents.TRACKING_TUTORIAL_ACTION.TRACKING_TUTORIAL_ACTION_TUTORIAL_COMPLETED, 102);

                tutorialStep |= TutorialStep.AIRSTRIKE_TUTORIAL;
            }
            else if (type == SequenceType.TUTORIAL_FRENZY)
            {
                Singleton<TrackingMgr>.Instance.TutorialInteraction(TrackingEvents.TRACKING_TUTORIAL_ACTION.TRACKING_TUTORIAL_ACTION_TUTORIAL_COMPLETED, 103);

                tutorialStep |= TutorialStep.FRENZY_TUTORIAL;
            }

            // Stores the whole bit set, not just the new bit, so that Init can restore every
            // completed step.
            GameSave.Instance.IsCompletedStepTutorial = (int)tutorialStep;
            GameSave.Instance.Save();
        }

        curSequenceType = SequenceType.NONE;
    }

    /// <summary>
    /// Rebuilds the run in place while Update is idle, since isRestarting makes it return early. It
    /// waits for pending section spawning, resets counters and revive state, hides the scene behind
    /// the camera's fake screen mode, resets the player, camera and spawners, switches environment
    /// if a different one was picked, and restarts the opening sequence and spawners. It then
    /// either returns to the main menu or starts a run with the same character.
    /// </summary>
    private IEnumerator Restart_Coroutine()
    {
        isRestarting = true;

        Singleton<RunRecord>.Instance.Increase(RecordElement.TRY_AGAIN_TIME);
        Game.EnableRecord = false;

        // Resetting the spawners while asynchronous spawning is still in progress is avoided by
        // waiting here first.
        while (SectionSpawner.Instance.IsSpawning())
        {
            yield return null;
        }

        environmentRunCount = -1;
        restartEnvironment = GetNextEnvironmentName();

        // Captured before UnspawnPlayer clears curPlayerName. RestartGame has already set
        // curPlayerName to the start character, or to null when the player should choose again.
        string nextPlayer = curPlayerName; //current player name
        ShopMgr.Instance.GetAllCharacter(playerNameList);

        runDist = 0.0f;
        normalDist = 0.0f;
        Singleton<RunRecord>.Instance.ResetDistCounter();
        runTime = 0.0f;
        tutorialWaitTime = 0.0f;

        Singleton<MiniMissionMgr>.Instance.NewRun();
        
        playerNameStack.Clear();

        reviveStep = 0;
        revivableStatus = -1;
        isInAirStrike = false;
        reviveNumber = 0;
        
        yield return new WaitForEndOfFrame();
       
        // From here until EndFakeScreenMode, the camera keeps showing a still image while the
        // scene behind it is torn down and rebuilt.
        gameCamera.StartFakeScreenMode();

        GameSave.Instance.Save();

        UIManager.Instance.Restart();
        laughRunTargetX = LAUGH_RUN_LENGTH;

        playerSpeedController.Reset();
        UnspawnPlayer();
        gameCamera.Reset();
        SectionSpawner.Instance.Reset();
        ObjectSpawner.Instance.Reset();
        
        if (nextPlayerGameObject != null)
        {
            Destroy(nextPlayerGameObject);
            nextPlayerGameObject = null;
        }

        ClearAllPlayerDefs();

        yield return null;

        // GetNextEnvironmentName usually returns a different environment. When it does, the
        // camera, spawner, background and sound packs change. When the same name comes back, only
        // the existing background is reset.
        if (!restartEnvironment.Equals(curEnvironmentName))
        {
            gameCamera.SetCameraEnvName(restartEnvironment, false);
            ObjectSpawner.Instance.ChangeEnvironment(restartEnvironment);
            ReplaceBackground(ObjectSpawner.Instance.SpawnBackground(restartEnvironment));
            PostSetEnvironment(restartEnvironment);
        }
        else
        {
            background.Reset();
        }

        yield return null;

        background.Run(0.0f);
        CheckStartSequence();

        SectionSpawner.Instance.Run();
        // Object spawning starts only after the section spawner has finished its first batch.
        while (SectionSpawner.Instance.IsSpawning())
        {
            yield return null;
        }

        ObjectSpawner.Instance.Run();

        yield return new WaitForEndOfFrame();
        yield return Resources.UnloadUnusedAssets();

        gameCamera.EndFakeScreenMode();

        SectionSpawner.Instance.ClearOverrideSection();

        curPlayerName = nextPlayer;
        // An empty or null name means RestartGame was asked to let the player pick a character, so
        // the main menu opens instead of a new run.
        if (string.IsNullOrEmpty(curPlayerName))
        {
            SoundMgr.Instance.PlaySharedEnvironmentSound(SoundDefine.ENVIRONMENT_SHARED.MAIN_MENU, 0.5f);

            UIManager.Instance.PushMenu(MenuScene.MenuType.MENU_MAIN);
            SetGameCameraState(CameraState.Menu);
        }
        else
        {
            Instance.StartRun();
        }

        isRestarting = false;
    }

    #region Background

    /// <summary>
    /// Kills the old background if there is one and wires the new one to the camera. The new
    /// background's "water" collisions then reach WaterCollisionCheck.
    /// </summary>
    private void ReplaceBackground(Background newBackground)
    {
        if (background != null)
        {
            background.Kill();
        }

        background = newBackground;
        background.SetGameCamera(gameCamera);
        background.SetCollisionNotifyCallback("water", WaterCollisionCheck);
    }

    /// <summary>
    /// Spawns a green splash at a character's position on the first contact with water, when
    /// existingTime is 0, if the body is a player or enemy and effects are enabled. Later contacts
    /// in the same touch, and other categories, are ignored.
    /// </summary>
    protected virtual void WaterCollisionCheck(RALNELIO.CollisionInfo info)
    {
        if (info.existingTime == 0.0f)
        {
            if (info.other.GetCategory() == (int)Game.PhysicsGroup.ENEMY || info.other.GetCategory() == (int)Game.PhysicsGroup.PLAYER)
            {
                if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0)
                {
                    Character character = info.other.GetUserData() as Character;

                    if (character != null)
                    {
                        GameObject go = ObjectSpawner.Instance.SpawnGameObject("SplashGreen", null);
                        go.transform.localPosition = character.GetPosition();
                    }
                }
            }
        }
    }

    #endregion

    #region Environment

    /// <summary>
    /// Loads the environment in the object spawner, installs its background and then loads its
    /// sounds through PostSetEnvironment.
    /// </summary>
    private void InitEnvironmentData(string environmentName)
    {
        ObjectSpawner.Instance.LoadEnvironment(environmentName);
        ReplaceBackground(ObjectSpawner.Instance.SpawnBackground(environmentName));
        PostSetEnvironment(environmentName);
    }

    /// <summary>
    /// Does nothing when the name matches the current environment. Otherwise it loads the new sound
    /// packs before unloading the old ones, so shared packs are never unloaded in between. It then
    /// records the name as current, switches background music and records the environment for the
    /// run. The ambiance pack follows the MUSIC_LEVEL option, and the player pack is handled only
    /// if a player exists.
    /// </summary>
    private void PostSetEnvironment(string environmentName)
    {
        if (!environmentName.Equals(curEnvironmentName))
        {
            // load
            SoundMgr.Instance.LoadSoundPack(string.Format("Environment_{0}_BGM", environmentName));
            SoundMgr.Instance.LoadSoundPack(string.Format("Environment_{0}_SFX", environmentName));
            SoundMgr.Instance.LoadSoundPack(string.Format("Environment_{0}_SFX_1", environmentName));
            if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.MUSIC_LEVEL) > 0)
            {
                SoundMgr.Instance.LoadSoundPack(string.Format("Environment_{0}_Ambiance", environmentName));
            }
            
            // The player pack is keyed by character and environment. For example, a character "A"
            // in environment "B" uses "Player_A_B".
            if (player != null)
            {
                SoundMgr.Instance.LoadSoundPack(string.Format("Player_{0}_{1}", player.GetName(), environmentName));
            }

            // unload
            if (!string.IsNullOrEmpty(curEnvironmentName))
            {
                SoundMgr.Instance.UnloadSoundPack(string.Format("Environment_{0}_BGM",   curEnvironmentName));
                SoundMgr.Instance.UnloadSoundPack(string.Format("Environment_{0}_SFX",   curEnvironmentName));
                SoundMgr.Instance.UnloadSoundPack(string.Format("Environment_{0}_SFX_1", curEnvironmentName));
                if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.MUSIC_LEVEL) > 0)
                {
                    SoundMgr.Instance.UnloadSoundPack(string.Format("Environment_{0}_Ambiance", curEnvironmentName));
                }
                if (player != null)
                {
                    SoundMgr.Instance.UnloadSoundPack(string.Format("Player_{0}_{1}", player.GetName(), curEnvironmentName));
                }
            }
            
            // set new environment
            curEnvironmentName = environmentName;
            SoundMgr.Instance.SetBackgroundMusicPack(environmentName);   

            Singleton<RunRecord>.Instance.RecordEnvironment(environmentName);
        }
    }

    #endregion
    
    /// <summary>
    /// Begins a run. On the first call it loads the shared sound packs. It spawns the menu
    /// character if the menu controller still holds one, and otherwise the remembered or a random
    /// character. It pushes that character as the first life, removes it from the candidate list
    /// and preloads a random next character for the first rescue.
    /// </summary>
    public void StartRun()
    {
        if (isFirstRun)
        {
            isFirstRun = false;

            // load sound effects
            SoundMgr.Instance.LoadSoundPack("Environment_SFX");
            SoundMgr.Instance.LoadSoundPack("Environment_SFX2");
            SoundMgr.Instance.LoadSoundPack("Environment_SFX3");
            SoundMgr.Instance.LoadSoundPack("Rescue_SFX");
            
            SoundMgr.Instance.LoadSoundPack("Enemy_Alien");
            SoundMgr.Instance.LoadSoundPack("Enemy_PirateMinion");
            SoundMgr.Instance.LoadSoundPack("Enemy_MegaProbe");
            SoundMgr.Instance.LoadSoundPack("Enemy_MiniMonster");
            
            SoundMgr.Instance.LoadSoundPack("Firework_SFX");
        }
        
        facebookFriendTargetReceiver.SetActive(false);

        bestDist = Singleton<RunRecord>.Instance.Get(RecordElement.DISTANCE_BEST);

        string nextPlayer = curPlayerName;
        // The menu character is kept: only its PlayerMenuController component is destroyed, and
        // the same GameObject becomes the player. Its GameObject name is the character name.
        if (playerMenuController != null)
        {
            GameObject player_gameObject = playerMenuController.gameObject;
            Destroy(playerMenuController);
            playerMenuController = null;

            nextPlayer = player_gameObject.name;
            
            SpawnPlayer(player_gameObject, playerStartPosition);
        }
        else
        {
            if (string.IsNullOrEmpty(nextPlayer))
            {
                nextPlayer = GetNextPlayerName();
            }

            SpawnPlayer(nextPlayer, playerStartPosition);
        }
        
        curPlayerName = nextPlayer;
        playerNameStack.Push(curPlayerName);
        playerNameList.Remove(curPlayerName);
        startPlayerName = curPlayerName;

        // pre-load next player
        string next = GetNextPlayerName();
        if (!string.IsNullOrEmpty(next))
        {
            nextPlayerGameObject = ObjectSpawner.Instance.SpawnPlayerGameObject(next, null);
            nextPlayerGameObject.SetActive(false);
            rescueEffect.LoadData(next);
        }
        else
        {
            nextPlayerGameObject = null;
        }
           
        Resources.UnloadUnusedAssets();

        SoundMgr.Instance.LoadSoundPack(string.Format("Player_{0}_Angry", curPlayerName));

        UIManager.Instance.StartRun(curPlayerName);
    }

    /// <summary>
    /// Shows the named character on the menu. Asking for the character already shown does nothing.
    /// Switching destroys the old object and clears every character's spawner definitions before
    /// spawning the new one.
    /// </summary>
    public void CreatePlayerMenuController(string name)
    {
        if (playerMenuController != null)
        {
            if (playerMenuController.gameObject.name.Equals(name))
            {
                // do nothing
                return;
            }
            else
            {
                Destroy(playerMenuController.gameObject);
                playerMenuController = null;
                ClearAllPlayerDefs();
            }
        }

        GameObject go = ObjectSpawner.Instance.SpawnPlayerGameObject(name, null);
        go.transform.localPosition = playerStartPosition;
        playerMenuController = go.AddComponent<PlayerMenuController>();
    }


    public PlayerMenuController GetPlayerMenuController()
    {
        return playerMenuController;
    }


    /// <summary>
    /// Only sets needRestart. Update starts Restart_Coroutine once transitions, sequences and
    /// fireworks are over. With selectPlayer the character name is cleared, so the restart ends in
    /// the main menu, and otherwise the run restarts with the character that began it.
    /// </summary>
    public void RestartGame(bool selectPlayer = false)
    {
        needRestart = true;

        if (selectPlayer)
        {
            curPlayerName = null;
        }
        else
        {
            curPlayerName = startPlayerName;
        }
        UIManager.Instance.SetAllowScreenSleep(false);
    }

    public Transform GetEnvironmentNode()
    {
        return environmentNode;
    }

    public string GetEnvironmentName()
    {
        return curEnvironmentName;
    }
    

    #region Pause
    /// <summary>
    /// Applied from Update, not from Pause. It saves the current time scale, freezes time and has
    /// the camera hold a still image.
    /// </summary>
    private void Pause_Internal()
    {
        lastTimeScale = Time.timeScale;

        Time.timeScale = 0.0f;
        gameCamera.StartFakeScreenMode();
    }

    /// <summary>
    /// Clears gestures made while paused so they do not act after resuming, then restores the saved
    /// time scale.
    /// </summary>
    private void Unpause_Internal()
    {
        inputManager.ResetGestures();

        Time.timeScale = lastTimeScale;
        gameCamera.EndFakeScreenMode();
    }

    /// <summary>
    /// Nested pauses are counted, and only the first one asks Update for a real pause. If an
    /// unpause is still waiting, the two cancel out and nothing is applied. For example, Unpause
    /// followed by Pause within one frame leaves pauseAction at -1 and the game paused as before.
    /// </summary>
    public void Pause()
    {
        lock (pauseLock)
        {
            pauseCount++;

            if (pauseCount == 1)
            {
                if (pauseAction == 1)
                {
                    pauseAction = -1;
                }
                else
                {
                    pauseAction = 0;
                }
            }
        }
    }

    /// <summary>
    /// Extra calls at a count of zero are ignored. The last matching call asks for an unpause, or
    /// cancels a pause that has not been applied yet.
    /// </summary>
    public void Unpause()
    {
        lock (pauseLock)
        {
            if (pauseCount == 0)
            {
                return;
            }

            pauseCount--;

            if (pauseCount == 0)
            {
                if (pauseAction == 0)
                {
                    pauseAction = -1;
                }
                else
                {
                    pauseAction = 1;
                }
            }
        }
    }

    #endregion

    #region user action

    /// <summary>
    /// Shifts x by the section spawner's current offset before storing. Dictionary.Add throws on a
    /// key that is already present, so callers must use ClearMarkers or new keys.
    /// </summary>
    public void AddMarker(string key, Vector2 value)
    {
        value.x += SectionSpawner.Instance.GetOffsetX();
        
        markers.Add(key, value);
    }

    /// <summary>
    /// Throws KeyNotFoundException for a key that was never added.
    /// </summary>
    public Vector2 GetMarker(string key)
    {
        return markers[key];
    }

    public void ClearMarkers()
    {
        markers.Clear();
    }

    private KeyType keyMask = KeyType.NONE;

    /// <summary>
    /// Locks accumulate as bits. For example, LockKeyMasks(JUMP | DASH) followed by
    /// UnlockKeyMasks(JUMP) leaves only DASH locked.
    /// </summary>
    public void LockKeyMasks(KeyType val)
    {
        keyMask |= val;
    }

    public void UnlockKeyMasks(KeyType val)
    {
        keyMask &= ~val;
    }

    #endregion
    #region Query internal state

    /// <summary>
    /// Becomes true as soon as Pause is called, even though time is frozen only on the next Update.
    /// </summary>
    public bool IsPause()
    {
        return pauseCount > 0;
    }
    
    #endregion

    #region Player

    /// <summary>
    /// While not waiting for recovery, it feeds the distance from the start to the speed controller
    /// and applies its speed. The distance is left unchanged while the player reincarnates. After a
    /// death, UpdatePlayer sets the waiting flag. Once reincarnation ends, speed recovery starts
    /// from the player's current x and normal updates resume on the next frame.
    /// </summary>
    private void UpdatePlayerSpeed(float dt)
    {
        if (player == null)
        {
            return;
        }
        
        if (!isWaitingForPlayerSpeedRecovery)
        {
            if (!player.IsReincarnating())
            {
                float curDist = player.GetPosition().x - playerStartPosition.x;
                playerSpeedController.SetCurDist(curDist);
            }

            player.SetTargetSpeed(playerSpeedController.GetSpeed());
        }
        else
        {
            if (!player.IsReincarnating())
            {
                isWaitingForPlayerSpeedRecovery = false;

                float startX = player.GetPosition().x;
                playerSpeedController.StartSpeedRecovery(startX);
            }
        }
    }
    
    public bool CanRevive()
    {
        return reviveNumber < MAX_REVIVE_PER_RUN;
    }

    public int GetReviveNumber()
    {
        return reviveNumber;
    }

    /// <summary>
    /// Called with the player's answer to the revive menu. Step 2 of UpdatePlayer consumes it and
    /// resets it to -1.
    /// </summary>
    public void SetRevivable(bool value)
    {
        revivableStatus = value ? 1 : 0;
    }

    public string GetPlayerName()
    {
        return curPlayerName;
    }

    public GameObject GetNextPlayerGameObject()
    {
        return nextPlayerGameObject;
    }

    #endregion

    #region PlayerName

    /// <summary>
    /// Random pick among the remaining candidates, or an empty string when none remain.
    /// </summary>
    private string GetNextPlayerName()
    {
        if (playerNameList.Count > 0)
        {
            return GameUtility.GetRandomCharacter(playerNameList);
        }

        return string.Empty;
    }

    #endregion

    #region EnvironmentName
    /// <summary>
    /// Each call advances environmentRunCount. Count 0 picks index 0 or 1, count 1 picks index 2 or
    /// 3, and count 2 always returns "MothershipBBB". Later counts pick any index. A pick equal to
    /// the current environment moves to the other index in its pair, or to the next index in the
    /// full list, wrapping at the end. For example, with five names, a clash at index 4 moves to
    /// index 0. The first two cases need at least four entries.
    /// </summary>
    public string GetNextEnvironmentName()
    {
        environmentRunCount++;

        switch (environmentRunCount)
        {
            case 0:
            {
                int idx = Random.Range(0, 2);
                string next = environmentNameList[idx];
                if (next.Equals(curEnvironmentName))
                {
                    next = environmentNameList[(idx + 1) % 2];
                }

                return next;
            }

            case 1:
            {
                int idx = Random.Range(0, 2);
                string next = environmentNameList[idx + 2];
                if (next.Equals(curEnvironmentName))
                {
                    next = environmentNameList[(idx + 1) % 2 + 2];
                }

                return next;
            }

            case UNLOCKED_MOTHERSHIP_RUN_COUNT:
                return "MothershipBBB";
        }
        
        
        int index = Random.Range(0, environmentNameList.Length);
        string result = environmentNameList[index];
        if (result.Equals(curEnvironmentName))
        {
            result = environmentNameList[(index + 1) % environmentNameList.Length];
        }

        return result;
    }

    #endregion
    #region AirStrike
    /// <summary>
    /// The first call starts a 3.5-second strike with 3 or 4 bombs in the first volley, shakes the
    /// camera into its air strike state, loads the sounds and vibrates. A call during a strike only
    /// resets the timer to 3.5 seconds. Both paths show the booster icon with the current timer.
    /// </summary>
    public void StartAirStrike(Vector3 startPosition)
    {
        if (!isInAirStrike)
        {
            isInAirStrike = true;
            airStrikeTimer = AIR_STRIKE_TIME;
            airStrikeWaitTimer = 0.0f;
            airStrikeBombCount = Random.Range(3, 5);

            gameCamera.SetState(CameraState.AirStrike);
            SoundMgr.Instance.LoadSoundPack("Airstrike_SFX");

            VibrateDevice();
        }
        else
        {
            airStrikeTimer = AIR_STRIKE_TIME;
        }
        
        UIManager.Instance.AddBooster(UI_BOOSTER_TYPE.AIRSTRIKE, airStrikeTimer, BoosterItem.APPEAR_TYPE.FLY_FROM_GROUND, startPosition);
    }
    
    //AIR_STRIKE
    public void UpdateAirStrike(float dt)
    {
        airStrikeTimer -= dt;
        if (airStrikeTimer <= 0.0f)
        {
            if (lastAirStrikeBomb == null || !lastAirStrikeBomb.IsFallingSoundPlaying())
            {
                isInAirStrike = false;
                SoundMgr.Instance.UnloadSoundPack("Airstrike_SFX");
                return;
            }
        }
        
        airStrikeWaitTimer -= dt;
        if (airStrikeWaitTimer <= 0.0f)
        {
            float bombRot = Random.Range(Game.OBJECT_UNSPAWN_OFFSET, Game.SECTION_LENGTH);
            Vector2 bombDirection = new Vector2(Mathf.Sin(bombRot * Mathf.Deg2Rad), -Mathf.Cos(bombRot * Mathf.Deg2Rad));
            Vector2 initialPosition = player.GetPosition() + new Vector2(-2.0f, 15.0f);

            initialPosition += new Vector2(2.0f, 3.0f) * Random.Range(4, 9);

            AirStrikeBomb bomb = ObjectSpawner.Instance.SpawnLevelObject("AirStrikeBomb", initialPosition, bombRot, Vector2.one) as AirStrikeBomb;
            lastAirStrikeBomb = bomb;
            bomb.SetDirection(bombDirection);

            // A volley releases one bomb more than the count. With a count of 3, bombs drop as it
            // falls 3→2, 2→1 and 1→0, 0.05 to 0.2 seconds apart. The fourth bomb refills the count
            // to 3 or 4 and sets a pause of 0.9 to 1.1 seconds.
            if (airStrikeBombCount > 0)
            {
                airStrikeBombCount--;
                airStrikeWaitTimer = Random.Range(0.05f, Game.FIREWORK_MIN_WAIT_TIME);
            }
            else
            {
                airStrikeBombCount = Random.Range(3, 5);
                airStrikeWaitTimer = Random.Range(Game.FIREWORK_MAX_SCREEN_RATIO, 1.1f);
            }
        }
    }

    public bool IsInAirStrike()
    {
        return isInAirStrike;
    }
    #endregion

    public void NotifyBarrelKill()
    {
    }

    /// <summary>
    /// Records the kill, counted as a dash kill while the player dashes. It maps the enemy name
    /// through the spawner's inverse map and drops that enemy's reward at the kill position.
    /// </summary>
    public void NotifyEnemyKill(Vector2 position, string name)
    {
        if ((player != null) && player.IsDashing())
        {
            Singleton<RunRecord>.Instance.RecordEnemyKill(RecordElement.ENEMY_KILL_BY_DASH);
        }
        else
        {
            Singleton<RunRecord>.Instance.RecordEnemyKill();
        }
        name = ObjectSpawner.Instance.GetInvMapName(name);
        SpawnReward(position, name);
    }

    public void NotifyCollectPowerUp()
    {
        if (player != null)
        {
            player.SetSurprised();
        }
    }

    public void NotifyAchievementComplete()
    {
        if (player != null)
        {
            player.SetSurprised();
        }
    }

    public void NotifyFinishMission()
    {
        if (player != null)
        {
            player.SetLaugh();
        }
    }
    #region SpawnReward

    /// <summary>
    /// Uses the selected override list when its enemy name matches, or else the enemy's normal
    /// reward list. It returns without spawning anything when neither exists. A generic PowerUp
    /// entry becomes a random power-up type. Drops of the "UFOPatrolEnemy" fly straight to the
    /// player at 20 units per second instead of bursting.
    /// </summary>
    private void SpawnReward(Vector2 position, string name)
    {
        List<RewardResult> rewards = null;

        OverrideRewardData overrideRewardData;
        if (!string.IsNullOrEmpty(overrideRewardName) && overrideRewardCollection.TryGetValue(overrideRewardName, out overrideRewardData))
        {
            if (name.Equals(overrideRewardData.name))
            {
                rewards = overrideRewardData.rewardList;
            }
        }
        
        if (rewards == null)
        {
            rewards = GameUtility.GetEnemyReward(name);
            if (rewards == null)
            {
                return;
            }
        }

        int count = rewards.Count;
        bool shouldMagneted = name.Equals("UFOPatrolEnemy");

        for (int i = 0; i < count; ++i)
        {
            RewardResult reward = rewards[i];
            if (reward.Type == MedalType.PowerUp)
            {
                reward.Type = GameUtility.GetRandomPowerUpType();
            }

            switch (reward.Type)
            {
                case MedalType.Medal:
                {
                    float gravity = GetGravity();

                    // Each extra medal bursts faster so they spread out, at a speed of
                    // sqrt(gravity × (i+1) × 0.5) on both axes. With gravity 40 that is about
                    // 4.47, 6.32 and 7.75 for the first three.
                    for (int medalCount = 0; medalCount < reward.Amount; ++medalCount)
                    {
                        Medal medal = ObjectSpawner.Instance.SpawnLevelObject("Energy", position) as Medal;

                        if (medal != null)
                        {
                            if (shouldMagneted)
                            {
                                medal.SetLockToPlayer(MAGNET_MEDAL_LOCK_SPEED);
                            }
                            else
                            {
                                medal.SetBurst(
                                    Vector2.one * Mathf.Sqrt(gravity * 1.0f * (medalCount + 1) * 0.5f));
                            }
                        }
                    }
                }
                break;

                case MedalType.BigMedal:
                {
                    // Random.Range over ints excludes the upper bound, so this is 1 or 2. It only
                    // moves the row's start. The number spawned is reward.Amount. For example,
                    // with 2 and an Amount of 3, the x offsets are -0.5, 0.5 and 1.5.
                    int bigMedalCount = Random.Range(1, 3);
                    const float BIG_MEDAL_GROUND_WIDTH = 1.0f;
                    float bigMedalGroundStart = BIG_MEDAL_GROUND_WIDTH * (bigMedalCount - 1);

                    for (int medalCount = 0; medalCount < reward.Amount; ++medalCount)
                    {
                        Medal medal = ObjectSpawner.Instance.SpawnLevelObject("BigEnergy", 
                            position + Vector2.right * (-bigMedalGroundStart * 0.5f + medalCount * BIG_MEDAL_GROUND_WIDTH)) as Medal;

                        if (medal != null)
                        {
                            if (shouldMagneted)
                            {
                                medal.SetLockToPlayer(MAGNET_MEDAL_LOCK_SPEED);
                            }
                            else
                            {
                                medal.SetBurst(Vector2.zero);
                            }
                        }
                    }
                }
                break;

                case MedalType.PowerUp_AirStrike:
                {
                    PowerUp airstrikeCaller = ObjectSpawner.Instance.SpawnLevelObject("AirStrikeCaller", position + Vector2.right * 2.5f) as PowerUp;
                    if (airstrikeCaller != null)
                    {
                        if (shouldMagneted)
                        {
                            airstrikeCaller.SetLockToPlayer(MAGNET_MEDAL_LOCK_SPEED);
                        }
                    }
                }
                break;

                case MedalType.PowerUp_Frenzy:
                {
                    PowerUp frenzyBooster = ObjectSpawner.Instance.SpawnLevelObject("FrenzyBooster", position + Vector2.right * 2.5f) as PowerUp;
                    if (frenzyBooster != null)
                    {
                        if (shouldMagneted)
                        {
                            frenzyBooster.SetLockToPlayer(MAGNET_MEDAL_LOCK_SPEED);
                        }
                    }
                }
                break;

                case MedalType.MegaMedal:
                {
                    Debug.LogWarning("We don't have mega medal yet.");
                }
                break;

                default:
                    Debug.Log("Medal type is not supported : " + reward.Type);
                    break;
            }
        }
    }

    #endregion
    #region SpawnPlayer
    /// <summary>
    /// Both overloads record the name, let the spawner build the Player and then attach the camera
    /// and speed controller. The GameObject overload detaches the object from its parent and reuses
    /// it.
    /// </summary>
    private void SpawnPlayer(string name, Vector2 position)
    {
        curPlayerName = name;
        player = ObjectSpawner.Instance.SpawnPlayer(curPlayerName, position);
        PostSpawnPlayer();
    }

    private void SpawnPlayer(GameObject gameObject, Vector2 position)
    {
        curPlayerName = gameObject.name;
        gameObject.transform.SetParent(null);
        player = ObjectSpawner.Instance.SpawnPlayer(curPlayerName, gameObject, position);
        PostSpawnPlayer();
    }

    public void SetPlayerSpeedOffset(float offset)
    {
        playerSpeedController.SetSpeedOffset(offset);
    }

    public void SetMotobot(Motobot motobot)
    {
        if (player != null)
        {
            player.SetMotobot(motobot);
        }
    }

    /// <summary>
    /// Assumes a player exists. It runs a 3-second rocket dash with its booster icon and forces the
    /// next section to "BR_01_RocketPush01".
    /// </summary>
    public void StartMotobotDash()
    {
        player.SetLaugh();
        UIManager.Instance.AddBooster(UI_BOOSTER_TYPE.HELI, ROCKET_BOOST_TIME, BoosterItem.APPEAR_TYPE.FLY_FROM_LEFT);
        player.StartMotobotDash(ROCKET_BOOST_TIME);
        SectionSpawner.Instance.SetOverrideSection("BR_01_RocketPush01", 1);
    }

    /// <summary>
    /// Sets the new character's own target speed as the speed controller's base, and clears any
    /// pending speed recovery.
    /// </summary>
    private void PostSpawnPlayer()
    {
        if (player == null)
        {
            return;
        }

        isWaitingForPlayerSpeedRecovery = false;
        playerSpeedController.SetBaseSpeed(player.GetTargetSpeed());

        gameCamera.SetFollowTarget(player);
        gameCamera.SetState(CameraState.Normal);
    }

    /// <summary>
    /// Also clears curPlayerName. Callers that need the name, such as Restart_Coroutine, read it
    /// before calling this.
    /// </summary>
    public void UnspawnPlayer()
    {
        if (player != null)
        {            
            curPlayerName = string.Empty; // reset player name

            player.Unspawn();
            gameCamera.UnsetFollowTarget();

            player = null;
        }
    }

    /// <summary>
    /// Replaces the current Player with one built from gameObject and copies the old player's data
    /// across. The new player gets 3 seconds of invincibility and an angry face. A dead switch
    /// first disables reincarnation and kills the old player, then hands it to the spawner as a
    /// level object. Otherwise the old player is simply unspawned.
    /// </summary>
    public void SwitchPlayerObject(GameObject gameObject, Vector2 position, bool isDeadSwitch = false)
    {
        Player oldPlayer = player;

        if (isDeadSwitch)
        {
            oldPlayer.SetEnableReincarnate(false);
            oldPlayer.Die();
        }

        oldPlayer.ClearEffect();

        SpawnPlayer(gameObject, position);

        player.CopyData(oldPlayer);
        player.StartInvincible(3.0f);
        player.SetAngry();

        if (isDeadSwitch)
        {
            ObjectSpawner.Instance.ManageLevelObject(oldPlayer);
        }
        else
        {
            oldPlayer.Unspawn();
        }
    }

    #endregion

    #region player kill

    /// <summary>
    /// Returns false when there is no player or a transition is running, and the death is then
    /// ignored. With one life left the player dies for real and the revive flow in UpdatePlayer
    /// takes over. With more lives the current character is dropped and the previous one takes its
    /// place.
    /// </summary>
    public bool KillPlayer()
    {
        if (player == null)
        {
            return false;
        }
        
        if (isInPlayerTransition || isInEnvTransition)
        {
            return false;
        }

        if (playerNameStack.Count == 1)
        {
            player.Die();
            player.PlaySoundDie();
            return true;
        }
        
        StartCoroutine(PopPlayer_Coroutine());

        return true;
    }

    /// <summary>
    /// Stops time and removes the top character with its angry sound pack. It spawns the character
    /// below it, inactive, at the player's position, shows it at the end of the frame and swaps it
    /// in. The swap is a dead switch only when effects are enabled. When no copy of the returning
    /// name remains in the candidate list, its spawner definitions are cleared. Time resumes after
    /// a garbage collection and an asset unload.
    /// </summary>
    private IEnumerator PopPlayer_Coroutine()
    {
        isInPlayerTransition = true;
        
        SetTimeScale(0.0f);

        string oldPlayerName = playerNameStack.Pop();
        SoundMgr.Instance.UnloadSoundPack(string.Format("Player_{0}_Angry", oldPlayerName));

        string playerName = playerNameStack.Peek();
        GameObject go = ObjectSpawner.Instance.SpawnPlayerGameObject(playerName, null);
        go.SetActive(false);
        go.transform.localPosition = player.GetPosition();

        // Activation waits until the end of the frame.
        yield return new WaitForEndOfFrame();
        go.SetActive(true);

        SwitchPlayerObject(go, player.GetPosition(), 
            GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0);

        SoundMgr.Instance.PlaySFX_Character(SoundDefine.CHARACTER.REVIVE, playerName);

        playerNameList.Remove(playerName);

        if (!playerNameList.Contains(playerName))
        {
            ObjectSpawner.Instance.ClearObjectDef(playerName);
            ObjectSpawner.Instance.ClearPrefabDef(playerName);
        }

        yield return null;

        System.GC.Collect();
        yield return Resources.UnloadUnusedAssets();

        SetTimeScale(1.0f);
        isInPlayerTransition = false;
    }

    #endregion

    #region player push

    public void PushPlayer(GameObject gameObject, Vector2 position)
    {
        if (isInPlayerTransition || isInEnvTransition)
        {
            Destroy(gameObject);
            return;
        }

        Singleton<RunRecord>.Instance.Add(RecordElement.RESCUE_CHARACTER, 1);
        
        string playerName = gameObject.name;
        
        StartCoroutine(PushPlayer_Coroutine(playerName, gameObject, position));
    }

    public bool IsChangingPlayer()
    {
        return isInPlayerTransition;
    }

    /// <summary>
    /// Rescue animation that uses unscaled time because the time scale drops to 0.1 and then 0. The
    /// rescued object flies to the player at 20 units per second, and the camera follow offset
    /// shrinks over the last unit of distance. A player who dies before the friend arrives is not
    /// rescued: the friend goes back to wait for a later cage and the death runs its course.
    /// </summary>
    private IEnumerator PushPlayer_Coroutine(string playerName, GameObject gameObject, Vector2 position)
    {
        isInPlayerTransition = true;

        SoundMgr.Instance.LoadSoundPack(string.Format("Player_{0}_Angry", playerName));
        player.SetLockAttack(true);

        // The rescue banner is anchored low when the friend is below the camera centre, and high
        // otherwise.
        if (position.y < gameCamera.GetPosition().y)
        {
            rescueEffect.SetAnchor(RescueEffect.Anchor.LEFT_DOWN);
        }
        else
        {
            rescueEffect.SetAnchor(RescueEffect.Anchor.LEFT_UP);
        }

        yield return new WaitForEndOfFrame();

        Vector2 followOffset = gameCamera.GetFollowTargetOffset();

        while (true)
        {
            if (!player.IsAlive() || player.IsReincarnating())
            {
                SoundMgr.Instance.UnloadSoundPack(string.Format("Player_{0}_Angry", playerName));
                player.SetLockAttack(false);
                gameCamera.SetFollowTargetOffset(followOffset);
                gameObject.SetActive(false);
                isInPlayerTransition = false;
                yield break;
            }

            float distance = Vector2.Distance(position, player.GetDisplayPosition());
            // The friend closes in on the player at 20 units per unscaled second. For example, 5
            // units away with a 0.05 s frame leaves 4 units. The camera offset scales with the
            // remaining distance once it drops below 1, so at 0.5 units it is half.
            distance -= Time.unscaledDeltaTime * MAGNET_MEDAL_LOCK_SPEED;
            if (distance <= 0.0f)
            {
                break;
            }

            Vector2 dir = (position - player.GetDisplayPosition()).normalized;
            position = player.GetDisplayPosition() + dir * distance;

            Vector2 camOffset = position;
            Vector2 newPos = gameObject.transform.localPosition;
            newPos.x = camOffset.x;
            newPos.y = camOffset.y;
            gameObject.transform.localPosition = newPos;

            gameCamera.SetFollowTargetOffset(Mathf.Min(distance / 1.0f, 1.0f) * followOffset);

            yield return new WaitForEndOfFrame();
        }

        gameCamera.SetFollowTargetOffset(Vector2.zero);
        position = player.GetDisplayPosition();
        Vector2 camOffset2 = position;
        Vector2 newPos2 = gameObject.transform.localPosition;
        newPos2.x = camOffset2.x;
        newPos2.y = camOffset2.y;
        gameObject.transform.localPosition = newPos2;

        // Slows the world to 0.1 while the camera runs 10× faster, so the camera moves at normal
        // speed during the banner.
        SetTimeScale(0.1f);

        gameCamera.SetTimeScale(10.0f);
        rescueEffect.Show();

        SoundMgr.Instance.PlaySFX_CharacterShared(SoundDefine.CHARACTER_SHARED.MC_RESCUE);
        player.SetColorMix(0.15f, 0);

        if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0)
        {
            GameObject transformFX = ObjectSpawner.Instance.SpawnGameObject("Transform_FX", null);
            transformFX.transform.SetParent(gameObject.transform);
            transformFX.transform.localPosition = player.GetCenterOffset();
        }

        while (rescueEffect.IsShowing())
        {
            position = player.GetDisplayPosition();
            Vector2 camOffset3 = position;
            Vector2 newPos3 = gameObject.transform.localPosition;
            newPos3.x = camOffset3.x;
            newPos3.y = camOffset3.y;
            gameObject.transform.localPosition = newPos3;
            yield return null;
        }

        // Time stops for the swap so nothing moves while objects are replaced and memory is freed.
        SetTimeScale(0);

        SwitchPlayerObject(gameObject, player.GetPosition());
        player.GetRescued();
        playerNameStack.Push(playerName);
        playerNameList.Remove(playerName);

        // Only a rescue of the preloaded character needs a replacement preload. If no candidates
        // remain, the banner's data is unloaded too.
        if (gameObject == nextPlayerGameObject)
        {
            string next = GetNextPlayerName();
            if (!string.IsNullOrEmpty(next))
            {
                nextPlayerGameObject = ObjectSpawner.Instance.SpawnPlayerGameObject(next, null);
                nextPlayerGameObject.SetActive(false);
                rescueEffect.LoadData(next);
            }
            else
            {
                nextPlayerGameObject = null;
                rescueEffect.UnloadData();
            }
        }

        System.GC.Collect();

        yield return null;
        yield return Resources.UnloadUnusedAssets();

        SetTimeScale(0.1f);

        player.SetColorMix(0.15f, 1);

        GameObject flashFX = ObjectSpawner.Instance.SpawnGameObject("Flash", null);
        Vector2 effectPosition = player.GetCenterPosition();
        flashFX.transform.localPosition = effectPosition;

        SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.RESCUE_LIGHT);

        gameCamera.SetFollowTargetOffset(Vector2.zero);

        SoundMgr.Instance.PlaySFX_Character(SoundDefine.CHARACTER.REVIVE, playerName);

        // Brings the camera offset back over 0.25 unscaled seconds. For example, with 0.1 s left
        // the offset is 0.6 of its original value.
        float waitTime = 0.25f;
        while (waitTime > 0.0f)
        {
            gameCamera.SetFollowTargetOffset(followOffset * (1.0f - waitTime / 0.25f));
            waitTime -= Time.unscaledDeltaTime;
            yield return new WaitForEndOfFrame();
        }

        gameCamera.SetState(CameraState.Normal);

        SetTimeScale(1.0f);

        gameCamera.SetTimeScale(1.0f);

        isInPlayerTransition = false;
    }

    #endregion

    /// <summary>
    /// Clears object and prefab definitions for every character from the shop list, not just the
    /// ones spawned.
    /// </summary>
    private void ClearAllPlayerDefs()
    {
        int count = playerOriginalNameList.Count;
        for (int i = 0; i < count; ++i)
        {
            string name = playerOriginalNameList[i];
            ObjectSpawner.Instance.ClearObjectDef(name);
            ObjectSpawner.Instance.ClearPrefabDef(name);
        }
    }

    public float GetRunDistance()
    {
        return runDist;
    }

    public float GetNormalRunDistance()
    {
        return normalDist;
    }

    public float GetRunTime()
    {
        return runTime;
    }

    public float GetTotalRunTime()
    {
        return totalRunTime;
    }

    /// <summary>
    /// False during a pending or running restart, with no player, or while paused. A pause counts
    /// as soon as it is requested.
    /// </summary>
    public bool IsPlaying()
    {
        if (needRestart || isRestarting)
        {
            return false;
        }

        if (player == null)
        {
            return false;
        }

        if (IsPause())
        {
            return false;
        }

        return true;
    }

    public bool HasPlayer()
    {
        return player != null;
    }

    #region Player interface

    public void SetPlayerSupriseInGame()
    {
        if (player == null)
        {
            return;
        }
        player.SetSurprised();
        gameCamera.SetState(CameraState.Suprise);
    }    

    public Vector2 GetPlayerPosition()
    {
        if (player == null)
        {
            return Vector2.zero;
        }
        return player.GetPosition();
    }

    public Vector3 GetPlayerDisplayPosition()
    {
        if (player == null)
        {
            return Vector2.zero;
        }
        return player.GetDisplayPosition();
    }

    public Vector2 GetPlayerVelocity()
    {
        if (player == null)
        {
            return Vector2.zero;
        }
        return player.GetVelocity();
    }

    public float GetPlayerTargetSpeed()
    {
        if (player == null)
        {
            return 0;
        }
        return player.GetTargetSpeed();
    }

    public string GetPlayerStateName()
    {
        if (player == null)
        {
            return string.Empty;
        }
        return player.GetStateName();
    }

    public Vector2 GetPlayerCenterPosition()
    {
        if (player == null)
        {
            return Vector2.zero;
        }
        return player.GetCenterPosition();
    }

    public Vector2 GetPlayerCenterOffset()
    {
        if (player == null)
        {
            return Vector2.zero;
        }
        return player.GetCenterOffset();
    }

    public float GetPlayerHeight()
    {
        if (player == null)
        {
            return 0f;
        }
        return player.GetHeight();
    }

    public float GetPlayerWidth()
    {
        if (player == null)
        {
            return 0f;
        }
        return player.GetWidth();
    }

    public Transform GetPlayerTransform()
    {
        if (player == null)
        {
            return null;
        }
        return player.GetTransform();
    }

    public bool IsPlayerAlive()
    {
        if (player == null)
        {
            return false;
        }
        return player.IsAlive();
    }

    public bool IsPlayerInvincible()
    {
        if (player == null)
        {
            return false;
        }
        return player.IsInvincible();
    }

    public bool IsPlayerPlaying()
    {
        if (player == null)
        {
            return false;
        }
        return player.IsPlaying();
    }

    public bool IsPlayerDashing()
    {
        if (player == null)
        {
            return false;
        }
        return player.IsDashing();
    }

    public bool IsPlayerRunning()
    {
        if (player == null)
        {
            return false;
        }
        return player.IsRunning();
    }

    public bool IsPlayerJumping()
    {
        if (player == null)
        {
            return false;
        }
        return player.IsJumping();
    }

    public float GetPlayerDashPercentage()
    {
        if (player == null)
        {
            return 0.0f;
        }
        return player.GetDashPercentage();
    }

    public Transform AddCameraLeftBoundArrow(string prefabName)
    {
        GameObject go = ObjectSpawner.Instance.SpawnGameObject(prefabName, null);
        Transform tr = go.transform;
        gameCamera.AttachToLeftBound(tr);
        tr.localPosition = Vector3.zero;
        return tr;
    }

    public Transform AddCameraRightBoundArrow(string prefabName)
    {
        GameObject go = ObjectSpawner.Instance.SpawnGameObject(prefabName, null);
        Transform tr = go.transform;
        gameCamera.AttachToRightBound(tr);
        tr.localPosition = Vector3.zero;
        return tr;
    }

    public void AttachToCamera(Transform transform)
    {
        gameCamera.Attach(transform);
    }

    #endregion

    #region user action

    public string GetStartPlayName()
    {
        return startPlayerName;
    }

    public void SetUserAction(string val)
    {
        actionName = val;
    }

    public string GetUserAction()
    {
        return actionName;
    }

    public void ResetUserAction()
    {
        actionName = string.Empty;
    }

    /// <summary>
    /// Assumes a player exists. It fills the dash to 100 and refreshes the HUD bar.
    /// </summary>
    public void SetFullDash()
    {
        player.SetDashValue(100.0f);
        UIManager.Instance.UpdateDashBar(player.GetDashPercentage());
    }

    public void SetOverrideRewardName(string name)
    {
        overrideRewardName = name;
    }
    #endregion

    public void SetTargetZoom(float zoom)
    {
        gameCamera.SetTargetZoom(zoom);
    }
    #region FriendTargetInfo
    public void ReceiveFriendTargetList()
    {
        facebookFriendTargetReceiver.ReceiveFriendTargetList();
    }

    #endregion

    #region Update

    /// <summary>
    /// Per-frame driver. It handles a pending quit, applies a queued pause or unpause and returns
    /// until the game has started. It reads input, starts a pending restart when nothing blocks it,
    /// and skips the rest while paused. Then it updates the player and tutorials, distance and
    /// score panels, steps physics, interpolates and updates everything else.
    /// </summary>
    void Update()
    {
        if (isQuitting == true)
            {
                Application.Quit();
                return;
            }

        // check pause action
        if (pauseAction != -1)
        {
            lock (pauseLock)
            {
                if (pauseAction == 0)
                {
                    pauseAction = -1;
                    Pause_Internal();
                }
                else if (pauseAction == 1)
                {
                    pauseAction = -1;
                    Unpause_Internal();
                }
            }
        }

        if (!hasStarted || isRestarting)
        {
            return;
        }

        inputManager.Run();
        facebookFriendTargetReceiver.Run();

        float dt = Time.deltaTime;
        // A long frame is counted as at most 0.1 s. For example, a 0.5 s hitch advances the run by
        // 0.1 s.
        dt = Mathf.Min(dt, 0.1f);
        
        actionName = string.Empty;

        // Restarting waits for environment and player transitions, any sequence and fireworks to
        // finish. These watch needRestart and end early.
        if (needRestart && !isInEnvTransition && !isInPlayerTransition && curSequenceType == SequenceType.NONE && !isShowingFirework)
        {
            needRestart = false;
            StartCoroutine(Restart_Coroutine());
            return;
        }


        if (IsPause())
        {
            return;
        }


        //update player
        UpdatePlayer(dt);

        //check tutorial
        CheckTutorialSequence();

        totalRunTime += dt;
        runTime += dt;

        if (curSequenceType == SequenceType.NONE)
        {
            tutorialWaitTime += dt;
        }

        //add facebook mission score
        FacebookFriendTargetInfo friendInfo = null;
        // During the main tutorial and the booster sequence, the best-score and friend panels stay
        // hidden.
        bool enableTargetScore = curSequenceType != SequenceType.TUTORIAL_START && curSequenceType != SequenceType.BOOSTER;
        if (player != null)
        {
            float oldDist = runDist;
            // The farthest x reached counts, so moving back never lowers it. normalDist grows by
            // the same step only while recording is on. For example, runDist going from 100 to 103
            // takes normalDist from 50 to 53.
            runDist = Mathf.Max(runDist, player.GetPosition().x - playerStartPosition.x);

            if (Game.EnableRecord)
            {
                float lastNormalDist = normalDist;
                normalDist += runDist - oldDist;


                // Fires once, on the frame normalDist first passes a positive best with effects
                // enabled. For example, with a best of 500, a move from 499.8 to 500.3 starts the
                // fireworks.
                if (bestDist > 0 && lastNormalDist <= bestDist && normalDist > bestDist && GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0)
                {
                    StartCoroutine(ShowFirework_Coroutine());
                }

                if (normalDist > 0 && enableTargetScore)
                {
                    friendInfo = facebookFriendTargetReceiver.GetFriendTargetInfo(normalDist);
                }
            }
        }

        if (friendInfo == null)
        {
            if (enableTargetScore)
            {
                if (normalDist < bestDist)
                {
                    UIManager.Instance.SetMyBestScorePanelActive(true);
                    // Shows the distance left to the personal best, rounded down. For example, a
                    // best of 500 and a current 420.7 shows 79.
                    UIManager.Instance.UpdateMyBestScorePanel(Mathf.FloorToInt(bestDist - normalDist));
                }
                else
                {
                    UIManager.Instance.SetMyBestScorePanelActive(false);
                }
            }
            else
            {
                UIManager.Instance.SetMyBestScorePanelActive(false);
            }

            UIManager.Instance.SetFriendTargetPanelActive(false);
        }
        else
        {
            UIManager.Instance.SetMyBestScorePanelActive(false);
            UIManager.Instance.SetFriendTargetPanelActive(true);
            UIManager.Instance.SetupFriendTargetPanelActive(friendInfo.avatar, Mathf.FloorToInt(friendInfo.score - normalDist));
        }        

        Singleton<RunRecord>.Instance.SetRunTime((int)totalRunTime);
        Singleton<RunRecord>.Instance.SetRunDistance((int)normalDist);

        Singleton<MiniMissionMgr>.Instance.Update();

        // Fixed-step catch-up. The world is stepped until its time passes totalRunTime, and
        // prevTime keeps the start of the last step.
        while (world.runTime < totalRunTime)
        {
            prevTime = world.runTime;
            Run();
        }

        float physicsTime = world.runTime;
        // Where the frame falls inside the last step. For example, if the last step ran from 1.00
        // to 1.02 and totalRunTime is 1.015, the ratio is 0.75 and objects are drawn three
        // quarters of the way through it.
        float ratio = (totalRunTime - prevTime) / (physicsTime - prevTime);

        SyncPosition(ratio);

        background.Run(dt);
        SectionSpawner.Instance.Run();
        ObjectSpawner.Instance.Run();

        if (player != null)
        {
            player.Update(dt);
        }

        LinkedList<LevelObject> list = ObjectSpawner.Instance.GetDynamicLevelObjectList();
        for (LinkedListNode<LevelObject> iter = list.First; iter != null; iter = iter.Next)
        {
            LevelObject levelObject = iter.Value;
            if (levelObject.IsEnabled())
            {
                levelObject.Update(dt);
            }
        }
    }

    /// <summary>
    /// Runs PostUpdate on the player and enabled dynamic objects, with the same start, restart and
    /// pause checks as Update.
    /// </summary>
    void LateUpdate()
    {
        if (!hasStarted || isRestarting)
        {
            return;
        }

        if (IsPause())
        {
            return;
        }

        if (player != null)
        {
            player.PostUpdate();
        }

        LinkedList<LevelObject> list = ObjectSpawner.Instance.GetDynamicLevelObjectList();
        for (LinkedListNode<LevelObject> iter = list.First; iter != null; iter = iter.Next)
        {
            LevelObject levelObject = iter.Value;
            if (levelObject.IsEnabled())
            {
                levelObject.PostUpdate();
            }
        }
    }

    /// <summary>
    /// Refreshes the dash bar, applies input and speed, and then advances the revive stages. Stage
    /// 0 is checked separately, so a death moves to stage 1 and is checked for a prompt in the same
    /// frame. The revive menu answer arrives through SetRevivable. A refusal, or a fourth death,
    /// leads to the results menu once the player has been captured. The player is then unspawned.
    /// </summary>
    private void UpdatePlayer(float dt)
    {
        if (player == null)
        {
            return;
        }
        
        UIManager.Instance.UpdateDashBar(player.GetDashPercentage());

        UpdatePlayerControl(dt);
        UpdatePlayerSpeed(dt);

        float playerPosX = player.GetPosition().x;
        if (playerPosX >= laughRunTargetX)
        {
            laughRunTargetX += LAUGH_RUN_LENGTH;
        }

        if (reviveStep == 0)
        {
            if (player.IsReincarnating())
            {
                isWaitingForPlayerSpeedRecovery = true;
                reviveStep = 1;
                revivableStatus = -1;
                player.SetRevivableStatus(-1);
            }
        }

        if (reviveStep == 1)
        {
            if (player.ShouldCheckRevive())
            {
                if (CanRevive())
                {
                    UIManager.Instance.PushMenu(MenuScene.MenuType.MENU_REVIVE);
                }
                else
                {
                    // No revive menu once three revives are used. This behaves as an immediate
                    // refusal.
                    revivableStatus = 0;
                }

                reviveStep = 2;
            }
        }
        else if (reviveStep == 2)
        {
            if (revivableStatus != -1)
            {
                player.SetRevivableStatus(revivableStatus);
                if (revivableStatus == 0)
                {
                    reviveStep = 4;
                }
                else
                {
                    reviveStep = 3;
                    reviveNumber++;
                }
                    
                revivableStatus = -1; 
            }
        }
        else if (reviveStep == 4)
        {
            if (player.HasBeenCaptured())
            {
                facebookFriendTargetReceiver.SetActive(true);
                //Call Reset Revive count
                GameSettingMgr.Instance.ResetReviveCount();

                UIManager.Instance.PushMenu(MenuScene.MenuType.MENU_RESULT);
                UIManager.Instance.ResetDashBar();
                UIManager.Instance.ShowPurchaseTopbar();

                UnspawnPlayer();

                reviveStep = 3;
            }
        }
        else if (reviveStep == 3)
        {
            if (!player.IsReincarnating())
            {
                reviveStep = 0;
            }
        }
    }

    /// <summary>
    /// Ignored when the player is missing or dead. During a dash lasting more than 0.2 s, an
    /// unlocked dash can be steered by dragging up or down, and in other cases it runs straight.
    /// Otherwise at most one action happens per frame, in priority order: a right swipe dashes, a
    /// down swipe drops and a tap jumps. Each is skipped when its key bit is locked.
    /// </summary>
    private void UpdatePlayerControl(float dt)
    {     
        if (player != null && player.IsAlive())
        {
            if (player.IsDashing())
            {
                if (player.GetDashTime() > Game.FIREWORK_MIN_WAIT_TIME)
                {
                    if ((keyMask & KeyType.DASH) == KeyType.NONE)
                    {
                        // rotate the dash with swipe up/down gesture
                        if (inputManager.IsDraggingUp())
                        {
                            player.SetDashDir(1);
                        }
                        else if (inputManager.IsDraggingDown())
                        {
                            player.SetDashDir(-1);
                        }
                        else
                        {
                            player.SetDashDir(0);
                        }
                    }
                    else
                    {
                        player.SetDashDir(0);
                    }                    
                }
                else
                {
                    player.SetDashDir(0); 
                }
            }
            else
            {
                if (player.CanActiveDash() && (keyMask & KeyType.DASH) == KeyType.NONE &&
                    inputManager.GetGestureStatus(GameInputManager.EGesture.SWIPE_RIGHT))
                {
                    SetUserAction("dash");
                    player.Dash();
                    return;
                }

                if ((keyMask & KeyType.DOWN) == KeyType.NONE &&
                    inputManager.GetGestureStatus(GameInputManager.EGesture.SWIPE_DOWN))
                {
                    SetUserAction("swipedown");
                    player.JumpDown();
                    return;
                }

                if ((keyMask & KeyType.JUMP) == KeyType.NONE &&
                    inputManager.GetGestureStatus(GameInputManager.EGesture.TAP))
                {
                    SetUserAction("jump");
                    player.Jump();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Launches 15 fireworks across 40% to 90% of the visible width at heights of 12 to 18. They
    /// are spaced 0.2 to 0.3 scaled seconds apart, and the show stops early on restart. The flag
    /// blocks a restart until the show ends.
    /// </summary>
    IEnumerator ShowFirework_Coroutine()
    {
        isShowingFirework = true;

        SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.FIREWORK, false);
        for (int i = 0; i < FIREWORK_COUNT; ++i)
        {
            GameObject firework = ObjectSpawner.Instance.SpawnGameObject("Firework", null);

            float screenRatio = Random.Range(FIREWORK_MIN_SCREEN_RATIO, FIREWORK_MAX_SCREEN_RATIO);
            firework.transform.localPosition = new Vector2(Mathf.Lerp(screenLeft, screenRight, screenRatio), Random.Range(FIREWORK_MIN_HEIGHT, FIREWORK_MAX_HEIGHT));
            yield return new WaitForSeconds(Random.Range(FIREWORK_MIN_WAIT_TIME, FIREWORK_MAX_WAIT_TIME));

            if (needRestart)
            {
                break;
            }
        }

        isShowingFirework = false;
    }

    /// <summary>
    /// Ignored without a player, during another transition or when the name is already current. A
    /// call with the same name as the current environment does nothing.
    /// </summary>
    public void ChangeEnvironment(Vector2 position, string name)
    {
        if (player == null)
        {
            return;
        }

        if (isInEnvTransition || isInPlayerTransition)
        {
            return;
        }

        if (curEnvironmentName.Equals(name))
        {
            return;
        }

        StartCoroutine(ChangeEnvironment_Coroutine(position, name));
    }

    public bool IsChangingEnvironment()
    {
        return isInEnvTransition;
    }

    /// <summary>
    /// Blocks the player at the portal's x and waits until the player's drawn position reaches it,
    /// easing the camera offset over the last 4 units. For example, 2 units away the offset is
    /// half. It then freezes time and swaps environment content behind either an overlay blit or a
    /// still image. After restoring time, camera state and sounds it frees memory and clears the
    /// transition flag.
    /// </summary>
    private IEnumerator ChangeEnvironment_Coroutine(Vector2 position, string nextEnvironmentName)
    {
        isInEnvTransition = true;

        yield return new WaitForEndOfFrame();

        player.BlockX(position.x);        

        Vector2 followOffset = gameCamera.GetFollowTargetOffset();
        while (true)
        {
            float diffX = position.x - player.GetDisplayPosition().x;
            if (diffX <= 0.0f)
            {
                break;
            }

            if (diffX < 4.0f)
            {
                gameCamera.SetFollowTargetOffset(followOffset * (diffX / 4.0f));
            }
            
            yield return new WaitForEndOfFrame();
        }

        SoundMgr.Instance.PlaySFX_CharacterShared(SoundDefine.CHARACTER_SHARED.ENTER_PORTAL_TRANSITION);

        gameCamera.SetFollowTargetOffset(Vector2.zero);        
        player.UnblockX();

        SetTimeScale(0.0f);

        yield return new WaitForEndOfFrame();

        bool fancyTransition = GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0;
        if (fancyTransition)
        {
            // With effects on, the new environment is revealed by an overlay driven below. With
            // effects off, the camera shows a still image until the swap is done.
            gameCamera.ActivateBlitEnvTransition(position);
            gameCamera.SetCameraEnvName(nextEnvironmentName, false);
            gameCamera.SetActiveCameraBlit(true);
        }
        else
        {
            gameCamera.StartFakeScreenMode();
        }

        yield return new WaitForEndOfFrame();

        ObjectSpawner.Instance.ChangeEnvironment(nextEnvironmentName);

        //spawn new background!
        ReplaceBackground(ObjectSpawner.Instance.SpawnBackground(nextEnvironmentName));
        
        if (fancyTransition)
        {
            float currentTime = 0.0f;
            while (true)
            {
                currentTime += Time.unscaledDeltaTime;
                if (currentTime >= ENV_TRANSITION_TIME)
                {
                    gameCamera.DeactivateBlit();
                    gameCamera.SetActiveCameraBlit(false);
                    yield return null;
                    break;
                }

                // The overlay progress is squared, so it starts slowly. For example, at 0.4 s of
                // the 0.8 s it reads 0.25.
                float normalizedTime = currentTime / ENV_TRANSITION_TIME;
                normalizedTime *= normalizedTime;

                gameCamera.SetEnvironmentOverlayNormalizedTime(normalizedTime);

                yield return null;
            }
        }
        else
        {
            gameCamera.SetCameraEnvName(nextEnvironmentName, false);
            gameCamera.EndFakeScreenMode();
        }

        SetTimeScale(1.0f);
                
        SetGameCameraState(CameraState.Normal);

        PostSetEnvironment(nextEnvironmentName);

        SoundMgr.Instance.PlayEnvironmentSound();

        yield return null;
        
        System.GC.Collect();
        yield return null;
        yield return Resources.UnloadUnusedAssets();


        isInEnvTransition = false;
    }

    #endregion

    #region Run

    /// <summary>
    /// One physics step. It advances the air strike, the player and enabled dynamic objects by the
    /// previous step length, steps the world and then runs post-step logic and the camera with the
    /// new length. Gestures are cleared last, so input counts for one step only.
    /// </summary>
    private void Run()
    {
        if (isInAirStrike)
        {
            UpdateAirStrike(lastTimeStep);
        }

        if (player != null)
        {
            player.Run(lastTimeStep);
        }

        LinkedList<LevelObject> list = ObjectSpawner.Instance.GetDynamicLevelObjectList();
        for (LinkedListNode<LevelObject> iter = list.First; iter != null; iter = iter.Next)
        {
            LevelObject levelObject = iter.Value;
            if (levelObject.IsEnabled())
            {
                levelObject.Run(lastTimeStep);
            }
        }

        lastTimeStep = world.Run();

        if (player != null)
        {
            player.PostRun(lastTimeStep);
        }

        // The next node is taken before PostRun, so the walk can continue even if PostRun removes
        // the current object from the list.
        LinkedListNode<LevelObject> postIter = list.First;
        LinkedListNode<LevelObject> iterNext;
        while (postIter != null)
        {
            iterNext = postIter.Next;
            LevelObject levelObject = postIter.Value;
            if (levelObject.IsEnabled())
            {
                levelObject.PostRun(lastTimeStep);
            }
            postIter = iterNext;
        }

        gameCamera.Run(lastTimeStep, false);

        inputManager.ResetGestures();
    }

    /// <summary>
    /// Moves the player, dynamic objects and camera to their drawn positions between the last two
    /// physics states. ratio is the fraction computed in Update.
    /// </summary>
    private void SyncPosition(float ratio)
    {
        if (player != null)
        {
            player.SyncPosition(ratio);
        }

        LinkedList<LevelObject> list = ObjectSpawner.Instance.GetDynamicLevelObjectList();
        for (LinkedListNode<LevelObject> iter = list.First; iter != null; iter = iter.Next)
        {
            iter.Value.SyncPosition(ratio);
        }

        gameCamera.SyncPosition(ratio);
    }

    public void ShakeCamera(float amount, float time)
    {
        gameCamera.Shake(amount, time);
    }

    public void VibrateDevice()
    {
        if (!GameSave.Instance.IsVibration)
        {
            return;
        }

        Handheld.Vibrate();
    }

    #endregion

    #region Game.Query

    /// <summary>
    /// Supplied from elsewhere as world-space edges of the visible area. IsInScreen counts points
    /// on an edge as inside.
    /// </summary>
    public void UpdateBound(float left, float right, float top, float bottom)
    {
        screenLeft = left;
        screenRight = right;
        screenTop = top;
        screenBottom = bottom;
    }

    public bool IsInScreen(Vector2 pos)
    {
        return pos.x >= screenLeft && pos.x <= screenRight &&
               pos.y >= screenBottom && pos.y <= screenTop;
    }

    public bool IsOutOfLeftBound(float x)
    {
        return x < screenLeft;
    }

    public bool IsOutOfRightBound(float x)
    {
        return x > screenRight;
    }

    public float GetScreenLeft()
    {
        return screenLeft;
    }

    public float GetScreenRight()
    {
        return screenRight;
    }

    public float GetScreenTop()
    {
        return screenTop;
    }

    public float GetScreenBottom()
    {
        return screenBottom;
    }

    public float GetScreenVerticalCenter()
    {
        return (screenTop + screenBottom) * 0.5f;
    }

    #endregion

    #region RALNELIO access interface

    public RALNELIO.Shape GetShape()
    {
        return world.GetShape();
    }

    public void ReturnShape(RALNELIO.Shape shape)
    {
        world.ReturnShape(shape);
    }

    public RALNELIO.Body GetBody()
    {
        return world.GetBody();
    }

    public void ReturnBody(RALNELIO.Body body)
    {
        world.ReturnBody(body);
    }

    public void SwitchBodyTree(RALNELIO.Body body)
    {
        world.SwitchBodyTree(body);
    }

    public void RefreshBody(RALNELIO.Body body)
    {
        world.RefreshBody(body);
    }

    public void AddBody(RALNELIO.Body body)
    {
        world.AddBody(body);
    }

    public void RemoveBody(RALNELIO.Body body)
    {
        world.RemoveBody(body);
    }

    public void QueryRect(Vector2 min, Vector2 max, RALNELIO.World.QueryDelegate callback)
    {
        world.QueryRect(min, max, callback);
    }

    public void QueryMovingRect(Vector2 min, Vector2 max, Vector2 velocity, float t, RALNELIO.World.QueryTimeDelegate callback)
    {
        world.QueryMovingRect(min, max, velocity, t, callback);
    }

    public void QueryCircle(Vector2 center, float radius, RALNELIO.World.QueryDelegate callback)
    {
        world.QueryCircle(center, radius, callback);
    }

    /// <summary>
    /// Assumes a player exists.
    /// </summary>
    public bool CollidePlayerWithCircle(Vector2 center, float radius)
    {
        return player.CollideCircle(center, radius);
    }

    public float GetJumpSpeed(RALNELIO.Body body, float maxHeight)
    {
        return world.GetJumpSpeed(body, maxHeight);
    }

    public float GetGravity()
    {
        return world.GetGravity();
    }

    public bool RayCast(Vector2 p0, Vector2 p1, int mask, ref RALNELIO.RayCastInfo rayCastInfo) {
        return world.RayCast(p0, p1, mask, ref rayCastInfo);
    }
    #endregion

    /// <summary>
    /// Destroying the database lets it be opened again after quitting, as the inline note says, and
    /// the singleton reference is cleared.
    /// </summary>
    private void OnApplicationQuit() 
    {   
        BadassDatabase.Instance.Destroy(); // enable to open database after quit
        Instance = null;
    }

    #region character remain life

    /// <summary>
    /// Each character gathered in the run is one life. KillPlayer lets the player die for real only
    /// when one remains.
    /// </summary>
    public int GetPlayerRemainLife()
    {
        return playerNameStack.Count;
    }

    #endregion

    /// <summary>
    /// Draws the physics debug view and a short diagonal line across each marker.
    /// </summary>
    public void DrawDebug()
    {
        world.DrawDebug();

        foreach (KeyValuePair<string, Vector2> iter in markers)
        {
            Debug.DrawLine(iter.Value - Vector2.one, iter.Value + Vector2.one);
        }
    }

    #region callback

    /// <summary>
    /// The flag pairs this Pause with exactly one Unpause in OnFullScreenAdHide, so repeated ad
    /// callbacks cannot unbalance pauseCount.
    /// </summary>
    private void OnFullscreenAdOnScreen()
    {
        if (!isAdOnScreen)
        {
            isAdOnScreen = true;
            Pause();
        }
    }

    /// <summary>
    /// Stores whether the closed ad came from a third party. OnApplicationPause reads this on the
    /// next resume.
    /// </summary>
    private void OnFullScreenAdHide(bool is3rdPartyAd)
    {
        isResumeFrom3rdPartyAd = is3rdPartyAd;
        
        if (isAdOnScreen)
        {
            isAdOnScreen = false;
            Unpause();
        }
    }
    
    /// <summary>
    /// The flag keeps the ad's mute and unmute paired, and OnGamePause and OnGameResume respect it.
    /// </summary>
    private void OnAdPauseUserMusic()
    {
        if (!isAdPauseUserMusic)
        {
            isAdPauseUserMusic = true;
            SoundMgr.Instance.SetMute(isAdPauseUserMusic); ;
        }
    }

    private void OnAdResumeUserMusic()
    {
        if (isAdPauseUserMusic)
        {
            isAdPauseUserMusic = false;
            SoundMgr.Instance.SetMute(isAdPauseUserMusic);
        }
    }

    /// <summary>
    /// The pause menu opens only when no ad is involved, but sound is muted in every case.
    /// </summary>
    private void OnGamePause()
    {
        if(!isAdOnScreen && !isAdPauseUserMusic)
        { 
        UIManager.Instance.StartOpenPauseMenu();
        }
        SoundMgr.Instance.SetMute(true);
        UIManager.Instance.OnGamePause();
    }

    /// <summary>
    /// Sound stays muted if an ad muted it. OnAdResumeUserMusic unmutes it later.
    /// </summary>
    private void OnGameResume()
    {
        if (!isAdPauseUserMusic)
        {
            SoundMgr.Instance.SetMute(false);
            UIManager.Instance.OnGameResume();
        }
    }

    /// <summary>
    /// Ignored until the game has started. Going to the background saves progress, writes tracking
    /// data and schedules local notifications. Coming back unmutes and cancels the notifications,
    /// and may trigger the "resume" ad pointcut. That needs ads enabled, the basic tutorial
    /// finished, no ad on screen, and a last ad that was not third-party. The flag is then cleared,
    /// so the next resume can trigger it unless another third-party ad closes first.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (!hasStarted)
        {
            return;
        }

        if (pause)
        {
            OnGamePause();

            GameSave.Instance.Save();
            Singleton<TrackingMgr>.Instance.WriteSingleMissionPlayedData();
            Singleton<PushNotificationMgr>.Instance.RegisterLocalPushNotifications();
        }
        else
        {
            OnGameResume();
            if (!GameSettingMgr.Instance.IsDisabledAds() && FinishBasicTutorial() && !isAdOnScreen)
            {
                if (!isResumeFrom3rdPartyAd)
                {
                    //try show fullscreen ad
                    Singleton<GartaNix.LoopWrapper>.Instance.TriggerPointcut("resume");
                }

                isResumeFrom3rdPartyAd = false;
            }
            Singleton<PushNotificationMgr>.Instance.UnregisterLocalPushNotifications();
        }
    }

    public void OnInternetStatusChanged(GartaNix.LoopWrapper.INTERNET_STATUS status)
    {
        if (UIManager.Instance != null)
        {
            UIManager.Instance.RefreshUI();
        }
    }

    public Stack<string> GetPlayerNameStack()
    {
        return playerNameStack;
    }

    #endregion

    /// <summary>
    /// Adds the session time to LastStartTime unless RateGameMgr reports the same day, then saves,
    /// stops music and schedules notifications. The application quits on the next Update, when it
    /// sees isQuitting.
    /// </summary>
    public void Quit()
    {
        if (!Singleton<RateGameMgr>.Instance.IsSameDay) { GameSave.Instance.LastStartTime += Time.realtimeSinceStartup; }
        GameSave.Instance.Save();

        SoundMgr sound = SoundMgr.Instance;
        sound.StopMusic();
        sound.StopMusicAMB();
        Singleton<PushNotificationMgr>.Instance.RegisterLocalPushNotifications();

        isQuitting = true;
    }

    public bool IsInGameTransition()
    {
        return isInEnvTransition || isInPlayerTransition;
    }

    public void FinishBootLoader()
    {
        isInBootLoader = false;
    }

    public bool IsInBootLoader()
    {
        return isInBootLoader;
    }
}
