/*
 * Chooses a graphics quality level at startup, scales rendering down on high-density screens, and
 * sets every per-feature game option from that level. Init first picks LOW or HIGH from the GPU
 * tier, then lets LookupOverride replace it from a per-device list in Resources, caching the
 * answer in PlayerPrefs so later launches skip the file. Every option slot is then filled with 0
 * for LOW or 1 otherwise, and the frame pacing follows FPS_LEVEL. Until Init runs, GetGameOption
 * returns 0 for every option.
 */
using UnityEngine;
using UnityEngine.Rendering;

public static class GraphicProfiler
{
	/// <summary>
	/// PlayerPrefs key: -1 (the default) means not yet looked up, -2 means the device was not in
	/// the list, and any other value is the cached QualityLevel.
	/// </summary>
	static readonly string OVERRIDE_PROFILE_CACHE = "OverrideGraphicProfile";
	
	public enum GameOption
	{
		FPS_LEVEL = 0,
		GAME_EFFECT_LEVEL,
		BACKGROUND_LEVEL,
		MODEL_LEVEL,
		DECORATION_LEVEL,
		FONT_LEVEL,
		MUSIC_LEVEL,
		COUNT
	}

	public enum QualityLevel
	{
		LOW = 0,
		HIGH,
		VERY_HIGH
	}
	
	/// <summary>
	/// One slot per GameOption, indexed by the enum value; COUNT only sizes the array.
	/// </summary>
	static int[] gameOptions = new int[(int)GameOption.COUNT];
	
	static QualityLevel qualityLevel = QualityLevel.LOW;
	
	public static QualityLevel GetQualityLevel()
	{
		return qualityLevel;
	}
	
	static void SetGameOption(GameOption option, int value)
	{
		gameOptions[(int)option] = value;
	}
	
	public static int GetGameOption(GameOption option)
	{
		return gameOptions[(int)option];
	}
	
	public static void Init()
	{
		GraphicsTier tier = Graphics.activeTier;
		// Only Tier1 maps to LOW and every other tier to HIGH; Init never chooses VERY_HIGH.
		if (tier == GraphicsTier.Tier1)
		{
			qualityLevel = QualityLevel.LOW;
		}
		else
		{
			qualityLevel = QualityLevel.HIGH;
		}

        // The starting value is discarded unless LookupOverride returns true.
        QualityLevel overrideProfile = QualityLevel.LOW;
        if (LookupOverride(ref overrideProfile))
        {
            qualityLevel = overrideProfile;
        }
		
		// Support big screen resolution device
		{
			float dpi = DisplayDevice.Instance.GetDPI();
			// Example: a 1080x1920 screen at 400 dpi is 2.7 by 4.8 inches, a diagonal of about
			// 5.5, so it is not large and HIGH targets 326 PPI.
			float w = Screen.width / Screen.dpi;
			float h = Screen.height / Screen.dpi;
			float diagonal = Mathf.Sqrt(w*w+h*h);
			
			bool largerDisplay = diagonal > 6.5f;
			float renderingPPI = largerDisplay ? 290 : 326; // High profile
			if (qualityLevel == QualityLevel.LOW)
			{
				renderingPPI = largerDisplay ? 132 : 196;
			}
			
			// The scale uses the DisplayDevice DPI rather than Screen.dpi. It only ever shrinks: a
			// 326 target on a 400 DPI device gives 0.815 and is applied, while a value of 1 or
			// more leaves the screen scale untouched.
			float scale = renderingPPI / dpi;
			if (scale < 1)
			{
				DisplayDevice.Instance.SetScreenScale(scale);
			}
		}
		
		if (qualityLevel == QualityLevel.LOW)
		{
			SetGameOption(GameOption.FPS_LEVEL, 0);
			SetGameOption(GameOption.GAME_EFFECT_LEVEL, 0);
			SetGameOption(GameOption.BACKGROUND_LEVEL, 0);
			SetGameOption(GameOption.MODEL_LEVEL, 0);
			SetGameOption(GameOption.DECORATION_LEVEL, 0);
			SetGameOption(GameOption.FONT_LEVEL, 0);
			SetGameOption(GameOption.MUSIC_LEVEL, 0);
		}
		else
		{
			SetGameOption(GameOption.FPS_LEVEL, 1);
			SetGameOption(GameOption.GAME_EFFECT_LEVEL, 1);
			SetGameOption(GameOption.BACKGROUND_LEVEL, 1);
			SetGameOption(GameOption.MODEL_LEVEL, 1);
			SetGameOption(GameOption.DECORATION_LEVEL, 1);
			SetGameOption(GameOption.FONT_LEVEL, 1);
			SetGameOption(GameOption.MUSIC_LEVEL, 1);
		}

		int fps = GetGameOption(GameOption.FPS_LEVEL);
		// A vSyncCount of 2 presents every second vertical blank, for example 30 fps on a 60 Hz
		// panel; 0 turns vsync off so that targetFrameRate takes effect.
		if (fps == 0)
		{
			QualitySettings.vSyncCount = 2;
		}
		else
		{
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = 60;
		}
	}
    static bool LookupOverride(ref QualityLevel output)
    {
        int cached = PlayerPrefs.GetInt(OVERRIDE_PROFILE_CACHE, -1);
        if (cached == -2)
        {
            return false;
        }

        if (cached != -1)
        {
            output = (QualityLevel)cached;
            return true;
        }

        // The model name is lowercased, so entries in the file must be lowercase to match.
        // Reaching the end of the file without a match caches -2, so the file is not read again on
        // later launches.
        string device = SystemInfo.deviceModel.ToLower();
        TextAsset overrideFile = Resources.Load("GraphicProfiler/customDevice") as TextAsset;
        if (overrideFile == null)
        {
            return false;
        }

        string text = overrideFile.text;
        // Trim on each line also strips a trailing '\r', so files with CRLF line endings still
        // match.
        string[] lines = text.Split(new []{'\n'});
        for (int i = 0; i < lines.Length; i++)
        {
            string[] devices = lines[i].Trim().Split(new[]{';'});
            // Each usable line has the form model;profile. Lines without exactly one ';' are
            // skipped, and any profile other than "1" counts as LOW.
            if (devices.Length == 2)
            {
                string d = devices[0];
                string p = devices[1];
                if (device.Equals(d))
                {
                    if (p.Equals("1"))
                    {
                        output = QualityLevel.HIGH;
                    }
                    else
                    {
                        output = QualityLevel.LOW;
                    }

                    PlayerPrefs.SetInt(OVERRIDE_PROFILE_CACHE, (int)output);
                    Resources.UnloadAsset(overrideFile);
                    return true;
                }
            }
        }

        // if not supported
        PlayerPrefs.SetInt(OVERRIDE_PROFILE_CACHE, -2);
        Resources.UnloadAsset(overrideFile);
        return false;
    }
}
