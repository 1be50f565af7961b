/*
 * A countdown timer with a one-shot latch. Update counts down, IsDone reports that zero has been
 * reached, and JustDone returns true once per completion.
 */
using UnityEngine;

namespace GartaNix{
	public class Timer
	{
		public Timer(float delaySec, bool initialDone = false){
			mTimeDefaultVal = delaySec;
			Reset();
			if(initialDone)
				ForceDone();
		}
		public void ForceDone(){
			mTimeValue = 0;
			isJustDone = true;
		}
		public void UpdateDelayTime(float val){
			// Takes effect only at the next Reset.
			mTimeDefaultVal = val;
		}
		public void Reset(){
			mTimeValue = mTimeDefaultVal;
			isJustDone = false;
		}
		public void Update(float dtSec){
			// With a delay of zero or less the latch is never set here, so JustDone stays false
			// unless ForceDone is called.
			if (mTimeValue <= 0) {
				return;
			}
			float preVal = mTimeValue;
			mTimeValue -= dtSec;
			if (preVal > 0 && mTimeValue <= 0f) {
				mTimeValue = 0f;
				isJustDone = true;
			}
		}
		public bool JustDone(){
			if(isJustDone){
				isJustDone = false;
				return true;
			}
			return false;
		}
		public bool IsDone()
		{
			return mTimeValue <= 0;
		}

		float mTimeValue;
		float mTimeDefaultVal;

		bool isJustDone;

	}
}
