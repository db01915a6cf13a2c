// Stand-in for the game's Util: the helpers the mod calls (chance rolls, body names, character casts, sounds, rotations).
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public static class Util
    {
        /// <summary>Every roll draws from this one seeded random, so a run of the stand-in repeats.</summary>
        private static readonly System.Random rng = new System.Random(1);

        /// <summary>True with the given percent chance: 0 or less never, 100 or more always. Luck is not applied (an item rule of the game).</summary>
        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            if (percentChance <= 0f) return false;
            if (percentChance >= 100f) return true;
            return rng.NextDouble() * 100.0 < percentChance;
        }

        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) => CheckRoll(percentChance, 0f, effectOriginMaster);

        /// <summary>The damage of a proc: the coefficient times the damage of the hit that caused it.</summary>
        public static float OnHitProcDamage(float damageThatProccedIt, float damageStat, float damageCoefficient)
        {
            return damageThatProccedIt * damageCoefficient;
        }

        /// <summary>Sound is not played here; returns no playing id.</summary>
        public static uint PlaySound(string soundString, GameObject gameObject) => 0u;

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
        {
            return forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);
        }

        public static string GenerateColoredString(string str, Color32 color)
        {
            return $"<color=#{color.r:X2}{color.g:X2}{color.b:X2}>{str}</color>";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetBestBodyName(GameObject bodyObject) => On.RoR2.Util.GetBestBodyNameChain.Invoke(bodyObject);

        internal static string GetBestBodyNameBody(GameObject bodyObject)
        {
            if (!bodyObject) return "???";
            CharacterBody body = bodyObject.GetComponent<CharacterBody>();
            string displayName = body ? body.GetDisplayName() : null;
            return string.IsNullOrEmpty(displayName) ? bodyObject.name : displayName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetBestBodyNameColored(GameObject bodyObject) => On.RoR2.Util.GetBestBodyNameColoredChain.Invoke(bodyObject);

        internal static string GetBestBodyNameColoredBody(GameObject bodyObject)
        {
            CharacterBody body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return GenerateColoredString(GetBestBodyName(bodyObject), body ? body.bodyColor : Color.white);
        }

        /// <summary>True when any item the inventory holds carries the tag.</summary>
        public static bool HasAnyItemWithTag(Inventory inventory, ItemTag tag)
        {
            if (!inventory) return false;
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                ItemDef def = ItemCatalog.GetItemDef((ItemIndex)i);
                if (def && System.Array.IndexOf(def.tags, tag) >= 0 && inventory.GetItemCount(def) > 0) return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => On.RoR2.Util.CharacterRaycastChain.Invoke(bodyObject, ray, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Casts against the physics scene and hands every hit to HandleCharacterPhysicsCastResults.</summary>
        internal static bool CharacterRaycastBody(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            RaycastHit[] hits = Physics.RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
            return HandleCharacterPhysicsCastResults(bodyObject, ray, hits.Length, hits, out hitInfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CharacterSpherecast(GameObject bodyObject, Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => On.RoR2.Util.CharacterSpherecastChain.Invoke(bodyObject, ray, radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>The stand-in's physics has no sphere sweep, so the cast hits nothing; its results still go through HandleCharacterPhysicsCastResults.</summary>
        internal static bool CharacterSpherecastBody(GameObject bodyObject, Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => HandleCharacterPhysicsCastResults(bodyObject, ray, 0, new RaycastHit[0], out hitInfo);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HandleCharacterPhysicsCastResults(GameObject bodyObject, Ray ray, int numHits, RaycastHit[] hits, out RaycastHit hitInfo)
            => On.RoR2.Util.HandleCharacterPhysicsCastResultsChain.Invoke(bodyObject, ray, numHits, hits, out hitInfo);

        /// <summary>Picks the nearest of the first numHits hits that is not part of the casting body.</summary>
        internal static bool HandleCharacterPhysicsCastResultsBody(GameObject bodyObject, Ray ray, int numHits, RaycastHit[] hits, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            float best = float.PositiveInfinity;
            for (int i = 0; i < numHits && hits != null && i < hits.Length; i++)
            {
                Collider collider = hits[i].collider;
                if (collider && bodyObject && collider.transform.IsChildOf(bodyObject.transform)) continue;
                if (hits[i].distance < best)
                {
                    best = hits[i].distance;
                    hitInfo = hits[i];
                    found = true;
                }
            }
            return found;
        }
    }
}
