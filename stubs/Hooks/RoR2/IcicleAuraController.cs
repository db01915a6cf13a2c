// Stand-in for MonoMod's generated On.RoR2.IcicleAuraController hook events.
using HostStandIn;

namespace On.RoR2
{
    /// <summary>
    /// FixedUpdate and LateUpdate each get a chain ending in the matching Body method on the
    /// controller.
    /// </summary>
    public static class IcicleAuraController
    {
        public delegate void orig_FixedUpdate(global::RoR2.IcicleAuraController self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.IcicleAuraController self);
        internal static readonly HookChain<orig_FixedUpdate> FixedUpdateChain =
            new HookChain<orig_FixedUpdate>(typeof(global::RoR2.IcicleAuraController), "FixedUpdate", self => self.FixedUpdateBody());
        public static event hook_FixedUpdate FixedUpdate { add => FixedUpdateChain.Add(value); remove => FixedUpdateChain.Remove(value); }

        public delegate void orig_LateUpdate(global::RoR2.IcicleAuraController self);
        public delegate void hook_LateUpdate(orig_LateUpdate orig, global::RoR2.IcicleAuraController self);
        internal static readonly HookChain<orig_LateUpdate> LateUpdateChain =
            new HookChain<orig_LateUpdate>(typeof(global::RoR2.IcicleAuraController), "LateUpdate", self => self.LateUpdateBody());
        public static event hook_LateUpdate LateUpdate { add => LateUpdateChain.Add(value); remove => LateUpdateChain.Remove(value); }
    }
}
