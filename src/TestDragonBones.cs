/*
 * On start, builds a DragonBones wrapper, attaches it under this object's transform, plays "Run"
 * and listens for loop completions.
 */
using DragonBones;
using UnityEngine;

public class TestDragonBones : MonoBehaviour
{
    private DragonBonesWrapper animator;

    private void Start()
    {
        animator = new DragonBonesWrapper(null);
        animator.SetParent(transform);
        animator.SetAnim("Run", -1);
        // The handler reads the name of the animation that looped from the event object's
        // animation state.
        animator.AddEventListener("loopComplete",(type, eventObject) =>
        {
            if (eventObject.animationState.name == "walk")
            {
            }
        });
    }

    void Update()
    {
        
    }
}
