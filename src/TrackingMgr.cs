/*
 * Builds analytics events for runs, tutorials, loading times, launches, inventory, currency,
 * social login and ratings, and sends each through LoopWrapper.CreateTrackingEvent and Send.
 * Public methods gather values from RunRecord, SectionSpawner, Game and GameSave, then pass them
 * to private Trigger methods that each fill one event's parameters. During play, run data is
 * written to a JSON save file. After an interruption, InitializeData reports that unfinished run
 * and tutorial step on the first call to SingleMissionPlayedEvent, Progression or InventoryStatus.
 * A separate launch-status file decides whether this launch counts as the first one.
 */
using System;
using GartaNix;
using UnityEngine;

public class TrackingMgr : Singleton<TrackingMgr>
{
    // constants
    public enum TRACKING_TUTORIAL_STAGE
    {
        JUMP = 1,
        DOUBLE_JUMP = 2,
        FALL_DOWN = 3,
        COLLECT = 4,
        DASH = 5,

        //AP tutorial
        CAGE = 101,
        AIR_STRIKE,
        FRENZY
    };

    // privates
    private int lastMedalCollected = 0;
    /// <summary>
    /// Set by InitializeData so the saved run file is read and reported only once for this
    /// instance.
    /// </summary>
    private bool isInitializedData = false;

    // LaunchStatus
    enum LAUNCH_STATUS
    {
        NOT_CHECKED = 0,
        FIRST_LAUNCH,
        NORMAL_LAUNCH
    }
    /// <summary>
    /// Cached result of ReadLaunchStatus. NOT_CHECKED means the launch file has not been read yet.
    /// </summary>
    private LAUNCH_STATUS launchStatus = LAUNCH_STATUS.NOT_CHECKED;

    /// <summary>
    /// Character name stored by SetSelectedCharacter and turned into an enum by GetCharacter only
    /// when an event is built.
    /// </summary>
    private string characterSelected = string.Empty;

    // loading time start time
    private DateTime loadingTimeStart;

    // single mission played data save file
    private string singleMissionPlayedSaveName = "SingleMissionPlayed.dat";
    /// <summary>
    /// Holds text of the form launchStatus=N, written by WriteLaunchStatus and read by
    /// ReadLaunchStatus.
    /// </summary>
    private string launchStatusSaveName = "launchStatus.dat";

    // The tutorial step player was on
    private int currentTutorialStep = 0;

    public TrackingMgr()
    {
    }

    /// <summary>
    /// Registers ConnectToFed with the wrapper, so the Fed connection result is reported only if
    /// this ran before that result arrives.
    /// </summary>
    public void Init()
    {
        // -- init everything as needed:
        LoopWrapper.Instance.RegisterConnectToFedCallback(ConnectToFed);
    }

