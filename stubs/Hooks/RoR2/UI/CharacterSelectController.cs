// Stand-in for MonoMod's generated On.RoR2.UI.CharacterSelectController hook events.
using HostStandIn;

namespace On.RoR2.UI
{
    /// <summary>
    /// Awake is hooked, and its original calls AwakeBody on the controller.
    /// </summary>
    public static class CharacterSelectController
    {
        public delegate void orig_Awake(global::RoR2.UI.CharacterSelectController self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.CharacterSelectController self);
        internal static readonly HookChain<orig_Awake> AwakeChain =
            new HookChain<orig_Awake>(typeof(global::RoR2.UI.CharacterSelectController), "Awake", self => self.AwakeBody());
        public static event hook_Awake Awake { add => AwakeChain.Add(value); remove => AwakeChain.Remove(value); }
    }
}
