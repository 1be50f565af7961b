/*
 * A sensor hitbox for Yaya's dash punch; its owner spawns it and moves it each step through
 * SyncState. It removes itself when a Kill event arrives through its LevelObjectEventCaller.
 * Bodies whose category shares a bit with 48 always take 1000 damage, while category 4 characters
 * take the damage set by SetDamage.
 */
using System;
using UnityEngine;

public class YayaPunch : LevelObject
{
	private int damage;

	private Animator animator;

	public YayaPunch()
	{
	}

	public override void Reset()
	{
		base.Reset();
		this.isStatic = false;
		this.damage = 1;
		this.animator = null;
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);
		this.animator = base.transform.GetComponent<Animator>();
		LevelObjectEventCaller levelObjectEventCaller = gameObject.GetComponent<LevelObjectEventCaller>();
		// Registering with the event caller is what routes events to CallEvent.
		levelObjectEventCaller.SetLevelObject(this);
	}

	protected override void SetupBody()
	{
		base.SetupBody();
		this.body.SetCategory(128);
		this.body.SetMask(52);
		this.body.SetStatic(false);
		this.body.SetSensor(true);
		this.body.SetGravityScale(0f);
		// Tiny mass and no gravity; the body's position and velocity are set from outside through
		// SyncState.
		this.body.SetMass(0.01f);
		this.body.SetCollisionNotifyCallback(new RALNELIO.CollisionNotifyDelegate(this.CollisionCheck));
	}

	public void SyncState(Vector2 position, Vector2 velocity)
	{
		this.body.SetPosition(position);
		this.body.SetVelocity(velocity);
	}

	public void End()
	{
		this.animator.SetTrigger("End");
	}

	/// <summary>
	/// Only Kill is handled; any other name returns false.
	/// </summary>
	public override bool CallEvent(string name)
	{
		if (name.Equals("Kill"))
		{
			base.MarkUnspawn();
			return true;
		}
		return false;
	}

	public void SetDamage(int damage)
	{
		this.damage = damage;
	}

	public int GetDamage()
	{
		return this.damage;
	}

	private void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		int category = info.other.GetCategory();
		if ((category & 48) != 0)
		{
			LevelObject levelObject = info.other.GetUserData() as LevelObject;
			levelObject.GetHit(1000, info);
		}
		else if (category == 4)
		{
			Character character = info.other.GetUserData() as Character;
			if (character != null)
			{
				character.GetHit(this.damage, info);
			}
		}
	}
}
