/*
 * Turns named animation requests passed to PlayAnim into trigger and bool parameters on the
 * Animator of the display node. SetGameObject fetches that Animator and Reset clears it, so
 * PlayAnim needs SetGameObject to have run first. ResetPool clears the same parameters on a pooled
 * object.
 */
using UnityEngine;

public class Pirate : StaticEnemy {

    Animator animator;

    public Pirate() {
        hasDeathAnimation = true;
    }

    /// <summary>
    /// Needs no instance: it clears Run, Alert and Attack and fires Reset, so a reused object does
    /// not start in a leftover animation state.
    /// </summary>
    public static void ResetPool(GameObject obj) {
        Transform display = obj.transform.Find("Display");
        Animator animator = display.GetComponent<Animator>();
        animator.SetBool("Run", false);
        animator.SetBool("Alert", false);
        animator.SetBool("Attack", false);
        animator.SetTrigger("Reset");
    }

    public override void Reset() {
        base.Reset();
        // Clearing the Animator keeps a reused instance from driving the previous object's
        // Animator.
        animator = null;
    }

    protected override void SetGameObject(GameObject gameObject) {
        base.SetGameObject(gameObject);
        animator = displayNode.GetComponent<Animator>();
    }

    protected override void UpdateState(float dt) {
        base.UpdateState(dt);
    }

    /// <summary>
    /// Any name without a case below does nothing.
    /// </summary>
    protected override void PlayAnim(string name) {
        switch (name) {
            case "Attack":
                animator.SetTrigger("Attack");
                // Run is cleared so the attack does not blend with running.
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
                // The death effect spawns only when the effect level is above zero and an effect
                // name is set.
                if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0 && !string.IsNullOrEmpty(deadFXName)) {
                    GameObject dead = ObjectSpawner.Instance.SpawnGameObject(deadFXName, null);
                    dead.transform.localPosition = GetCenterPosition();
                    // When direction is not 1, the effect is mirrored on x.
                    dead.transform.localScale = direction == 1 ? Vector3.one : new Vector3(-1, 1, 1);
                }

                animator.SetTrigger("Dead");
                animator.SetBool("Run", false);
                animator.SetBool("Alert", false);
                animator.SetBool("Attack", false);
                break;
        }
    }
}
