// Stand-in for MonoMod's generated On.RoR2.GenericSkill hook events.
using HostStandIn;

namespace On.RoR2
{
    /// <summary>
    /// OnExecute is hooked through a HookChain that bottoms out in OnExecuteBody.
    /// </summary>
    public static class GenericSkill
    {
        public delegate void orig_OnExecute(global::RoR2.GenericSkill self);
        public delegate void hook_OnExecute(orig_OnExecute orig, global::RoR2.GenericSkill self);
        internal static readonly HookChain<orig_OnExecute> OnExecuteChain =
            new HookChain<orig_OnExecute>(typeof(global::RoR2.GenericSkill), "OnExecute", self => self.OnExecuteBody());
        public static event hook_OnExecute OnExecute { add => OnExecuteChain.Add(value); remove => OnExecuteChain.Remove(value); }
    }
}
