/*
 * Exercises the Localization singleton, reset to English before each test. It covers key lookup
 * and language switching, format slots, escaped line breaks, thousands grouping, and labels named
 * txt_loc_ that take their text on the first frame.
 */
using GartaNix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests
{
    public LocalizationTests()
    {
        UnityHost.Reset();
        Localization.Instance.SetLanguage(Language.English);
    }

    [Fact]
    public void LooksUpKeysWithEnglishAsFallback()
    {
        Assert.Equal("PLAY", Localization.Instance.GetString("UI_PLAY"));
        // An unknown key yields an empty string, not the key itself.
        Assert.Equal(string.Empty, Localization.Instance.GetString("NO_SUCH_KEY"));

        Localization.Instance.SetLanguage(Language.Indonesian);
        // UI_PLAY has its own Indonesian text, while AT_DISTANCE still returns Marathon through
        // the fallback.
        Assert.Equal("MAIN", Localization.Instance.GetString("UI_PLAY"));
        Assert.Equal("Marathon", Localization.Instance.GetString("AT_DISTANCE"));
        Assert.Equal("id", Localization.Instance.GetCurrentLanguageCode());
    }

    [Fact]
    public void TextsKeepLineBreaksAndFormatSlots()
    {
        Assert.Equal("Run 500 m", string.Format(Localization.Instance.GetString("MS_DISTANCE"), 500));
        // Stored \n escapes must come back as real line breaks.
        Assert.DoesNotContain("\\n", Localization.Instance.GetString("UI_NVS_MANDATORY_TEXT"));
        // MenuMain swaps the age in the title for EU players.
        Assert.Contains("13", Localization.Instance.GetString("UI_POPUP_13YEARS_TITLE"));
    }

    [Fact]
    public void NumbersGroupThousandsByLanguage()
    {
        Assert.Equal("1,234,567", Localization.Instance.GetLocalizeNumber(1234567));
        Assert.Equal("999", Localization.Instance.GetLocalizeNumber(999));

        Localization.Instance.SetLanguage(Language.Vietnamese);
        // Vietnamese groups thousands with dots where English uses commas.
        Assert.Equal("1.234.567", Localization.Instance.GetLocalizeNumber(1234567));
    }

    [Fact]
    public void TextNamedTxtLocTakesItsUiKey()
    {
        var screen = new GameObject("Screen");
        screen.AddComponent<UIElement>();
        var label = new GameObject("txt_loc_play");
        label.transform.SetParent(screen.transform);
        Text text = label.AddComponent<Text>();
        var other = new GameObject("txt_loc_unknown_label");
        other.transform.SetParent(screen.transform);
        Text kept = other.AddComponent<Text>();
        kept.text = "as built";

        // One frame lets the UIElement on the parent fill its children. txt_loc_play gets the PLAY
        // text, and a name with no known key leaves the built text as it was.
        UnityHost.Step();

        Assert.Equal("PLAY", text.text);
        Assert.Equal("as built", kept.text);
    }
}
