/*
 * Styles Unity UI Text elements for the current language from a FontHeaderSettingDef asset loaded
 * from Resources. InitLanguage caches the font, font style and header table of the entry whose
 * font group matches the language. ApplySetting reads that cached state to set a Text's font,
 * size, colour, drop shadow, stroke outline and per-language scale. InitLanguage has to run first;
 * until it finds an entry, ApplySetting returns without touching the text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FontSettingMgr
{
	SettingLanguage[] Settings;
	HeaderStyleSetting[] headerStyleSetting;
	const string fontPath = "Fonts/";

	Font font;
	Language curLang;
	UnityEngine.FontStyle fontStyleType;
	/// <summary>
	/// Thai has its own font group, while Indonesian, Vietnamese and Malaysian share one; a
	/// language missing from this map makes InitLanguage throw KeyNotFoundException.
	/// </summary>
	Dictionary<Language, FontModular> FontModularSetting = new Dictionary<Language, FontModular>(){ 
			{Language.English, FontModular.ENGLISH},
			{Language.Indonesian, FontModular.ASIAN},
			{Language.Thai, FontModular.ASIAN_THAI},
			{Language.Vietnamese, FontModular.ASIAN},
			{Language.Malaysian, FontModular.ASIAN}
		};
	public static FontSettingMgr instance = null;
	public static FontSettingMgr Instance {
		get {
			if(instance == null) {
				instance = new FontSettingMgr();
			}
			return instance;
		}
	}

	void Awake()
	{
		instance = this;

		curLang = Language.English;
	}

	// Init language at base scene load.
	public void InitLanguage (Language lang){
		curLang = lang;
		FontHeaderSettingDef fontSetting = Resources.Load<FontHeaderSettingDef>("Fonts/FontHeaderSettingDef");
		Settings = fontSetting.Settings;
		for(int i=0;i<Settings.Length ;i++){
			// Only the first entry with a matching group is used. An empty fontName keeps the
			// previously loaded font and style but still takes that entry's header table.
			if( FontModularSetting[lang] == Settings[i].fontModular ){
				if(Settings[i].fontName.CompareTo(string.Empty) != 0){
					font = (Font)Resources.Load(fontPath + Settings[i].fontName);
					fontStyleType = Settings[i].FontStyleType;
				}
				headerStyleSetting = Settings[i].headers;
				break;
			}
		}
	}

	public void ApplySetting(Text item)
	{
		// The Text must carry a HeaderStyle component, which is read here and again for the
		// low-setting header and the scale table.
		FontStyle _header = item.GetComponent<HeaderStyle>().header; 
		bool _isLowGraphic = false;
		// Font level 0 counts as low graphics: it may swap in the low-setting header, and further
		// down it turns shadow and outline off.
		if(GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.FONT_LEVEL) == 0)
		{
			_isLowGraphic = true;
			if(	item.GetComponent<HeaderStyle>().IsApplyLowSetting )
				_header = item.GetComponent<HeaderStyle>().headerLowSetting;
		}

		HeaderStyleSetting tempHeadStyle;
		if(headerStyleSetting != null)
			tempHeadStyle = headerStyleSetting[0];
		else
			return;

		// If no header matches, the first table entry stays as the fallback.
		for(int i=0;i<headerStyleSetting.Length;i++){
			if(_header==headerStyleSetting[i].fontHeader) {
				tempHeadStyle = headerStyleSetting[i];
				break;
			}
		}
		item.font = font;
		item.fontStyle = fontStyleType;
		// A size of zero or less keeps the Text's own font size.
		if(tempHeadStyle.size > 0) 
		{
			item.fontSize = tempHeadStyle.size;
		}
		item.color = tempHeadStyle.color;

		//===============DROP SHADOW SETTING=============
		Outline outlineComp = item.GetComponent<Outline>();
		// Outline derives from Shadow, so this array also holds the Outline. The low branch
		// therefore disables it as well, and the loop below skips it by instance ID, keeps the
		// last plain Shadow, and adds one if there is none.
		Shadow[] shadowComp = item.GetComponents<Shadow>();
		if(_isLowGraphic || (tempHeadStyle.dropShadow.distance.x == 0 && tempHeadStyle.dropShadow.distance.y == 0))
		{
			for(int i = 0; i< shadowComp.Length;i++)
				shadowComp[i].enabled = false;
		}
		else
		{
			Shadow tempShadowComp = null;
			for(int i = 0; i< shadowComp.Length;i++) 
			{
				if(outlineComp!=null && shadowComp[i].GetInstanceID() == outlineComp.GetInstanceID())
					continue;
				else
					tempShadowComp = shadowComp[i];
			}
			if(tempShadowComp==null)
				tempShadowComp = item.gameObject.AddComponent<Shadow>();
			
			tempShadowComp.effectColor = tempHeadStyle.dropShadow.color;
			tempShadowComp.effectDistance = tempHeadStyle.dropShadow.distance;
		}

		outlineComp = item.GetComponent<Outline>();
		if(outlineComp == null) 
		{
			outlineComp = item.gameObject.AddComponent<Outline>();
			outlineComp.enabled = true;
		}

		//===============STROKE SETTING=============
		// set default
		if(_isLowGraphic || tempHeadStyle.stroke == 0)
		{
			outlineComp.effectColor = new Color(0,0,0,0);
			outlineComp.enabled = false;
		}
		else
		{	
			outlineComp.enabled = true;
			outlineComp.effectColor = new Color(0,0,0,1); //black
			outlineComp.effectDistance = new Vector2(tempHeadStyle.stroke,tempHeadStyle.stroke);
		}

		//===============SCALE TEXT SETTING=============
		ScaleLanguageTextSetting[] tempLanguageSetting = item.GetComponent<HeaderStyle>().scaleText;
		// Resetting to one first stops a scale set for an earlier language from persisting; the
		// first entry matching curLang then sets a uniform scale.
		item.rectTransform.localScale = Vector3.one;
		if(tempLanguageSetting.Length > 0)
		{
			for(int i=0;i<tempLanguageSetting.Length;i++)
			{
				if(tempLanguageSetting[i].language == curLang){
					item.rectTransform.localScale = new Vector3(tempLanguageSetting[i].scale,tempLanguageSetting[i].scale,tempLanguageSetting[i].scale);
					break;
				}
			}
		}
	}
}
