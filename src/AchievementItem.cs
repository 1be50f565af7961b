/*
 * Shows one achievement row in a list and handles claiming its reward. DisplayAchievement
 * refreshes the row, fills the texts, colors the progress, sets the star sprites, switches between
 * the claim, reward and done states, and then stores the row. Claim works from that stored row, so
 * DisplayAchievement must run before Claim. A claim redraws the row at once, but medals are
 * credited only when the flying-coin animation started by StartTransition calls back.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementItem : MonoBehaviour
{
    public Text Title;
    public Text Description;
    public Text Stage;
    public Text ShowMedal;
    public Text ClaimMedal;
    public Text Progress;

    public GameObject ClaimObject;
    public GameObject RewardObject;

    public Transform StarHolder;
    public GameObject StarItem;

    public Sprite m_iconMissionCompleted;
    public Sprite m_iconMissionNotCompleted;

    public Image m_achievementIcon;
    public Transform flyingCoinPosition;
    public GameObject doneIcon;

    private AchievementRow achi;
    private string FlyingCoinsPrefab = "UI/flyingcoins";

    public void Claim()
    {
        // Nothing happens unless the stored row reports completed. A ClaimReward result of -1
        // skips both the animation and the medal credit.
        if (this.achi.IsCompleted)
        {
            int coins = this.achi.ClaimReward();
            this.DisplayAchievement(achi);

            if (coins != -1)
            {
                // The medal total, the achievement list and the UI are updated only after the
                // coins finish flying, so the top bar changes when they arrive.
                this.StartTransition(false, delegate {
                    GameSave.Instance.MedalAmount += coins;
                    Singleton<AchievementMgr>.Instance.UpdateDisplayList();
                    UIManager.Instance.RefreshUI();
                });
            }
        }
    }

    public void DisplayAchievement(AchievementRow achi)
    {
        achi.Update();
        this.Title.text = achi.Title.ToString();
        this.Description.text = achi.Description;

        //Progress for display
        string currentText = achi.GetProcessString();
        // The progress string is split on '/' and must contain one. For example, "3/10" becomes
        // the current value wrapped in a color tag, followed by " / 10". The first color marks a
        // claimable or finished row, and the second marks one still in progress.
        if (achi.IsWaitingForClaim() || achi.IsFullCompleted)
        {
            string[] temp = currentText.Split(new char[] { '/' });
            currentText = "<color=#57a600>" + temp[0] + "</color> / " + temp[1];
        }
        else
        {
            string[] temp = currentText.Split(new char[] { '/' });
            currentText = "<color=#ad0735>" + temp[0] + "</color> / " + temp[1];
        }

        this.Progress.text = currentText;

        // Lit stars are capped at NUM_STAGE. Images past that count, or past Stage, get the
        // not-completed sprite.
        int showStar = Mathf.Min(achi.Stage, AchievementRow.NUM_STAGE);
        Image[] images = this.StarHolder.gameObject.GetComponentsInChildren<Image>();
        for (int i = 0; i < images.Length; i++)
        {
            if (i < showStar)
            {
                images[i].sprite = this.m_iconMissionCompleted;
            }
            else
            {
                images[i].sprite = this.m_iconMissionNotCompleted;
            }
        }

        this.ShowMedal.text = achi.RewardString.ToString();
        this.ClaimMedal.text = achi.RewardString.ToString();

        // Only the fully completed state hides Progress and clears its text.
        if (achi.IsFullCompleted)
        {
            this.ClaimObject.SetActive(false);
            this.RewardObject.SetActive(false);
            this.Progress.gameObject.SetActive(false);
            this.doneIcon.SetActive(true);
            this.Progress.text = string.Empty;
        }
        else if (achi.IsWaitingForClaim())
        {
            this.ClaimObject.SetActive(true);
            this.RewardObject.SetActive(false);
            this.doneIcon.SetActive(false);
        }
        else
        {
            this.ClaimObject.SetActive(false);
            this.RewardObject.SetActive(true);
            this.doneIcon.SetActive(false);
        }
        this.achi = achi;
    }

    public void SetAchievementIcon(Sprite icon)
    {
        this.m_achievementIcon.sprite = icon;
    }


    public void StartTransition(bool isMinusCoins = false, System.Action callbackCoinFlying = null)
    {
        // With isMinusCoins true the callback runs at once with no animation. Otherwise a
        // flying-coin element is spawned at flyingCoinPosition and runs the callback when it
        // reaches the top bar's coin icon.
        if (!isMinusCoins)
        {
            FlyingCoinMgr flyingCoin = (FlyingCoinMgr)UIManager.Instance.AddUIElement(FlyingCoinsPrefab, UIManager.ElementLayer.FRONT);

            flyingCoin.transform.position = this.flyingCoinPosition.position;

            flyingCoin.SetDestination(UIManager.Instance.GetTopbarPurchaseCoin().transform);

            flyingCoin.StartFlying(callbackCoinFlying);
        }
        else
        {
            callbackCoinFlying();
        }
    }
}
