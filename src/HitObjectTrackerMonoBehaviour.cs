/*
 * Exposes an enabled flag and a transform; HammerSwingerEnemy reads both to place and switch its
 * hammer sensor.
 */
using UnityEngine;

public class HitObjectTrackerMonoBehaviour : MonoBehaviour {
  public bool isEnabled;

  public Transform hitObject;
}
