/*
 * Base class for moving level objects that face left or right and track whether they stand on
 * ground. Run calls the subclass UpdateState, updates groundTime and airTime, then clears the
 * contact flags. So groundContact is true in the next UpdateState only if CollisionCheck reported
 * ground in between. Die marks the object for unspawn once and reports whether this call did it,
 * which subclasses use for one-time effects.
 */
using UnityEngine;

public class Character : LevelObject
{
    protected int			direction;
    protected bool          groundContact;
    protected bool          isGroundOneWay;
    protected float	        groundAngle;
    protected float         groundTime;
    protected float         airTime;
    protected Vector2       userVelocity;

    public Character()
    {
    }

    public override void Reset()
    {
        base.Reset();

        isStatic = false;

        direction = 1;
        userVelocity = Vector2.zero;
        groundTime = 0;
        airTime = 0;

        ResetEnvironmentContactCheck();
    }

    public virtual void PlayAnimation(string name)
    {
    }

    // virtual functions
    public virtual bool IsAlive()
    {
        return !needUnspawn;
    }

    public virtual void SetDirection(int direction)
    {
        this.direction = direction;
    }

    public int GetDirection()
    {
        return this.direction;
    }

    protected override void SetupBody()
    {
        base.SetupBody();

        body.SetSpeedLimitY(40.0f);

        body.SetCollisionNotifyCallback(CollisionCheck);
    }

    // GameObject
    protected virtual void UpdateState(float dt)
    {
    }

    public override void Run(float dt)
    {
        base.Run(dt);

        // A character already marked for unspawn gets no state update and no timer change.
        if (needUnspawn)
        {
            return;
        }

        UpdateState(dt);

        if (groundContact)
        {
            groundTime += dt;
            airTime = 0;
        }
        else
        {
            groundTime = 0;
            airTime += dt;
        }

        ResetEnvironmentContactCheck();

        userVelocity = body.GetVelocity();
    }

    public Vector2 GetUserVelocity()
    {
        return userVelocity;
    }

    public virtual float GetUserMass()
    {
        return GetMass();
    }

    public virtual bool Die()
    {
        if (needUnspawn)
        {
            return false;
        }

        MarkUnspawn();
        return true;
    }

    /// <summary>
    /// Any hit kills, whatever the damage; it returns false if the character was already dying.
    /// </summary>
    public override bool GetHit(int damage, RALNELIO.CollisionInfo info)
    {
        if (Die())
        {
            return true;
        }

        return false;
    }

    protected float GetMoveGroundSpeed(float maxSpeed)
    {
        return groundContact ? maxSpeed : 0.0f;
    }

    protected void ResetEnvironmentContactCheck()
    {
        groundContact = false;
		groundAngle = 0;
        isGroundOneWay = false;
    }

    protected virtual void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        int category = info.other.GetCategory();

        if (category == 1)
        {
            Vector2 normal = info.normal;
            float angle = Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg;
            // DeltaAngle gives the signed gap, from -180 to 180, between the contact normal and
            // straight up. Normal (0,1) gives 0, a 45° slope normal (0.707,0.707) gives 45, and a
            // wall normal (1,0) gives 90.
            float diffAngle = Mathf.DeltaAngle(angle, 90.0f);

            RALNELIO.Shape shape = body.GetShape(body.GetNumShapes() - 1);
            RALNELIO.Shape otherShape = info.other.GetShape(0);

            // A circle body, judged by its last shape, counts slopes under 90° as ground. Other
            // shapes need under 60° and a y hit offset under 0.1. So the 45° slope passes both
            // tests, but a wall passes neither.
            bool isCircle = (shape.GetShapeType() == RALNELIO.Shape.ShapeType.CIRCLE);

            // ground check
            bool isGround = isCircle
                ? Mathf.Abs(diffAngle) < (90 - RALNELIO.Constants.EPSILON)
                : Mathf.Abs(diffAngle) < (60 - RALNELIO.Constants.EPSILON) && Mathf.Abs(info.hitOffset.y) < 0.1f;

            if (isGround)
            {
                groundContact = true;

                if (Mathf.Abs(diffAngle) > groundAngle)
                {
                    groundAngle = diffAngle;
                }

                if (otherShape.IsOneWay())
                {
                    isGroundOneWay = true;
                }
            }
        }
    }
}
