/*
 * Drives LoopWrapper from Unity's frame loop as a singleton component: Boot starts it and sets the
 * interval, Update calls it once per interval, and quit and pause events are forwarded to it.
 */
using UnityEngine;
using GartaNix;

namespace GartaNix
{
    class LoopAppUnity : MonoSingleton<LoopAppUnity>
    {
        public float UpdatePerSecond { get; set; }
        private float mUpdateTimer = 0;

        public void Boot(float updateFPS = 0.05f)
        {
            LoopWrapper.Instance.Start();
            UpdatePerSecond = updateFPS;
            mUpdateTimer = 0.0f;
            LoopWrapper.Instance.AskForNotificationPermission();
        }
      
        void Update()
        {
            // Unscaled time keeps the cadence when Time.timeScale changes; the timer starts at
            // zero, so the first frame after Boot ticks at once.
            mUpdateTimer -= Time.unscaledDeltaTime;
            if (mUpdateTimer <= 0)
            {
                LoopWrapper.Instance.Update(UpdatePerSecond);
                // Resetting to UpdatePerSecond makes it the seconds between calls, so 0.05 gives
                // about twenty calls per second; any overshoot below zero is dropped.
                mUpdateTimer = UpdatePerSecond;
            }
        }

        void OnApplicationQuit()
        {	
            LoopWrapper.Instance.OnApplicationQuit();
        }

        void OnApplicationPause(bool pause)
        {
            LoopWrapper.Instance.OnApplicationPause(pause);
        }

    }
}
