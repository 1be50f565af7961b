/*
 * One row of the mission list. It shows a mission's description, progress and reward, plus a
 * button that claims a finished mission or spends medals to skip an unfinished one. The button
 * hands the current mission and this row to MiniMissionMgr. For the swap animation,
 * SetNextMissionData must store the following mission before DisplayNextMission shows it, and
 * StartTransition runs the coin flight and the Transition trigger.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniMissionItem : UIElement
{
    public Text Description;
    public Text Progress;
    public Text Reward;
    public Text Reward2;
    public Text SkipOrClaimText;
    public Sprite btn_Skip;
    public Sprite btn_Claim;
    public GameObject    SkipOrClaimButton;
    public Image SkipOrClaimImage;
    public Image SkipOrClaimIcon;
    public Image DoneIcon;
    public GameObject    RewardRemind;

    public Transform flyingCoinPosition;
    private string FlyingCoinsPrefab = "UI/flyingcoins";

    private MiniMissionBase currentMission;
    private MiniMissionBase nextMission;
    public Material GrayMaterial;

    public virtual void DisplayMission(MiniMissionBase mission, bool forceDisableClaim = false)
    {
        if (mission != null)
        {
            Description.text = mission.GetDescription();

            // The skip price comes from the wrapper's item lookup; a zero or negative result falls
            // back to 500. SetSkipPrices repeats the same lookup.
            int skipMissionPrice = GartaNix.LoopWrapper.Instance.GetItemPriceByName("skip_mission");
            if (skipMissionPrice <= 0) {
                skipMissionPrice = 500;
            }

            Reward.text = Localization.Instance.GetLocalizeNumber(mission.GetReward());
            Reward2.text = Localization.Instance.GetLocalizeNumber(mission.GetReward());

            // The progress string is split on '/', so it needs at least one '/', and part 1 is
            // taken as the target. A completed "10/10" shows the target in green over the target;
            // an unfinished "3/10" shows "3" in red over "10".
            string processString = mission.GetProcessString();

            if (mission.IsCompleted())
            {
                string[] splitProcess = processString.Split('/');
                processString = "<color=#57a600>" + splitProcess[1] + "</color>" + " / " + splitProcess[1];

                // The button sprite is found on a child named "Image"; claim and skip swap only
                // this sprite and the label.
                SkipOrClaimButton.transform.Find("Image").GetComponent<Image>().sprite = btn_Claim;
                SkipOrClaimText.text = Localization.Instance.GetString("UI_CLAIM");
            }
            else
            {
                string[] splitProcess = processString.Split('/');
                processString = "<color=#ad0735>" + splitProcess[0] + "</color>" + " / " + splitProcess[1];

                SkipOrClaimButton.transform.Find("Image").GetComponent<Image>().sprite = btn_Skip;
                SkipOrClaimText.text = Localization.Instance.GetString("UI_SKIP");

                // The gray material marks the skip as unaffordable when the price exceeds the
                // medal balance; null restores the default material.
                if (skipMissionPrice > GameSave.Instance.MedalAmount) {
                    SkipOrClaimIcon.material = GrayMaterial;
                    SkipOrClaimImage.material = GrayMaterial;
                }
                else {
                    SkipOrClaimIcon.material = null;
                    SkipOrClaimImage.material = null;
                }
                // SetSkipPrices also writes the skip price into Reward, so for unfinished missions
                // Reward shows the price while Reward2 keeps the mission reward.
                SetSkipPrices();
            }

            Progress.text = processString;

            currentMission = mission;
        }
        else
        {
            // With no mission, placeholder text is shown and currentMission keeps its previous
            // value.
            Description.text = "Out of mission! Please comeback later.";
            Progress.text = string.Empty;
            Reward.text = string.Empty;
            Reward2.text = string.Empty;
        }
    }

    /// <summary>
    /// Claims or skips depending on the current mission's state. A successful claim may show the
    /// rate-game popup. A skip plays a purchase or error sound based on MiniMissionMgr's result.
    /// The parent MissionBox then redraws every row, since medals spent here change which skip
    /// buttons are affordable.
    /// </summary>
    public void OnSkipOrClaimPressed()
    {

        if (currentMission.IsCompleted())
        {
            SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.CLAIM);
            if(Singleton<MiniMissionMgr>.Instance.ClaimMission(currentMission, this)) {
                Singleton<RateGameMgr>.Instance.ShowRateGamePopup();
            }
        }
        else
        {
            if(Singleton<MiniMissionMgr>.Instance.SkipMission(currentMission, this)) {
                SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.BUY_ITEM);
            }
            else {
                SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.ERROR);
            }
            
            GetComponentInParent<MissionBox>().RefreshButtonState();
        }
    }

    public void SetDisableClaim(bool isDisable)
    {
        if (isDisable)
        {
            GetComponent<Animator>().SetTrigger("DisableClaim");
        }
        else
        {
            GetComponent<Animator>().SetTrigger("Idle");
        }
    }

    public void SetNextMissionData(MiniMissionBase data)
    {
        nextMission = data;
    }

    /// <summary>
    /// Unless coins are being subtracted, spawns the flying-coin effect at flyingCoinPosition,
    /// aimed at the top bar coin counter, and hands it the callback. Otherwise the callback runs at
    /// once. Either way, the row's Transition animation starts.
    /// </summary>
    public void StartTransition(bool isMinusCoins = false, System.Action callbackCoinFlying = null)
    {
        if(isMinusCoins == false) {
            FlyingCoinMgr element = (FlyingCoinMgr)UIManager.Instance.AddUIElement(FlyingCoinsPrefab, UIManager.ElementLayer.FRONT);
            element.transform.position = flyingCoinPosition.position;
            element.SetDestination(UIManager.Instance.GetTopbarPurchaseCoin().transform);
            element.StartFlying(callbackCoinFlying);
        }
        else {
            callbackCoinFlying();
        }

        GetComponent<Animator>().SetTrigger("Transition");
    }

    /// <summary>
    /// Shows the mission stored by SetNextMissionData.
    /// </summary>
    public void DisplayNextMission()
    {
        currentMission = nextMission;
        DisplayMission(nextMission);
        SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.POPUP);
    }

    public void SetSkipPrices() {
        int skipMissionPrice = GartaNix.LoopWrapper.Instance.GetItemPriceByName("skip_mission");
        if (skipMissionPrice <= 0) {
            skipMissionPrice = 500;
        }

        if( skipMissionPrice > GameSave.Instance.MedalAmount) {
            SkipOrClaimIcon.material = GrayMaterial;
            SkipOrClaimImage.material = GrayMaterial;
        }
        else {
            SkipOrClaimIcon.material = null;
            SkipOrClaimImage.material = null;
        }

        Reward.text = skipMissionPrice.ToString();
    }

    /// <summary>
    /// Redraws the current mission, for example after the medal balance changes.
    /// </summary>
    public void RefreshButton() {
        DisplayMission(currentMission);
    }

    /// <summary>
    /// Returns the row to its idle animation, with the button shown and the done icon hidden.
    /// </summary>
    public void ResetButtonState() {
        GetComponent<Animator>().SetTrigger("Idle");
        SkipOrClaimButton.SetActive(true);
        DoneIcon.gameObject.SetActive(false);
    }
}
