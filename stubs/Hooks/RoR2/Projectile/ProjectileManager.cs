// Stand-in for MonoMod's generated On.RoR2.Projectile.ProjectileManager hook events.
using HostStandIn;

namespace On.RoR2.Projectile
{
    /// <summary>
    /// FireProjectile taking a FireProjectileInfo, the overload the member suffix names, is hooked
    /// with FireProjectileBody as original.
    /// </summary>
    public static class ProjectileManager
    {
        public delegate void orig_FireProjectile_FireProjectileInfo(global::RoR2.Projectile.ProjectileManager self, global::RoR2.Projectile.FireProjectileInfo fireProjectileInfo);
        public delegate void hook_FireProjectile_FireProjectileInfo(orig_FireProjectile_FireProjectileInfo orig, global::RoR2.Projectile.ProjectileManager self, global::RoR2.Projectile.FireProjectileInfo fireProjectileInfo);
        internal static readonly HookChain<orig_FireProjectile_FireProjectileInfo> FireProjectile_FireProjectileInfoChain =
            new HookChain<orig_FireProjectile_FireProjectileInfo>(typeof(global::RoR2.Projectile.ProjectileManager), "FireProjectile", (self, info) => self.FireProjectileBody(info));
        public static event hook_FireProjectile_FireProjectileInfo FireProjectile_FireProjectileInfo { add => FireProjectile_FireProjectileInfoChain.Add(value); remove => FireProjectile_FireProjectileInfoChain.Remove(value); }
    }
}
