/*
 * Drives a helper vehicle through four states. CHASE moves it right at CHASE_SPEED from 10 units
 * behind the player until it reaches the player's display x, then locks all input. ATTACH keeps it
 * level with the player; once the player is running and below the attach point plus 0.1, it starts
 * the dash and a looping sound. CARRY pauses or resumes that sound as menus open and close. END is
 * entered through End: it unlocks input and waits until the vehicle is off screen, then unloads
 * the sound pack and destroys the object.
 */
using UnityEngine;

public class Motobot : MonoBehaviour {

    public enum State
    {
        CHASE,
        ATTACH,
        CARRY,
        END
    }

    const float CHASE_SPEED = 50.0f;

    /// <summary>
    /// Cached 2D position, kept in step with transform.localPosition by SyncPosition.
    /// </summary>
    State state;
    Vector2 position;
    Transform attachNode;
    Animator animator;
    AudioSource sfxRunning;

    void Awake()
	{
		animator = GetComponentInChildren<Animator>();
        attachNode = GameUtility.RecursiveFindChild(transform, "AttachPoint");
	}

    public void Init()
    {
        SoundMgr.Instance.LoadSoundPack("Helicopter_BGM");
        state = State.CHASE;

        Vector2 pos = Game.Instance.GetPlayerPosition();
        pos.x -= 10.0f;
        // Starts on y 0, ten units behind the player.
        pos.y = 0.0f;
        SyncPosition(pos);

        Game.Instance.SetTargetZoom(0.5f);
        Game.Instance.SetMotobot(this);
    }

    void LateUpdate()
    {
        switch (state)
        {
            case State.CHASE:
            {
                Vector2 playerPos = Game.Instance.GetPlayerDisplayPosition();
                Vector2 newPos = position;
                // At 50 units per second, the 10-unit starting gap would close in 0.2 s if the
                // player stood still.
                newPos.x += CHASE_SPEED * Time.deltaTime;
                if (newPos.x >= playerPos.x)
                {
                    //Player touch Motobot
                    Game.Instance.LockKeyMasks(Game.KeyType.ALL);
                    // Clamped so the vehicle never passes the player; input stays locked until
                    // End.
                    newPos.x = playerPos.x;
                    state = State.ATTACH;
                }
                SyncPosition(newPos);
                break;
            }
            case State.ATTACH:
            {
                Vector2 playerPos = Game.Instance.GetPlayerDisplayPosition();
                Vector2 newPos = position;
                newPos.x += CHASE_SPEED * Time.deltaTime;
                if (newPos.x >= playerPos.x)
                {
                    newPos.x = playerPos.x;
                }

                SyncPosition(newPos);

                //Player touch Attach Node
                if (Game.Instance.IsPlayerRunning())
                {
                    //Player near Attach Node
                    if (playerPos.y < attachNode.position.y + 0.1f)
                    {
                        Game.Instance.StartMotobotDash();
                        sfxRunning = SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.POWERUP_MOTOBOT, true, true);
                        state = State.CARRY;
                    }
                }
                break;
            }

            case State.END:
                if (!Game.Instance.IsInScreen(position))
                {
                    SoundMgr.Instance.UnloadSoundPack("Helicopter_BGM");
                    ObjectSpawner.Instance.DestroyGameObject(this.gameObject);
                }
                break;

            case State.CARRY:
                // Nothing to pause or resume when no sound source was returned.
                if (sfxRunning == null)
                    return;
                
                // The sound pauses while any menu is open and resumes only when no menu is open
                // and no UI transition is running.
                if (UIManager.Instance.GetTopMenuType () != MenuScene.MenuType.NONE)
                {
                    if (sfxRunning.isPlaying)
                    {
                        sfxRunning.Pause();
                    }
                }
                else if(!UIManager.Instance.IsInTransition() && !sfxRunning.isPlaying)
                {
                    sfxRunning.UnPause();
                }
                break;
        }
	}

    public void SyncPosition(Vector2 position)
    {
        this.position = position;
        // Keeps the existing z so that depth ordering is unchanged.
        transform.localPosition = new Vector3(position.x, position.y, transform.localPosition.z);
    }

    public Vector3 GetPosition()
    {
        return transform.localPosition;
    }

    public Transform GetAttachNode()
    {
        return attachNode;
    }

    public void End()
    {
        Game.Instance.UnlockKeyMasks(Game.KeyType.ALL);
        state = State.END;
        animator.SetTrigger("End");
        // Only the reference is dropped; the sound source itself is not stopped here.
        sfxRunning = null;
    }

}
