// Stand-in for Unity's Addressables: loading by key gives a blank asset of the asked type, named after the key, the same one for every load of that key.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            try
            {
                TObject asset = (TObject)(object)HostStandIn.BlankAssets.Get(typeof(TObject), key?.ToString());
                return new AsyncOperationHandle<TObject>(asset, AsyncOperationStatus.Succeeded, null);
            }
            catch (Exception e)
            {
                return new AsyncOperationHandle<TObject>(default, AsyncOperationStatus.Failed, e);
            }
        }
    }
}

namespace HostStandIn
{
    /// <summary>
    /// The stand-in's asset store, shared by every loading API (Addressables and the game's legacy
    /// resource loader). A key's first load makes a blank asset of the asked type named after the key:
    /// a GameObject prefab (with the components PrefabComponents names for it); for a component, a
    /// prefab holding that component; for a ScriptableObject, CreateInstance; for other engine objects,
    /// an empty one. Later loads of the key return it again.
    /// Set puts a prepared asset under a key.
    /// </summary>
    public static class BlankAssets
    {
        private static readonly Dictionary<(string, Type), UnityEngine.Object> Cache = new Dictionary<(string, Type), UnityEngine.Object>();

        /// <summary>The components that a game prefab has and the mod reads, by the prefab's asset name.</summary>
        private static readonly Dictionary<string, Type[]> PrefabComponents = new Dictionary<string, Type[]>
        {
            // The ridden fireball: its seat takes the rider.
            ["FireballVehicle_prefab"] = new[] { typeof(RoR2.FireballVehicle), typeof(RoR2.VehicleSeat) },
            // A dropped gold pack: its team and its reward.
            ["BonusMoneyPack"] = new[] { typeof(RoR2.TeamFilter), typeof(RoR2.MoneyPickup) },
            // The launcher that fires a relic's fireworks.
            ["FireworkLauncher_prefab"] = new[] { typeof(RoR2.FireworkLauncher) },
            // The thrown death mark: a projectile with health, which a fake kill reports as its victim.
            ["DeathProjectile"] = new[] { typeof(RoR2.HealthComponent) },
            // The icicle aura that follows its owner.
            ["IcicleAura_prefab"] = new[] { typeof(RoR2.IcicleAuraController) },
            // The ice wall pillar, a projectile.
            ["MageIcewallPillarProjectile"] = new[] { typeof(RoR2.Projectile.ProjectileController) },
        };

        /// <summary>The asset's name: the key's file name without its extension ("RoR2/Base/X/Y.prefab" gives "Y").</summary>
        public static string NameFor(string key)
        {
            if (string.IsNullOrEmpty(key)) return key ?? "";
            string leaf = key;
            int slash = leaf.LastIndexOfAny(new[] { '/', '\\' });
            if (slash >= 0) leaf = leaf.Substring(slash + 1);
            int dot = leaf.LastIndexOf('.');
            return dot > 0 ? leaf.Substring(0, dot) : leaf;
        }

        public static void Set(string key, UnityEngine.Object asset)
        {
            Type kind = asset is UnityEngine.Component ? typeof(UnityEngine.GameObject) : asset.GetType();
            Cache[(key, Root(kind))] = asset is UnityEngine.Component c ? c.gameObject : asset;
        }

        public static UnityEngine.Object Get(Type type, string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            bool component = typeof(UnityEngine.Component).IsAssignableFrom(type);
            Type slot = component ? typeof(UnityEngine.GameObject) : Root(type);
            if (!Cache.TryGetValue((key, slot), out UnityEngine.Object asset) || !asset)
            {
                asset = Create(component ? typeof(UnityEngine.GameObject) : type, NameFor(key));
                Cache[(key, slot)] = asset;
            }
            if (component)
            {
                var go = (UnityEngine.GameObject)asset;
                UnityEngine.Component c = go.GetComponent(type);
                if (c == null)
                {
                    if (type.IsAbstract) return null;
                    c = go.AddComponent(type);
                }
                return c;
            }
            if (!type.IsInstanceOfType(asset)) throw new InvalidCastException("The asset at " + key + " is a " + asset.GetType().Name + ", not a " + type.Name + ".");
            return asset;
        }

        /// <summary>ScriptableObject types share one slot per key, so loading a base type finds the derived asset.</summary>
        private static Type Root(Type type) => typeof(UnityEngine.ScriptableObject).IsAssignableFrom(type) ? typeof(UnityEngine.ScriptableObject) : type;

        private static UnityEngine.Object Create(Type type, string name)
        {
            UnityEngine.Object asset;
            if (type == typeof(UnityEngine.GameObject) || type == typeof(UnityEngine.Object))
            {
                UnityEngine.GameObject prefab = UnityEngine.GameObject.CreateAsset(name);
                if (PrefabComponents.TryGetValue(name, out Type[] components))
                    foreach (Type component in components) prefab.AddComponent(component);
                // The game's character master prefabs ("...Master") carry the master and its AI.
                else if (name.Contains("Master")) { prefab.AddComponent<RoR2.CharacterMaster>(); prefab.AddComponent<RoR2.CharacterAI.BaseAI>(); }
                asset = prefab;
            }
            else if (typeof(UnityEngine.ScriptableObject).IsAssignableFrom(type))
                asset = UnityEngine.ScriptableObject.CreateInstance(type);
            else if (type.IsAbstract)
                throw new InvalidOperationException("No asset of abstract type " + type.Name + " can be made.");
            else
                asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }
}
