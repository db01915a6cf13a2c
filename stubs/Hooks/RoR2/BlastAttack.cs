// Stand-in for MonoMod's generated On.RoR2.BlastAttack hook events.
using HostStandIn;

namespace On.RoR2
{
    public static class BlastAttack
    {
        public delegate global::RoR2.BlastAttack.Result orig_Fire(global::RoR2.BlastAttack self);
        public delegate global::RoR2.BlastAttack.Result hook_Fire(orig_Fire orig, global::RoR2.BlastAttack self);
        internal static readonly HookChain<orig_Fire> FireChain =
            new HookChain<orig_Fire>(typeof(global::RoR2.BlastAttack), "Fire", self => self.FireBody());
        /// <summary>
        /// Unlike MonoMod, hooks run only through FireChain, not by detour.
        /// </summary>
        public static event hook_Fire Fire { add => FireChain.Add(value); remove => FireChain.Remove(value); }
    }
}
