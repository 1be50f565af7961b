/*
 * Shows an energy bar whose fill eases toward the latest reported fraction from 0 to 1 instead of
 * jumping to it. UpdateBarWithPercentage sets the target and starts a short FillBar pulse. Update
 * moves the shown value and ends the pulse, and UpdateBar plays the full-bar alert and sound once
 * each time the bar reaches 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class DashBar : MonoBehaviour
{
	public Image icon;
	public Image dashBar;
	public Image dashBarEffect;
	public int maxValue = 100;

	RectTransform rect;

	bool IsTriggeredFullEnergy = false;
	/// <summary>
	/// Fill moved per second, so going from 0.2 to 0.8 takes 0.6 / 0.5 = 1.2 seconds.
	/// </summary>
	private float DashBarUpdateSpeed = 0.5f;

	public Animator m_AlertAnimator;

	private float m_currentPercent;
	private float m_lastPercent;

	private float fill_ticker;
	private const float FILL_TICKER_TIMER = 0.5f;

	void Awake()
	{
		rect = GetComponent<RectTransform>();
        m_lastPercent = m_currentPercent = 0;
	}

    void OnEnable() {
        ResetAll();
    }

	public void UpdateBarWithPercentage(float percentage)
	{
		if (percentage < 0) return;
		// A rise restarts the 0.5 s FillBar pulse, but not while the full-bar state is latched.
		if (percentage > m_lastPercent && ! IsTriggeredFullEnergy)
        {
            fill_ticker = FILL_TICKER_TIMER;
            if(gameObject.activeSelf && ! m_AlertAnimator.GetBool("FillBar"))
            {
                m_AlertAnimator.SetBool("FillBar", true);
            }
        }
        
        m_currentPercent = percentage;
	}

	public void Update()
	{
        if(fill_ticker > 0)
        {
            fill_ticker -= Time.deltaTime;
            if(fill_ticker <= 0)
            {
                fill_ticker = 0;
                if (m_AlertAnimator.GetBool("FillBar"))
                {
                    m_AlertAnimator.SetBool("FillBar", false);
                }
            }
        }

		if (m_lastPercent == m_currentPercent) return;
        
        if (m_lastPercent < m_currentPercent)
        {
            m_lastPercent += DashBarUpdateSpeed * Time.deltaTime;
            // Clamping stops the step from overshooting the target and stepping back and forth
            // around it.
            if (m_lastPercent > m_currentPercent)
            {
                m_lastPercent = m_currentPercent;
            }
        }
        else
        {
            m_lastPercent -= DashBarUpdateSpeed * Time.deltaTime;
            if (m_lastPercent < m_currentPercent)
            {
                m_lastPercent = m_currentPercent;
            }
        }
        UpdateBar(m_lastPercent);
	}

    public void ResetAll() {
        // Snaps the shown value to the target with no easing.
        m_lastPercent = m_currentPercent;
        UpdateBar(m_lastPercent);
    }

	void UpdateBar(float value)  // always 0 - 1
	{
		// IsTriggeredFullEnergy latches the full state, so the alert and sound play once until the
		// value drops under 1 again.
		if (value >= 1 && !IsTriggeredFullEnergy)
		{
			value = 1;
			UpdateIconColor(Color.white);
			SetAlert(true);
			IsTriggeredFullEnergy = true;
			SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.POWERBAR_READY);
		}
		else if (value < 1)
		{

			// SetAlert(false) runs before the latch is cleared, so the Idle trigger fires only on
			// the first frame after leaving the full state.
			SetAlert(false);
			UpdateIconColor(Color.grey);
			IsTriggeredFullEnergy = false;
		}

		if (rect == null)
		{
			return;
		}

		dashBar.fillAmount = value;
		dashBarEffect.fillAmount = value;
	}

	void UpdateIconColor(Color color)
	{
		if (icon != null)
		{
			icon.color = color;
		}

	}

	public void SetAlert(bool isAlert)
	{
		if (isAlert)
		{
			m_AlertAnimator.SetTrigger("Alert");
            m_AlertAnimator.SetBool("FillBar", false);
            fill_ticker = 0;
		}
		else if (IsTriggeredFullEnergy)
		{
			m_AlertAnimator.SetTrigger("Idle");
		}
	}
}
