using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Per-language text scale, limited to 0 to 2 in the inspector.
/// </summary>
[System.Serializable]
public class ScaleLanguageTextSetting
{
    public Language language;
    [Range(0.0f,2.0f)]
    public float scale;
}

/// <summary>
/// Holds header font style settings, with an alternative style for the low setting.
/// </summary>
public class HeaderStyle : MonoBehaviour
{

    public FontStyle header;
    public ScaleLanguageTextSetting[] scaleText;
    public bool IsApplyLowSetting;
    public FontStyle headerLowSetting;

    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
	}
}
