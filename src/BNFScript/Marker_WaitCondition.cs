/*
 * Wait condition that is met once the player's position, shifted three units left, lies within the
 * given distance of a named marker, checked anew on every call.
 */
using UnityEngine;

namespace BNFScript{
	public class Marker_WaitCondition : WaitCondition
	{
		private string _markerName;
		private float _value;
		private Vector2 OffsetToWorldPos = new Vector2(3,0);

		public Marker_WaitCondition(string markerName, float distance)
		{
			_markerName = markerName;	
			_value = distance;
		}

		public override bool Check(bool isFirstRun)
		{
			// Example: player at (10,0) gives (7,0); with the marker at (8,0) the distance is 1,
			// so a range of 1.5 passes.
			if(Vector2.Distance(Game.Instance.GetPlayerPosition() - OffsetToWorldPos,Game.Instance.GetMarker(_markerName)) <= _value)
				return true;
			return false;
		}
	}
}
