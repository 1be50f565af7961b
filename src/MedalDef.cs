/*
 * A medal definition with an amount and a collection sound.
 */
using UnityEngine;

public class MedalDef : ObjectDef
{
	public int amount;
	public SoundDefine.GAMEOBJECT sfxCollected;
}
