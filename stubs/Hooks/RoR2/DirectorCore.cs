// Stand-in for MonoMod's generated On.RoR2.DirectorCore hook events.
using HostStandIn;

namespace On.RoR2
{
    public static class DirectorCore
    {
        public delegate global::UnityEngine.GameObject orig_TrySpawnObject(global::RoR2.DirectorCore self, global::RoR2.DirectorSpawnRequest directorSpawnRequest);
        public delegate global::UnityEngine.GameObject hook_TrySpawnObject(orig_TrySpawnObject orig, global::RoR2.DirectorCore self, global::RoR2.DirectorSpawnRequest directorSpawnRequest);
        internal static readonly HookChain<orig_TrySpawnObject> TrySpawnObjectChain =
            new HookChain<orig_TrySpawnObject>(typeof(global::RoR2.DirectorCore), "TrySpawnObject", (self, directorSpawnRequest) => self.TrySpawnObjectBody(directorSpawnRequest));
        /// <summary>
        /// Unlike MonoMod, nothing is detoured; hooks run only when code invokes
        /// TrySpawnObjectChain.
        /// </summary>
        public static event hook_TrySpawnObject TrySpawnObject { add => TrySpawnObjectChain.Add(value); remove => TrySpawnObjectChain.Remove(value); }
    }
}
