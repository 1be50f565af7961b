using System.Collections.Generic;
using System.Globalization;
using GartaNix;
using UnityEngine;

/// <summary>
/// The game's text in the current language. Each language is a text file
/// Resources/Localization/&lt;Language&gt;.txt of "KEY=text" lines, with "\n" for a line break. A key
/// missing from a language falls back to English, and a key missing from English gives an empty
/// string. Thai text may hold '|' between words, where CustomText may break lines.
/// </summary>
public class Localization : Singleton<Localization>
{
    private const string PATH = "Localization/";

    private Dictionary<string, string> englishStrings;
    private Dictionary<string, string> strings;
    private Language currentLanguage;
    private NumberFormatInfo numberFormat;

    public Localization()
    {
        englishStrings = Load(Language.English);
        SetLanguage(Language.English);
    }

    private static Dictionary<string, string> Load(Language language)
    {
        Dictionary<string, string> table = new Dictionary<string, string>();
        TextAsset asset = Resources.Load<TextAsset>(PATH + language.ToString());
        foreach (string line in asset.text.Split('\n'))
        {
            // Only the first '=' separates, so the text may hold more of them.
            int separator = line.IndexOf('=');
            if (separator > 0)
            {
                table[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).TrimEnd('\r').Replace("\\n", "\n");
            }
        }
        return table;
    }

    public void SetLanguage(Language language)
    {
        currentLanguage = language;
        strings = language == Language.English ? englishStrings : Load(language);

        // Indonesian and Vietnamese group thousands with a dot, the others with a comma.
        numberFormat = new NumberFormatInfo();
        numberFormat.NumberGroupSeparator = (language == Language.Indonesian || language == Language.Vietnamese) ? "." : ",";
    }

    public Language GetCurrentLanguage()
    {
        return currentLanguage;
    }

    /// <summary>
    /// The two-letter code of the current language, for example "th".
    /// </summary>
    public string GetCurrentLanguageCode()
    {
        return LoopWrapper.Language.GetLanguageString(GetMappedLoopLanguageCode(currentLanguage));
    }

    public string GetString(string key)
    {
        string value;
        if (strings.TryGetValue(key, out value) || englishStrings.TryGetValue(key, out value))
        {
            return value;
        }
        return string.Empty;
    }

    /// <summary>
    /// The text without the Thai word-break marks, for places that don't go through CustomText
    /// such as notifications.
    /// </summary>
    public string GetOriginalString(string key)
    {
        return GetString(key).Replace("|", string.Empty);
    }

    /// <summary>
    /// The number with its thousands grouped, for example 1234567 as "1,234,567" in English and
    /// "1.234.567" in Indonesian.
    /// </summary>
    public string GetLocalizeNumber(int number)
    {
        return number.ToString("#,0", numberFormat);
    }

    public static LoopWrapper.Language.LanguageCode GetMappedLoopLanguageCode(Language language)
    {
        switch (language)
        {
            case Language.Indonesian:
                return LoopWrapper.Language.LanguageCode.Indonesian;
            case Language.Thai:
                return LoopWrapper.Language.LanguageCode.Thai;
            case Language.Vietnamese:
                return LoopWrapper.Language.LanguageCode.Vietnamese;
            case Language.Malaysian:
                return LoopWrapper.Language.LanguageCode.Malaysia;
            default:
                return LoopWrapper.Language.LanguageCode.English;
        }
    }

    /// <summary>
    /// A device language the game doesn't have gives English.
    /// </summary>
    public static Language GetGameLanguageFromLoopLanguageCode(LoopWrapper.Language.LanguageCode code)
    {
        switch (code)
        {
            case LoopWrapper.Language.LanguageCode.Indonesian:
                return Language.Indonesian;
            case LoopWrapper.Language.LanguageCode.Thai:
                return Language.Thai;
            case LoopWrapper.Language.LanguageCode.Vietnamese:
                return Language.Vietnamese;
            case LoopWrapper.Language.LanguageCode.Malaysia:
                return Language.Malaysian;
            default:
                return Language.English;
        }
    }
}
