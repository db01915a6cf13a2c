/*
 * Attaches a War Cry effect instance to its body at spawn and, once the visual buff is gone,
 * destroys both the effect and this component.
 */
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    // Keeps War Cry's Frenzy indicator on its body while the visual buff lasts,
    // then removes the indicator and itself.
    internal sealed class RelicFrenzyVisual : MonoBehaviour
    {
        private CharacterBody body;
        private GameObject effect;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            GameObject prefab = RelicTimedHooks.WarCryEffectPrefab();
            if (prefab)
            {
                // Parented at this object's local origin so the indicator moves with the body. A
                // missing prefab leaves effect null, and nothing is shown.
                effect = Instantiate(prefab, transform);
                effect.transform.localPosition = Vector3.zero;
                effect.transform.localRotation = Quaternion.identity;
            }
        }

        private void LateUpdate()
        {
            if (RelicTimedHooks.HasWarCryVisualBuff(body))
            {
                return;
            }
            if (effect != null)
            {
                Object.Destroy(effect);
            }
            Object.Destroy(this);
        }

        private void OnDestroy()
        {
            if (effect != null)
            {
                Object.Destroy(effect);
            }
        }
    }
}
