/*
 * Keeps an elite aspect, chosen by a RelicStatKind, visible and buffed on a character body.
 * RelicEliteAspectOverride.Apply records the kind, swaps the old buff for the new one on the
 * server, and then calls RefreshDisplays. RefreshDisplays adds or removes an extra equipment
 * display on the model, so the aspect shows even when the body's equipment slot holds something
 * else. The display this component owns is tracked in extraDisplayEquipment, and OnDisable removes
 * it along with the buff. RelicMinionEliteDisplayFix is a short-lived helper that calls
 * RelicEliteAspect.FinishMinionEliteVisual on two later frames and then removes itself.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Calls FinishMinionEliteVisual on the second and the sixteenth LateUpdate after it is added.
    /// Destroy targets only this component, never the body.
    /// </summary>
    internal sealed class RelicMinionEliteDisplayFix : MonoBehaviour
    {
        private int frames;

        private void LateUpdate()
        {
            frames++;
            if (frames != 2 && frames != 16)
            {
                return;
            }
            RelicEliteAspect.FinishMinionEliteVisual(GetComponent<CharacterBody>());
            // frames reaches 16 only once, so the component removes itself right after its second
            // call and never makes a third.
            if (frames >= 16)
            {
                Destroy(this);
            }
        }
    }

    /// <summary>
    /// Per-body state: which aspect kind is applied, and which equipment index, if any, this
    /// component treats as its own extra display.
    /// </summary>
    internal sealed class RelicEliteAspectOverride : MonoBehaviour
    {
        private CharacterBody body;
        private RelicStatKind? applied;
        /// <summary>
        /// None means no extra display is tracked; any other value is what RemoveExtraDisplays will
        /// later strip from the model.
        /// </summary>
        private EquipmentIndex extraDisplayEquipment = EquipmentIndex.None;

        internal void Apply(RelicStatKind? kind)
        {
            // The body is re-read on every call so that RefreshDisplays, ClearApplied and
            // OnDisable act on the current CharacterBody.
            body = GetComponent<CharacterBody>();
            // Passing the same kind again keeps the buff and only re-checks it and the displays. A
            // different kind, including null, first clears the old kind's buff.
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
            EquipmentIndex eliteIndex = equipment ? equipment.equipmentIndex : EquipmentIndex.None;
            EquipmentIndex current = body && body.inventory ? body.inventory.currentEquipmentIndex : EquipmentIndex.None;

            // The body already holds the aspect equipment, so its normal equipment display covers
            // it. RemoveExtraDisplays returns early for that index, and only the tracking is
            // dropped.
            if (eliteIndex != EquipmentIndex.None && current == eliteIndex)
            {
                RemoveExtraDisplays(model, extraDisplayEquipment);
                extraDisplayEquipment = EquipmentIndex.None;
                return;
            }

            if (eliteIndex == EquipmentIndex.None)
            {
                RemoveExtraDisplays(model, extraDisplayEquipment);
                extraDisplayEquipment = EquipmentIndex.None;
                return;
            }

            // An existing display for this index, wherever it came from, is adopted as the tracked
            // one instead of a second copy being stacked on top.
            if (HasEquipmentDisplay(model, eliteIndex))
            {
                extraDisplayEquipment = eliteIndex;
                return;
            }

            // Reached only when the model has no display for the new aspect; any display kept for
            // an earlier aspect is removed before the new one is built.
            RemoveExtraDisplays(model, extraDisplayEquipment);
            extraDisplayEquipment = EquipmentIndex.None;

            if (!model || !model.itemDisplayRuleSet)
            {
                return;
            }
            DisplayRuleGroup group = model.itemDisplayRuleSet.GetEquipmentDisplayRuleGroup(eliteIndex);
            if (group.isEmpty)
            {
                return;
            }

            RelicEliteAspect.InstantiateEquipmentDisplay(model, group, eliteIndex);
            extraDisplayEquipment = eliteIndex;
        }

        private void OnDisable()
        {
            CharacterModel model = RelicEliteAspect.ModelFor(body);
            RemoveExtraDisplays(model, extraDisplayEquipment);
            extraDisplayEquipment = EquipmentIndex.None;
            if (model)
            {
                // Flags the model so it recomputes its materials once the aspect is taken away.
                model.materialsDirty = true;
            }
            ClearApplied();
        }

        private void ClearApplied()
        {
            BuffDef buff = RelicEliteAspect.BuffFor(applied);
            // Server only. The buff is kept when any equipment slot holds the matching elite
            // equipment, so a body that really carries that equipment does not lose its aspect.
            if (body && buff && NetworkServer.active && body.HasBuff(buff) && !HasMatchingEliteEquipment(applied))
            {
                body.SetBuffCount(buff.buffIndex, 0);
            }
            applied = null;
        }

        private void EnsureBuff(RelicStatKind? kind)
        {
            BuffDef buff = RelicEliteAspect.BuffFor(kind);
            if (!body || !buff || !NetworkServer.active)
            {
                return;
            }
            // Only raises a zero count to one; an existing higher count is left as it is.
            if (body.GetBuffCount(buff) < 1)
            {
                body.SetBuffCount(buff.buffIndex, 1);
            }
        }

        private static bool HasEquipmentDisplay(CharacterModel model, EquipmentIndex index)
        {
            if (!model || index == EquipmentIndex.None)
            {
                return false;
            }
            // Looks in both the model's equipment display objects and its parented prefab displays
            // for this index.
            List<GameObject> displays = model.GetEquipmentDisplayObjects(index);
            if (displays != null && displays.Count > 0)
            {
                return true;
            }
            if (model.parentedPrefabDisplays != null)
            {
                for (int i = 0; i < model.parentedPrefabDisplays.Count; i++)
                {
                    if (model.parentedPrefabDisplays[i].equipmentIndex == index)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static void RemoveExtraDisplays(CharacterModel model, EquipmentIndex index)
        {
            if (!model || index == EquipmentIndex.None)
            {
                return;
            }
            // Never strips displays for the equipment the body currently holds, because those
            // belong to the model's normal equipment display.
            if (model.body && model.body.inventory && model.body.inventory.currentEquipmentIndex == index)
            {
                return;
            }
            if (model.parentedPrefabDisplays != null)
            {
                // Walking backwards keeps the indexes of unvisited entries valid after RemoveAt.
                // After Undo the slot is checked again, and the entry is removed only if one for
                // this index still sits there, so nothing is removed twice.
                for (int i = model.parentedPrefabDisplays.Count - 1; i >= 0; i--)
                {
                    CharacterModel.ParentedPrefabDisplay display = model.parentedPrefabDisplays[i];
                    if (display.equipmentIndex == index)
                    {
                        display.Undo();
                        if (i < model.parentedPrefabDisplays.Count && model.parentedPrefabDisplays[i].equipmentIndex == index)
                        {
                            model.parentedPrefabDisplays.RemoveAt(i);
                        }
                    }
                }
            }
            if (model.limbMaskDisplays != null)
            {
                for (int i = model.limbMaskDisplays.Count - 1; i >= 0; i--)
                {
                    CharacterModel.LimbMaskDisplay display = model.limbMaskDisplays[i];
                    if (display.equipmentIndex == index)
                    {
                        display.Undo(model);
                        if (i < model.limbMaskDisplays.Count && model.limbMaskDisplays[i].equipmentIndex == index)
                        {
                            model.limbMaskDisplays.RemoveAt(i);
                        }
                    }
                }
            }
        }

        private bool HasMatchingEliteEquipment(RelicStatKind? kind)
        {
            EquipmentDef equipment = RelicEliteAspect.EquipmentFor(kind);
            if (!body || !body.inventory || !equipment)
            {
                return false;
            }
            // Scans every slot index up to GetEquipmentSlotCount. A null kind yields no
            // EquipmentDef, which returns false before the loop runs.
            int slots = body.inventory.GetEquipmentSlotCount();
            for (int i = 0; i < slots; i++)
            {
                if (body.inventory.GetEquipment((uint)i).equipmentIndex == equipment.equipmentIndex)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
