/*
 * Multiplies the particle system's constant start size by the root transform's x scale once on
 * awake; y scale is ignored, and objects without a ParticleSystem are left alone.
 */
using UnityEngine;

public class ScaleParticles : MonoBehaviour
{
    void Awake()
    {
        ParticleSystem particleSystem = GetComponent<ParticleSystem>();
        if (particleSystem != null)
        {
            Vector2 parentScale = transform.root.localScale;
            ParticleSystem.MainModule main = particleSystem.main;
            ParticleSystem.MinMaxCurve startSize = main.startSize;
            startSize.constant *= parentScale.x;
            main.startSize = startSize;
        }
    }
}
