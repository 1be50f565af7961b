/*
 * Runs deferred actions from a static list that Update advances. AddJobs queues either a TimerJob,
 * which fires once its countdown reaches zero, or a DependencyJob, which fires the first time its
 * condition returns true. Each job fires once and is removed after the loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GartaNix{
	internal static class JobScheduler{
		static List<Job> mJobs = new List<Job>();
		static List<Job> mWillRemoveItem = new List<Job>();

		abstract class Job{
			protected System.Action invoker;

			protected Job(){
				
			}

			internal virtual bool IsDone(){
				return false;
			}
			internal virtual void Update(float dtSec){
				
			}

			internal void TriggerAction(){
				try{
					if(invoker != null)
						invoker();
				} catch(Exception ex){
					Utility.LogError("[JobScheduler] Trigger Action crash " + ex.StackTrace);
				}				
			}
		}

		class TimerJob:Job{
			internal float timeOutSec;

			internal TimerJob(System.Action job, float timeOutSec = 0):base(){
				this.invoker = job;
				this.timeOutSec = timeOutSec;
			}
			internal override bool IsDone(){
				// A timeout of zero or less counts as done at once, so the job fires on the next
				// Update.
				return this.timeOutSec <= 0;
			}
			internal override void Update(float dtSec){
				if(timeOutSec <= 0){
					return;
				}
				this.timeOutSec -= dtSec;
			}
		}

		class DependencyJob:Job{
			internal System.Func<bool> conditions;

			internal DependencyJob(System.Action job, System.Func<bool> conditions):base(){
				this.invoker = job;
				this.conditions = conditions;
			}
			internal override bool IsDone(){
				// Polled on every Update until it returns true.
				return conditions();
			}
		}

		public static void AddJobs(System.Action job, float timeoutSec = 0){
			mJobs.Add(new TimerJob(job, timeoutSec));
		}
		public static void AddJobs(System.Action job, System.Func<bool> dependency){
			mJobs.Add(new DependencyJob(job, dependency));
		}

		public static void Update(float dtSec){
			// Jobs added by a firing action lie beyond this count and are first checked on the
			// next Update.
			int numJobs = mJobs.Count;
			if(numJobs <= 0)
				return;
			for (int i = 0; i < numJobs; i++){
				Job job = mJobs[i];
				// Update runs before IsDone, so a 0.5 s timer given dtSec 0.5 fires in that same
				// call.
				job.Update(dtSec);
				if(job.IsDone()){
					job.TriggerAction();
					mWillRemoveItem.Add(job);
				}
			}	
			if(mWillRemoveItem.Count > 0){
				foreach (Job item in mWillRemoveItem){
					mJobs.Remove(item);
				}
				mWillRemoveItem.Clear();
			}	
		}

	}
}
