/*
 * Computes a player speed from a base speed plus an offset, with a gradual ramp after a recovery
 * start. When StartSpeedRecovery finds the combined speed above 20, it drops speed to 20, and
 * SetCurDist then adds 1 for every 35 units of forward distance until the target is reached.
 * Outside recovery, SetCurDist keeps speed at the base plus the offset. curDist only keeps the
 * largest distance seen, so moving backwards never advances the ramp.
 */
using UnityEngine;

public class PlayerSpeedController
{
    // Constants
    private const float MAX_RECOVER_SPEED = 20.0f;

    // Member Variables
    private float startDist;
    private float curDist;
    private float baseSpeed;
    private bool isRecovering;
    private float speed;
    private float speedOffset;
    private float recoverTargetSpeed;

    // Member Functions
    public PlayerSpeedController()
    {
        Reset();
    }

    public void Reset()
    {
        startDist = curDist = 0.0f;
        speed = 0.0f;
        speedOffset = 0.0f;
        baseSpeed = 0.0f;
        recoverTargetSpeed = 0.0f;
        isRecovering = false;
    }

    public void SetBaseSpeed(float speed)
    {
        baseSpeed = speed;
    }

    public void SetSpeedOffset(float offset)
    {
        speedOffset = offset;
    }

    public void StartSpeedRecovery(float dist)
    {
        curDist = startDist = dist;
        if (speedOffset != -2147483648.0f)
        {
            speed = baseSpeed + speedOffset;
        }
        else
        {
            speed = baseSpeed;
        }
        // At 20 or below the full speed applies at once and no ramp is needed.
        if (speed <= MAX_RECOVER_SPEED)
        {
            isRecovering = false;
            return;
        }
        recoverTargetSpeed = speed;
        speed = MAX_RECOVER_SPEED;
        isRecovering = true;
    }

    public void SetCurDist(float dist)
    {
        if (isRecovering)
        {
            curDist = Mathf.Max(curDist, dist);
            float distance = curDist - startDist;
            // Worked example: target 23, startDist 0, curDist 80. Two steps raise speed to 22 and
            // startDist to 70, and the remaining 10 units count toward the next step.
            while (distance >= 35.0f)
            {
                distance -= 35.0f;
                startDist += 35.0f;
                speed += 1.0f;
                // If a step overshoots, speed is clamped to the target and recovery ends, with
                // startDist snapped to curDist.
                if (speed > recoverTargetSpeed)
                {
                    speed = recoverTargetSpeed;
                    startDist = curDist;
                    isRecovering = false;
                    break;
                }
            }
        }
        else
        {
            curDist = Mathf.Max(curDist, dist);
            // Outside recovery the offset is added unless it is the -2147483648 marker.
            speed = speedOffset != -2147483648.0f ? baseSpeed + speedOffset : baseSpeed;
        }
    }

    public float GetSpeed()
    {
        return speed;
    }
}
