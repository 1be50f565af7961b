/*
 * Detects horizontal swipes of the first touch and reports them through IsSwipeLeft and
 * IsSwipeRight. Update clears the state and then reads the touch each frame, so a swipe is seen
 * only in the frame its touch ends, until this component's next Update.
 */
using UnityEngine;

public class UITouchManager : MonoBehaviour
{
    public static UITouchManager Instance;

    public enum State
    {
        NONE,
        SWIPE_LEFT,
        SWIPE_RIGHT
    }

    /// <summary>
    /// Minimum horizontal travel in screen pixels between press and release. With 50, a drag from x
    /// 300 to x 240 (-60) is a left swipe; to x 260 (-40) it is none.
    /// </summary>
    public float DISTANCE_DETECT_SWIPE = 50;

    private Vector2 previousTouchPos;
    private State m_lastState;
    
    private void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        ResetState();
        UpdateTouch();        
    }

    void ResetState()
    {
        m_lastState = State.NONE;
    }

    public bool  IsSwipeLeft()
    {
        return m_lastState == State.SWIPE_LEFT;
    }

    public bool IsSwipeRight()
    {
        return m_lastState == State.SWIPE_RIGHT;
    }

    void UpdateTouch()
    {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    previousTouchPos = touch.position;
                    break;

                case TouchPhase.Ended:
                    Vector2 currentTouchPos = touch.position;
                    // Only x is compared, so a mostly vertical drag still counts once its
                    // horizontal part passes the threshold.
                    Vector2 scrollTouchDirection = currentTouchPos - previousTouchPos;
                    if (scrollTouchDirection.x < -DISTANCE_DETECT_SWIPE)
                    {
                        m_lastState = State.SWIPE_LEFT;
                    }
                    else if (scrollTouchDirection.x > DISTANCE_DETECT_SWIPE)
                    {
                        m_lastState = State.SWIPE_RIGHT;
                    }
                    break;
            }
        }
    }

    void UpdateMouse()
    {
        if (Input.GetMouseButtonDown(0))
        {
            previousTouchPos = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Vector2 currentTouchPos = Input.mousePosition;
            Vector2 scrollTouchDirection = currentTouchPos - previousTouchPos;
            if (scrollTouchDirection.x < -DISTANCE_DETECT_SWIPE)
            {
                m_lastState = State.SWIPE_LEFT;
            }
            else if (scrollTouchDirection.x > DISTANCE_DETECT_SWIPE)
            {
                m_lastState = State.SWIPE_RIGHT;
            }
        }
    }
}
