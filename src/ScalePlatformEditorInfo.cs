/*
 * Editor component for a platform Length units long. It saves the length and PlatformType as
 * strings, rebuilds one child tile per unit on Refresh, and reports fixed-height display bounds.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
[SelectionBase]
public class ScalePlatformEditorInfo : LevelObjectEditorInfo
{
	private static readonly string PREFAB_PATH = "Assets/Resources/LevelObjects/Prefabs/JungleBBB";	
	
	GameObject groundPrefab;
	GameObject platformPrefab;
	
	public int Length;
	public PlatformType Type;
	
	void Awake()
	{
	}

    public override void Load(string[] properties)
    {
        if (properties == null || properties.Length < 2)
        {
            return;
        }

        // Both parses throw on bad text, and Enum.Parse here is case-sensitive, so the type name
        // must match exactly.
        Length = int.Parse(properties[0]);
        Type = (PlatformType) Enum.Parse(typeof (PlatformType), properties[1]);
    }

    public override void Save(out string[] properties)
    {
        properties = new string[4];
        properties[0] = Length.ToString();
        properties[1] = Type.ToString();
    }

    /// <summary>
    /// Deletes every child with DestroyImmediate, which also works in edit mode. New tiles are
    /// built only when the parent has a SectionEditorInfo; otherwise the object is left empty.
    /// </summary>
    public override void Refresh()
	{
		while (transform.childCount>0)
		{
			DestroyImmediate (transform.GetChild(0).gameObject);
		}
		
        if (transform.parent == null)
        {
            return;
        }

        SectionEditorInfo sectionEditorInfo = transform.parent.gameObject.GetComponent<SectionEditorInfo>();
		if (sectionEditorInfo == null)
		{
			return;
		}
		
        GameObject prefab = (Type==PlatformType.LOW_PLATFORM) ? platformPrefab : groundPrefab;

        for (int i = 0; i < Length; i++)
		{
			GameObject pref = GameObject.Instantiate (prefab);
			pref.name = Type.ToString();
            pref.transform.parent = transform;
            // Tiles sit at i + 0.5, so each unit-wide tile is centred in its cell; a Length of 3
            // gives x = 0.5, 1.5 and 2.5.
            pref.transform.localPosition = new Vector2(i + 0.5f, 0);
		}
	}

    /// <summary>
    /// Bounds ignore rotation and scale. A low platform spans 2 units below to 1 above its
    /// position, any other type 4 below to 1 above, and both extend Length units to the right.
    /// </summary>
    protected override void UpdateDisplayRange()
    {
        minDisplay = maxDisplay = transform.position;
        
        if (Type==PlatformType.LOW_PLATFORM) 
        {
            minDisplay.y -= 2f;
            maxDisplay.y += 1f;
        }
        else
        {
            minDisplay.y -= 4f;
            maxDisplay.y += 1f;
        }
		
        maxDisplay.x += Length;
    }
}
