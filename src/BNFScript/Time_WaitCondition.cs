/*
 * Waits a number of real seconds, unaffected by time scale; the first check only records the start
 * time and returns false, so even a zero wait takes two checks.
 */
using UnityEngine;

namespace BNFScript{
	public class Time_WaitCondition : WaitCondition
	{
		private float _value;
		float startTime;

		public Time_WaitCondition(float time)
		{
			_value = time;
		}

		public override bool Check(bool isFirstRun)
		{
			if(isFirstRun)
			{
				startTime = Time.realtimeSinceStartup;
				return false;
			}

			if(Time.realtimeSinceStartup - startTime >= _value)
				return true;
			return false;
		}
	}
}
