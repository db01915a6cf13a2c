// Stand-in for MonoMod's generated On.RoR2.OverlapAttack hook events.
using System.Collections.Generic;
using HostStandIn;

namespace On.RoR2
{
    /// <summary>
    /// Fire is hooked; the original passes hitResults to FireBody and returns its bool.
    /// </summary>
    public static class OverlapAttack
    {
        public delegate bool orig_Fire(global::RoR2.OverlapAttack self, List<global::RoR2.HurtBox> hitResults);
        public delegate bool hook_Fire(orig_Fire orig, global::RoR2.OverlapAttack self, List<global::RoR2.HurtBox> hitResults);
        internal static readonly HookChain<orig_Fire> FireChain =
            new HookChain<orig_Fire>(typeof(global::RoR2.OverlapAttack), "Fire", (self, hitResults) => self.FireBody(hitResults));
        public static event hook_Fire Fire { add => FireChain.Add(value); remove => FireChain.Remove(value); }
    }
}
