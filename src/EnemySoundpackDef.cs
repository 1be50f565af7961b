/*
 * Groups enemy sounds: lists of death sounds for each enemy kind, plus one death sound and one
 * loop sound for the probe enemy.
 */
using UnityEngine;

public class EnemySoundpackDef : ScriptableObject
{
	public SoundDefine.SoundInfo[] alienDie;
	public SoundDefine.SoundInfo[] minimonsterDie;
	public SoundDefine.SoundInfo[] pirateDie;
	public SoundDefine.SoundInfo[] megaprobeDie;
	public SoundDefine.SoundInfo probeEnemyDie;
	public SoundDefine.SoundInfo probeEnemyLoop;
}
