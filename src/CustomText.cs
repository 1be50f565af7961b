/*
 * A Text whose stored string is rewrapped when the language is Thai. '|' marks the allowed break
 * points, and a newline is inserted before any segment that would overflow the rect's width. The
 * wrap uses m_Text as scratch while measuring preferredWidth, and then the setter stores the
 * wrapped result.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/CustomText")]
public class CustomText : Text
{
    public override string text
    {
        get
        {
            return this.m_Text;
        }
        set
        {
            base.text = value;

            m_Text = WordWrapItem(value);
        }
    }

    public string WordWrapItem(string text)
    {
        if(Localization.Instance.GetCurrentLanguage() == Language.Thai)
        {
            return WordWrap(text);
        }

        return text;
    }

    public string WordWrap(string text)
    {
        if (text == null)
            return string.Empty;

        StringBuilder result = new StringBuilder();

        // Example with a width that fits two segments: AB|CD|EF puts AB and CD on one line and EF
        // on the next. Empty segments are dropped, and a segment wider than the rect stays on its
        // own line.
        string[] words = text.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < words.Length;)
        {
            m_Text = string.Empty;
            m_Text += words[i];
            result.Append(words[i++]);

            while (this.preferredWidth < this.rectTransform.rect.width && i < words.Length)
            {
                m_Text += words[i];
                // The segment that overflows starts a new line and begins the next measurement
                // from that segment.
                if (this.preferredWidth >= this.rectTransform.rect.width)
                {
                    result.Append('\n');
                    m_Text = words[i];
                }

                result.Append(words[i++]);
            }

            if (i < words.Length)
                result.Append('\n');
        }
        return result.ToString();
    }
}
