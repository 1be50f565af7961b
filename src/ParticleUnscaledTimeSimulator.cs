/*
 * Steps the particle system by real elapsed time each frame, so it keeps animating when
 * Time.timeScale is slowed or zero.
 */
using UnityEngine;

public class ParticleUnscaledTimeSimulator : MonoBehaviour
{
    double lastTime;
    ParticleSystem particle;

    void Awake()
    {
        particle = GetComponent<ParticleSystem>();
    }

    void OnEnable()
    {
        // Reset on enable so time spent disabled is not simulated in one jump.
        lastTime = Time.realtimeSinceStartup;
    }

    void Update()
    {
        float elapsedTime = Time.realtimeSinceStartup - (float)(lastTime);
        particle.Simulate(elapsedTime, true, false);
        lastTime = Time.realtimeSinceStartup;
    }
}
