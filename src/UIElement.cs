/*
 * Localizes and restyles every Text under this object, inactive ones included, when it starts.
 * UpdateLocalization can be called again later to reapply. Texts with a HeaderStyle get font
 * settings, and texts whose names hold the detect marker get their string from Localization.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIElement : MonoBehaviour
{
	private string Localization_Detect = "txt_loc_";
	private string Localization_Prefix = "UI_";

	public virtual void Start()
	{
		UpdateLocalization();
	}

	public void UpdateLocalization()
	{
		Text[] texts = gameObject.GetComponentsInChildren<Text>(true);
		foreach (Text text in texts)
		{
			HeaderStyle header = text.GetComponent<HeaderStyle>();
			if (null != header)
			{
				FontSettingMgr.Instance.ApplySetting(text);
			}
			
			if (text.name.Contains(Localization_Detect))
			{
				// For example, a Text named "txt_loc_title" gives the key "UI_TITLE": the marker
				// is swapped for the prefix and the whole name is upper-cased.
				string key = text.name.Replace(Localization_Detect, Localization_Prefix).ToUpper();
				string value = Localization.Instance.GetString(key);
				if (string.IsNullOrEmpty(value))
				{
					Debug.LogWarning("Localization : Can't find text key " + key);
				}
				else
				{
					// A value equal to backslash-zero means "show nothing", so the text is blanked
					// and its Text component disabled.
					if(0 == value.CompareTo("\\0"))
                    {
						value = string.Empty;
						text.enabled = false;
					}

					text.text = value;
				}
			}
		}
	}
}
