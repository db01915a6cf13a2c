// Stand-in for MonoMod's generated On.RoR2.UI.GameEndReportPanelController hook events.
using HostStandIn;

namespace On.RoR2.UI
{
    /// <summary>
    /// Awake is hooked, and its original calls AwakeBody on the report panel controller.
    /// </summary>
    public static class GameEndReportPanelController
    {
        public delegate void orig_Awake(global::RoR2.UI.GameEndReportPanelController self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.GameEndReportPanelController self);
        internal static readonly HookChain<orig_Awake> AwakeChain =
            new HookChain<orig_Awake>(typeof(global::RoR2.UI.GameEndReportPanelController), "Awake", self => self.AwakeBody());
        public static event hook_Awake Awake { add => AwakeChain.Add(value); remove => AwakeChain.Remove(value); }
    }
}
