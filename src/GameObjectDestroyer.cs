/*
 * Destroys the game object it is attached to when Kill is called.
 */
using UnityEngine;

public class GameObjectDestroyer : MonoBehaviour {
    public void Kill() {
        Destroy(gameObject);
    }
}
