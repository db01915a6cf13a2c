// Stand-in for the game's ProjectileTargetComponent: the transform a homing projectile is given to chase.
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileTargetComponent : MonoBehaviour
    {
        public Transform target;
    }
}
