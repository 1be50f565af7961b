// Stands in for the DragonBone-to-Unity converter's armature: its Animator plays the clips, and it has no slots or bones of its own.
using UnityEngine;

namespace DragonBone
{
    public class DragonBoneArmature : MonoBehaviour
    {
        public Animator aniamtor;
        public Material[] materials = new Material[0];

        /// <summary>
        /// There are no slots, so there is no draw order to reset.
        /// </summary>
        public void ResetZOrder()
        {
        }

        /// <summary>
        /// There are no bones, so there is no pose to reset.
        /// </summary>
        public void SetToPose()
        {
        }
    }
}
