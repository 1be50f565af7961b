/*
 * An enemy that drives its Animator from the state names passed to PlayAnim and can spawn a
 * mirrored effect when it dies. The static pool helpers clear animator parameters and rewind
 * particles on reused objects. The animator reference is looked up in SetGameObject and dropped in
 * Reset.
 */
using UnityEngine;

public class Adudu : StaticEnemy
{
	private Animator animator;

	public Adudu()
	{
		hasDeathAnimation = true;
	}

	public static new void ResetPool(GameObject obj)
	{
		Transform display = obj.transform.Find("Display");

		Animator animator = display.GetComponent<Animator>();
		animator.SetBool("Run", false);
		animator.SetBool("Alert", false);
		animator.SetBool("Attack", false);
		// Clears the run, alert and attack flags and fires Reset, so a reused object starts from a
		// neutral animator state.
		animator.SetTrigger("Reset");
	}
	public static new void ResetDeathPool(GameObject obj)
	{
		ParticleSystem[] particleList = obj.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particleList.Length; ++i)
		{
			particleList[i].time = 0;
		}
	}

	public override void Reset()
	{
		base.Reset();
		
		animator = null;
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);

		animator = displayNode.GetComponent<Animator>();
	}

	protected override void UpdateState(float dt)
	{
		base.UpdateState(dt);
	}

	protected override void PlayAnim(string name)
	{
		switch (name)
		{
		case "Attack":
			animator.SetTrigger("Attack");
			animator.SetBool("Run", false);
			break;
			
		case "Chase":
			animator.SetBool("Run", true);
			break;
			
		case "Alert":
			animator.SetTrigger("Alert");
			break;
			
		case "Idle":
			animator.SetBool("Run", false);
			break;
			
		case "Death":
			// The death effect is spawned only when the effect level option is above zero and an
			// effect name is set.
			if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0 && !string.IsNullOrEmpty(deadFXName))
			{
				GameObject go = ObjectSpawner.Instance.SpawnGameObject(deadFXName);
				go.transform.localPosition = GetCenterPosition();
				// A negative x scale mirrors the effect when direction is not 1.
				go.transform.localScale  = (direction == 1 ? Vector3.one : new Vector3(-1, 1, 1));
			}

			animator.SetTrigger("Dead");
			animator.SetBool("Run", false);
			animator.SetBool("Alert", false);
			animator.SetBool("Attack", false);
			
			break;
		}

	}
}
