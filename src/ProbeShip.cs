/*
 * Moves a ship that comes down from above the screen to a point, waits, carries the player, and
 * leaves. Appear moves it from 10 units above the screen top toward endPos at 50 units per second
 * and switches to WAIT on arrival. Away retargets 5 units to the right at the same height and ends
 * in GOT_AWAY, which HasGotAway reports. Fly and Drop only set the state and animator triggers. A
 * coroutine plays a start sound and then a loop, which Update mutes while menus or popups are
 * showing. Destroy waits for the end sound before removing the object and unloading the sound
 * pack.
 */
using System.Collections;
using UnityEngine;

public class ProbeShip : MonoBehaviour
{
    // Constants
	private const float MOVE_SPEED = 50.0f;
	private const float TOP_OFFSET_Y = 10.0f;
	private const float AWAY_OFFSET_X = 5.0f;
	private const float DEATH_EXPLOSION_SCALE = 3.0f;

	// Member Variables
	private State state;
	private Transform cachedTransform;
	private Animator animator;
	private Transform playerNode;
    private Transform displayNode;
	private Vector2 endPos;
	private Vector2 position;

	private AudioSource loopAudioSource;
	private AudioSource soundEnd;
	private Coroutine playSoundCoroutine;

	private void Awake()
	{
		cachedTransform = transform;
		state = State.NONE;
		animator = GetComponentInChildren<Animator>();
		// Requires a Display child with a Player child under it; AttachPlayer parents the player
		// transform there.
		displayNode = transform.Find("Display");
		playerNode = displayNode.Find("Player");

		loopAudioSource = null;
		playSoundCoroutine = null;
	}

	public void Appear(Vector2 endPos)
	{
		state = State.APPEAR;
		this.endPos = endPos;
		Vector2 startPos = endPos;
		startPos.y = Game.Instance.GetScreenTop() + TOP_OFFSET_Y;
		SetPositon(startPos);

		SoundMgr.Instance.LoadSoundPack("ProbeShip_SFX");
		playSoundCoroutine = StartCoroutine(PlaySound());
	}

	private IEnumerator PlaySound()
	{
		// Nothing plays until the sound pack loaded in Appear has finished loading.
		while (SoundMgr.Instance.IsLoadingSound())
		{
			yield return null;
		}
		AudioSource startAudioSource = SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.PROBE_START, false, false);
		// The loop starts after the full length of the start clip.
		yield return new WaitForSeconds(startAudioSource.clip.length);
		loopAudioSource = SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.PROBE_LOOP, true, false);
		playSoundCoroutine = null;
	}

	private void StopSound()
	{
		// Stopping the coroutine before it reaches the loop call means no loop source is ever
		// created.
		if (playSoundCoroutine != null)
		{
			StopCoroutine(playSoundCoroutine);
		}
		if (loopAudioSource != null)
		{
			loopAudioSource.Stop();
			GameObject.Destroy(loopAudioSource.gameObject);
			loopAudioSource = null;
		}
	}

	private void PlayEndSound()
	{
		StopSound();
		soundEnd = SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.PROBE_END, false, false);
	}

	public void Fly()
	{
		state = State.FLY;
		animator.SetTrigger("Fly");
	}

	public void Drop()
	{
		state = State.DROP;
		animator.SetTrigger("Drop");
	}

	public void Away()
	{
		state = State.AWAY;
		// Uses the cached position field, which SetPositon keeps equal to the transform's local
		// position.
		endPos = position;
		endPos.x += AWAY_OFFSET_X;
		endPos.y = Game.Instance.GetScreenTop() + TOP_OFFSET_Y;
		animator.SetTrigger("Fly");
		PlayEndSound();
	}

	private void Update()
	{
		float dt = Time.deltaTime;
		if (state == State.APPEAR)
		{
			Vector2 newPos = Vector2.MoveTowards(position, endPos, dt * MOVE_SPEED);
			// MoveTowards never overshoots, so arrival is detected when the step lands within
			// 1e-05 of the target. For example, 30 units away at 50 units per second takes 0.6 s.
			if (Vector2.Distance(newPos, endPos) < 1e-05f)
			{
				SetPositon(endPos);
				state = State.WAIT;
			}
			else
			{
				SetPositon(newPos);
			}
		}
		else if (state == State.AWAY)
		{
			Vector2 newPos = Vector2.MoveTowards(position, endPos, dt * MOVE_SPEED);
			if (Vector2.Distance(newPos, endPos) < 1e-05f)
			{
				SetPositon(endPos);
				state = State.GOT_AWAY;
			}
			else
			{
				SetPositon(newPos);
			}
		}
		else if (state == State.FLY || state == State.DROP)
		{
			// In FLY and DROP the loop mutes for any menu on screen and unmutes only when no menu
			// is showing and no transition is running.
			if (loopAudioSource != null)
			{
				if (loopAudioSource.mute)
				{
					if (!UIManager.Instance.IsMenuOnScreen() 
						&& !UIManager.Instance.IsInTransition())
					{
						loopAudioSource.mute = false;
					}
				}
				else
				{
					if (UIManager.Instance.IsMenuOnScreen())
					{
						loopAudioSource.mute = true;
					}
				}
			}
		}
		else if (state == State.WAIT)
		{
			// While waiting, only a popup on top of the menu stack mutes the loop.
			if (loopAudioSource != null)
			{
				if (loopAudioSource.mute)
				{
					if (UIManager.Instance.GetTopMenuType() != MenuScene.MenuType.POPUP
						&& !UIManager.Instance.IsInTransition())
					{
						loopAudioSource.mute = false;
					}
				}
				else
				{
					if (UIManager.Instance.GetTopMenuType() == MenuScene.MenuType.POPUP)
					{
						loopAudioSource.mute = true;
					}
				}
			}
		}
	}

	public bool HasGotAway()
	{
		return state == State.GOT_AWAY;
	}

	public void AttachPlayer(Transform transform)
	{
		transform.SetParent(playerNode);
		transform.localPosition = Vector3.zero;
	}

	public void SetPositon(Vector2 pos)
	{
		this.position = pos;
		// localPosition is set, so positions are relative to the parent rather than world space.
		cachedTransform.localPosition = pos;
	}

	public void Destroy()
	{
		StartCoroutine(DestroyCoroutine());
	}

	private IEnumerator DestroyCoroutine()
	{
		StopSound();

		// soundEnd is set only when Away plays the end sound; in that case removal waits until it
		// finishes.
		while (soundEnd != null && soundEnd.isPlaying)
		{
			yield return null;
		}
		soundEnd = null;
		ObjectSpawner.Instance.DestroyGameObject(gameObject);
		SoundMgr.Instance.UnloadSoundPack("ProbeShip_SFX");
	}

	public void Explode()
	{
        Explosion explosion = ObjectSpawner.Instance.SpawnLevelObject(
			"ExplosionBBB",
			displayNode.position,
			0.0f,
			Vector2.one * DEATH_EXPLOSION_SCALE) as Explosion;
        // The explosion is scaled by 3 and set to player mode with damage 1000, and then the ship
        // removes itself through Destroy.
        explosion.SetMode(Explosion.EMODE.PLAYER);
        explosion.SetDamage(1000);
		SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.EXPLOSION, false, false);
		Destroy();
	}

	private enum State
	{
		NONE = -1,
		APPEAR,
		WAIT,
		FLY,
		DROP,
		AWAY,
		GOT_AWAY
	}
}
