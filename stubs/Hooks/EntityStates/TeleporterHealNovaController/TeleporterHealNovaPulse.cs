// Stand-in for MonoMod's generated On.EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse hook events.
using HostStandIn;

namespace On.EntityStates.TeleporterHealNovaController
{
    public static class TeleporterHealNovaPulse
    {
        public delegate void orig_OnEnter(global::EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse self);
        internal static readonly HookChain<orig_OnEnter> OnEnterChain =
            new HookChain<orig_OnEnter>(typeof(global::EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse), "OnEnter", self => self.OnEnterBody());
        /// <summary>
        /// Unlike MonoMod, nothing is detoured; hooks run only when code invokes OnEnterChain.
        /// </summary>
        public static event hook_OnEnter OnEnter { add => OnEnterChain.Add(value); remove => OnEnterChain.Remove(value); }
    }
}
