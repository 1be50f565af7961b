using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
[SelectionBase]
public class UFOPatrolEnemyEditorInfo : LevelObjectEditorInfo
{
	public float meetTimeOffset;
	public float DestPosX;
	public float DestPosY;
	
#region Serialize
	public override void Load (string[] properties)
	{
		if (properties != null && properties.Length > 0)
		{
			meetTimeOffset = float.Parse(properties[0], System.Globalization.CultureInfo.InvariantCulture);
			DestPosX = float.Parse(properties[1], System.Globalization.CultureInfo.InvariantCulture);
			DestPosY = float.Parse(properties[2], System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public override void Save (out string[] properties)
	{
		properties = new string[3];

		properties[0] = meetTimeOffset.ToString(System.Globalization.CultureInfo.InvariantCulture);
		properties[1] = DestPosX.ToString(System.Globalization.CultureInfo.InvariantCulture);
		properties[2] = DestPosY.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}
#endregion

	private void OnGUI() {
	}
}
