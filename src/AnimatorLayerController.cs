/*
 * Drives one layer of a Unity Animator from a table of clips and reports each clip's per-frame
 * events and hit-box changes through callbacks. Play only queues a clip. Update then starts it at
 * time zero, loads its events, hit boxes and properties, and rewinds all counters. PostUpdate
 * reads the layer's state, waits until the Animator reports the new state, and then walks events
 * and hit boxes up to the current frame. Calls run as Play, Update, then PostUpdate once the
 * Animator has advanced. Event and hit-box arrays must be sorted by frame, because each walk stops
 * at the first later frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimatorLayerController
{
	private Animator animator;
	private int layer;
	
	/// <summary>
	/// Receives an event's function name and parameter. Its bool result is ignored here.
	/// </summary>
	public delegate bool CallEventDelegate(string funcName, string parameter);
	private CallEventDelegate callEventAction;

	public delegate void UpdateHitBoxesDelegate(HitBoxShapeInfo[] shapes);
	private UpdateHitBoxesDelegate updateHitBoxesAction;

    public struct ClipInfo
    {
        public string animName;
		public AnimationClipExtraInfo extraInfo;
    };
	
	private List<ClipInfo> clipInfos;
	
	/// <summary>
	/// -1 means no clip. nextClipId &gt;= 0 marks a queued clip for Update to start.
	/// </summary>
	private int currentClipId;
	private int nextClipId;

	// animator parameter identifyHash
	private int currentAnimationNameHash;
	private int nextAnimationNameHash;
	
	// transition state
	private bool isInTransition;

	// current normalized time
	float normalizedTime;
	/// <summary>
	/// Whole loops completed by a looping clip, taken from the integer part of the Animator's
	/// normalized time.
	/// </summary>
	int loopCount;
	int lastLoopCount;

	// current clip extra info
	private AnimationClipExtraInfo currentClipExtraInfo;
	private int currentClipFrameCount;
	private bool currentClipLooping;

    // current clip events
    private AnimationClipEventInfo[] currentClipEvents;
    private int numCurrentClipEvents;

    private AnimationClipHitBoxInfo[] currentClipHitBoxes;
    private int numCurrentClipHitBoxes;

    private Dictionary<string, string> currentClipProperties;
	
	// clip runtime values
	private int lastEventIndex;
	/// <summary>
	/// Index of the first hit box not yet reached. lastEventIndex does the same for events, and
	/// both only move forward within one pass of a clip.
	/// </summary>
	private int lastHitBoxIndex;
	
	public AnimatorLayerController(Animator animator, int layer, List<ClipInfo> clipInfos = null)
	{
		this.animator = animator;
		this.layer = layer;
		
		this.callEventAction = null;
		this.updateHitBoxesAction = null;
		this.clipInfos = clipInfos;
		
		currentClipId = -1;
		nextClipId = -1;
		
		currentAnimationNameHash = 0;
		nextAnimationNameHash = 0;
		
		currentClipExtraInfo = null;
		currentClipEvents = null;
        currentClipHitBoxes = null;
        
		currentClipFrameCount = 0;
		currentClipLooping = false;

        currentClipProperties = new Dictionary<string, string>();
		
		// Starts in transition so PostUpdate processes nothing until a clip has been started and
		// the Animator reports it.
		isInTransition = true;
		
		lastEventIndex = 0;
		lastHitBoxIndex = 0;
	}
	
	public void SetCallEventAction(CallEventDelegate action)
	{
		this.callEventAction = action;
	}

	public void SetUpdateHitBoxesAction(UpdateHitBoxesDelegate action)
	{
		this.updateHitBoxesAction = action;
	}
	
	public float GetNormalizedTime()
	{
		return this.normalizedTime;
	}
	
	public int GetCurrentClipId()
	{
		return this.currentClipId;
	}

    /// <summary>
    /// Returns defaultValue both when the current clip lacks the property and when its text is not
    /// an integer.
    /// </summary>
    public int GetIntProperty(string name, int defaultValue)
    {
        string value;
        
        if (currentClipProperties.TryGetValue(name, out value))
        {
            int result;
            
            if (int.TryParse(value, out result))
                return result;
            return defaultValue;
        }
        return defaultValue;
    }

    /// <summary>
    /// Without a clip table nothing is queued, and id must index clipInfos. Asking for the clip
    /// already playing is ignored unless force is set, which restarts it.
    /// </summary>
    public void Play(int id, bool force)
	{
        if (clipInfos == null)
        {
            return;
        }

		if (id == currentClipId && !force)
			return;
		
		nextClipId = id;

		nextAnimationNameHash = Animator.StringToHash(clipInfos[id].animName);

		isInTransition = true;
	}
	
	public bool IsAtEndAnimation()
	{
		// PostUpdate wraps a looping clip's time to its fractional part, so this normally reports
		// true only for non-looping clips that have reached their end.
		return !isInTransition && normalizedTime >= 1.0f;
	}
	
	public bool IsInTransition()
	{
		return isInTransition;
	}
	
	/// <summary>
	/// Fires, in order, each unfired event whose frame is at or before curFrame, then moves past
	/// every hit box reached. Only the latest reached hit box's shapes are sent, and only when that
	/// index moved. Events are consumed even when no callback is set.
	/// </summary>
	private void ProcessClipInfo(float curFrame)
	{
		// process events
		if (currentClipEvents != null)
		{
			while (lastEventIndex < numCurrentClipEvents)
			{
				AnimationClipEventInfo eventInfo = currentClipEvents[lastEventIndex];
				
				if (eventInfo.frame <= curFrame)
				{
					if (callEventAction != null)
					{
						callEventAction(eventInfo.funcName, eventInfo.parameter);
					}
					lastEventIndex ++;
				}
				else
				{
					break;
				}
			}
		}

		// process hitboxes
		if (currentClipHitBoxes != null)
		{
			int oldLastHitBoxIndex = lastHitBoxIndex;
			
			while (lastHitBoxIndex < numCurrentClipHitBoxes)
			{
				AnimationClipHitBoxInfo hitBoxInfo = currentClipHitBoxes[lastHitBoxIndex];
				
				if (hitBoxInfo.frame <= curFrame)
				{
					lastHitBoxIndex ++;
				}
				else
				{
					break;
				}
			}
			
			// update hit boxes
			if (lastHitBoxIndex != oldLastHitBoxIndex)
			{
				if (lastHitBoxIndex > 0 && updateHitBoxesAction != null)
				{
					updateHitBoxesAction(currentClipHitBoxes[lastHitBoxIndex-1].shapes);
				}
			}
		}
	}
	
	public void Update(out bool changeAnim)
	{
		if (nextClipId >= 0)
		{
			changeAnim = true;
			
			// Restarts the state at normalized time 0 on this layer. isInTransition stays set
			// until PostUpdate sees the state.
			animator.Play(nextAnimationNameHash, layer, 0);
			
			currentClipExtraInfo = clipInfos[nextClipId].extraInfo;
            currentClipProperties.Clear();
			
			// A clip without extra info gets no events, hit boxes or properties, and a frame count
			// of 0, so every computed frame is 1.
			if (currentClipExtraInfo == null)
			{
				currentClipEvents = null;
				numCurrentClipEvents = 0;

				currentClipHitBoxes = null;
				numCurrentClipHitBoxes = 0;

				currentClipFrameCount = 0;
				currentClipLooping = false;
			}
			else
			{
				// clip data
				currentClipFrameCount = currentClipExtraInfo.numFrames;
				currentClipLooping = currentClipExtraInfo.isLoop;
				
				// event data
				currentClipEvents = currentClipExtraInfo.events;
				numCurrentClipEvents = currentClipEvents.Length;

				// Empty arrays are stored as null so ProcessClipInfo skips them.
				if (numCurrentClipEvents == 0)
				{
					currentClipEvents = null;
				}
				
				// hitboxes data
				currentClipHitBoxes = currentClipExtraInfo.hitBoxes;
				numCurrentClipHitBoxes = currentClipHitBoxes.Length;

				if (numCurrentClipHitBoxes == 0)
				{
					currentClipHitBoxes = null;
				}

                // properties
                AnimationClipProperty[] properties = currentClipExtraInfo.properties;
                for (int i=0 ; i<properties.Length ; i++)
                {
                    // Dictionary.Add throws if two properties share a name.
                    currentClipProperties.Add(properties[i].name, properties[i].value);
                }
			}
			
			currentClipId = nextClipId;
			nextClipId = -1;

			currentAnimationNameHash = nextAnimationNameHash;
			nextAnimationNameHash = 0;
			
			// Time and indices restart, so the new clip's events fire again from frame 1.
			normalizedTime = 0;
			loopCount = 0;
			lastLoopCount = 0;
			
			lastEventIndex = 0;
			lastHitBoxIndex = 0;
		}
		else
		{
			changeAnim = false;
		}
	}
	
	public void PostUpdate()
	{
		AnimatorStateInfo si = animator.GetCurrentAnimatorStateInfo(layer);

		if (isInTransition)
		{
			// Until the Animator reports the requested state's short name hash, time and events
			// are held back.
			if (si.shortNameHash == currentAnimationNameHash)
			{
				isInTransition = false;
				
				normalizedTime = si.normalizedTime;

				ProcessClipInfo(normalizedTime * currentClipFrameCount + 1);
			}
		}
		else
		{
			normalizedTime = si.normalizedTime;
			
			if (currentClipLooping)
			{
				lastLoopCount = loopCount;
				// A normalized time of 2.3 gives loopCount 2 and a wrapped time of 0.3.
				loopCount = (int)normalizedTime;
				
				normalizedTime -= loopCount;
				
				// begin new loop
				if (loopCount > lastLoopCount)
				{
					// When a new loop begins, the rest of the last pass is flushed by processing
					// past the final frame, and then the indices rewind.
					ProcessClipInfo(currentClipFrameCount + 1);
					
					lastEventIndex = 0;
					lastHitBoxIndex = 0;
				}
			}
			
			// Frames are counted from 1: with 20 frames and a time of 0.5, curFrame is 11, so
			// events up to frame 11 fire.
			ProcessClipInfo(normalizedTime * currentClipFrameCount + 1);
		}
	}
}
