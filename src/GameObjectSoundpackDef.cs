/*
 * Holds sounds for level objects. Array fields keep several SoundInfo entries for one event, and
 * single fields keep exactly one. Pickups, explosions, falling and scrolling boulders, breakable
 * props and fireworks each get their own field.
 */
using UnityEngine;

public class GameObjectSoundpackDef : ScriptableObject
{
	public SoundDefine.SoundInfo[] energyCollected;
	public SoundDefine.SoundInfo magnetCollected;
	public SoundDefine.SoundInfo shieldCollected;
	public SoundDefine.SoundInfo airstrikeCollected;
	public SoundDefine.SoundInfo[] airstrikeFalling;
	public SoundDefine.SoundInfo frenzyCollected;
	public SoundDefine.SoundInfo megaCashCollected;

	public SoundDefine.SoundInfo[] explosion;
	public SoundDefine.SoundInfo[] boulderSmallFall;
	public SoundDefine.SoundInfo[] boulderSmallScroll;
	public SoundDefine.SoundInfo[] obstacleFlying;

	public SoundDefine.SoundInfo[] bigEnergyCollected;

	/// <summary>
	/// The probe's start, loop and end sounds are kept as three single entries.
	/// </summary>
	public SoundDefine.SoundInfo probeStart;
	public SoundDefine.SoundInfo probeLoop;
	public SoundDefine.SoundInfo probeEnd;

	public SoundDefine.SoundInfo[] crateExplode;
	public SoundDefine.SoundInfo[] sandbagExplode;
	public SoundDefine.SoundInfo[] skullExplode;
	public SoundDefine.SoundInfo[] treestumpExplode;
	public SoundDefine.SoundInfo[] boulderBigFall;
	public SoundDefine.SoundInfo[] boulderBigScrollWater;

	public SoundDefine.SoundInfo firework;
}
