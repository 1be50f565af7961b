/*
 * Holds a per-object SoundDefine.GAMEOBJECT value set in the inspector.
 */
using UnityEngine;

public class GameObjectSoundInfo : MonoBehaviour
{
    public SoundDefine.GAMEOBJECT sfx;
}
