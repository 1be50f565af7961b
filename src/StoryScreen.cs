using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The intro story shown on the first launch: its pages (keys STORY_01 onward) follow one another,
/// each for pageTime seconds of real time or until a tap.
/// </summary>
public class StoryScreen : UIElement
{
    private const string PAGE_KEY_FORMAT = "STORY_{0:D2}";

    public Text m_pageText;
    public int pageCount = 4;
    public float pageTime = 4.0f;

    public IEnumerator Run()
    {
        for (int i = 1; i <= pageCount; ++i)
        {
            m_pageText.text = Localization.Instance.GetString(string.Format(PAGE_KEY_FORMAT, i));

            // Waits a frame first, so the tap that ended the last page doesn't also end this one.
            yield return null;

            float waitTime = pageTime;
            while (waitTime > 0.0f && !IsTapped())
            {
                waitTime -= Time.unscaledDeltaTime;
                yield return null;
            }
        }
    }

    private bool IsTapped()
    {
        return Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began;
    }
}
