/*
 * Reads a marker name and an "x,y" position when constructed, then registers that marker with the
 * game when run and finishes at once.
 */
using UnityEngine;

namespace BNFScript{
public class SetMarkerCommand : Command {
	private string name;
	private Vector2 position;
	public SetMarkerCommand(string[] str)
	{
		name = str[1];
		position = Vector2.zero;

		// Text "4.5,2" gives (4.5, 2), parsed with invariant culture; a value without a comma
		// makes pos[1] throw.
		string[] pos = str[2].Split(',');
		position.x = float.Parse(pos[0], System.Globalization.CultureInfo.InvariantCulture);
		position.y = float.Parse(pos[1], System.Globalization.CultureInfo.InvariantCulture);
	}
	public override bool Run(float dt)
	{
		Game.Instance.AddMarker(name,position);
		return true;
	}
}
}