    // For file logger
    private class SingleMissionPlayedData
    {
        public float    distance;
        public int		medal;
        public int		stage;
        public int		time;
        public string   character;
        /// <summary>
        /// Tutorial step at the time of saving, so an interrupted tutorial can be reported on the
        /// next launch.
        /// </summary>
        public int      currentTutorialStep;
    };
    /// <summary>
    /// Snapshots the current run into the save file without sending any event, so InitializeData
    /// can later report it as an OS-interrupted run. Each missing singleton leaves its field at
    /// zero. Medals are the RunRecord total minus lastMedalCollected; for example, 130 now and 100
    /// at the last report saves 30.
    /// </summary>
    public void WriteSingleMissionPlayedData()
    {
        SingleMissionPlayedData singleMissionPlayedData = new SingleMissionPlayedData();
        int medalCollected = 0;
        if(Singleton<RunRecord>.Instance != null)
        {
            medalCollected = Singleton<RunRecord>.Instance.Get(RecordElement.MEDAL) - lastMedalCollected;
        }
        singleMissionPlayedData.medal = medalCollected;

        int sectionCount = 0;
        if (SectionSpawner.Instance != null)
        {
            sectionCount = SectionSpawner.Instance.GetSectionCount();
        }
        singleMissionPlayedData.stage = sectionCount;

        int totalRunTimeInSecond = 0;
        float runDistance = 0.0f;
        if(Game.Instance != null) 
        {
            // Run time is truncated to whole seconds, so 12.9 is saved as 12.
            totalRunTimeInSecond = (int)Game.Instance.GetTotalRunTime();
            runDistance = Game.Instance.GetNormalRunDistance();
        }
        singleMissionPlayedData.time = totalRunTimeInSecond;
        singleMissionPlayedData.distance = runDistance;

        singleMissionPlayedData.character = characterSelected;

        singleMissionPlayedData.currentTutorialStep = currentTutorialStep;

        string stringValue = JsonUtility.ToJson(singleMissionPlayedData);
        LoopWrapper.Instance.SaveFileUnSafe(singleMissionPlayedSaveName, stringValue);
    }
    /// <summary>
    /// Overwrites the save file with an all-zero record instead of deleting it. InitializeData
    /// reads this as no run, because distance is 0, and no tutorial, because step 0 is outside both
    /// ranges.
    /// </summary>
    void ClearSingleMissionPlayedData()
    {
        SingleMissionPlayedData singleMissionPlayedData = new SingleMissionPlayedData();
        singleMissionPlayedData.time = 0;
        singleMissionPlayedData.distance = 0;
        singleMissionPlayedData.stage = 0;
        singleMissionPlayedData.medal = 0;
        singleMissionPlayedData.character = string.Empty;
        singleMissionPlayedData.currentTutorialStep = 0;

        string stringValue = JsonUtility.ToJson(singleMissionPlayedData);



        LoopWrapper.Instance.SaveFileUnSafe(singleMissionPlayedSaveName, stringValue);
    }
    /// <summary>
    /// Reads and reports the record left by WriteSingleMissionPlayedData, once per instance. It
    /// reads RunRecord without a null check, so RunRecord must exist by the first call.
    /// </summary>
    void InitializeData()
    {
        if( isInitializedData == true )
        {
            return;
        }

        // Finalize last medal collected
        lastMedalCollected = Singleton<RunRecord>.Instance.Get(RecordElement.MEDAL);

        // Read saved singleMission playedData for app interruption
        string savedValue = LoopWrapper.Instance.LoadFileUnSafe(singleMissionPlayedSaveName);

        

        // An empty result means there is no saved record. Nothing is reported and the file is left
        // untouched.
        if (savedValue.Length > 0)
        {
            SingleMissionPlayedData singleMissionPlayedData = JsonUtility.FromJson<SingleMissionPlayedData>(savedValue);

            // Because && binds tighter than ||, this tests two ranges, 1 to 5 and 101 to 103,
            // matching TRACKING_TUTORIAL_STAGE. Any other step, including 0 from a cleared record,
            // sends nothing.
            if(singleMissionPlayedData.currentTutorialStep > 0 && singleMissionPlayedData.currentTutorialStep < 6
                || singleMissionPlayedData.currentTutorialStep > 100 && singleMissionPlayedData.currentTutorialStep < 104)
            {
                TutorialInteraction(TrackingEvents.TRACKING_TUTORIAL_ACTION.TRACKING_TUTORIAL_ACTION_TUTORIAL_INTERRUPTED, singleMissionPlayedData.currentTutorialStep);
            }
            
            // A distance of zero, as in a cleared record, means no run was in progress, so no run
            // event is sent.
            if(singleMissionPlayedData.distance > 0.0f)
            {
                TrackingEvents.TRACKING_ITEM_NAME character = GetCharacter(singleMissionPlayedData.character);
                int stage = singleMissionPlayedData.stage;
                int time = singleMissionPlayedData.time;
                int medal = singleMissionPlayedData.medal;


                // Reports the saved run with result INTERRUPT and param OS_INTERRUPT. The saved
                // values are used, not the current ones.
                TriggerSingleMissionPlayedEvent(character, stage, time, medal, TrackingEvents.TRACKING_RESULT.TRACKING_RESULT_INTERRUPT, TrackingEvents.TRACKING_RESULT_PARAM.TRACKING_RESULT_PARAM_OS_INTERRUPT);
            }


            // Clearing here stops the same saved record from being reported again on a later
            // launch.
            ClearSingleMissionPlayedData();
        }

        isInitializedData = true;
    }
    public void SetSelectedCharacter(string character)
    {
        characterSelected = character;
    }

