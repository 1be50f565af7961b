/*
 * Attaches a single public, inspector-editable bool flag to a GameObject.
 */
using UnityEngine;

public class BoolMonoBehaviour : MonoBehaviour
{
    public bool value;
}
