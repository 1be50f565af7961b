/*
 * Exposes an ObjectDef value as a public field on its GameObject.
 */
using UnityEngine;

public class ObjectCollisionHelper : MonoBehaviour
{
    public ObjectDef Data;

    public ObjectCollisionHelper()
    {
    }
}
