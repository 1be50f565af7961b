/*
 * At start, moves this object to the target's position only when LoopWrapper reports IsIPhoneX.
 */
using UnityEngine;
using GartaNix;

public class RealignIphoneX : MonoBehaviour
{
    public RectTransform IPhoneXTargetTransform;

    void Start()
    {
        if (LoopWrapper.Instance.IsIPhoneX)
        {
            transform.position = IPhoneXTargetTransform.position;
        }
    }
}
