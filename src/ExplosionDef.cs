using UnityEngine;

/// <summary>
/// Explosion object definition; its sound defaults to the plain explosion.
/// </summary>
public class ExplosionDef : ObjectDef
{
	// "Explosion" sound for default
	public SoundDefine.GAMEOBJECT explosionSFX = SoundDefine.GAMEOBJECT.EXPLOSION;

}
