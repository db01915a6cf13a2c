// Stand-in for the game's ProjectileSteerTowardTarget and ProjectileCharacterController: a homing projectile's steering and a walking projectile's speed (their motion is physics, not rebuilt).
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
    }

    public class ProjectileCharacterController : MonoBehaviour
    {
        public float velocity;
    }
}
