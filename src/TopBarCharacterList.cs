using UnityEngine;

/// <summary>
/// The stack of character faces in the HUD top bar; it animates a face leaving on a lost life and
/// one arriving on a rescue.
/// </summary>
public class TopBarCharacterList : MonoBehaviour
{
    public Animator m_Animator;

    public void RunEffectPop()
    {
        m_Animator.SetTrigger("Pop");
    }

    public void RunEffectPush()
    {
        m_Animator.SetTrigger("Push");
    }
}
