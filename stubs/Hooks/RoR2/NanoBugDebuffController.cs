// Stand-in for MonoMod's generated On.RoR2.NanoBugDebuffController hook events.
using HostStandIn;

namespace On.RoR2
{
    /// <summary>
    /// FixedUpdate and Finish are hooked, each chain's original calling the matching Body method.
    /// </summary>
    public static class NanoBugDebuffController
    {
        public delegate void orig_FixedUpdate(global::RoR2.NanoBugDebuffController self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.NanoBugDebuffController self);
        internal static readonly HookChain<orig_FixedUpdate> FixedUpdateChain =
            new HookChain<orig_FixedUpdate>(typeof(global::RoR2.NanoBugDebuffController), "FixedUpdate", self => self.FixedUpdateBody());
        public static event hook_FixedUpdate FixedUpdate { add => FixedUpdateChain.Add(value); remove => FixedUpdateChain.Remove(value); }

        public delegate void orig_Finish(global::RoR2.NanoBugDebuffController self);
        public delegate void hook_Finish(orig_Finish orig, global::RoR2.NanoBugDebuffController self);
        internal static readonly HookChain<orig_Finish> FinishChain =
            new HookChain<orig_Finish>(typeof(global::RoR2.NanoBugDebuffController), "Finish", self => self.FinishBody());
        public static event hook_Finish Finish { add => FinishChain.Add(value); remove => FinishChain.Remove(value); }
    }
}
