using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
[SelectionBase]
public class SpiderEditorInfo : LevelObjectEditorInfo
{
	public float meetTimeOffset;
	
#region Serialize
	public override void Load (string[] properties)
	{
		if (properties != null && properties.Length > 0)
		{
			meetTimeOffset = float.Parse(properties[0], System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public override void Save (out string[] properties)
	{
		properties = new string[1];
		
		properties[0] = meetTimeOffset.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}
#endregion
}
