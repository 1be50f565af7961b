/*
 * Shows a mission-complete banner, one at a time. A Display call while idle starts the banner, and
 * calls made while one is showing are queued and played in order. Update drives the states with
 * unscaled time, so it keeps running while the game is paused: PREDISPLAY waits FADE_IN_TIME,
 * DISPLAY lasts TimeDisplay, and CLOSING holds until OnFinishClose or Reset returns to IDLE.
 * Sounds are skipped when the parent object is named "MissionDropDown".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MissionCompletedPopup : UIElement
{
    public enum State
    {
        IDLE = 0,
        PREDISPLAY,
        DISPLAY,
        CLOSING,
    }

    public Text MissionName;
    public Image MissionIcon;
    public float TimeDisplay;
    private float Timer;

    public float FADE_IN_TIME;
    private float m_fadeInTime;

    public Animator m_animator;

    private State m_state;

    /// <summary>
    /// Pending banners, shown in first-in, first-out order.
    /// </summary>
    private Queue<MissionDisplayContent> m_missionStack;

    private SoundDefine.UI m_appearSFX = SoundDefine.UI.OBJECTIVE_COMPLETE_IN;
    private SoundDefine.UI m_disappearSFX = SoundDefine.UI.OBJECTIVE_COMPLETE_OUT;

    struct MissionDisplayContent
    {
        public string MissionDescription;
        public string MissionIcon;
    }

    public void Awake() {
        m_missionStack = new Queue<MissionDisplayContent>();
    }

    /// <summary>
    /// The sound choices are stored before the idle check, so a queued call also replaces the
    /// sounds of the banner already in progress. Queued entries keep only the name and icon, and
    /// are later shown with the default sounds.
    /// </summary>
    public void Display(string missionName, string missionIcon, SoundDefine.UI appearSFX = SoundDefine.UI.OBJECTIVE_COMPLETE_IN, SoundDefine.UI disappearSFX = SoundDefine.UI.OBJECTIVE_COMPLETE_OUT)
    {
        m_appearSFX = appearSFX;
        m_disappearSFX = disappearSFX;

        if (m_state == State.IDLE)
        {
            m_fadeInTime = FADE_IN_TIME;
            m_state = State.PREDISPLAY;

            MissionName.text = missionName;
            MissionIcon.sprite = UIManager.Instance.GetMissionIconByName(missionIcon);
        } else
        {
            MissionDisplayContent missionContent = new MissionDisplayContent();
            missionContent.MissionDescription = missionName;
            missionContent.MissionIcon = missionIcon;

            m_missionStack.Enqueue(missionContent);
        }
    }

    public void Update()
    {
        if (m_state == State.PREDISPLAY)
        {
            if (m_fadeInTime > 0)
            {
                m_fadeInTime -= Time.unscaledDeltaTime;
            } else
            {
                m_animator.SetTrigger("Display");

                if (!transform.parent.name.Equals("MissionDropDown"))
                {
                    SoundMgr.Instance.PlaySFX_UI(m_appearSFX);
                }
                

                m_state = State.DISPLAY;
                Timer = 0;
            }
            
        }

        // A queued banner starts once the state is back to idle, at most one per frame.
        if (m_state == State.IDLE)
        {
            if (m_missionStack.Count > 0)
            {
                MissionDisplayContent content = m_missionStack.Dequeue();
                Display(content.MissionDescription, content.MissionIcon);
            }
        } else if (m_state == State.DISPLAY)
        {
            Timer += Time.unscaledDeltaTime;
            // The check is strictly greater, so a Timer equal to TimeDisplay still waits one more
            // frame.
            if (Timer > TimeDisplay)
            {
                m_animator.SetTrigger("Close");

                if (!transform.parent.name.Equals("MissionDropDown"))
                {
                    SoundMgr.Instance.PlaySFX_UI(m_disappearSFX);
                }

                m_state = State.CLOSING;
            }
        }
    }

    public float GetRemainTime()
    {
        return TimeDisplay - Timer;
    }

    /// <summary>
    /// Moving Timer forward shortens the remaining display time; MissionDropDownList uses this to
    /// close rows together.
    /// </summary>
    public void PlusTime(float time)
    {
        Timer += time;
    }

    /// <summary>
    /// Returns any non-idle popup to idle immediately. The queue is left as it is;
    /// ClearMissionStack empties it.
    /// </summary>
    public void Reset()
    {
        if (m_state == State.IDLE)
        {
            return;
        }

        m_animator.SetBool("Display", false);
        m_animator.SetBool("Close", false);
        m_animator.SetTrigger("Idle");
        m_state = State.IDLE;
        
    }

    public void OnFinishClose()
    {
        m_state = State.IDLE;
    }

    public void ClearMissionStack()
    {
        m_missionStack.Clear();
    }
}
