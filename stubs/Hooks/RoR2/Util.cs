// Stand-in for MonoMod's generated On.RoR2.Util hook events.
using HostStandIn;
using UnityEngine;

namespace On.RoR2
{
    /// <summary>
    /// Five static RoR2.Util methods are hooked, so no delegate takes self; each chain's original
    /// is the matching Body method, and the raycast, spherecast and cast-result hooks hand hitInfo
    /// back through out.
    /// </summary>
    public static class Util
    {
        public delegate string orig_GetBestBodyName(GameObject bodyObject);
        public delegate string hook_GetBestBodyName(orig_GetBestBodyName orig, GameObject bodyObject);
        internal static readonly HookChain<orig_GetBestBodyName> GetBestBodyNameChain =
            new HookChain<orig_GetBestBodyName>(typeof(global::RoR2.Util), "GetBestBodyName", global::RoR2.Util.GetBestBodyNameBody);
        public static event hook_GetBestBodyName GetBestBodyName { add => GetBestBodyNameChain.Add(value); remove => GetBestBodyNameChain.Remove(value); }

        public delegate string orig_GetBestBodyNameColored(GameObject bodyObject);
        public delegate string hook_GetBestBodyNameColored(orig_GetBestBodyNameColored orig, GameObject bodyObject);
        internal static readonly HookChain<orig_GetBestBodyNameColored> GetBestBodyNameColoredChain =
            new HookChain<orig_GetBestBodyNameColored>(typeof(global::RoR2.Util), "GetBestBodyNameColored", global::RoR2.Util.GetBestBodyNameColoredBody);
        public static event hook_GetBestBodyNameColored GetBestBodyNameColored { add => GetBestBodyNameColoredChain.Add(value); remove => GetBestBodyNameColoredChain.Remove(value); }

        public delegate bool orig_CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction);
        public delegate bool hook_CharacterRaycast(orig_CharacterRaycast orig, GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction);
        internal static readonly HookChain<orig_CharacterRaycast> CharacterRaycastChain =
            new HookChain<orig_CharacterRaycast>(typeof(global::RoR2.Util), "CharacterRaycast", global::RoR2.Util.CharacterRaycastBody);
        public static event hook_CharacterRaycast CharacterRaycast { add => CharacterRaycastChain.Add(value); remove => CharacterRaycastChain.Remove(value); }

        public delegate bool orig_CharacterSpherecast(GameObject bodyObject, Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction);
        public delegate bool hook_CharacterSpherecast(orig_CharacterSpherecast orig, GameObject bodyObject, Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction);
        internal static readonly HookChain<orig_CharacterSpherecast> CharacterSpherecastChain =
            new HookChain<orig_CharacterSpherecast>(typeof(global::RoR2.Util), "CharacterSpherecast", global::RoR2.Util.CharacterSpherecastBody);
        public static event hook_CharacterSpherecast CharacterSpherecast { add => CharacterSpherecastChain.Add(value); remove => CharacterSpherecastChain.Remove(value); }

        public delegate bool orig_HandleCharacterPhysicsCastResults(GameObject bodyObject, Ray ray, int numHits, RaycastHit[] hits, out RaycastHit hitInfo);
        public delegate bool hook_HandleCharacterPhysicsCastResults(orig_HandleCharacterPhysicsCastResults orig, GameObject bodyObject, Ray ray, int numHits, RaycastHit[] hits, out RaycastHit hitInfo);
        internal static readonly HookChain<orig_HandleCharacterPhysicsCastResults> HandleCharacterPhysicsCastResultsChain =
            new HookChain<orig_HandleCharacterPhysicsCastResults>(typeof(global::RoR2.Util), "HandleCharacterPhysicsCastResults", global::RoR2.Util.HandleCharacterPhysicsCastResultsBody);
        public static event hook_HandleCharacterPhysicsCastResults HandleCharacterPhysicsCastResults { add => HandleCharacterPhysicsCastResultsChain.Add(value); remove => HandleCharacterPhysicsCastResultsChain.Remove(value); }
    }
}
