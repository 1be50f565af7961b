/*
 * Turns the first touch into latched gesture flags (tap and three swipe directions) plus a live
 * drag state. Run forwards the touch's phase to BeginTouch, MoveTouch or EndTouch, which measure
 * path length, elapsed unscaled time and direction from the start point. Thresholds are in
 * centimetres and converted to pixels through the display's dots per centimetre. Flags stay set
 * until ResetGestures clears them, so the game can read them at any later point.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GameInputManager {
    public enum EGesture {
        TAP,
        SWIPE_DOWN,
        SWIPE_RIGHT,
        SWIPE_LEFT,
        COUNT
    }

    /// <summary>
    /// One latched flag per EGesture value, indexed by the enum value.
    /// </summary>
    private bool[] gestureStatus;

    private bool isDragging;

    private Vector2 startTouchPos = Vector2.zero;
    private Vector2 lastTouchPos = Vector2.zero;
    private Vector2 lastDragVector = Vector2.zero;
    private Vector2 lastDragVelocity = Vector2.zero;

    /// <summary>
    /// Total path length in pixels across all moves, not the straight-line distance from the start.
    /// </summary>
    private float dragDistance;

    private float dotsPerCentimeter;

    // time in seconds, which define how long the time you must held the finger in one
    // place before the gesture registered as tap
    private const float tapTime = 0.05f;
    /// <summary>
    /// Minimum time since touch-down before a swipe can register.
    /// </summary>
    private const float swipeTime = 0.05f;       

    // distance in centimeters
    private const float swipeMinDistance = 0.65f;

    // speed in centimeters/seconds
    private const float dragMoveSpeedLimit = 5.0f;

    /// <summary>
    /// tapPending and swipePending ensure that each touch produces at most one tap and one swipe
    /// check; recognising a swipe cancels the tap.
    /// </summary>
    private bool tapPending;

    private bool swipePending;

    private float startTouchTime;
    private float lastTouchTime;
    private float lastDragTime;

    public GameInputManager() {
        // Only one finger is tracked; UpdateTouch reads touch index 0.
        Input.multiTouchEnabled = false;

        dotsPerCentimeter = Singleton<DisplayDevice>.Instance.GetDotsPerCentimeter();

        gestureStatus = new bool[(int)EGesture.COUNT];
    }

    /// <summary>
    /// Resets all per-touch measurements and arms both gesture checks.
    /// </summary>
    private void BeginTouch(Vector2 pos) {
        isDragging = true;
        startTouchPos = pos;
        lastTouchPos = pos;
        lastDragVector = Vector2.zero;
        lastDragTime = 0.0f;
        lastDragVelocity = Vector2.zero;

        startTouchTime = Time.unscaledTime;
        lastTouchTime = startTouchTime;
        dragDistance = 0;

        tapPending = true;
        swipePending = true;
    }

    /// <summary>
    /// Final chance for a gesture: a swipe is checked once with the release point. If no swipe was
    /// recognised, a tap fires regardless of how far the finger moved.
    /// </summary>
    private void EndTouch(Vector2 pos) {
        lastDragVector = lastTouchPos - pos;
        isDragging = false;

        float curTime = Time.unscaledTime;
        dragDistance += Vector2.Distance(pos, lastTouchPos);

        // calculate the vector direction, positive x-axis is 0 degree, positive y-axis is 90 degree
        // negative x-axis is 180 degree, negative y-axis is 270 degree
        Vector2 vector = pos - startTouchPos;
        float interval = curTime - startTouchTime;
        float angle = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;

        // convert to use 360 degree
        if (angle < 0) {
            // Atan2 gives -180 to 180 degrees; adding 360 to the negatives maps them into 0 to
            // 360.
            angle = 360 + angle;
        }

        // to use screen axis direction instead of math axis direction
        angle = 360 - angle;

        // determine the swipe direction
        if (swipePending) {
            // Example: at 100 dots per cm, the swipe needs 65 pixels of path and at least 0.05 s.
            // Angles in the gaps between the ranges, including upward ones, produce no swipe.
            if (dragDistance >= swipeMinDistance * dotsPerCentimeter && interval >= swipeTime) {
                if (angle >= 40 && angle <= 140) {
                    SetGesture((int)EGesture.SWIPE_DOWN, true);
                    tapPending = false;
                } else if (angle >= 330 || angle <= 30) {
                    SetGesture((int)EGesture.SWIPE_RIGHT, true);
                    tapPending = false;
                } else if (angle >= 150 && angle <= 210) {
                    SetGesture((int)EGesture.SWIPE_LEFT, true);
                    tapPending = false;
                }
            }

            // Cleared even when no direction matched, so the release is the last swipe check for
            // this touch.
            swipePending = false;
        }

        if (tapPending) {
            tapPending = false;
            SetGesture((int)EGesture.TAP, true);
        }
    }

    /// <summary>
    /// Called for moved and stationary phases. A swipe can fire mid-drag as soon as the thresholds
    /// are met, and a tap fires early for a finger held perfectly still.
    /// </summary>
    private void MoveTouch(Vector2 pos) {

        if (!isDragging) {
            return;
        }

        float curTime = Time.unscaledTime;

        dragDistance += Vector2.Distance(pos, lastTouchPos);

        // calculate the vector direction, positive x-axis is 0 degree, positive y-axis is 90 degree
        // negative x-axis is 180 degree, negative y-axis is 270 degree
        Vector2 vector = pos - startTouchPos;
        float interval = curTime - startTouchTime;
        float angle = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;

        // convert to use 360 degree
        if (angle < 0) {
            angle = 360 + angle;
        }

        // to use screen axis direction instead of math axis direction
        angle = 360 - angle;

        // determine the swipe direction
        if (swipePending && dragDistance >= swipeMinDistance * dotsPerCentimeter && interval >= swipeTime) {
            if (angle >= 40 && angle <= 140) {
                SetGesture((int)EGesture.SWIPE_DOWN, true);
                tapPending = false;
                swipePending = false;
            } else if (angle >= 330 || angle <= 30) {
                SetGesture((int)EGesture.SWIPE_RIGHT, true);
                tapPending = false;
                swipePending = false;
            } else if (angle >= 150 && angle <= 210) {
                SetGesture((int)EGesture.SWIPE_LEFT, true);
                tapPending = false;
                swipePending = false;
            }
        }

        // detect time threshold for tap gesture
        if (tapPending && interval >= tapTime && dragDistance == 0.0f) {
            tapPending = false;
            SetGesture((int)EGesture.TAP, true);
        }

        // Per-frame displacement divided by per-frame time gives pixels per second, which
        // IsDraggingUp and IsDraggingDown read.
        lastDragVector = pos - lastTouchPos;
        lastDragTime = curTime - lastTouchTime;
        lastDragVelocity = lastDragVector / lastDragTime;

        lastTouchPos = pos;
        lastTouchTime = curTime;
    }

    public bool IsDragging() {
        return isDragging;
    }

    public bool IsDraggingUp() {
        // Example: at 100 dots per cm, upward drags of 500 pixels per second or faster count.
        return isDragging && lastDragVelocity.y >= (dotsPerCentimeter * dragMoveSpeedLimit);
    }
		
    public bool IsDraggingDown() {
        return isDragging && lastDragVelocity.y <= -(dotsPerCentimeter * dragMoveSpeedLimit);
    }

    private void UpdateTouch() {
        if (Input.touchCount <= 0) return;

		var touch = Input.GetTouch(0);
		//cancel if last action is to touch any UI
		if(!isDragging && EventSystem.current.IsPointerOverGameObject(touch.fingerId)){
			return;
		}
        Vector2 pos = touch.position;

        // Phases other than these three are not forwarded.
        if (touch.phase == TouchPhase.Began) {
            BeginTouch(pos);
        } else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) {
            MoveTouch(pos);
        } else if (touch.phase == TouchPhase.Ended) {
            EndTouch(pos);
        }
    }

    public void SetGesture(int id, bool val) {
        gestureStatus[id] = val;
    }

    public bool GetGestureStatus(EGesture type) {
        return gestureStatus[(int)type];
    }

    public bool GetKeyDown(KeyCode keyCode) {
        return Input.GetKeyDown(keyCode);
    }

    public bool GetKeyUp(KeyCode keyCode) {
        return Input.GetKeyUp(keyCode);
    }

    public bool GetKey(KeyCode keyCode) {
        return Input.GetKey(keyCode);
    }

    /// <summary>
    /// Must be called by the consumer after reading the gestures, since nothing else clears the
    /// latched flags.
    /// </summary>
    public void ResetGestures() {
        int gestureCount = (int)EGesture.COUNT;
        for (int i = 0; i < gestureCount; i++) {
            gestureStatus[i] = false;
        }
    }

    public void Run() {
        // Input is skipped while paused or while a UI element holds selection.
        if (Game.Instance.IsPause()) return;

        if (EventSystem.current.currentSelectedGameObject != null) return;
        UpdateTouch();
    }
}
