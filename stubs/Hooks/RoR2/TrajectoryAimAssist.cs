// Stand-in for MonoMod's generated On.RoR2.TrajectoryAimAssist hook events.
using System.Collections.Generic;
using HostStandIn;
using UnityEngine;

namespace On.RoR2
{
    /// <summary>
    /// Both aim-assist methods are static, so no delegate takes self; the ProcessPotentialTargets
    /// original forwards targetPosition by ref, letting handlers and the body change the caller's
    /// aim point.
    /// </summary>
    public static class TrajectoryAimAssist
    {
        public delegate bool orig_ProcessPotentialTargets(List<global::RoR2.TrajectoryAimAssist.AimAssistHit> hits, ref Vector3 targetPosition, List<GameObject> ignoreList, GameObject owner);
        public delegate bool hook_ProcessPotentialTargets(orig_ProcessPotentialTargets orig, List<global::RoR2.TrajectoryAimAssist.AimAssistHit> hits, ref Vector3 targetPosition, List<GameObject> ignoreList, GameObject owner);
        internal static readonly HookChain<orig_ProcessPotentialTargets> ProcessPotentialTargetsChain =
            new HookChain<orig_ProcessPotentialTargets>(typeof(global::RoR2.TrajectoryAimAssist), "ProcessPotentialTargets",
                (List<global::RoR2.TrajectoryAimAssist.AimAssistHit> hits, ref Vector3 targetPosition, List<GameObject> ignoreList, GameObject owner)
                    => global::RoR2.TrajectoryAimAssist.ProcessPotentialTargetsBody(hits, ref targetPosition, ignoreList, owner));
        public static event hook_ProcessPotentialTargets ProcessPotentialTargets { add => ProcessPotentialTargetsChain.Add(value); remove => ProcessPotentialTargetsChain.Remove(value); }

        public delegate Vector3 orig_PerformAimAssistInternal(Vector3 aimVector, Vector3 origin, float maxDistance, GameObject owner, GameObject weapon, float radiusMultiplier);
        public delegate Vector3 hook_PerformAimAssistInternal(orig_PerformAimAssistInternal orig, Vector3 aimVector, Vector3 origin, float maxDistance, GameObject owner, GameObject weapon, float radiusMultiplier);
        internal static readonly HookChain<orig_PerformAimAssistInternal> PerformAimAssistInternalChain =
            new HookChain<orig_PerformAimAssistInternal>(typeof(global::RoR2.TrajectoryAimAssist), "PerformAimAssistInternal", global::RoR2.TrajectoryAimAssist.PerformAimAssistInternalBody);
        public static event hook_PerformAimAssistInternal PerformAimAssistInternal { add => PerformAimAssistInternalChain.Add(value); remove => PerformAimAssistInternalChain.Remove(value); }
    }
}
