/*
 * Plays the attached AudioSource once the player is alive, and pauses it while a menu is on
 * screen. It keeps the object on its followed target. Once that target falls behind the player's
 * center or is gone, it fades the volume out over timeToSilent seconds, then destroys itself if no
 * target remains.
 */
using UnityEngine;
public class DynamicAudioSource : MonoBehaviour
{
	enum Status
	{
		IDLE,
		PLAY,
		PAUSE,
		UNPAUSE
	};
	private Status status;
	public GameObject targetToFollow;
	public AudioSource audioSource;
	public float timeToSilent = 1.0f;
	private float timer;
	private bool isBeginSilent;
	void Awake()
	{
		audioSource = GetComponent<AudioSource>();
		status = Status.IDLE;
	}
	void LateUpdate()
	{
		if(status == Status.IDLE)
		{
			if(Game.Instance.IsPlayerAlive())
			{
				audioSource.Play();
				status = Status.PLAY;
			}
		}
		else if(status == Status.PLAY)
		{
			if(UIManager.Instance.IsMenuOnScreen() && audioSource.isPlaying)
			{
				audioSource.Pause();
				status = Status.PAUSE;
			}
		}
		else if(status == Status.PAUSE)
		{
			if(!UIManager.Instance.IsMenuOnScreen())
			{
				audioSource.UnPause();
				status = Status.PLAY;
			}
		}

		if((targetToFollow != null && targetToFollow.transform.position.x < Game.Instance.GetPlayerCenterPosition().x)
			|| targetToFollow == null)
		{
			isBeginSilent = true;
		}

		if(isBeginSilent)
		{
			timer += Time.deltaTime;
			// The fade is linear and the flag is never cleared. With timeToSilent 1 and timer
			// 0.25, the volume is 0.75.
			audioSource.volume = (timeToSilent - timer) / timeToSilent;
		}

		if( timer > timeToSilent && targetToFollow == null)
		{
			GameObject.Destroy(gameObject);
		}

		if(targetToFollow != null)
		{
			transform.position = targetToFollow.transform.position;
		}
	}
}
