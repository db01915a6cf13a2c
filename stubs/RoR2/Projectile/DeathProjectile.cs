// Stand-in for the game's DeathProjectile: the thrown death-mark object's team and its kill tick effect (its ticking damage is not rebuilt).
using UnityEngine;

namespace RoR2.Projectile
{
    public class DeathProjectile : MonoBehaviour
    {
        public TeamIndex teamIndex;
        public GameObject OnKillTickEffect;
    }
}
