/*
 * A damaging sensor left behind during Ying's dash. It doesn't move, is exempt from out-of-bounds
 * unspawning, and removes itself when its animation sends Kill. Bodies whose category shares a bit
 * with 48 take 1000 damage, while category 4 characters take the damage Ying set from its attack.
 */
using System;
using UnityEngine;

public class YingAfterImage : LevelObject
{
	private int damage;

	public YingAfterImage()
	{
	}

	public override void Reset()
	{
		base.Reset();
		this.damage = 1;
		// With out-of-bounds unspawning off, the object's lifetime depends on the Kill event
		// alone.
		this.shouldUnspawnOOB = false;
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);
		LevelObjectEventCaller levelObjectEventCaller = gameObject.GetComponent<LevelObjectEventCaller>();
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
		this.body.SetMass(0.01f);
		this.body.SetCollisionNotifyCallback(new RALNELIO.CollisionNotifyDelegate(this.CollisionCheck));
	}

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

	/// <summary>
	/// Deals damage on every contact notification, with no existingTime check like the one in
	/// Yaya's ball callback.
	/// </summary>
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
