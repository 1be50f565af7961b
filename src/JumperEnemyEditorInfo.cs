/*
 * Editor component that stores a vertical direction and a float offset as two strings, the
 * direction written as its integer value.
 */
using UnityEngine;

[ExecuteInEditMode]
[SelectionBase]
public class JumperEnemyEditorInfo : LevelObjectEditorInfo
{
    /// <summary>
    /// The values -1, 0 and 1 are what get saved, so "-1" loads as DOWN.
    /// </summary>
    public enum Direction
    {
        DOWN = -1,
        RANDOM = 0,
        UP = 1,
    }

    public Direction direction;
    public float meetTimeOffset;

    public override void Load(string[] properties)
    {
        if (properties == null || properties.Length < 1)
        {
            return;
        }

        // int.Parse accepts any integer, so a value outside -1..1 becomes an unnamed Direction.
        direction = (Direction)int.Parse(properties[0]);
        // An array with a single entry sets only the direction and leaves the offset unchanged.
        if (properties.Length > 1)
        {
            meetTimeOffset = float.Parse(properties[1], System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public override void Save(out string[] properties)
    {
        properties = new string[2];
        properties[0] = ((int)direction).ToString();
        properties[1] = meetTimeOffset.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
