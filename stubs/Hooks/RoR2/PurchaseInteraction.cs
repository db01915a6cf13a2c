// Stand-in for MonoMod's generated On.RoR2.PurchaseInteraction hook events.
using HostStandIn;

namespace On.RoR2
{
    /// <summary>
    /// OnInteractionBegin is hooked, and the original passes the activating Interactor to
    /// OnInteractionBeginBody.
    /// </summary>
    public static class PurchaseInteraction
    {
        public delegate void orig_OnInteractionBegin(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
        public delegate void hook_OnInteractionBegin(orig_OnInteractionBegin orig, global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
        internal static readonly HookChain<orig_OnInteractionBegin> OnInteractionBeginChain =
            new HookChain<orig_OnInteractionBegin>(typeof(global::RoR2.PurchaseInteraction), "OnInteractionBegin", (self, activator) => self.OnInteractionBeginBody(activator));
        public static event hook_OnInteractionBegin OnInteractionBegin { add => OnInteractionBeginChain.Add(value); remove => OnInteractionBeginChain.Remove(value); }
    }
}
