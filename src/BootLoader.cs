using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using GartaNix;

public class BootLoader : MonoBehaviour
{
    private static BootLoader Instance = null;

    public BootLoaderType type;

    private float baseLoadingPercentage;
    private float loadingPercentageScale;
    private float loadingPercentage;

    private bool isLoading;

    private void Awake()
    {
        #if !UNITY_EDITOR
            Debug.logger.logEnabled = false;
        #endif

        if (Instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;

            baseLoadingPercentage = 0.0f;
            loadingPercentageScale = 1.0f;
            loadingPercentage = 0.0f;

            isLoading = false;
        }
    }

    // 0.0 .. 1.0f
    public void SetSubLoadingPercentage(float value)
    {
        loadingPercentageScale = value;
    }

    // finish current percentage, apply next
    public void FinishSubLoading()
    {
        baseLoadingPercentage += loadingPercentageScale;
    }

    public void SetLoadingPercentage(float value)
    {
        loadingPercentage = baseLoadingPercentage + value * loadingPercentageScale;
    }

    private IEnumerator InitGlobalManagers()
    {
        LoopWrapper loopWrapper = Singleton<LoopWrapper>.Instance;

        // APIs
        loopWrapper.GetGameCampaignConfig();

        GameSave.Instance.LoadSave();
        GameSave.Instance.Init();

        FontSettingMgr.Instance.InitLanguage((Language)GameSave.Instance.LanguageSetting);
        Localization.Instance.SetLanguage((Language)GameSave.Instance.LanguageSetting);
        UIManager.Instance.RefreshLocalization();

        yield return null;

        Singleton<TrackingMgr>.Instance.InventoryStatus(TrackingEvents.TRACKING_INVENTORY_TRIGGER.TRACKING_INVENTORY_TRIGGER_GAME_LAUNCH);

        GameSettingMgr.Instance.Init();
        Singleton<RunRecord>.Instance.Init();
        Singleton<MiniMissionMgr>.Instance.Init();

        DailyRewardMgr.Instance.Init();
        Singleton<FreeRewardMgr>.Instance.Init();

        Singleton<AchievementMgr>.Instance.ResetData();

        Singleton<PushNotificationMgr>.Instance.Init();
    }

    public IEnumerator Load()
    {
        isLoading = true;

        SceneManager.LoadScene("game", LoadSceneMode.Additive);

        yield return null;

        yield return Game.Instance.Init(SetLoadingPercentage);

        yield return InitGlobalManagers();

        yield return Game.Instance.StartGame();

        isLoading = false;
    }

    public IEnumerator Start()
    {
        Singleton<TrackingMgr>.Instance.Init();
        MonoSingleton<LoopAppUnity>.Instance.Boot(0.05f);

        GL.Clear(true, true, Color.black);
        GraphicProfiler.Init();

        for (int i = 0; i < 3; ++i)
        {
            GL.Clear(true, true, Color.black);
            yield return null;
        }

        if (type == BootLoaderType.TITLE)
        {
            UIManager.Instance.SetLockBackKey(true);

            // start loading tracking timer
            Singleton<TrackingMgr>.Instance.StartLoadingTimer();

            SoundMgr.Instance.Init();
            yield return null;

            // display logo
            LogoScreen logoScreen = UIManager.Instance.AddUIElement("UI/LogoScreen", UIManager.ElementLayer.OVERLAY) as LogoScreen;

            yield return null;

            while (logoScreen.IsRunning())
            {
                yield return null;
            }

            // load scene and global stuffs
            StartCoroutine(Load());

            // show splash screen
            SplashScreen splashScreen = UIManager.Instance.AddUIElement("UI/SplashScreen", UIManager.ElementLayer.OVERLAY) as SplashScreen;

            SoundMgr.Instance.LoadSoundPack("Splash_SFX");

            yield return null;

            Destroy(logoScreen.gameObject);
            UIManager.Instance.ClearPrefab("UI/LogoScreen");
            logoScreen = null;

            while (SoundMgr.Instance.IsLoadingSound())
            {
                yield return null;
            }

            AudioSource splashSound = SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.SPLASH, false, false);

            // collect trash
            System.GC.Collect();
            yield return null;
            yield return Resources.UnloadUnusedAssets();

            float waitTime = 1.0f;
            while (isLoading || waitTime > 0.0f)
            {
                splashScreen.SetLoadingPercentage(loadingPercentage);
                waitTime -= Time.unscaledDeltaTime;
                yield return null;
            }

            while (splashSound.isPlaying)
            {
                yield return null;
            }

            splashSound = null;
            SoundMgr.Instance.UnloadSoundPack("Splash_SFX");

            Destroy(splashScreen.gameObject);
            UIManager.Instance.ClearPrefab("UI/SplashScreen");
            splashScreen = null;

            Singleton<TrackingMgr>.Instance.LoadingTimes(TrackingEvents.TRACKING_ACTION_NAME.TRACKING_ACTION_NAME_NORMAL_LAUNCH_TIME_TO_MAIN_MENU_ACTION_PHASE_TUTORIAL, 0);

            // handle intro screen
            if (GameSave.Instance.ShouldWatchIntroStory)
            {
                StoryScreen storyScreen = UIManager.Instance.AddUIElement("UI/StoryScreen", UIManager.ElementLayer.OVERLAY) as StoryScreen;

                SoundMgr.Instance.LoadSoundPack("Story_BGM");

                while (SoundMgr.Instance.IsLoadingSound())
                {
                    yield return null;
                }

                SoundMgr.Instance.PlaySharedEnvironmentSound(SoundDefine.ENVIRONMENT_SHARED.STORY_BGM, 0.5f);

                yield return storyScreen.Run();

                SoundMgr.Instance.FadeOutEnvironmentSound(2.0f);

                Destroy(storyScreen.gameObject);
                UIManager.Instance.ClearPrefab("UI/StoryScreen");

                yield return new WaitForSecondsRealtime(2.0f);

                SoundMgr.Instance.UnloadSoundPack("Story_BGM");
                GameSave.Instance.DoneWatchedIntro();
            }

            UIManager.Instance.SetLockBackKey(false);
        }
        else if (type == BootLoaderType.GAME)
        {
            GameSave.Instance.LoadSave();

            // NOTE: Workaround, Following ObjectSpawner is slow, we have to let Unity has enough time to load asset bundle
            SceneManager.LoadScene("boot", LoadSceneMode.Additive);
            yield return null;

            SoundMgr.Instance.Init();
            yield return null;

            yield return Game.Instance.Init(null);
            yield return InitGlobalManagers();

            yield return Game.Instance.StartGame();
        }

        SoundMgr.Instance.PlaySharedEnvironmentSound(SoundDefine.ENVIRONMENT_SHARED.MAIN_MENU, 0.5f);

        yield return null;

        // collect trash
        System.GC.Collect();
        yield return null;
        yield return Resources.UnloadUnusedAssets();

        Game.Instance.FinishBootLoader();
    }
}
