using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AnimatorTests
{
    class EventProbe : MonoBehaviour
    {
        public List<string> calls = new List<string>();
        void Hit(string parameter) { calls.Add(parameter); }
    }

    const string Controller = "{\"states\":[{\"name\":\"Idle\",\"length\":1},"
        + "{\"name\":\"Swing\",\"length\":0.5,\"events\":[{\"time\":0.4,\"method\":\"Hit\",\"parameter\":\"down\"}]}]}";

    [Fact]
    public void TriggerPlaysStateWhoseEventFiresAtItsTime()
    {
        UnityHost.Reset();
        var go = new GameObject("hammer");
        var probe = go.AddComponent<EventProbe>();
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = RuntimeAnimatorController.FromJson(Controller);
        animator.SetTrigger("Swing");
        animator.SetTrigger("NoSuchState");

        UnityHost.Run(11); // 0.37 s
        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
        Assert.Equal(Animator.StringToHash("Swing"), info.shortNameHash);
        Assert.InRange(info.normalizedTime, 0.7f, 0.76f);
        Assert.Empty(probe.calls);

        UnityHost.Run(5); // 0.53 s
        Assert.Equal(new[] { "down" }, probe.calls);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
    }

    [Fact]
    public void WithoutControllerAStateEndsAtOnce()
    {
        UnityHost.Reset();
        var animator = new GameObject("button").AddComponent<Animator>();
        animator.Play("Pop", 0, 0f);
        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
        Assert.Equal(Animator.StringToHash("Pop"), info.shortNameHash);
        Assert.Equal(1f, info.normalizedTime);
    }
}
