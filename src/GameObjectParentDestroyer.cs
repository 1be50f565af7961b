/*
 * Destroys this object's parent game object, and with it this object.
 */
using UnityEngine;

public class GameObjectParentDestroyer : MonoBehaviour {
    public void Kill() {
        Destroy(transform.parent.gameObject);
    }
}
