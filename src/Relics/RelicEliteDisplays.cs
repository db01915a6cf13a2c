/*
 * Finishes elite visuals on minions and keeps a relic-driven elite aspect buff and its equipment
 * display on a character. RelicMinionEliteDisplayFix runs RelicEliteAspect.FinishMinionEliteVisual
 * on its body on two frames and then removes itself. RelicEliteAspectOverride is driven by Apply,
 * which caches the body, swaps the buff when the kind changes and then refreshes displays;
 * RefreshDisplays and OnDisable depend on that cached body. The display it instantiates or adopts
 * is tracked in extraDisplayEquipment, so that a kind change, a null kind or disabling the
 * component removes exactly that display.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    internal sealed class RelicMinionEliteDisplayFix : MonoBehaviour
    {
        /// <summary>
        /// Counts LateUpdate calls since the component was added.
        /// </summary>
        private int frames;

        private void LateUpdate()
        {
            frames++;
            // Only the 2nd and 16th LateUpdate do anything, so the visual is finished once early
            // and once again fourteen frames later.
            if (frames != 2 && frames != 16) return;

            RelicEliteAspect.FinishMinionEliteVisual(GetComponent<CharacterBody>());
            // Reached only on the 16th frame, so the counter never runs past it.
            if (frames >= 16) Destroy(this);
        }
    }

    internal sealed class RelicEliteAspectOverride : MonoBehaviour
    {
        private CharacterBody body;
        /// <summary>
        /// Null means no kind is applied; ClearApplied always resets it to null.
        /// </summary>
        private RelicStatKind? applied;
        /// <summary>
        /// Equipment whose display this component instantiated or adopted, or None when it tracks
        /// none; every removal targets this index.
        /// </summary>
        private EquipmentIndex extraDisplayEquipment = EquipmentIndex.None;

        /// <summary>
        /// Passing the same kind again skips the clear and only re-ensures the buff and refreshes
        /// displays; passing null clears the old buff and leaves no buff.
        /// </summary>
        internal void Apply(RelicStatKind? kind)
        {
            body = GetComponent<CharacterBody>();
            if (applied != kind)
            {
                ClearApplied();
                applied = kind;
            }
            EnsureBuff(applied);
            RefreshDisplays();
        }

        internal void RefreshDisplays()
        {
            CharacterModel model = RelicEliteAspect.ModelFor(body);
            EquipmentDef equipment = RelicEliteAspect.EquipmentFor(applied);
            // Unity's bool conversion maps a missing or destroyed EquipmentDef to None.
            EquipmentIndex index = equipment ? equipment.equipmentIndex : EquipmentIndex.None;
            EquipmentIndex equipped = body && body.inventory
                ? body.inventory.currentEquipmentIndex
                : EquipmentIndex.None;
            // True when the body really holds the aspect's equipment as its current equipment, so
            // the game already shows that display and this component tracks nothing.
            bool currentEquipment = index != EquipmentIndex.None &&
                equipped == index;
            // On a kind change the old tracked display goes first; RemoveExtraDisplays itself
            // leaves it alone if it is the body's current equipment.
            if (extraDisplayEquipment != index) RemoveExtraDisplays(model, extraDisplayEquipment);
            if (currentEquipment)
            {
                extraDisplayEquipment = EquipmentIndex.None;
                return;
            }
            if (index == EquipmentIndex.None)
            {
                RemoveExtraDisplays(model, extraDisplayEquipment);
                extraDisplayEquipment = EquipmentIndex.None;
                return;
            }

            // A display already present, from any source, is adopted into tracking so a later
            // refresh or disable removes it.
            bool alreadyVisible = HasEquipmentDisplay(model, index);
            if (alreadyVisible)
            {
                extraDisplayEquipment = index;
                return;
            }

            // After the earlier removal this only matters when the tracked index equals index but
            // its display objects are gone.
            RemoveExtraDisplays(model, extraDisplayEquipment);
            extraDisplayEquipment = EquipmentIndex.None;
            if (!model || !model.itemDisplayRuleSet) return;
            DisplayRuleGroup displayRules = model
                .itemDisplayRuleSet
                .GetEquipmentDisplayRuleGroup(index);
            // With no rules for this equipment on this model nothing is shown and nothing is
            // tracked.
            if (displayRules.isEmpty) return;

            RelicEliteAspect.InstantiateEquipmentDisplay(model, displayRules, index);
            extraDisplayEquipment = index;
        }

        /// <summary>
        /// Displays are removed before ClearApplied because ClearApplied sets applied to null;
        /// materialsDirty makes the model rebuild its materials.
        /// </summary>
        private void OnDisable()
        {
            CharacterModel model = RelicEliteAspect.ModelFor(body);
            RemoveExtraDisplays(model, extraDisplayEquipment);
            extraDisplayEquipment = EquipmentIndex.None;
            if (model) model.materialsDirty = true;
            ClearApplied();
        }

        /// <summary>
        /// The buff is removed only on the server, only if present, and not when the body holds the
        /// matching equipment in any slot, so that buff is left in place.
        /// </summary>
        private void ClearApplied()
        {
            BuffDef buffDef = RelicEliteAspect.BuffFor(applied);
            bool spoofingEquipment = HasMatchingEliteEquipment(applied);
            if (body && buffDef && NetworkServer.active &&
                body.HasBuff(buffDef) && !spoofingEquipment)
            {
                body.SetBuffCount(buffDef.buffIndex, 0);
            }
            applied = null;
        }

        /// <summary>
        /// Raises the count to 1 only when it is below 1, so a higher count is never lowered; does
        /// nothing off the server or without a buff for the kind.
        /// </summary>
        private void EnsureBuff(RelicStatKind? kind)
        {
            BuffDef buffDef = RelicEliteAspect.BuffFor(kind);
            if (!body || !buffDef || !NetworkServer.active) return;
            if (body.GetBuffCount(buffDef) < 1)
            {
                body.SetBuffCount(buffDef.buffIndex, 1);
            }
        }

        /// <summary>
        /// Checks both the equipment display object list and the parented prefab displays, since
        /// either can show the equipment.
        /// </summary>
        private static bool HasEquipmentDisplay(CharacterModel model, EquipmentIndex index)
        {
            if (!model || index == EquipmentIndex.None) return false;
            List<GameObject> objects = model.GetEquipmentDisplayObjects(index);
            if (objects != null && objects.Count > 0) return true;
            if (model.parentedPrefabDisplays != null)
            {
                for (int i = 0; i < model.parentedPrefabDisplays.Count; i++)
                {
                    if (model.parentedPrefabDisplays[i].equipmentIndex == index)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks each list backwards so RemoveAt never skips an entry; after Undo an entry is
        /// removed only if it still sits at i with this index, so it is not removed twice.
        /// </summary>
        private static void RemoveExtraDisplays(CharacterModel model, EquipmentIndex index)
        {
            if (!model || index == EquipmentIndex.None) return;
            if (model.body && model.body.inventory &&
                model.body.inventory.currentEquipmentIndex == index)
            {
                return;
            }

            if (model.parentedPrefabDisplays != null)
            {
                for (int i = model.parentedPrefabDisplays.Count - 1; i >= 0; i--)
                {
                    CharacterModel.ParentedPrefabDisplay display =
                        model.parentedPrefabDisplays[i];
                    if (display.equipmentIndex != index) continue;
                    display.Undo();
                    if (i < model.parentedPrefabDisplays.Count &&
                        model.parentedPrefabDisplays[i].equipmentIndex == index)
                    {
                        model.parentedPrefabDisplays.RemoveAt(i);
                    }
                }
            }

            if (model.limbMaskDisplays != null)
            {
                for (int i = model.limbMaskDisplays.Count - 1; i >= 0; i--)
                {
                    CharacterModel.LimbMaskDisplay display =
                        model.limbMaskDisplays[i];
                    if (display.equipmentIndex != index) continue;
                    display.Undo(model);
                    if (i < model.limbMaskDisplays.Count &&
                        model.limbMaskDisplays[i].equipmentIndex == index)
                    {
                        model.limbMaskDisplays.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Scans every equipment slot, not only the active one; false when the kind has no
        /// equipment or the body has no inventory.
        /// </summary>
        private bool HasMatchingEliteEquipment(RelicStatKind? kind)
        {
            EquipmentDef equipment = RelicEliteAspect.EquipmentFor(kind);
            if (!body || !body.inventory || !equipment) return false;
            int slots = body.inventory.GetEquipmentSlotCount();
            for (int i = 0; i < slots; i++)
            {
                if (body.inventory.GetEquipment((uint)i).equipmentIndex ==
                    equipment.equipmentIndex)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
