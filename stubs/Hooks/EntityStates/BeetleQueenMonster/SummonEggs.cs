// Stand-in for MonoMod's generated On.EntityStates.BeetleQueenMonster.SummonEggs hook events.
using HostStandIn;

namespace On.EntityStates.BeetleQueenMonster
{
    public static class SummonEggs
    {
        public delegate void orig_SummonEgg(global::EntityStates.BeetleQueenMonster.SummonEggs self);
        public delegate void hook_SummonEgg(orig_SummonEgg orig, global::EntityStates.BeetleQueenMonster.SummonEggs self);
        internal static readonly HookChain<orig_SummonEgg> SummonEggChain =
            new HookChain<orig_SummonEgg>(typeof(global::EntityStates.BeetleQueenMonster.SummonEggs), "SummonEgg", self => self.SummonEggBody());
        /// <summary>
        /// Unlike MonoMod, nothing is detoured; only SummonEgg's call through SummonEggChain runs
        /// hooks.
        /// </summary>
        public static event hook_SummonEgg SummonEgg { add => SummonEggChain.Add(value); remove => SummonEggChain.Remove(value); }
    }
}
