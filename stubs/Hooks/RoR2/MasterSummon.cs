// Stand-in for MonoMod's generated On.RoR2.MasterSummon hook events.
using HostStandIn;

namespace On.RoR2
{
    /// <summary>
    /// Perform is hooked, and its original returns the CharacterMaster from PerformBody.
    /// </summary>
    public static class MasterSummon
    {
        public delegate global::RoR2.CharacterMaster orig_Perform(global::RoR2.MasterSummon self);
        public delegate global::RoR2.CharacterMaster hook_Perform(orig_Perform orig, global::RoR2.MasterSummon self);
        internal static readonly HookChain<orig_Perform> PerformChain =
            new HookChain<orig_Perform>(typeof(global::RoR2.MasterSummon), "Perform", self => self.PerformBody());
        public static event hook_Perform Perform { add => PerformChain.Add(value); remove => PerformChain.Remove(value); }
    }
}
