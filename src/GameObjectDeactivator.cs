/*
 * Deactivates its own game object when Deactivate is called.
 */
using UnityEngine;

public class GameObjectDeactivator : MonoBehaviour {
    void Awake() {
    }

    public void Deactivate() {
        gameObject.SetActive(false);
    }
}
