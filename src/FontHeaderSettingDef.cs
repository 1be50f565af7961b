/*
 * Asset of per-language font settings: a font reference and name, a Unity font style, and header
 * styles, each with a colour, size, stroke and drop-shadow offset.
 */
using System;
using UnityEngine;

[Serializable]
public class DropShadowSetting
{
    public Color color;
    public Vector2 distance;
}

[Serializable]
public class HeaderStyleSetting
{
    public FontStyle fontHeader;
    public Color color;
    public int size;
    public float stroke;
    public DropShadowSetting dropShadow;
}

[Serializable]
public class SettingLanguage
{
    public FontModular fontModular;
    public string fontName;
    public UnityEngine.FontStyle FontStyleType;
    public HeaderStyleSetting[] headers;
}

public class FontHeaderSettingDef : ScriptableObject
{
    public SettingLanguage[] Settings;
}
