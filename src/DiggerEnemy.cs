/*
 * Enemy that waits hidden underground and fades in dirt piles one after another as the player
 * approaches. It rises out of the last pile, then behaves as a normal body that stands or falls.
 * UpdateState runs the state machine. SyncPosition interpolates the display node's vertical offset
 * between steps, so the rise renders smoothly.
 */
using UnityEngine;

public class DiggerEnemy : Character
{
	enum State
	{
		IDLE,
		
		UNDERGROUND,
		DIG,
		FALL,
		RISE
	}
	
	private Transform displayNode;
	private Transform[] dirtPileNodes;
	private Material[] dirtPileMaterials;
	private Transform groundMaskNode;
	private int numDirtPiles;
	private int curDirtPile;
	private float timer;
	private State state;
	
	private float meetTime;
	private float digTimePerPile;
	private float riseTime;
	
	private int normalMask;
	private int riseMask;
	
	private float displayNodeOffsetY;
	private float prevDisplayNodeOffsetY;

	public DiggerEnemy()
	{
		normalMask = 179;
		riseMask = 130;
	}

	public override void Reset()
	{
		base.Reset();
		
		state = State.UNDERGROUND;
		prevDisplayNodeOffsetY = displayNodeOffsetY = 0f;
		
		displayNode = null;
		dirtPileNodes = null;
		dirtPileMaterials = null;
		groundMaskNode = null;
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);
		
