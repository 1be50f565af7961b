/*
 * Short-lived sensor hit box whose bounds follow a HitBoxMonoBehaviour each frame. It damages
 * whatever matches the mask of its mode and counts enemy kills. When its game object goes
 * inactive, it reports that count to the result callback. PostInit builds a body with one unit box
 * that Run later resizes.
 */
using System;
using UnityEngine;

public class Explosion : LevelObject
{
	private HitBoxMonoBehaviour hitBox;
	
	public enum EMODE 
	{
		PLAYER,
		
		ENEMIES
	}
	
	private int applyDamageMask;
	private int damage;
	
	private Action<int> resultCallback = null;
	private Action killCallback = null;
	
	private int numKilled = 0;
	
	private SoundDefine.GAMEOBJECT explosionSFX;
	
	private Vector2 oldMin;
	private Vector2 oldMax;
	
	public Explosion() : base()
	{
		
	}

	public override void Reset()
	{
		base.Reset();
		isStatic = false;
		damage = 1;
		
		resultCallback = null;
		killCallback = null;
	    hitBox = null;
		numKilled = 0;
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);
		ExplosionDef explosionDef = objectDef as ExplosionDef;
		explosionSFX = explosionDef.explosionSFX;
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);
		hitBox = gameObject.GetComponent<HitBoxMonoBehaviour>();
		
		// Play Sound Effect
		SoundMgr.Instance.PlaySFX_GameObject( explosionSFX , false , false ) ;
	}

	protected override void PostInit()
	{
		base.PostInit();
		
		RALNELIO.Body treebody = Game.Instance.GetBody();
		treebody.Setup();

		oldMin = -Vector2.one;
		oldMax = Vector2.one;
		RALNELIO.Shape shape = Game.Instance.GetShape();
		shape.SetupBox(oldMin, oldMax, 0f);
		treebody.AddShape(shape);
		
		SetBody(treebody);
	}
	
	protected override void SetupBody()
	{
		base.SetupBody();
		body.SetEnabled(false);
		body.SetSensor(true);
		body.SetStatic(false);
		
		// EMODE.ENEMIES is the default; a later SetMode call overrides it.
		SetMode(EMODE.ENEMIES);
		
		body.SetCollisionNotifyCallback(CollisionCheck);
	}
	
	public void SetMode(EMODE mode)
	{
		if(mode == EMODE.PLAYER)
		{
			body.SetCategory(128);
			body.SetMask(52);
			// applyDamageMask mirrors the body mask, so CollisionCheck filters on the same
			// categories.
			applyDamageMask = 52;
		}
		else
		{
			body.SetCategory(64);
			body.SetMask(COLLISION_CATEGORIES.CATEGORY_PLAYER);
			applyDamageMask = COLLISION_CATEGORIES.CATEGORY_PLAYER;
		}
	}
	
	public void SetDamage(int damage)
	{
		this.damage = damage;
	}
	
	public override void Run(float dt)
	{
		if(!gameObject.activeSelf)
		{
			// An inactive object ends the explosion: it is unspawned and the kill total is
			// reported.
			MarkUnspawn();
			if(resultCallback != null)
			{
				resultCallback(numKilled);
			}
			return;
		}
		body.SetEnabled(hitBox.isEnabled);
		if(!hitBox.isEnabled)
		{
			return;
		}
		Vector2 min = hitBox.min;
		Vector2 max = hitBox.max;
		// Manually update hit-box with desired shapes(metrics) in an event-driven way
		if(oldMin != min || oldMax != max)
		{
			oldMin = min;
			oldMax = max;
			// Shape 0 is the box added in PostInit; it is resized only when the bounds change.
			body.GetShape(0).UpdateBox(min, max);
		}
	}
	
	private void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		int categories = info.other.GetCategory();
		bool playEnemyFX = ((categories & COLLISION_CATEGORIES.CATEGORY_ENEMY) != 0);
		if((categories & applyDamageMask) != 0)
		{
			Character enemy = info.other.GetUserData() as Character;

			if(enemy != null)
			{
				// A kill counts only when GetHit returns true and the other body carries the enemy
				// category.
				if(enemy.GetHit(damage, info) && playEnemyFX == true)
				{
					if(killCallback != null)
					{
						killCallback();
					}
					
					numKilled ++;
				}
			}
			else
			{
				// User data that is not a Character is treated as a LevelObject, whose hit result
				// is ignored.
				LevelObject levelObject = info.other.GetUserData() as LevelObject;
				if(levelObject != null)
				{
					levelObject.GetHit(damage, info);
				}
			}
		}
	}
	
	public void RegisterResultCallback(Action<int> callback)
	{
		// Replaces any previous callback rather than adding to it.
		resultCallback = callback;
	}
	
	public void RegisterKillCallback(Action callback)
	{
		killCallback = callback;
	}
	
}
