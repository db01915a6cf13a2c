// Stand-in for the game's TrajectoryAimAssist: picks an aim-assist target from candidate hits (the assist's aim bending is not rebuilt).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public static class TrajectoryAimAssist
    {
        /// <summary>One candidate the assist's sweep touched.</summary>
        public struct AimAssistHit
        {
            public Collider collider;
            public HurtBox hitHurtBox;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ProcessPotentialTargets(List<AimAssistHit> hits, ref Vector3 targetPosition, List<GameObject> ignoreList, GameObject owner)
            => On.RoR2.TrajectoryAimAssist.ProcessPotentialTargetsChain.Invoke(hits, ref targetPosition, ignoreList, owner);

        /// <summary>Targets the first candidate not on the ignore list; false when none is left.</summary>
        internal static bool ProcessPotentialTargetsBody(List<AimAssistHit> hits, ref Vector3 targetPosition, List<GameObject> ignoreList, GameObject owner)
        {
            if (hits == null) return false;
            foreach (AimAssistHit hit in hits)
            {
                Component c = hit.hitHurtBox ? (Component)hit.hitHurtBox : hit.collider;
                if (!c || (ignoreList != null && ignoreList.Contains(c.gameObject))) continue;
                targetPosition = c.transform.position;
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 PerformAimAssistInternal(Vector3 aimVector, Vector3 origin, float maxDistance, GameObject owner, GameObject weapon, float radiusMultiplier)
            => On.RoR2.TrajectoryAimAssist.PerformAimAssistInternalChain.Invoke(aimVector, origin, maxDistance, owner, weapon, radiusMultiplier);

        /// <summary>The assist's sweep is physics and is not rebuilt: the aim comes back unchanged.</summary>
        internal static Vector3 PerformAimAssistInternalBody(Vector3 aimVector, Vector3 origin, float maxDistance, GameObject owner, GameObject weapon, float radiusMultiplier) => aimVector;
    }
}