		// These children are looked up by name; Reset clears the references, so they are valid
		// only after this call.
		displayNode = transform.Find("Display");
		groundMaskNode = transform.Find("GroundMask");
		Transform dirtNode = transform.Find("Dirt");
		numDirtPiles = dirtNode.childCount;
		dirtPileNodes = new Transform[numDirtPiles];
		dirtPileMaterials = new Material[numDirtPiles];
		for(int i = 0; i < numDirtPiles; ++i)
		{
			dirtPileNodes[i] = dirtNode.GetChild(i);
			dirtPileMaterials[i] = dirtPileNodes[i].GetComponent<SpriteRenderer>().material;
		}
	}
	
	protected override void PostInit()
	{
		displayNode.gameObject.SetActive(false);
		groundMaskNode.gameObject.SetActive(false);
	}
	
	public override void SetDirection(int direction)
	{
		base.SetDirection(direction);
		Vector3 scale = displayNode.localScale;
		// Flips only when signs differ, so repeated calls with the same direction keep the facing.
		if(Mathf.Sign(direction) != Mathf.Sign(scale.x))
		{
			scale.x = -scale.x;
		}
		displayNode.localScale = scale;
	}
	
	protected override void SetupBody()
	{
		base.SetupBody();
		
		body.SetCategory(COLLISION_CATEGORIES.CATEGORY_ENEMY);
		body.SetStatic(false);
		body.SetMass(1f);
        // Disabled, maskless and without gravity, so the hidden enemy collides with nothing until
        // it rises.
        body.SetMask(0);
		body.SetEnabled(false);
		body.SetGravityScale(0f);
	}
	
	private bool ShouldDig()
	{
		if(!Game.Instance.IsPlayerPlaying())
		{
			return false;
		}
		Vector2 playerPosition = Game.Instance.GetPlayerPosition();
		// Seconds until the meeting point: distance ahead (zero once passed) over player speed,
		// minus meetTime. Example: 20/10 - 0.5 = 1.5; with riseTime 0.5, 0.25 per pile and 3 piles
		// the limit is 1.0, so it keeps waiting.
		float distance = Mathf.Max(position.x - playerPosition.x, 0f);
		float playerSpeed = Game.Instance.GetPlayerTargetSpeed();
		float timeToCatch = distance / playerSpeed - meetTime;
		return timeToCatch < (riseTime + digTimePerPile * (numDirtPiles - 1));
	}
	
	public override void InitSectionProperties(string[] properties)
	{
		if(properties == null || properties.Length < 1)
		{
			return;
		}
		
		float offset = float.Parse(properties[0], System.Globalization.CultureInfo.InvariantCulture);
		// meetTime is assigned in InitObjectDef, so an offset added before that call is
		// overwritten.
		meetTime += offset;
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);
		DiggerEnemyDef def = objectDef as DiggerEnemyDef;
		meetTime = def.meetTime;
		digTimePerPile = def.digTimePerPile;
		riseTime = def.riseTime;
		
	}
	
	private void StartDig(int pileId)
	{
		curDirtPile = pileId;
		timer = digTimePerPile;
		dirtPileNodes[pileId].gameObject.SetActive(true);
		SetDigPileAlpha(pileId, 0.0f);
	}
	
	private void SetDigPileAlpha(int pileId, float alpha)
	{
		Color color = dirtPileMaterials[pileId].color;
		color.a = alpha;
		dirtPileMaterials[pileId].color = color;
	}
	
	protected override void UpdateState(float dt)
	{
		if(state == State.UNDERGROUND)
		{
			if(ShouldDig())
			{
				state = State.DIG;
				StartDig(0);
			}
		}
		else if(state == State.DIG)
		{
			timer -= dt;
			if(timer <= 0f)
			{
				SetDigPileAlpha(curDirtPile, 1f);
				// The last pile is kept for the rise: with 3 piles, piles 0 and 1 are dug, then 2
				// < 2 fails and the rise starts on pile 2.
				if((curDirtPile + 1) < numDirtPiles - 1)
				{
					StartDig(curDirtPile + 1);
				}
				else
				{
					displayNode.gameObject.SetActive(true);
					groundMaskNode.gameObject.SetActive(true);
					body.SetEnabled(true);
					body.SetMask(riseMask);
					body.SetMass(0f);
					timer = riseTime;
					ScaleRiseShape(0.1f);
					// The display starts pushed down by topOffset and the shape at 0.1 scale, with
					// zero mass and the rise mask.
					displayNodeOffsetY = prevDisplayNodeOffsetY = topOffset;
					StartDig(curDirtPile + 1);
					state = State.RISE;
				}
			}
			else
			{
				float ratio = timer / digTimePerPile;
				SetDigPileAlpha(curDirtPile, 1.0f - ratio);
			}
		}
		else if(state == State.RISE)
		{
			prevDisplayNodeOffsetY = displayNodeOffsetY;
			timer -= dt;
			if(timer <= 0f)
			{
				SetDigPileAlpha(curDirtPile, 1.0f);
				displayNodeOffsetY = 0f;

				ScaleRiseShape(1f);
				body.SetMass(1f);
				body.SetMask(normalMask);
				body.SetGravityScale(1f);

				for(int i = 0; i < numDirtPiles; ++i)
				{
					dirtPileNodes[i].gameObject.SetActive(false);
				}
				state = State.IDLE;
			}
			else
			{
				// ratio runs from 1 to 0: the last pile fades in, the shape grows from 0.1 to
				// full, and the display offset shrinks to zero.
				float ratio = timer / riseTime;
				SetDigPileAlpha(curDirtPile, 1.0f - ratio);
				ratio = timer / riseTime;
				ScaleRiseShape(Mathf.Max(1.0f - ratio, 0.1f));
				
				displayNodeOffsetY = ratio * topOffset;

			}
		}
		else if(state == State.IDLE)
		{
			prevDisplayNodeOffsetY = displayNodeOffsetY = 0f;
			if(!groundContact)
			{
				state = State.FALL;
			}
		}
		else if(state == State.FALL)
		{
			if(groundContact)
			{
				state = State.IDLE;
			}
		}
	}
	
	private void ScaleRiseShape(float scale)
	{
		body.SetScale(scale);
	}

	public override void SyncPosition(float ratio = 1f)
	{
		base.SyncPosition(ratio);
		
		float offsetY = Mathf.Lerp(prevDisplayNodeOffsetY, displayNodeOffsetY, ratio);
		
		// The offset pushes the display downward; the previous value comes from the start of the
		// last RISE step.
		displayNode.localPosition = Vector3.down * offsetY;
	}
	
	protected override void CollisionCheck (RALNELIO.CollisionInfo info)
	{
		base.CollisionCheck (info);

		if (info.other.GetCategory() == COLLISION_CATEGORIES.CATEGORY_PLAYER) {
			Player player = info.other.GetUserData () as Player;
			if (player != null) {
				// An invincible player destroys the digger instead of being killed.
				if (player.IsInvincible ()) {
					Die ();
					player.SetAngry ();
				} else if (player.IsAlive ()) {
					Game.Instance.KillPlayer ();
				}
			}
		}
	}
}
