/*
 * Holds a box as min and max corners plus an enabled flag, all as public serialized fields.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HitBoxMonoBehaviour : MonoBehaviour {
  public bool isEnabled;

  public Vector2 min;
  public Vector2 max;
}
