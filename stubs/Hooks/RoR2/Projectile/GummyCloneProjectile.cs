// Stand-in for MonoMod's generated On.RoR2.Projectile.GummyCloneProjectile hook events.
using HostStandIn;

namespace On.RoR2.Projectile
{
    /// <summary>
    /// SpawnGummyClone is hooked, and the chain's original calls SpawnGummyCloneBody on the
    /// projectile.
    /// </summary>
    public static class GummyCloneProjectile
    {
        public delegate void orig_SpawnGummyClone(global::RoR2.Projectile.GummyCloneProjectile self);
        public delegate void hook_SpawnGummyClone(orig_SpawnGummyClone orig, global::RoR2.Projectile.GummyCloneProjectile self);
        internal static readonly HookChain<orig_SpawnGummyClone> SpawnGummyCloneChain =
            new HookChain<orig_SpawnGummyClone>(typeof(global::RoR2.Projectile.GummyCloneProjectile), "SpawnGummyClone", self => self.SpawnGummyCloneBody());
        public static event hook_SpawnGummyClone SpawnGummyClone { add => SpawnGummyCloneChain.Add(value); remove => SpawnGummyCloneChain.Remove(value); }
    }
}
