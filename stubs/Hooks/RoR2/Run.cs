// Stand-in for MonoMod's generated On.RoR2.Run hook events.
using HostStandIn;

namespace On.RoR2
{
    /// <summary>
    /// RecalculateDifficultyCoefficentInternal and BeginGameOver are hooked on Run; each original
    /// calls the matching Body method, the latter with the GameEndingDef.
    /// </summary>
    public static class Run
    {
        public delegate void orig_RecalculateDifficultyCoefficentInternal(global::RoR2.Run self);
        public delegate void hook_RecalculateDifficultyCoefficentInternal(orig_RecalculateDifficultyCoefficentInternal orig, global::RoR2.Run self);
        internal static readonly HookChain<orig_RecalculateDifficultyCoefficentInternal> RecalculateDifficultyCoefficentInternalChain =
            new HookChain<orig_RecalculateDifficultyCoefficentInternal>(typeof(global::RoR2.Run), "RecalculateDifficultyCoefficentInternal", self => self.RecalculateDifficultyCoefficentInternalBody());
        public static event hook_RecalculateDifficultyCoefficentInternal RecalculateDifficultyCoefficentInternal { add => RecalculateDifficultyCoefficentInternalChain.Add(value); remove => RecalculateDifficultyCoefficentInternalChain.Remove(value); }

        public delegate void orig_BeginGameOver(global::RoR2.Run self, global::RoR2.GameEndingDef gameEndingDef);
        public delegate void hook_BeginGameOver(orig_BeginGameOver orig, global::RoR2.Run self, global::RoR2.GameEndingDef gameEndingDef);
        internal static readonly HookChain<orig_BeginGameOver> BeginGameOverChain =
            new HookChain<orig_BeginGameOver>(typeof(global::RoR2.Run), "BeginGameOver", (self, gameEndingDef) => self.BeginGameOverBody(gameEndingDef));
        public static event hook_BeginGameOver BeginGameOver { add => BeginGameOverChain.Add(value); remove => BeginGameOverChain.Remove(value); }
    }
}
