// Stand-in for MonoMod's generated On.RoR2.Projectile.ProjectileExplosion hook events.
using HostStandIn;

namespace On.RoR2.Projectile
{
    /// <summary>
    /// FireChild is hooked, and its original calls FireChildBody on the explosion.
    /// </summary>
    public static class ProjectileExplosion
    {
        public delegate void orig_FireChild(global::RoR2.Projectile.ProjectileExplosion self);
        public delegate void hook_FireChild(orig_FireChild orig, global::RoR2.Projectile.ProjectileExplosion self);
        internal static readonly HookChain<orig_FireChild> FireChildChain =
            new HookChain<orig_FireChild>(typeof(global::RoR2.Projectile.ProjectileExplosion), "FireChild", self => self.FireChildBody());
        public static event hook_FireChild FireChild { add => FireChildChain.Add(value); remove => FireChildChain.Remove(value); }
    }
}
