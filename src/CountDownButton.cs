/*
 * Counts a time span down once per second on its own label and refreshes the UI when it reaches
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountDownButton : MonoBehaviour {

    public Text CountDown;

    int hours;
    int minutes;
    int seconds;
    float ticker = 0;
    private bool isDoneCountDown = true;

	// Use this for initialization
	void Start () {
        ticker = 0;
        CountDown.text = string.Empty;
	}

    public bool IsDoneCountDown()
    {
        return isDoneCountDown;
    }

    public void SetText(string text)
    {
        CountDown.text = text;
    }

    public void SetRemainTime(System.TimeSpan remain)
    {
        // Only the Hours, Minutes and Seconds components are kept. A span that is all zero there
        // counts as done at once and shows nothing.
        CountDown.text = string.Empty;
        this.hours = remain.Hours;
        this.minutes = remain.Minutes;
        this.seconds = remain.Seconds;

        isDoneCountDown = ((this.hours + this.minutes + this.seconds) <= 0);
    }

    // Update is called once per frame
    void Update () {
        if (isDoneCountDown)
        {
            return;
        }

        ticker += Time.deltaTime;
        // Each tick subtracts one second and keeps the remainder, so frame time is not lost.
        // Borrowing turns 01:00:00 into 00:59:59. From 00:00:00 the hours go negative, which ends
        // the countdown, clears the label and refreshes the UI.
        if (ticker > 1)
        {
            ticker--;

            if (--seconds < 0)
            {
                seconds = 59;

                if (--minutes < 0)
                {
                    minutes = 59;

                    if (--hours < 0)
                    {
                        isDoneCountDown = true;
                        CountDown.text = string.Empty;
                        hours = minutes = seconds = 0;
                        UIManager.Instance.RefreshUI();
                        return;
                    }
                }
            }
        }
        

        CountDown.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
    }
}
