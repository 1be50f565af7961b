/*
 * Is met when the game's last recorded user action equals the given name, then clears that action
 * so a later wait needs it done again.
 */
using UnityEngine;

namespace BNFScript{
	public class UserAction_WaitCondition : WaitCondition
	{
		private string _value;

		public UserAction_WaitCondition(string action)
		{
			_value = action;
		}

		public override bool Check(bool isFirstRun)
		{
			if(_value.Equals(Game.Instance.GetUserAction()))
			{
				Game.Instance.ResetUserAction();
				return true;
			}

			return false;
		}
	}
}
