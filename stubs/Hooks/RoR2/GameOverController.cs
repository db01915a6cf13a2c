// Stand-in for MonoMod's generated On.RoR2.GameOverController hook events.
using HostStandIn;

namespace On.RoR2
{
    /// <summary>
    /// RpcClientGameOver is exposed as an event whose handlers wrap a chain ending in
    /// RpcClientGameOverBody.
    /// </summary>
    public static class GameOverController
    {
        public delegate void orig_RpcClientGameOver(global::RoR2.GameOverController self);
        public delegate void hook_RpcClientGameOver(orig_RpcClientGameOver orig, global::RoR2.GameOverController self);
        internal static readonly HookChain<orig_RpcClientGameOver> RpcClientGameOverChain =
            new HookChain<orig_RpcClientGameOver>(typeof(global::RoR2.GameOverController), "RpcClientGameOver", self => self.RpcClientGameOverBody());
        public static event hook_RpcClientGameOver RpcClientGameOver { add => RpcClientGameOverChain.Add(value); remove => RpcClientGameOverChain.Remove(value); }
    }
}
