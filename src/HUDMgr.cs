/*
 * Drives the in-game heads-up display: medal and distance counters, the lives text, the character
 * portrait stack, the booster and dash bars, mission popups and a separate purchase medal bar.
 * Awake creates the purchase bar. Start builds the counters from that bar's text and the top bar's
 * fields. Update then ticks each counter with the frame delta and polls the player's remaining
 * life every frame. The two medal counters share one list, and ShowIngameTopbar and
 * ShowPurchaseTopbar swap which of them is ticked. Most other methods pass straight through to the
 * child bars and panels.
 */
using GartaNix;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HUDMgr : UIElement
{
    [System.Serializable]
    public struct CharacterIcon
    {
        public string name;
        public Sprite iconNormal;
        public Sprite iconLaugh;
        public Sprite iconSupprised;
        public Sprite iconAngry;
        public Sprite iconDie;
    }

    [Header("Top Bar")]
    public GameObject topBar;
    public Text medalText;
    public Text distanceText;
    public Text playerLife;
    public Image DisplayCharacterIcon;

    public Image CharacterIconSlot1;
    public Image CharacterIconSlot2;

    [Header("Bottom Bar")]
    public GameObject bottomBar;
    public DashBar dashBar;
    public BoosterBarMgr m_boosterMgr;

    [Header("Other")]
    public GameObject m_pauseButton;
    public GameObject m_missionCompletedNotification;

    public MissionDropDownList MissionDropDown;

    /// <summary>
    /// Counters ticked by Update. numCounters caches the list's count and is refreshed after every
    /// edit, so the two must change together.
    /// </summary>
    private List<ICounter> countersList;
    private int numCounters;
    private DistanceCounter distanceCounter;
    private ICounter purchaseMedalCounter;
    private ICounter MedalCounter;

    private CharacterIcon m_characterIcon;
    /// <summary>
    /// Life count the HUD last showed; UpdatePlayerLife compares it with the game's value to detect
    /// a change.
    /// </summary>
    private int displayLife = 0;

    /// <summary>
    /// Remembers the dash bar's requested visibility, so ShowIngameTopbar can restore it after
    /// ShowPurchaseTopbar hides the bottom bar.
    /// </summary>
    private bool bottomBarActive = false;
    private PurchaseMedalBar m_PurchaseCoinBar;
    private GameObject m_PurchaseBarCoinIcon;

    private Text m_PurchaseMedalText;

    [SerializeField]
    public TopBarCharacterList characterIconList;

    private MissionCompletedPopup missionCompletePopup = null;

    public List<CharacterIcon> CharacterIconList;

    [SerializeField]
    public FriendTargetPanel friendTargetPanel;

    [SerializeField]
    public MyBestScorePanel myBestScorePanel;


    /// <summary>
    /// Creates the purchase bar on the front layer and caches its icon and text. This must happen
    /// before Start, which builds the purchase medal counter from that text.
    /// </summary>
    public void Awake() {
        m_PurchaseCoinBar = UIManager.Instance.AddUIElement("UI/TopBarPurchase", UIManager.ElementLayer.FRONT) as PurchaseMedalBar;
        m_PurchaseCoinBar.SetActive(false);
        m_PurchaseBarCoinIcon = m_PurchaseCoinBar.GetPurchaseIconMedalBar();
        m_PurchaseMedalText = m_PurchaseCoinBar.GetPurchaseTextMedalBar().GetComponent<Text>();

        bottomBarActive = true;
    }

    public override void Start()
    {
        // The list starts with both medal counters plus distance; the top bar methods later leave
        // only one medal counter in it.
        countersList = new List<ICounter>();
        purchaseMedalCounter = new MedalCounter(m_PurchaseMedalText);
        MedalCounter = new MedalCounter(medalText);
        countersList.Add(MedalCounter);
        countersList.Add(purchaseMedalCounter);
        distanceCounter = new DistanceCounter(distanceText);
        countersList.Add(distanceCounter);
        numCounters = countersList.Count;

        // Restart runs after the counters exist because it restarts each of them.
        base.Start();
        Restart();
    }

    public void Restart()
    {
        RemoveAllBoosters();

        for (int i = 0; i < numCounters; ++i)
        {
            countersList[i].Restart();
        }

        ResetDashBar();
        // Zeroing displayLife forces UpdatePlayerLife to see a change whenever the player has any
        // life, so the portraits resync and the push effect plays; with zero lives nothing
        // updates.
        displayLife = 0;
        UpdatePlayerLife();
        MissionDropDown.Reset();
    }

    public void Update()
    {
        float deltaTime = Time.deltaTime;
        for (int i = 0; i < numCounters; ++i)
        {
            countersList[i].Update(deltaTime);
        }
        UpdatePlayerLife();
    }

    public void SetPauseButtonActive(bool value)
    {
        m_pauseButton.SetActive(value);
    }

    public void OnPauseButtonClick()
    {
        UIManager.Instance.StartOpenPauseMenu();
    }

    public void ShowMissionList()
    {
        SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.OBJECTIVE_START_AP);
        MissionDropDown.Display();
    }

    public void ShowMissionCompleteNotification(string des, string icon, SoundDefine.UI appearSFX = SoundDefine.UI.OBJECTIVE_COMPLETE_IN, SoundDefine.UI disappearSFX = SoundDefine.UI.OBJECTIVE_COMPLETE_OUT)
    {
        // The popup is instantiated under this HUD on first use and reused afterwards.
        if (missionCompletePopup == null)
        {
            GameObject go = Instantiate(m_missionCompletedNotification, transform);
            missionCompletePopup = go.GetComponent<MissionCompletedPopup>();
        }

        missionCompletePopup.Display(des, icon, appearSFX, disappearSFX);
    }

    public void ClearMissionCompleteStack()
    {
        // Does nothing if no notification has been shown yet.
        if (missionCompletePopup != null)
            missionCompletePopup.ClearMissionStack();
    }

    public void AddBooster (UI_BOOSTER_TYPE type, float activeTime, BoosterItem.APPEAR_TYPE appearType = BoosterItem.APPEAR_TYPE.FLY_FROM_LEFT, Vector3 startPosition = new Vector3())
    {
        m_boosterMgr.AddBooster(type, activeTime, appearType, startPosition);
    }

    public void RemoveBooster (UI_BOOSTER_TYPE type)
    {
        m_boosterMgr.RemoveBooster(type);
    }

    public void RemoveAllBoosters ()
    {
        m_boosterMgr.RemoveAll();
    }

    public void UpdatePlayerLife()
    {
        int currentLife = Game.Instance.GetPlayerRemainLife();
        if (currentLife != displayLife)
        {
            // Any change refreshes the portrait stack first, then picks an effect by the direction
            // of the change.
            SyncPlayerStack();

            if (displayLife > currentLife)
            {
                // A loss pops a portrait only while lives remain; dropping to zero plays no
                // effect.
                if (currentLife > 0)
                    characterIconList.RunEffectPop();
            }
            else
            {
                characterIconList.RunEffectPush();
            }

            displayLife = currentLife;

            // Shows the lives beyond the current one: 3 lives gives "x2", while 1 or 0 clears the
            // text.
            if (currentLife > 1)
                playerLife.text = "x" + (currentLife - 1).ToString();
            else
                playerLife.text = string.Empty;
        }
    }

    public void ResetDashBar()
    {
        dashBar.ResetAll();
    }

    public void UpdateDashBar(float percentage)
    {
        dashBar.UpdateBarWithPercentage(percentage);
    }

    public void ShowIngameTopbar()
    {
        topBar.SetActive(true);
        // Restores the dash bar to the state last set by SetDashbarActive rather than always
        // showing it.
        bottomBar.SetActive(bottomBarActive);

        m_PurchaseCoinBar.SetActive(false);

        // Skipped before Start has built the list. Removing both medal counters and re-adding one
        // keeps exactly one medal counter ticking; List.Remove just returns false for a missing
        // item. The list ends as distance, then medal.
        if (countersList != null && numCounters > 0)
        {
            countersList.Remove(purchaseMedalCounter);
            countersList.Remove(MedalCounter);
            countersList.Add(MedalCounter);
            numCounters = countersList.Count;
        }
    }

    public void ShowPurchaseTopbar()
    {
        topBar.SetActive(false);
        bottomBar.SetActive(false);
        m_PurchaseCoinBar.SetActive(true);

        // Mirror of ShowIngameTopbar: only the purchase medal counter is ticked while the purchase
        // bar is shown.
        if (countersList != null && numCounters > 0)
        {
            countersList.Remove(MedalCounter);
            countersList.Remove(purchaseMedalCounter);
            countersList.Add(purchaseMedalCounter);
            numCounters = countersList.Count;
        }
    }

    public void HidePurchaseTopbar()
    {
        m_PurchaseCoinBar.SetActive(false);
    }

    public void SetDashbarActive(bool active)
    {
        bottomBar.SetActive(active);
        bottomBarActive = active;
    }

    public void SetCharacterIcon(string name)
    {

        CharacterIcon matchItem = CharacterIconList.Find(delegate (CharacterIcon item)
        {
            // Both sides are lowercased so the match ignores case; every entry needs a non-null
            // name because ToLower is called on it.
            return string.Compare(item.name.ToLower(), name.ToLower()) == 0;
        });

        // With no match this stores the all-null default, so the portrait sprite becomes null.
        m_characterIcon = matchItem;
        DisplayCharacterIcon.sprite = m_characterIcon.iconNormal;
    }

    public void SetCharacterEmoticon(Player.FaceType emoticon)
    {
        // Face types without a case leave the current sprite unchanged.
        switch (emoticon)
        {
            case Player.FaceType.NORMAL:
                DisplayCharacterIcon.sprite = m_characterIcon.iconNormal;
                break;
            case Player.FaceType.LAUGH:
                DisplayCharacterIcon.sprite = m_characterIcon.iconLaugh;
                break;
            case Player.FaceType.ANGRY:
                DisplayCharacterIcon.sprite = m_characterIcon.iconAngry;
                break;
            case Player.FaceType.SURPRISED:
                DisplayCharacterIcon.sprite = m_characterIcon.iconSupprised;
                break;
        }
    }

    public Sprite GetCharacterIcon(string name)
    {
        CharacterIcon matchItem = CharacterIconList.Find(delegate (CharacterIcon item)
        {
            return string.Compare(item.name.ToLower(),name.ToLower()) == 0 ;
        });
        // Returns null when no entry matches.
        return matchItem.iconNormal;
    }

    public GameObject GetTopbarPurchaseCoin()
    {
        return m_PurchaseBarCoinIcon;
    }

    public void SyncPlayerStack()
    {
        Stack<string> stack = Game.Instance.GetPlayerNameStack();
        // Stack.ToArray lists items in pop order. names[0] is the top of the stack and becomes the
        // main portrait, names[1] and names[2] fill the two slots, and any further names are not
        // shown.
        string[] names = stack.ToArray();
        // An empty stack leaves the main portrait as it was.
        if (names.Length > 0)
            SetCharacterIcon(names[0]);
        if (names.Length > 1)
        {
            CharacterIconSlot1.sprite = GetCharacterIcon(names[1]);
            CharacterIconSlot1.enabled = true;
        }
        else
        {
            // A missing slot is hidden and its sprite cleared.
            CharacterIconSlot1.enabled = false;
            CharacterIconSlot1.sprite = null;
        }

        if (names.Length > 2)
        {
            CharacterIconSlot2.sprite = GetCharacterIcon(names[2]);
            CharacterIconSlot2.enabled = true;
        }
        else
        {
            CharacterIconSlot2.enabled = false;
            CharacterIconSlot2.sprite = null;
        }
    }

    public void RestartMedalCounter()
    {
        // Both counters are resynced to the saved amount, whichever one is currently being ticked.
        MedalCounter.Restart();
        purchaseMedalCounter.Restart();
    }

    public void CloseMissionList()
    {
        MissionDropDown.Close();
    }

    public void SetFriendTargetPanelActive(bool value)
    {
        friendTargetPanel.SetVisible(value);
    }

    /// <summary>
    /// Sets the panel's avatar and target distance only; visibility is left to
    /// SetFriendTargetPanelActive.
    /// </summary>
    public void SetupFriendTargetPanelActive(Texture2D texture, int distance)
    {
        friendTargetPanel.SetAvatar(texture);
        friendTargetPanel.SetTargetDistance(distance);
    }

    public void SetMyBestScorePanelActive(bool value)
    {
        myBestScorePanel.SetVisible(value);
    }

    public void UpdateMyBestScorePanel(int distance)
    {
        myBestScorePanel.SetTargetDistance(distance);
    }

    /// <summary>
    /// Restart snaps the purchase counter to the saved amount at once instead of counting toward
    /// it.
    /// </summary>
    public void UpdatePurchaseCounter()
    {
        purchaseMedalCounter.Restart();
    }
}
