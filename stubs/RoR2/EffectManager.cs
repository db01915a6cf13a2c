// Stand-in for the game's EffectManager and EffectData: visual effects, which the stand-in does not show.
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin;
        public Vector3 start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public float genericFloat;
        public HurtBox hurtBoxReference;
        public GameObject childLocatorObject;
        public int childIndex = -1;

        public void SetHurtBoxReference(HurtBox hurtBox) => hurtBoxReference = hurtBox;

        public void SetChildLocatorTransformReference(GameObject rootObject, int childIndex)
        {
            childLocatorObject = rootObject;
            this.childIndex = childIndex;
        }
    }

    public static class EffectManager
    {
        /// <summary>Effects are only visuals and there is no renderer, so nothing is spawned.</summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) { }
    }
}