    public struct ConnectToFacebookData
    {
        public bool status;
        public string errorMsg;
    };
    static Action fu;
    ConnectToFacebookData connectToFacebookData;
    /// <summary>
    /// Maps a stored character name to its tracking enum. An unknown or empty name falls back to
    /// the first case's value.
    /// </summary>
    public TrackingEvents.TRACKING_ITEM_NAME GetCharacter(string characterName)
    {
        TrackingEvents.TRACKING_ITEM_NAME character = TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_BOBOIBOY_FIRE;
        switch(characterName)
        {
            case "BBBFire":
                character = TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_BOBOIBOY_FIRE;
                break;
            case "BBBLightning":
                character = TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_BOBOIBOY_LIGHTNING;
                break;
            case "BBBEarth":
                character = TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_BOBOIBOY_EARTH;
                break;
            case "Yaya":
                character = TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_YAYA;
                break;
            case "Ying":
                character = TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_YING;
                break;
            case "Fang":
                character = TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_FANG;
                break;
        }
        return character;
    }
    /// <summary>
    /// Reports a finished or abandoned run. InitializeData runs first, so any earlier interrupted
    /// run is reported and the medal baseline is set before this run's medals are counted.
    /// </summary>
    public void SingleMissionPlayedEvent(TrackingEvents.TRACKING_RESULT result, TrackingEvents.TRACKING_RESULT_PARAM result_param)
    {
        if( isInitializedData == false )
        {
            InitializeData();
        }

        int medalCollected = 0;
        if(Singleton<RunRecord>.Instance != null)
        {
            medalCollected = Singleton<RunRecord>.Instance.Get(RecordElement.MEDAL) - lastMedalCollected;
            // Moves the baseline forward for the next run. For example, total 150 with baseline
            // 100 reports 50, and the next run then subtracts from 150.
            lastMedalCollected = Singleton<RunRecord>.Instance.Get(RecordElement.MEDAL); // update new medalCollected
        }


        int sectionCount = 0;
        if(SectionSpawner.Instance != null)
        {
            sectionCount = SectionSpawner.Instance.GetSectionCount();
        }

        int totalRunTimeInSecond = 0;
        if(Game.Instance != null)
        {
            totalRunTimeInSecond = (int)Game.Instance.GetTotalRunTime();
        }

        TrackingEvents.TRACKING_ITEM_NAME character = GetCharacter(characterSelected);

        TriggerSingleMissionPlayedEvent(character, sectionCount, totalRunTimeInSecond, medalCollected, result, result_param);
        // Only basic steps 1 to 5 are reported as interrupted, and only when the player confirmed
        // going back to the main menu.
        if(result == TrackingEvents.TRACKING_RESULT.TRACKING_RESULT_INTERRUPT && result_param == TrackingEvents.TRACKING_RESULT_PARAM.TRACKING_RESULT_PARAM_BACK_TO_MAIN_MENU_YES && currentTutorialStep > 0 && currentTutorialStep < 6)
        {
            TutorialInteraction(TrackingEvents.TRACKING_TUTORIAL_ACTION.TRACKING_TUTORIAL_ACTION_TUTORIAL_INTERRUPTED, currentTutorialStep);
        }



        // Cleared after sending, so the next launch does not report this run a second time as
        // OS-interrupted.
        ClearSingleMissionPlayedData();
    }
    /// <summary>
    /// Sends a progression event only when the current section count beats the stored farthest
    /// STAGE. It stores the new maximum before sending. Equal or lower counts send nothing; for
    /// example, stored 7 and count 8 stores 8 and sends 8.
    /// </summary>
    public void Progression()
    {
        if( isInitializedData == false )
        {
            InitializeData();
        }

        int sectionCount = 0;
        if(SectionSpawner.Instance != null)
        {
            sectionCount = SectionSpawner.Instance.GetSectionCount();
        }

        // save the farthest
        if(sectionCount > Singleton<RunRecord>.Instance.Get(RecordElement.STAGE))
        {
            Singleton<RunRecord>.Instance.Set(RecordElement.STAGE, sectionCount);
            TriggerProgression(sectionCount);
        }
    }
    /// <summary>
    /// Callback registered in Init. Any status other than Success is reported as failure.
    /// </summary>
    public void ConnectToFed(int status)
    {

        if(status == (int)LoopWrapper.SocialResultCode.Success)
        {
            TriggerConnectToFedServices(TrackingEvents.TRACKING_INTERACTION_RESULT.TRACKING_INTERACTION_RESULT_SUCCESS);
        }
        else
        {
            TriggerConnectToFedServices(TrackingEvents.TRACKING_INTERACTION_RESULT.TRACKING_INTERACTION_RESULT_FAILURE);
        }
    }
    /// <summary>
    /// Reads the launch file only on the first call; later calls return the cached status.
    /// </summary>
    bool IsFirstLaunch()
    {
        if( launchStatus == LAUNCH_STATUS.NOT_CHECKED )
        {
            // Read launch status
            ReadLaunchStatus();
        }

        return (launchStatus == LAUNCH_STATUS.FIRST_LAUNCH);
    }
    /// <summary>
    /// Stores the status as text such as launchStatus=1. ReadLaunchStatus reads back only the last
    /// character, which works because every LAUNCH_STATUS value is a single digit.
    /// </summary>
    void WriteLaunchStatus(LAUNCH_STATUS status)
    {
        string launchStatus = "launchStatus=" + (int)status;
        LoopWrapper.Instance.SaveFileUnSafe(launchStatusSaveName, launchStatus);
    }
    /// <summary>
    /// Decides and saves the launch state. A missing or empty file means a first launch, so
    /// FIRST_LAUNCH is written and cached. A stored FIRST_LAUNCH means a later launch, so
    /// NORMAL_LAUNCH is written and cached. A stored NOT_CHECKED becomes FIRST_LAUNCH, and a stored
    /// NORMAL_LAUNCH is kept as it is.
    /// </summary>
    void ReadLaunchStatus()
    {
        string launchStatus = LoopWrapper.Instance.LoadFileUnSafe(launchStatusSaveName);
        if (launchStatus.Length > 0)
        {
            // Last char is where status value was saved ( e.g launchStatus=2 )
            string strStatus = launchStatus.Substring(launchStatus.Length - 1);

            // Convert from string to int
            try
            {
                this.launchStatus = (LAUNCH_STATUS)int.Parse(strStatus);
            }
            catch (System.ArgumentException e)
            {
                WriteLaunchStatus(LAUNCH_STATUS.FIRST_LAUNCH);
            }

            if (this.launchStatus == LAUNCH_STATUS.FIRST_LAUNCH)
            {
                WriteLaunchStatus(LAUNCH_STATUS.NORMAL_LAUNCH);
                this.launchStatus = LAUNCH_STATUS.NORMAL_LAUNCH;
            }
            else if (this.launchStatus == LAUNCH_STATUS.NOT_CHECKED)
            {
                WriteLaunchStatus(LAUNCH_STATUS.FIRST_LAUNCH);
                this.launchStatus = LAUNCH_STATUS.FIRST_LAUNCH;
            }
        }
        else
        {
            // ok, no launch file. First launch
            WriteLaunchStatus(LAUNCH_STATUS.FIRST_LAUNCH);
            this.launchStatus = LAUNCH_STATUS.FIRST_LAUNCH;
        }
    }
    /// <summary>
    /// Marks the start time that LoadingTimes measures from for the normal-launch tutorial action.
    /// It must be called before that action is reported.
    /// </summary>
    public void StartLoadingTimer()
    {
        loadingTimeStart = DateTime.Now;
    }
    /// <summary>
    /// For the normal-launch-to-tutorial action, the given loadingTime is replaced by the seconds
    /// since StartLoadingTimer. That action is also renamed to its first-launch variant when
    /// IsFirstLaunch is true. Other actions send loadingTime as passed. Seconds are truncated to an
    /// int, so 4.8 is sent as 4.
    /// </summary>
    public void LoadingTimes(TrackingEvents.TRACKING_ACTION_NAME action_name, double loadingTime = 0)
    {
        if(action_name == TrackingEvents.TRACKING_ACTION_NAME.TRACKING_ACTION_NAME_NORMAL_LAUNCH_TIME_TO_MAIN_MENU_ACTION_PHASE_TUTORIAL)
        {
            if(IsFirstLaunch())
            {
                action_name = TrackingEvents.TRACKING_ACTION_NAME.TRACKING_ACTION_NAME_FIRST_LAUNCH_TIME_TO_MAIN_MENU_TUTORIAL_IN_ACTION_PHASE;
            }

            loadingTime = DateTime.Now.Subtract(loadingTimeStart).TotalSeconds;
        }
        TriggerLoadingTimes(action_name, (int)loadingTime);
    }
    /// <summary>
    /// Gender 1 maps to male and 2 to female; any other value is sent as not shared. Age is passed
    /// through unchanged.
    /// </summary>
    public void UserDemographicsInfo(int age, int gender)
    {
        TrackingEvents.TRACKING_USER_GENDER user_gender = TrackingEvents.TRACKING_USER_GENDER.TRACKING_USER_GENDER_NOT_SHARED;
        if(gender == 1)
        {
            user_gender = TrackingEvents.TRACKING_USER_GENDER.TRACKING_USER_GENDER_MALE;
        }
        if(gender == 2)
        {
            user_gender = TrackingEvents.TRACKING_USER_GENDER.TRACKING_USER_GENDER_FEMALE;
        }
        TriggerUserDemographicsInfo(age, user_gender);
    }
    /// <summary>
    /// A GAME_LAUNCH trigger on the first launch is sent as FRESH_INSTALL. The balance comes from
    /// GameSave medals, and progress and completed quests come from RunRecord.
    /// </summary>
    public void InventoryStatus(TrackingEvents.TRACKING_INVENTORY_TRIGGER inventory_trigger)
    {
        if( isInitializedData == false )
        {
            InitializeData();
        }

        // First launch status 
        if (inventory_trigger == TrackingEvents.TRACKING_INVENTORY_TRIGGER.TRACKING_INVENTORY_TRIGGER_GAME_LAUNCH && IsFirstLaunch())
        {
            inventory_trigger = TrackingEvents.TRACKING_INVENTORY_TRIGGER.TRACKING_INVENTORY_TRIGGER_FRESH_INSTALL;
        }

		int soft_currency1_balance = GameSave.Instance.MedalAmount; 
		// Items owned is always sent as zero.
		int items_owned_amount = 0;

        int progress_index = Singleton<RunRecord>.Instance.Get(RecordElement.STAGE);
        int quests_completed_amount = Singleton<RunRecord>.Instance.Get(RecordElement.MINIMISSION_COMPLETED);
        int limit_daily_ad_unlock_character = GameSave.Instance.LimitDailyAdUnlockCharacter;

		TriggerInventoryStatus(inventory_trigger, soft_currency1_balance, items_owned_amount, progress_index, quests_completed_amount, limit_daily_ad_unlock_character);
    }
    /// <summary>
    /// This string overload sends only SKIP_MISSION spends; any other spend_action sends nothing.
    /// The name is sent as its item enum when it matches a defined member without regard to case.
    /// Otherwise the raw string is sent.
    /// </summary>
    public void CurrencySpent(string item_name, int price, TrackingEvents.TRACKING_SPEND_ACTION spend_action, TrackingEvents.TRACKING_SCREEN purchase_location, int spend_step = 0)
    {
        // Game don't have item ID.
        // Check whether an item_name is a item enum as string. If yes, convert to item id
        int progress_index = Singleton<RunRecord>.Instance.Get(RecordElement.STAGE);

        if (spend_action == TrackingEvents.TRACKING_SPEND_ACTION.TRACKING_SPEND_ACTION_SKIP_MISSION)
        {
            TrackingEvents.TRACKING_ITEM_NAME itemName = default(TrackingEvents.TRACKING_ITEM_NAME);
            try
            {
                // Convert string value to enum
                itemName = (TrackingEvents.TRACKING_ITEM_NAME)Enum.Parse(typeof(TrackingEvents.TRACKING_ITEM_NAME), item_name, true);

                // Check it's a valid value or not
                if (Enum.IsDefined(typeof(TrackingEvents.TRACKING_ITEM_NAME), itemName))
                {
                    TriggerCurrencySpent(itemName, price, spend_action, purchase_location, progress_index, spend_step);
                }
                else
                {
                    TriggerCurrencySpent(item_name, price, spend_action, purchase_location, progress_index, spend_step);
                }
            }
            catch (System.ArgumentException e)
            {
                TriggerCurrencySpent(item_name, price, spend_action, purchase_location, progress_index, spend_step);
            }
        }
    }
    /// <summary>
    /// Sends for any spend_action, using the farthest stored stage as progress.
    /// </summary>
    public void CurrencySpent(TrackingEvents.TRACKING_ITEM_NAME item_name, int price, TrackingEvents.TRACKING_SPEND_ACTION spend_action, TrackingEvents.TRACKING_SCREEN purchase_location, int spend_step = 0)
    {
        int progress_index = Singleton<RunRecord>.Instance.Get(RecordElement.STAGE);
        TriggerCurrencySpent(item_name, price, spend_action, purchase_location, progress_index, spend_step);
    }
    /// <summary>
    /// For achievement or quest income, criteria is sent as its enum when the string names a
    /// defined member, otherwise as text, and the item fields are zero. Other sources send criteria
    /// 0 with the given item and amount.
    /// </summary>
    public void CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE income_source, int income_step, int soft_currency1_earned, string income_criteria, TrackingEvents.TRACKING_ITEM_NAME item_name = default(TrackingEvents.TRACKING_ITEM_NAME), int item_amount = 0)
    {
        int progress_index = Singleton<RunRecord>.Instance.Get(RecordElement.STAGE);

        if (income_source == TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_ACHIEVEMENT || income_source == TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_QUEST_COMPLETED)
        {
            TrackingEvents.TRACKING_INCOME_CRITERIA criteria = default(TrackingEvents.TRACKING_INCOME_CRITERIA);
            try
            {
                // Convert string value to enum
                criteria = (TrackingEvents.TRACKING_INCOME_CRITERIA)Enum.Parse(typeof(TrackingEvents.TRACKING_INCOME_CRITERIA), income_criteria, true);

                // Check it's a valid value or not
                if (Enum.IsDefined(typeof(TrackingEvents.TRACKING_INCOME_CRITERIA), criteria))
                {
                    // enum
                    TriggerCurrencyItemIncomes(income_source, income_step, soft_currency1_earned, progress_index, criteria, 0, 0);
                }
                else
                {
                    // string value
                    TriggerCurrencyItemIncomes(income_source, income_step, soft_currency1_earned, progress_index, income_criteria);
                }
            }
            catch (System.ArgumentException e)
            {
                TriggerCurrencyItemIncomes(income_source, income_step, soft_currency1_earned, progress_index, income_criteria);
            }
        }
        else
        {
            // The literal 0 converts to the criteria enum, so non-quest income always reports
            // criteria 0.
            TriggerCurrencyItemIncomes(income_source, income_step, soft_currency1_earned, progress_index, 0 , item_name, item_amount);
        }
    }
    /// <summary>
    /// Stores the login result and registers for the user-ID reply. The event itself is sent later,
    /// from OnFacebookGetUserIDCallback, using these stored values.
    /// </summary>
    public void ConnectToSocialNetwork(bool status, string errorMsg)
    {

        connectToFacebookData.status = status;
        connectToFacebookData.errorMsg = errorMsg;
        LoopWrapper.Instance.RegisterFacebookUserIdResultCallback(OnFacebookGetUserIDCallback);

        // The status is available after a few seconds. (even Status is successs from Callback)
        // So, we schedule job after 3 seconds then check status. 
        JobScheduler.AddJobs(() => { LoopWrapper.Instance.GetFacebookUserID(); }, 3);

    }
    void OnFacebookGetUserIDCallback(LoopWrapper.SocialResultCode resultCode, string userId, string errorMsg)
    {
        // important, we need to unregessing the callback...
        LoopWrapper.Instance.UnregisterFacebookUserIdResultCallback(OnFacebookGetUserIDCallback);
        // The connection state comes from the stored login status, not from resultCode.
        TrackingEvents.TRACKING_CONNECTION_STATE status = (TrackingEvents.TRACKING_CONNECTION_STATE)(connectToFacebookData.status ? 52014 : 52015);
        string strUserId = "0";

        // The real user ID is sent only when both the stored login and this lookup succeeded;
        // otherwise "0" is sent.
        if (connectToFacebookData.status == true && resultCode == LoopWrapper.SocialResultCode.Success)
        {

            strUserId = userId;
        }

        TrackingEvents.TRACKING_SOCIAL_NETWORK network = TrackingEvents.TRACKING_SOCIAL_NETWORK.TRACKING_SOCIAL_NETWORK_FACEBOOK;
        TriggerConnectToSocialNetwork(status, network, strUserId);
    }
    /// <summary>
    /// STARTED sets the current step to tutorial_step and COMPLETED adds one to it. That step is
    /// saved with the run and used for interruption reports. Steps outside TRACKING_TUTORIAL_STAGE
    /// send nothing, but the step is still updated. For example, COMPLETED with step 2 after a
    /// start at 2 sets the step to 3 and sends DOUBLE_JUMP progress.
    /// </summary>
    public void TutorialInteraction(TrackingEvents.TRACKING_TUTORIAL_ACTION tutorial_action, int tutorial_step)
    {
        // We can't use tutorial_step as tutorial_progress
        // TRACKING_TUTORIAL_PROGRESS is for customize events. We may decide to send specific milestones that may not correspond to tutorial_steps.

        // To us, TRACKING_TUTORIAL_PROGRESS mean
        // -Nimubble Tutorial (step 1-5)
        // -AP Tutorial       (step 1-3)

        // -Frenzy Tutorial (step 1)
        // -Air Strike Tutorial (step 1)
        // -Cage Tutorial (step 1)


        if(tutorial_action == TrackingEvents.TRACKING_TUTORIAL_ACTION.TRACKING_TUTORIAL_ACTION_TUTORIAL_STARTED)
        {
            currentTutorialStep = tutorial_step;
        }

        if(tutorial_action == TrackingEvents.TRACKING_TUTORIAL_ACTION.TRACKING_TUTORIAL_ACTION_TUTORIAL_COMPLETED)
        {
            currentTutorialStep = (currentTutorialStep + 1);
        }

        TrackingEvents.TRACKING_TUTORIAL_PROGRESS tutorial_progress = TrackingEvents.TRACKING_TUTORIAL_PROGRESS.TRACKING_TUTORIAL_PROGRESS_JUMP;
        // The event uses the passed tutorial_step, not the updated currentTutorialStep.
        switch(tutorial_step)
        {
            case (int)TRACKING_TUTORIAL_STAGE.JUMP:            tutorial_progress = TrackingEvents.TRACKING_TUTORIAL_PROGRESS.TRACKING_TUTORIAL_PROGRESS_JUMP; break;
            case (int)TRACKING_TUTORIAL_STAGE.DOUBLE_JUMP:     tutorial_progress = TrackingEvents.TRACKING_TUTORIAL_PROGRESS.TRACKING_TUTORIAL_PROGRESS_DOUBLE_JUMP; break;
            case (int)TRACKING_TUTORIAL_STAGE.FALL_DOWN:       tutorial_progress = TrackingEvents.TRACKING_TUTORIAL_PROGRESS.TRACKING_TUTORIAL_PROGRESS_FALL_DOWN; break;
            case (int)TRACKING_TUTORIAL_STAGE.COLLECT:         tutorial_progress = TrackingEvents.TRACKING_TUTORIAL_PROGRESS.TRACKING_TUTORIAL_PROGRESS_COLLECT; break;
            case (int)TRACKING_TUTORIAL_STAGE.DASH:            tutorial_progress = TrackingEvents.TRACKING_TUTORIAL_PROGRESS.TRACKING_TUTORIAL_PROGRESS_DASH; break;

            case (int)TRACKING_TUTORIAL_STAGE.CAGE:            tutorial_progress = TrackingEvents.TRACKING_TUTORIAL_PROGRESS.TRACKING_TUTORIAL_PROGRESS_RESCUE_OF_PLAYABLE_CHARACTER_IN_AP; break;
            case (int)TRACKING_TUTORIAL_STAGE.AIR_STRIKE:      tutorial_progress = TrackingEvents.TRACKING_TUTORIAL_PROGRESS.TRACKING_TUTORIAL_PROGRESS_FIRST_USE_OF_BALLOONBOT_BOMBS_POWER_UP; break;
            case (int)TRACKING_TUTORIAL_STAGE.FRENZY:          tutorial_progress = TrackingEvents.TRACKING_TUTORIAL_PROGRESS.TRACKING_TUTORIAL_PROGRESS_FIRST_USE_OF_OCHOBOT_DASH_POWER_UP; break;

            default: return;
        }
        TriggerTutorialInteraction(tutorial_action, tutorial_progress);
    }
    public void RateTheGame(TrackingEvents.TRACKING_RATE_OPTIONS rate_options)
    {
        TriggerRateTheGame(rate_options);
    }



    /*************************************/
    /* Sub functions                     */
    /*************************************/

    void TriggerSingleMissionPlayedEvent(TrackingEvents.TRACKING_ITEM_NAME character_selected, int progress_index, int time_spent, int soft_currency1_earned, TrackingEvents.TRACKING_RESULT result, TrackingEvents.TRACKING_RESULT_PARAM result_param)
    {
        // Each Trigger method creates one event by its numeric ID, adds named parameters with
        // enums cast to int, and sends it.
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(51906);

        eventDict.AddParameter ("character_selected", (int)character_selected);
        eventDict.AddParameter ("progress_index", progress_index);
        eventDict.AddParameter ("result", (int)result);
        eventDict.AddParameter ("result_param", (int)result_param);
        eventDict.AddParameter ("soft_currency1_earned", soft_currency1_earned);
        eventDict.AddParameter ("time_spent", time_spent);

        eventDict.Send ();
    }

    void TriggerConnectToFedServices(TrackingEvents.TRACKING_INTERACTION_RESULT result)
    {
        // Carries only the success or failure result chosen by ConnectToFed.
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(106282);
        
        eventDict.AddParameter ("interaction_result", (int)result);

        eventDict.Send ();
    }

    void TriggerLoadingTimes(TrackingEvents.TRACKING_ACTION_NAME action_name, int time_spent)
    {
        // time_spent is already in whole seconds from LoadingTimes.
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(51903);
        
        eventDict.AddParameter ("action_name", (int)action_name);
        eventDict.AddParameter ("time_spent", time_spent);

        eventDict.Send ();
    }

    void TriggerProgression(int progress_index)
    {
        // Sent only from Progression, after a new farthest stage has been stored.
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(51835);
        
        eventDict.AddParameter ("progress_index", progress_index);
        
        eventDict.Send ();
    }

    void TriggerConnectToSocialNetwork(TrackingEvents.TRACKING_CONNECTION_STATE connection_state, TrackingEvents.TRACKING_SOCIAL_NETWORK social_network, string userid)
    {
        // The user ID is sent as a string, which is "0" when it is not available.
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(51820);
        
        eventDict.AddParameter ("connection_state", (int)connection_state);
        eventDict.AddParameter ("social_network", (int)social_network);
        eventDict.AddParameter ("userid", userid);
        
        eventDict.Send ();
    }

    void TriggerUserDemographicsInfo(int age, TrackingEvents.TRACKING_USER_GENDER gender)
    {
        // user_gender holds the enum mapped by UserDemographicsInfo.
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(187101);
        
        eventDict.AddParameter ("user_age", age);
        eventDict.AddParameter ("user_gender", (int)gender);
        
        eventDict.Send ();
    }

    void TriggerInventoryStatus(TrackingEvents.TRACKING_INVENTORY_TRIGGER inventory_trigger, int soft_currency1_balance, int items_owned_amount, int progress_index, int quests_completed_amount, int limit_daily_ad_unlock_character)
    {
        // items_owned_amount arrives as zero from InventoryStatus.
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(51904);

        eventDict.AddParameter("inventory_trigger", (int)inventory_trigger);
        eventDict.AddParameter("soft_currency1_balance", soft_currency1_balance);
        eventDict.AddParameter("items_owned_amount", items_owned_amount);
        eventDict.AddParameter("progress_index", progress_index);
        eventDict.AddParameter("quests_completed_amount", quests_completed_amount);
        eventDict.AddParameter("limit_daily_ad_unlock_character", limit_daily_ad_unlock_character);

        eventDict.Send();
    }

    void TriggerCurrencySpent(TrackingEvents.TRACKING_ITEM_NAME item_name, int price, TrackingEvents.TRACKING_SPEND_ACTION spend_action, TrackingEvents.TRACKING_SCREEN purchase_location, int progress_index, int spend_step)
    {
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(51908);
        
        eventDict.AddParameter ("item_name", (int)item_name);
        // item_number is always 1 and soft_currency1_spent repeats price, so each event records a
        // single purchase.
        eventDict.AddParameter ("item_number", 1);
        eventDict.AddParameter ("price", price);
        eventDict.AddParameter ("progress_index", progress_index);
        eventDict.AddParameter ("purchase_location", (int)purchase_location);
        eventDict.AddParameter ("soft_currency1_spent", price);
        eventDict.AddParameter ("spend_action", (int)spend_action);
        eventDict.AddParameter ("spend_step", spend_step);
        
        eventDict.Send ();
    }

    void TriggerCurrencySpent(string item_name, int price, TrackingEvents.TRACKING_SPEND_ACTION spend_action, TrackingEvents.TRACKING_SCREEN purchase_location, int progress_index, int spend_step)
    {
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(51908);
        
        // The string form is used for item names that have no matching enum member, so the same
        // event carries text instead of an int.
        eventDict.AddParameter ("item_name", item_name);
        eventDict.AddParameter ("item_number", 1);
        eventDict.AddParameter ("price", price);
        eventDict.AddParameter ("progress_index", progress_index);
        eventDict.AddParameter ("purchase_location", (int)purchase_location);
        eventDict.AddParameter ("soft_currency1_spent", price);
        eventDict.AddParameter ("spend_action", (int)spend_action);
        eventDict.AddParameter ("spend_step", spend_step);
        
        eventDict.Send ();
    }

    void TriggerCurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE income_source, int income_step, int soft_currency1_earned, int progress_index, TrackingEvents.TRACKING_INCOME_CRITERIA income_criteria, TrackingEvents.TRACKING_ITEM_NAME item_name = default(TrackingEvents.TRACKING_ITEM_NAME), int item_amount = 0)
    {
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(205672);
        
        // The second item slot is always sent as zero; only one item is reported per income event.
        eventDict.AddParameter("income_criteria", (int)income_criteria);
        eventDict.AddParameter("income_source", (int)income_source);
        eventDict.AddParameter("income_step", income_step);
        eventDict.AddParameter("item_amount01", item_amount);
        eventDict.AddParameter("item_amount02", 0);
        eventDict.AddParameter("item_name01", (int)item_name);
        eventDict.AddParameter("item_name02", 0);
        eventDict.AddParameter("progress_index", progress_index);
        eventDict.AddParameter("soft_currency1_earned", soft_currency1_earned);
        
        eventDict.Send ();
    }

    void TriggerCurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE income_source, int income_step, int soft_currency1_earned, int progress_index, string income_criteria)
    {
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(205672);
        
        // The text criteria form always sends zero for both item slots.
        eventDict.AddParameter("income_criteria", income_criteria);
        eventDict.AddParameter("income_source", (int)income_source);
        eventDict.AddParameter("income_step", income_step);
        eventDict.AddParameter("item_amount01", 0);
        eventDict.AddParameter("item_amount02", 0);
        eventDict.AddParameter("item_name01", 0);
        eventDict.AddParameter("item_name02", 0);
        eventDict.AddParameter("progress_index", progress_index);
        eventDict.AddParameter("soft_currency1_earned", soft_currency1_earned);
        
        eventDict.Send ();
    }

    void TriggerTutorialInteraction(TrackingEvents.TRACKING_TUTORIAL_ACTION tutorial_action, TrackingEvents.TRACKING_TUTORIAL_PROGRESS tutorial_progress)
    {
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(51833);
        
        // The progress value comes from the switch in TutorialInteraction on the passed step.
        eventDict.AddParameter ("tutorial_progress", (int)tutorial_progress);
        eventDict.AddParameter ("tutorial_action", (int)tutorial_action);

        eventDict.Send ();
    }

    void TriggerRateTheGame(TrackingEvents.TRACKING_RATE_OPTIONS rate_options)
    {
        // rate_options is forwarded unchanged from RateTheGame.
        var eventDict = LoopWrapper.Instance.CreateTrackingEvent(51911);
        
        eventDict.AddParameter ("rate_options", (int)rate_options);

        eventDict.Send ();
    }
}
