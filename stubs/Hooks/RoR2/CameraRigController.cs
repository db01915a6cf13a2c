// Stand-in for MonoMod's generated On.RoR2.CameraRigController hook events.
using HostStandIn;
using UnityEngine;

namespace On.RoR2
{
    public static class CameraRigController
    {
        public delegate Ray orig_ModifyAimRayIfApplicable(Ray originalAimRay, GameObject target, out float extraRaycastDistance);
        public delegate Ray hook_ModifyAimRayIfApplicable(orig_ModifyAimRayIfApplicable orig, Ray originalAimRay, GameObject target, out float extraRaycastDistance);
        internal static readonly HookChain<orig_ModifyAimRayIfApplicable> ModifyAimRayIfApplicableChain =
            new HookChain<orig_ModifyAimRayIfApplicable>(typeof(global::RoR2.CameraRigController), "ModifyAimRayIfApplicable",
                (Ray originalAimRay, GameObject target, out float extraRaycastDistance) => global::RoR2.CameraRigController.ModifyAimRayIfApplicableBody(originalAimRay, target, out extraRaycastDistance));
        /// <summary>
        /// Unlike MonoMod, nothing is detoured; hooks on this static method run only through
        /// ModifyAimRayIfApplicableChain.
        /// </summary>
        public static event hook_ModifyAimRayIfApplicable ModifyAimRayIfApplicable { add => ModifyAimRayIfApplicableChain.Add(value); remove => ModifyAimRayIfApplicableChain.Remove(value); }

        public delegate float orig_Raycast(global::RoR2.CameraRigController self, Ray ray, float maxDistance, float wallCushion);
        public delegate float hook_Raycast(orig_Raycast orig, global::RoR2.CameraRigController self, Ray ray, float maxDistance, float wallCushion);
        internal static readonly HookChain<orig_Raycast> RaycastChain =
            new HookChain<orig_Raycast>(typeof(global::RoR2.CameraRigController), "Raycast", (self, ray, maxDistance, wallCushion) => self.RaycastBody(ray, maxDistance, wallCushion));
        /// <summary>
        /// Likewise, Raycast hooks run only through RaycastChain.
        /// </summary>
        public static event hook_Raycast Raycast { add => RaycastChain.Add(value); remove => RaycastChain.Remove(value); }
    }
}
