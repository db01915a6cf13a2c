// Stand-in for MonoMod's generated On.RoR2.Orbs.OrbManager hook events.
using HostStandIn;

namespace On.RoR2.Orbs
{
    /// <summary>
    /// AddOrb is hooked, and the original hands the orb to AddOrbBody.
    /// </summary>
    public static class OrbManager
    {
        public delegate void orig_AddOrb(global::RoR2.Orbs.OrbManager self, global::RoR2.Orbs.Orb orb);
        public delegate void hook_AddOrb(orig_AddOrb orig, global::RoR2.Orbs.OrbManager self, global::RoR2.Orbs.Orb orb);
        internal static readonly HookChain<orig_AddOrb> AddOrbChain =
            new HookChain<orig_AddOrb>(typeof(global::RoR2.Orbs.OrbManager), "AddOrb", (self, orb) => self.AddOrbBody(orb));
        public static event hook_AddOrb AddOrb { add => AddOrbChain.Add(value); remove => AddOrbChain.Remove(value); }
    }
}
