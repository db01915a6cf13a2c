// Stand-in for MonoMod's generated On.RoR2.InputBankTest hook events.
using HostStandIn;
using UnityEngine;

namespace On.RoR2
{
    /// <summary>
    /// GetAimRay and GetAimRaycast are hooked; the raycast chain's original passes maxDistance and
    /// the out hitInfo straight to GetAimRaycastBody.
    /// </summary>
    public static class InputBankTest
    {
        public delegate Ray orig_GetAimRay(global::RoR2.InputBankTest self);
        public delegate Ray hook_GetAimRay(orig_GetAimRay orig, global::RoR2.InputBankTest self);
        internal static readonly HookChain<orig_GetAimRay> GetAimRayChain =
            new HookChain<orig_GetAimRay>(typeof(global::RoR2.InputBankTest), "GetAimRay", self => self.GetAimRayBody());
        public static event hook_GetAimRay GetAimRay { add => GetAimRayChain.Add(value); remove => GetAimRayChain.Remove(value); }

        public delegate bool orig_GetAimRaycast(global::RoR2.InputBankTest self, float maxDistance, out RaycastHit hitInfo);
        public delegate bool hook_GetAimRaycast(orig_GetAimRaycast orig, global::RoR2.InputBankTest self, float maxDistance, out RaycastHit hitInfo);
        internal static readonly HookChain<orig_GetAimRaycast> GetAimRaycastChain =
            new HookChain<orig_GetAimRaycast>(typeof(global::RoR2.InputBankTest), "GetAimRaycast",
                (global::RoR2.InputBankTest self, float maxDistance, out RaycastHit hitInfo) => self.GetAimRaycastBody(maxDistance, out hitInfo));
        public static event hook_GetAimRaycast GetAimRaycast { add => GetAimRaycastChain.Add(value); remove => GetAimRaycastChain.Remove(value); }
    }
}
