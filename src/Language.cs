/// <summary>
/// Game languages. The value is GameSave.LanguageSetting, an index into
/// MenuSoundOption.AvailableLanguage.
/// </summary>
public enum Language
{
    English,
    Indonesian,
    Thai,
    Vietnamese,
    Malaysian
}
