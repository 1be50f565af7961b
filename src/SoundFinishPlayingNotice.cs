using System;

using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundFinishPlayingNotice : MonoBehaviour {
    public Action OnSoundFinish;
    private AudioSource audioSrc;

	// Use this for initialization
	void Awake () {
        audioSrc = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update () {
        // Also true before playback starts, so start the clip first.
        if(audioSrc.isPlaying == false) {
            OnSoundFinish();
            // Removes only this component, so the callback runs once.
            Destroy(this);
        }
	}
}
