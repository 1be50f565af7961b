/*
 * Exposes parameterless methods that fire UnityEvents set up in the inspector, one for an
 * animation start and one for a finish, so animation events or other callers can trigger them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class ButtonEventCatch : MonoBehaviour {
    public UnityEvent AnimationCallBack;
    public UnityEvent AnimationStartCall;
	// Use this for initialization
	void Start () {
	
	}

    public void OnAnimationStart()
    {
        TriggerAnimationStart();
    }

    public void OnButtonAnimFinish()
    {
        TriggerCallBack();
    }

    public void TriggerAnimationStart()
    {
        AnimationStartCall.Invoke();
    }

    public void TriggerCallBack()
    {
        AnimationCallBack.Invoke();
    }
}
