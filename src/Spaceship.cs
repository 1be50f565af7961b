/*
 * A ship that descends from above the screen to a target point, waits, and then leaves up and to
 * the right. Update moves it toward endPos at MOVE_SPEED while in APPEAR or AWAY. Callers change
 * phase through Appear, Fly, Drop and Away and poll HasGotAway; the animator's "Fly" bool follows
 * those calls. Appear loads the sound pack and starts the start sound, then the looping sound.
 * Away plays the end sound, and Destroy or Explode stops the sounds, hands the object back to
 * ObjectSpawner and unloads the pack.
 */
using System.Collections;
using UnityEngine;

public class Spaceship : MonoBehaviour
{
    enum State : int
    {
        NONE = -1,
        APPEAR,
        WAIT,
        FLY,
        DROP,
        AWAY,
        GOT_AWAY,
    }

    State state = State.NONE;

    Transform cachedTransform;
    Animator animator;
    public Transform playerNode;

    /// <summary>
    /// Target of the current movement: the landing point after Appear, and the exit point after
    /// Away.
    /// </summary>
    Vector2 endPos;
    /// <summary>
    /// Mirrors the transform's local position through SetPositon; Update moves from this value
    /// rather than reading the transform.
    /// </summary>
    Vector2 position;

    const float MOVE_SPEED = 50.0f;
    const float TOP_OFFSET_Y = 10.0f;
    const float AWAY_OFFSET_X = 5.0f;

    AudioSource loopAudioSource;
    Coroutine playSoundCoroutine;

    void Awake()
    {
        cachedTransform = transform;
        state = State.NONE;

        animator = GetComponent<Animator>();

        loopAudioSource = null;
        playSoundCoroutine = null;
    }

    public void Appear(Vector2 endPos)
    {
        state = State.APPEAR;

        this.endPos = endPos;

        Vector2 startPos = endPos;
        // Starts straight above the target, TOP_OFFSET_Y units above the screen's top edge.
        startPos.y = Game.Instance.GetScreenTop() + TOP_OFFSET_Y;
        SetPositon(startPos);

        // Play Sound
        SoundMgr.Instance.LoadSoundPack("Spaceship_SFX");

        playSoundCoroutine = StartCoroutine(PlaySound());
    }

    /// <summary>
    /// Waits for the pack to load and for the start clip to finish before starting the loop. It
    /// then clears its handle so StopSound knows the start phase is over.
    /// </summary>
    IEnumerator PlaySound()
    {
        while (SoundMgr.Instance.IsLoadingSound())
        {
            yield return null;
        }

        AudioSource startAudioSource = SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.PROBE_START);
        yield return new WaitForSeconds(startAudioSource.clip.length);

        loopAudioSource = SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.PROBE_LOOP, /*isLoop*/ true);

        playSoundCoroutine = null;
    }

    /// <summary>
    /// Stopping the coroutine during the start phase keeps the loop sound from ever starting.
    /// </summary>
    void StopSound()
    {
        // stop the start sound
        if (null != playSoundCoroutine)
        {
            StopCoroutine(playSoundCoroutine);
        }

        // stop the loop sound
        if (null != loopAudioSource)
        {
            loopAudioSource.Stop();
            DestroyObject(loopAudioSource.gameObject);
            loopAudioSource = null;
        }
    }

    void PlayEndSound()
    {
        StopSound();

        // play the end sound
        SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.PROBE_END);
    }

    public void Fly()
    {
        state = State.FLY;
        animator.SetBool("Fly", true);
    }

    public void Drop()
    {
        state = State.DROP;
        animator.SetBool("Fly", false);
    }

    public void Away()
    {
        state = State.AWAY;
        // Exit point: 5 units right of the current position and 10 units above the screen's top
        // edge.
        endPos = position;
        endPos.x += AWAY_OFFSET_X;
        endPos.y = Game.Instance.GetScreenTop() + TOP_OFFSET_Y;
        animator.SetBool("Fly", false);

        // stop the loop sound
        PlayEndSound();
    }

    void Update()
    {
        float dt = Time.deltaTime;
        if (State.APPEAR == state)
        {
            // Each frame moves up to dt * 50 units, for example 1 unit at dt = 0.02, and snaps to
            // endPos once within EPSILON.
            Vector2 pos = Vector2.MoveTowards(position, endPos, dt * MOVE_SPEED);

            const float EPSILON = 0.00001f;
            if (Vector2.Distance(pos, endPos) < EPSILON)
            {
                SetPositon(endPos);
                state = State.WAIT;
            }
            else
            {
                SetPositon(pos);
            }
        }
        else if (State.AWAY == state)
        {
            Vector2 pos = Vector2.MoveTowards(position, endPos, dt * MOVE_SPEED);

            const float EPSILON = 0.00001f;
            if (Vector2.Distance(pos, endPos) < EPSILON)
            {
                SetPositon(endPos);
                state = State.GOT_AWAY;
            }
            else
            {
                SetPositon(pos);
            }
        }
        else if (State.FLY == state)
        {
            // While flying, the loop sound is muted whenever a menu is on screen and unmuted when
            // it closes.
            if (null != loopAudioSource)
            {
                if (!loopAudioSource.mute)
                {
                    if (UIManager.Instance.IsMenuOnScreen())
                    {
                        loopAudioSource.mute = true;
                    }
                }
                else
                {
                    if (!UIManager.Instance.IsMenuOnScreen())
                    {
                        loopAudioSource.mute = false;
                    }
                }
            }
        }
    }

    public bool HasGotAway()
    {
        return (State.GOT_AWAY == state);
    }

    /// <summary>
    /// The parameter hides the component's own transform, so the object passed in is moved under
    /// playerNode at zero local offset.
    /// </summary>
    public void AttachPlayer(Transform transform)
    {
        transform.SetParent(playerNode);
        transform.localPosition = Vector3.zero;
    }

    public void SetPositon(Vector2 pos)
    {
        position = pos;
        cachedTransform.localPosition = (Vector3)pos;
    }

    /// <summary>
    /// Sounds are stopped before the object is released, so the loop source is destroyed with it.
    /// </summary>
    public void Destroy()
    {
        StopSound();

        ObjectSpawner.Instance.DestroyGameObject(gameObject);

        SoundMgr.Instance.UnloadSoundPack("Spaceship_SFX");
    }

    public void Explode()
    {
        const string SPACESHIP_EXPLOSION = "SpaceshipExplosion";
        GameObject explosionObj = ObjectSpawner.Instance.SpawnGameObject(SPACESHIP_EXPLOSION);

        explosionObj.transform.localPosition = (Vector3)position;

        // Play Sound
        SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.EXPLOSION);

        Destroy();
    }
}
