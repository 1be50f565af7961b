using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Card announcing a rescued character, shown in a left corner while the run is slowed. The next
/// rescuable character is loaded ahead with LoadData; Show keeps the card up for showTime seconds
/// of real time.
/// </summary>
public class RescueEffect : UIElement
{
    public enum Anchor
    {
        LEFT_UP,
        LEFT_DOWN
    }

    private const string PORTRAIT_PATH = "UI/RescueEffect/";

    public RectTransform m_card;
    public Image m_portrait;
    public Text m_nameText;

    public Vector2 leftUpPosition;
    public Vector2 leftDownPosition;

    public float showTime = 1.5f;
    private float remainTime;

    public void Awake()
    {
        gameObject.SetActive(false);
    }

    public void LoadData(string playerName)
    {
        m_portrait.sprite = Resources.Load<Sprite>(PORTRAIT_PATH + playerName);
        m_nameText.text = Localization.Instance.GetString("MC_NAME_" + playerName.ToUpper()).ToUpper();
    }

    public void UnloadData()
    {
        m_portrait.sprite = null;
        m_nameText.text = string.Empty;
    }

    /// <summary>
    /// LEFT_UP for a rescue above the camera's centre, LEFT_DOWN for one below it.
    /// </summary>
    public void SetAnchor(Anchor anchor)
    {
        m_card.anchoredPosition = anchor == Anchor.LEFT_UP ? leftUpPosition : leftDownPosition;
    }

    public void Show()
    {
        remainTime = showTime;
        gameObject.SetActive(true);
    }

    public bool IsShowing()
    {
        return gameObject.activeSelf;
    }

    public void Update()
    {
        // Real time, because the run is slowed to a tenth while the card is up.
        remainTime -= Time.unscaledDeltaTime;
        if (remainTime <= 0.0f)
        {
            gameObject.SetActive(false);
        }
    }
}
