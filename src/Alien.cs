/*
 * Runs a pooled alien enemy whose Animator sits on a child display node. SetGameObject caches that
 * Animator, PlayAnim turns the base enemy's state names into Animator parameters, and Die spawns
 * pooled death effects. The static Reset*Pool helpers return pooled body, death and blood objects
 * to their starting animation or particle time before reuse.
 */
using UnityEngine;

public class Alien : StaticEnemy
{
    Animator animator;
    public Alien()
        : base()
    {
    }
    /// <summary>
    /// Clears every state flag and fires Reset on the Animator of the pooled object's "Display"
    /// child.
    /// </summary>
    public static void ResetPool(GameObject obj)
    {
        Transform tDisplay = obj.transform.Find("Display");
        Animator animator = tDisplay.GetComponent<Animator>();
        animator.SetBool("Run", false);
        animator.SetBool("Alert", false);
        animator.SetBool("Attack", false);
        animator.SetTrigger("Reset");
    }

    public static void ResetDeathPool(GameObject obj)
    {
        Animator animator = obj.GetComponent<Animator>();
        animator.SetTrigger("Reset");
    }

    public static void ResetDeathBloodPool(GameObject obj)
    {
        ParticleSystem m_CurrentParticleSystem = obj.GetComponent<ParticleSystem>();
        m_CurrentParticleSystem.time = 0f;
    }


    public override void Reset()
    {
        base.Reset();
        // Dropped so a pooled instance holds no Animator until SetGameObject runs again, and
        // PlayAnim needs it set.
        animator = null;
    }

    // Get component on display node
    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);
        animator = displayNode.GetComponent<Animator>();
    }
	
	protected override void UpdateState(float dt)
	{
		base.UpdateState(dt);
	}

	protected override void PlayAnim (string name)
    {
        // Names with no case are ignored. Attack also clears Run so the chase loop stops.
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
        }
    }

    public override bool Die()
    {
        // A false from the base means this death is not handled here, so no effects are spawned.
        if (!base.Die()) return false;

        if (!string.IsNullOrEmpty(deadFXName))
        {
            GameObject deadFX = ObjectSpawner.Instance.SpawnGameObject(deadFXName, null);
            deadFX.transform.localPosition = position;
            // Mirrors the effect on x unless direction is 1.
            deadFX.transform.localScale = (direction == 1) ? Vector3.one : new Vector3(-1, 1, 1);
        }

        if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0)
        {
            GameObject bloodObj = ObjectSpawner.Instance.SpawnGameObject("AlienDeathBlood", null);
            // The blood sits half a unit from the body centre, against the hit normal, and its up
            // axis points that way: a normal of (1,0) gives an offset of (-1,0).
            Vector2 offset = - hitNormal;
            bloodObj.transform.localPosition = position + GetCenterOffset() + offset * 0.5f;
            bloodObj.transform.localRotation = Quaternion.FromToRotation(Vector2.up, offset) ;
        }
        return true;
    }
}
