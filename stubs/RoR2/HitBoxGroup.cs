// Stand-in for the game's HitBoxGroup and HitBox: the boxes (a transform's position and scale) that a melee OverlapAttack covers.
using UnityEngine;

namespace RoR2
{
    public class HitBoxGroup : MonoBehaviour
    {
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public class HitBox : MonoBehaviour
    {
        /// <summary>True if the point lies in the box: the transform's position, rotation and size (its scale).</summary>
        internal bool Contains(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            Vector3 half = transform.lossyScale * 0.5f;
            return Mathf.Abs(local.x) <= Mathf.Abs(half.x) && Mathf.Abs(local.y) <= Mathf.Abs(half.y) && Mathf.Abs(local.z) <= Mathf.Abs(half.z);
        }
    }
}
