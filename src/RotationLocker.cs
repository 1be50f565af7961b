/* This little script is a kind of filter
   to prevent the Transform from rotating. */


using UnityEngine;


/// <summary>
/// Sets the world rotation back to a fixed value every frame, after animation and parent changes
/// have moved it.
/// </summary>
public class RotationLocker : MonoBehaviour
{
    public Vector3 rotationEuler;
    private Quaternion rotation;
    private Transform cachedTransform;

    void Awake()
    {
        cachedTransform = transform;
        // The Euler value is read once in Awake, so later inspector edits have no effect.
        rotation = Quaternion.Euler(rotationEuler);
    }

    private void	LateUpdate ()
    {
        cachedTransform.rotation = rotation;
    }
}
