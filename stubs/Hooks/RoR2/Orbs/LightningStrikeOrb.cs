// Stand-in for MonoMod's generated On.RoR2.Orbs.LightningStrikeOrb hook events.
using HostStandIn;

namespace On.RoR2.Orbs
{
    /// <summary>
    /// OnArrival is hooked, and the chain's original runs OnArrivalBody on the orb.
    /// </summary>
    public static class LightningStrikeOrb
    {
        public delegate void orig_OnArrival(global::RoR2.Orbs.LightningStrikeOrb self);
        public delegate void hook_OnArrival(orig_OnArrival orig, global::RoR2.Orbs.LightningStrikeOrb self);
        internal static readonly HookChain<orig_OnArrival> OnArrivalChain =
            new HookChain<orig_OnArrival>(typeof(global::RoR2.Orbs.LightningStrikeOrb), "OnArrival", self => self.OnArrivalBody());
        public static event hook_OnArrival OnArrival { add => OnArrivalChain.Add(value); remove => OnArrivalChain.Remove(value); }
    }
}
