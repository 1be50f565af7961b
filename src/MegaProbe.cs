/*
 * A static enemy whose behaviour comes from StaticEnemy and whose state names drive an Animator on
 * the Display child. PlayAnim maps the names Attack, Chase, Alert, Idle and Death onto Animator
 * triggers and the Run, Alert and Attack bools. ResetPool clears those same bools and fires Reset
 * on a pooled object, so the object starts idle when it is reused.
 */
using UnityEngine;

public class MegaProbe : StaticEnemy
{
    Animator animator;
    public MegaProbe() { hasDeathAnimation = true; }

    public static void ResetPool(GameObject obj)
    {
        // get animator
        Transform displayTrs = obj.transform.Find("Display");
        Animator animator = displayTrs.GetComponent<Animator>();       

        // reset param
        animator.SetBool("Run", false);
        animator.SetBool("Alert", false);
        animator.SetBool("Attack", false);
        animator.SetTrigger("Reset");
    }

    public override void Reset()
    {
        base.Reset();
        // The animator is dropped here and fetched again from displayNode when SetGameObject
        // attaches a new object.
        this.animator = null;
    }

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);
        this.animator = displayNode.GetComponent<Animator>();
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
                {
                    if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0 && !string.IsNullOrEmpty(this.deadFXName))
                    {
                        GameObject effectObj = ObjectSpawner.Instance.SpawnGameObject(this.deadFXName, null);
                        effectObj.transform.localPosition = this.GetCenterPosition();
                        // The effect is mirrored horizontally whenever the direction is not 1, and
                        // it is drawn at 2.5 times its normal size.
                        effectObj.transform.localScale = (this.direction == 1 ? Vector3.one : new Vector3(-1, 1, 1)) * 2.5f;
                    }
                }
                animator.SetTrigger("Dead");                
                animator.SetBool("Run", false);
                animator.SetBool("Alert", false);
                animator.SetBool("Attack", false);
                break;
        }
    }
}
