// Stand-in for MonoMod's generated On.EntityStates.BaseState hook events.
using HostStandIn;
using UnityEngine;

namespace On.EntityStates
{
    public static class BaseState
    {
        public delegate Ray orig_GetAimRay(global::EntityStates.BaseState self);
        public delegate Ray hook_GetAimRay(orig_GetAimRay orig, global::EntityStates.BaseState self);
        internal static readonly HookChain<orig_GetAimRay> GetAimRayChain =
            new HookChain<orig_GetAimRay>(typeof(global::EntityStates.BaseState), "GetAimRay", self => self.GetAimRayBody());
        /// <summary>
        /// Unlike MonoMod, nothing is detoured; the hook runs only via GetAimRayChain.
        /// </summary>
        public static event hook_GetAimRay GetAimRay { add => GetAimRayChain.Add(value); remove => GetAimRayChain.Remove(value); }
    }
}
