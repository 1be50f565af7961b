/*
 * Short-lived beam that narrows and blinks out, damaging what it overlaps in pulses. After
 * PostInit, Run shrinks the collision shape's height from 5 to 0.5 over 0.5 s, then toggles the
 * Display child on and off for 0.24 s and marks itself for unspawn. PostRun switches the body on
 * only between alternate PostRuns spaced by COLLISION_PERIOD, and CollisionCheck applies damage to
 * the level objects or characters it touches. SyncPosition interpolates the displayed scale
 * between the last two steps.
 */
using UnityEngine;

public class LaserBeam : LevelObject
{
    private enum State
    {
        SHRINK,
        BLINK
    }
    
    /// <summary>
    /// Seconds spent in the current state; cleared on entering BLINK.
    /// </summary>
    private float timer;
    
    private const float COLLISION_PERIOD = 0.1f;
    private const float SHRINK_TIME = 0.5f;
    private const float BLINK_TIME = 0.24f;
    private const float BLINK_PERIOD = 0.08f;
    private const float SCALE_X = 5f;
    private const float SCALE_Y_START = 5f;
    private const float SCALE_Y_END = 0.5f;
    
    private Transform displayNode;
    
    private int damage;
    
    /// <summary>
    /// True while the body is enabled for a collision pulse.
    /// </summary>
    private bool shouldCollide;
    private float lastCollideTime;
    
    /// <summary>
    /// Scales of the current and previous step, blended by SyncPosition.
    /// </summary>
    private Vector2 currentScale;
    private Vector2 lastScale;

    private State state;
    
    private SoundDefine.SoundInfo impactSound;

    public LaserBeam() : base()
    {
    }

    public override void Reset()
    {
        base.Reset();
        isStatic = false;
        damage = 1;
        
        currentScale = lastScale = Vector2.one;
        // Unlike the LevelObject default, the beam is not unspawned when out of bounds; it ends
        // through its BLINK timeout.
        shouldUnspawnOOB = false;
        displayNode = null;
        impactSound = new SoundDefine.SoundInfo();
    }
    
    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);

        // Expects a child named Display; its scale starts at (5, 5) to match the initial shape.
        displayNode = transform.Find("Display");
        
        currentScale = new Vector2(SCALE_X, SCALE_Y_START);
        lastScale = currentScale;
        displayNode.transform.localScale = currentScale;
        displayNode.gameObject.SetActive(true);
    }
    
    protected override void SetupBody()
    {
        base.SetupBody();
        body.SetCategory(128);
        body.SetMask(52);
        body.SetStatic(false);
        body.SetSensor(true);
        body.SetGravityScale(0);
        body.SetMass(0.01f);
        
        body.SetCollisionNotifyCallback(CollisionCheck);
    }

    public void SetImpactSound(SoundDefine.SoundInfo soundInfo)
    {
        impactSound = soundInfo;
    }
    
    public void SyncState(Vector2 position, Vector2 velocity)
    {
        body.SetPosition(position);
        body.SetVelocity(velocity);
    }

    private void ScaleShape(Vector2 scale)
    {
        body.SetScale(scale);
    }
    
    protected override void PostInit()
    {
        base.PostInit();
        
        shouldCollide = true;
        lastCollideTime = 0;
        
        timer = 0;
        state = State.SHRINK;
        ScaleShape(currentScale);
    }

    public void SetDamage(int damage)
    {
        this.damage = damage;
    }

    public override void Run(float dt)
    {
        base.Run(dt);

        if (state == State.SHRINK)
        {
            timer += dt;
            if (timer >= SHRINK_TIME)
            {
                // The final scale is set exactly rather than interpolated, so the beam ends at
                // height 0.5 however far dt overshot.
                lastScale = currentScale;
                currentScale = new Vector2(SCALE_X, SCALE_Y_END);
                ScaleShape(currentScale);
                timer = 0;
                
                state = State.BLINK;
            }
            else
            {
                // Squaring the ratio eases in: at timer 0.25 the ratio becomes 0.25 and the height
                // 5 - 4.5 * 0.25 = 3.875, so most of the narrowing comes late.
                var ratio = timer / SHRINK_TIME;
                ratio *= ratio;
                lastScale = currentScale;
                currentScale = new Vector2(SCALE_X, Mathf.Lerp(SCALE_Y_START, SCALE_Y_END, ratio));
                ScaleShape(currentScale);
            }
        }
        else if (state == State.BLINK)
        {
            timer += dt;
            if (timer > BLINK_TIME)
            {
                MarkUnspawn();
            }
            else
            {
                // Position within the current 0.08 s period: shown in the first half, hidden in
                // the second. At timer 0.1, t is 0.25 (shown); at 0.13 it is 0.625 (hidden).
                var t = (timer % BLINK_PERIOD) / BLINK_PERIOD;
                if (t < 0.5f)
                {
                    displayNode.gameObject.SetActive(true);
                }
                else
                {
                    displayNode.gameObject.SetActive(false);
                }
            }
        }
    }

    public override void PostRun(float dt)
    {
        base.PostRun(dt);
        
        // A PostRun after an enabled step disables the body, which is re-enabled once more than
        // 0.1 s has accumulated, so collisions come in pulses rather than every step.
        if (shouldCollide)
        {
            lastCollideTime = 0;
            shouldCollide = false;
            body.SetEnabled(false);
        }
        else
        {
            lastCollideTime += dt;
            if (lastCollideTime > COLLISION_PERIOD )
            {
                shouldCollide = true;
                body.SetEnabled(true);
            }
        }
    }
    
    private void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        var category = info.other.GetCategory();
        // Any category sharing a bit with 48 is treated as a level object that takes damage, and
        // the impact sound plays when one has a name.
        if ((category & 48) != 0)
        {
            var levelObject = info.other.GetUserData() as LevelObject;
            levelObject.GetHit(damage, info);
            
            if (!string.IsNullOrEmpty(impactSound.name))
            {
                SoundMgr.Instance.PlaySFX(impactSound, SoundDefine.GroupName.WeaponHitObstacle);
            }
        }
        else if (category == 4)
        {
            var character = info.other.GetUserData() as Character;
            if (character != null)
            {
                character.GetHit(damage, info);
            }
        }
    }

    public int GetDamage()
    {
        return damage;
    }

    public override void SyncPosition(float ratio = 1)
    {
        base.SyncPosition(ratio);
        // A ratio of 0 shows the previous step's scale and 1 the current one.
        displayNode.transform.localScale = Vector2.Lerp(lastScale, currentScale, ratio);
    }
}
