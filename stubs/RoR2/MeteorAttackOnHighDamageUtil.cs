// Stand-in for the game's MeteorAttackOnHighDamageUtil: where a high-damage meteor strikes.
using UnityEngine;

namespace RoR2
{
    public static class MeteorAttackOnHighDamageUtil
    {
        /// <summary>At the victim's feet, else at the hit (the game's ground search is physics, not rebuilt).</summary>
        public static Vector3 GetMeteorImpactLocation(DamageInfo damageInfo, CharacterBody victimBody)
            => victimBody ? victimBody.footPosition : damageInfo != null ? damageInfo.position : Vector3.zero;
    }
}
