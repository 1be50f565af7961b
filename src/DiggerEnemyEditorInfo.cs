/*
 * Editor component with one float offset that Save writes and Load reads as a single
 * invariant-culture string.
 */
using UnityEngine;

[ExecuteInEditMode]
[SelectionBase]
public class DiggerEnemyEditorInfo : LevelObjectEditorInfo
{
    public float meetTimeOffset;

    public override void Load(string[] properties)
    {
        if (properties == null || properties.Length < 1)
        {
            return;
        }

        // A missing or empty array leaves the offset unchanged, but non-numeric text throws.
        meetTimeOffset = float.Parse(properties[0], System.Globalization.CultureInfo.InvariantCulture);
    }

    public override void Save(out string[] properties)
    {
        properties = new string[1];
        properties[0] = meetTimeOffset.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
