/*
 * Swaps a body's secondary skill for a relic-driven replacement and removes it again. Sync picks
 * the replacement: ChosenKind finds the first replacement kind among owned relic effects, and
 * SkillFor maps it to a SkillDef and sets its equipment icon. Sync then adds, updates or destroys
 * a RelicSecondaryOverride component, which holds the override on the secondary GenericSkill.
 * Replacement skills run on an extra "RelicSecondary" state machine, which is added to the body
 * and its NetworkStateMachine on first use. The other helpers find effect values and codes, build
 * SkillDefs, and load icons through Addressables, using reflection on the equipment sprite
 * reference to get its keys.
 */
using BepInEx;
using EntityStates;
using HarmonyLib;
using RoR2;
using RoR2.Skills;
using R2API;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    internal static class RelicSecondaryReplace
    {
        /// <summary>
        /// Custom name of the extra EntityStateMachine that replacement skills activate on, so they
        /// run alongside the body's other state machines.
        /// </summary>
        internal const string ParallelStateMachineName = "RelicSecondary";
        internal const string WeaponStateMachineName = "Weapon";

        /// <summary>
        /// True for exactly the thirteen ReplaceSecondary kinds listed; ChosenKind uses it to
        /// ignore every other effect kind.
        /// </summary>
        internal static bool IsReplacementKind(RelicStatKind kind)
        {
            return kind == RelicStatKind.ReplaceSecondarySawmerang
                || kind == RelicStatKind.ReplaceSecondaryMolotov
                || kind == RelicStatKind.ReplaceSecondaryMissile
                || kind == RelicStatKind.ReplaceSecondaryCapacitor
                || kind == RelicStatKind.ReplaceSecondaryCaffeinator
                || kind == RelicStatKind.ReplaceSecondaryEgg
                || kind == RelicStatKind.ReplaceSecondaryBackup
                || kind == RelicStatKind.ReplaceSecondaryCube
                || kind == RelicStatKind.ReplaceSecondaryHud
                || kind == RelicStatKind.ReplaceSecondaryElephant
                || kind == RelicStatKind.ReplaceSecondaryFruit
                || kind == RelicStatKind.ReplaceSecondaryParry
                || kind == RelicStatKind.ReplaceSecondaryOpus;
        }

        /// <summary>
        /// Returns null when the body or inventory is missing or no owned relic has a replacement
        /// effect. Otherwise it returns the first replacement kind in the order
        /// RelicCatalog.ForEachOwned visits relics, and the order of each relic's Effects list.
        /// </summary>
        internal static RelicStatKind? ChosenKind(CharacterBody body)
        {
            RelicStatKind? chosen = null;
            if (!body || !body.inventory)
            {
                return null;
            }
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                // The return inside the foreach only leaves the lambda for the current relic, so
                // this guard skips every relic visited after a kind has been chosen.
                if (chosen != null || count <= 0 || relic.Effects == null)
                {
                    return;
                }
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (IsReplacementKind(effect.Kind))
                    {
                        chosen = effect.Kind;
                        return;
                    }
                }
            });
            return chosen;
        }

        /// <summary>
        /// Returns the Value of the first owned effect whose Kind matches, or the fallback if none
        /// does. For example, with fallback 10 and an owned effect of that kind with Value 4, the
        /// result is 4.
        /// </summary>
        internal static float FirstEffectValue(CharacterBody body, RelicStatKind kind, float fallback)
        {
            float value = fallback;
            // A separate flag is needed because a matching effect can carry the same number as the
            // fallback, so value cannot be used to tell whether a match was found.
            bool found = false;
            if (!body || !body.inventory)
            {
                return value;
            }
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (found || count <= 0 || relic.Effects == null)
                {
                    return;
                }
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind == kind)
                    {
                        value = effect.Value;
                        found = true;
                        return;
                    }
                }
            });
            return value;
        }

        /// <summary>
        /// Same search as FirstEffectValue but for the effect's Code; returns null when no owned
        /// effect of that kind exists.
        /// </summary>
        internal static string FirstEffectCode(CharacterBody body, RelicStatKind kind)
        {
            string code = null;
            bool found = false;
            if (!body || !body.inventory)
            {
                return code;
            }
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (found || count <= 0 || relic.Effects == null)
                {
                    return;
                }
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind == kind)
                    {
                        code = effect.Code;
                        found = true;
                        return;
                    }
                }
            });
            return code;
        }

        /// <summary>
        /// Short-circuits on the first skill that claims the hit. Only the sawmerang, molotov,
        /// missile, capacitor, caffeinator, egg and backup skill checks are consulted.
        /// </summary>
        internal static bool IsReplacementHit(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            return RelicSawmerangSkill.IsRelicSawHit(damageInfo, attackerBody)
                || RelicMolotovSkill.IsRelicMolotovHit(damageInfo, attackerBody)
                || RelicMissileSkill.IsRelicMissileHit(damageInfo, attackerBody)
                || RelicCapacitorSkill.IsRelicCapacitorHit(damageInfo, attackerBody)
                || RelicCaffeinatorSkill.IsRelicCaffeinatorHit(damageInfo, attackerBody)
                || RelicEggSkill.IsRelicEggHit(damageInfo, attackerBody)
                || RelicBackupSkill.IsRelicBackupHit(damageInfo, attackerBody);
        }

        /// <summary>
        /// A null kind matches no branch, so the result is null and ApplyEquipmentIcon returns at
        /// once. Molotov, missile, fruit and parry ask their skill class to pick a def for this
        /// body; the others use one shared def.
        /// </summary>
        internal static SkillDef SkillFor(RelicStatKind? kind, CharacterBody body)
        {
            SkillDef skill = null;
            if (kind == RelicStatKind.ReplaceSecondarySawmerang)
            {
                skill = RelicSawmerangSkill.Skill;
            }
            else if (kind == RelicStatKind.ReplaceSecondaryMolotov)
            {
                skill = RelicMolotovSkill.SkillFor(body);
            }
            else if (kind == RelicStatKind.ReplaceSecondaryMissile)
            {
                skill = RelicMissileSkill.SkillFor(body);
            }
            else if (kind == RelicStatKind.ReplaceSecondaryCapacitor)
            {
                skill = RelicCapacitorSkill.Skill;
            }
            else if (kind == RelicStatKind.ReplaceSecondaryCaffeinator)
            {
                skill = RelicCaffeinatorSkill.Skill;
            }
            else if (kind == RelicStatKind.ReplaceSecondaryEgg)
            {
                skill = RelicEggSkill.Skill;
            }
            else if (kind == RelicStatKind.ReplaceSecondaryBackup)
            {
                skill = RelicBackupSkill.Skill;
            }
            else if (kind == RelicStatKind.ReplaceSecondaryCube)
            {
                skill = RelicCubeSkill.Skill;
            }
            else if (kind == RelicStatKind.ReplaceSecondaryHud)
            {
                skill = RelicHudSkill.Skill;
            }
            else if (kind == RelicStatKind.ReplaceSecondaryElephant)
            {
                skill = RelicElephantSkill.Skill;
            }
            else if (kind == RelicStatKind.ReplaceSecondaryFruit)
            {
                skill = RelicFruitSkill.SkillFor(body);
            }
            else if (kind == RelicStatKind.ReplaceSecondaryParry)
            {
                skill = RelicParrySkill.SkillFor(body);
            }
            else if (kind == RelicStatKind.ReplaceSecondaryOpus)
            {
                skill = RelicOpusSkill.Skill;
            }
            // The icon is written onto the returned SkillDef itself, so every body using the same
            // def sees the change.
            ApplyEquipmentIcon(skill, kind);
            return skill;
        }

        /// <summary>
        /// Each case except parry tries the equipment's texture address first, then falls back to
        /// the equipment's pickup sprite. Parry delegates to its skill class, and kinds with no
        /// case return null.
        /// </summary>
        internal static Sprite IconFor(RelicStatKind kind)
        {
            switch (kind)
            {
                case RelicStatKind.ReplaceSecondarySawmerang: return LoadEquipmentIcon(RoR2_Base_Saw.texSawmerangIcon_png, RoR2Content.Equipment.Saw, RoR2_Base_Saw.Saw_asset);
                case RelicStatKind.ReplaceSecondaryMolotov: return LoadEquipmentIcon(RoR2_DLC1_Molotov.texMolotovIcon_png, DLC1Content.Equipment.Molotov, RoR2_DLC1_Molotov.Molotov_asset);
                case RelicStatKind.ReplaceSecondaryMissile: return LoadEquipmentIcon(RoR2_Base_CommandMissile.texMissileRackIcon_png, RoR2Content.Equipment.CommandMissile, RoR2_Base_CommandMissile.CommandMissile_asset);
                case RelicStatKind.ReplaceSecondaryCapacitor: return LoadEquipmentIcon(RoR2_Base_Lightning.texCapacitorIcon_png, RoR2Content.Equipment.Lightning, RoR2_Base_Lightning.Lightning_asset);
                case RelicStatKind.ReplaceSecondaryCaffeinator: return LoadEquipmentIcon(RoR2_DLC1_VendingMachine.texVendingMachineIcon_png, DLC1Content.Equipment.VendingMachine, RoR2_DLC1_VendingMachine.VendingMachine_asset);
                case RelicStatKind.ReplaceSecondaryEgg: return LoadEquipmentIcon(RoR2_Base_FireBallDash.texEggIcon_png, RoR2Content.Equipment.FireBallDash, RoR2_Base_FireBallDash.FireBallDash_asset);
                case RelicStatKind.ReplaceSecondaryBackup: return LoadEquipmentIcon(RoR2_Base_DroneBackup.texRadioIcon_png, RoR2Content.Equipment.DroneBackup, RoR2_Base_DroneBackup.DroneBackup_asset);
                case RelicStatKind.ReplaceSecondaryCube: return LoadEquipmentIcon(RoR2_Base_Blackhole.texGravCubeIcon_png, RoR2Content.Equipment.Blackhole, RoR2_Base_Blackhole.Blackhole_asset);
                case RelicStatKind.ReplaceSecondaryHud: return LoadEquipmentIcon(RoR2_Base_CritOnUse.texNeuralImplantIcon_png, RoR2Content.Equipment.CritOnUse, RoR2_Base_CritOnUse.CritOnUse_asset);
                case RelicStatKind.ReplaceSecondaryElephant: return LoadEquipmentIcon(RoR2_Base_GainArmor.texElephantFigureIcon_png, RoR2Content.Equipment.GainArmor, RoR2_Base_GainArmor.GainArmor_asset);
                case RelicStatKind.ReplaceSecondaryFruit: return LoadEquipmentIcon(RoR2_Base_Fruit.texFruitIcon_png, RoR2Content.Equipment.Fruit, RoR2_Base_Fruit.Fruit_asset);
                case RelicStatKind.ReplaceSecondaryParry: return RelicParrySkill.EquipmentIcon(null);
                case RelicStatKind.ReplaceSecondaryOpus: return LoadEquipmentIcon(RoR2_Base_TeamWarCry.texTeamWarCryIcon_png, RoR2Content.Equipment.TeamWarCry, RoR2_Base_TeamWarCry.TeamWarCry_asset);
            }
            return null;
        }

        /// <summary>
        /// Does nothing when the skill or kind is missing or no icon loads, so the def keeps
        /// whatever icon it had.
        /// </summary>
        private static void ApplyEquipmentIcon(SkillDef skill, RelicStatKind? kind)
        {
            if (!skill || kind == null)
            {
                return;
            }
            Sprite icon = IconFor(kind.Value);
            if (!icon)
            {
                return;
            }
            skill.icon = icon;
            // For kinds with two defs, both get the icon, so a body that later switches to the
            // other variant still shows the equipment icon.
            if (kind == RelicStatKind.ReplaceSecondaryMolotov)
            {
                if (RelicMolotovSkill.Skill) RelicMolotovSkill.Skill.icon = icon;
                if (RelicMolotovSkill.SkillShort) RelicMolotovSkill.SkillShort.icon = icon;
            }
            else if (kind == RelicStatKind.ReplaceSecondaryMissile)
            {
                if (RelicMissileSkill.Skill) RelicMissileSkill.Skill.icon = icon;
                if (RelicMissileSkill.SkillLong) RelicMissileSkill.SkillLong.icon = icon;
            }
            else if (kind == RelicStatKind.ReplaceSecondaryFruit)
            {
                if (RelicFruitSkill.Skill) RelicFruitSkill.Skill.icon = icon;
                if (RelicFruitSkill.SkillShort) RelicFruitSkill.SkillShort.icon = icon;
            }
            else if (kind == RelicStatKind.ReplaceSecondaryParry)
            {
                if (RelicParrySkill.Skill) RelicParrySkill.Skill.icon = icon;
                if (RelicParrySkill.SkillShort) RelicParrySkill.SkillShort.icon = icon;
            }
        }

        /// <summary>
        /// Loads synchronously with WaitForCompletion, so the calling thread blocks until
        /// Addressables finishes.
        /// </summary>
        internal static Sprite LoadEquipmentIcon(string textureAddress, EquipmentDef fallback, string equipmentAddress)
        {
            if (!string.IsNullOrEmpty(textureAddress))
            {
                Texture2D tex = Addressables.LoadAssetAsync<Texture2D>(textureAddress).WaitForCompletion();
                if (tex)
                {
                    tex.filterMode = FilterMode.Bilinear;
                    // The sprite covers the whole texture, with its pivot at the centre and 100
                    // pixels per unit.
                    return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                }
            }
            EquipmentDef equipment = fallback;
            // The EquipmentDef is loaded from its address only when the supplied def fails Unity's
            // null check, for example when it is not set.
            if (!equipment && !string.IsNullOrEmpty(equipmentAddress))
            {
                equipment = Addressables.LoadAssetAsync<EquipmentDef>(equipmentAddress).WaitForCompletion();
            }
            return equipment ? equipment.pickupIconSprite : null;
        }

        /// <summary>
        /// Both outs start as null and stay null if the equipment is missing, has no
        /// pickupIconSpriteReference field, or reflection throws. Exceptions are logged as warnings
        /// instead of being rethrown.
        /// </summary>
        internal static void ReadSpriteReferenceKeys(EquipmentDef equipment, out string guid, out string subObject)
        {
            guid = null;
            subObject = null;
            if (!equipment)
            {
                return;
            }
            try
            {
                System.Reflection.FieldInfo field = equipment.GetType().GetField("pickupIconSpriteReference", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                object reference = field?.GetValue(equipment);
                if (reference == null)
                {
                    return;
                }
                System.Type refType = reference.GetType();
                // Each key is tried under two field-name casings; because ReadStringMember turns
                // empty strings into null, the ?? falls through to the second name whenever the
                // first is absent or empty.
                guid = ReadStringMember(refType, reference, "m_AssetGUID") ?? ReadStringMember(refType, reference, "m_assetGUID");
                subObject = ReadStringMember(refType, reference, "m_SubObjectName") ?? ReadStringMember(refType, reference, "m_subObjectName");
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogWarning("装備アイコン GUID の取得に失敗しました: " + ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Swallows any reflection failure and returns null for a missing field, a non-string value
        /// or an empty string, so callers only need to handle null.
        /// </summary>
        private static string ReadStringMember(System.Type type, object instance, string name)
        {
            try
            {
                object value = type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)?.GetValue(instance);
                if (value is string text && !string.IsNullOrEmpty(text))
                {
                    return text;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Makes two attempts, each guarded by its own try: first the GUID as a Texture2D, then a
        /// GUID-with-sub-object key as a Sprite. Either failure is logged, and null comes back only
        /// when both fail.
        /// </summary>
        internal static Sprite LoadSpriteFromGuid(string guid, string subObject)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return null;
            }
            try
            {
                Texture2D tex = Addressables.LoadAssetAsync<Texture2D>(guid).WaitForCompletion();
                // Textures narrower or shorter than 8 pixels are not used, and control falls
                // through to the Sprite lookup.
                if (tex && tex.width >= 8 && tex.height >= 8)
                {
                    tex.filterMode = FilterMode.Bilinear;
                    Plugin.Log?.LogInfo("装備アイコンを Texture GUID で読み込みました: " + guid + " (" + tex.width + "x" + tex.height + ")");
                    return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogWarning("装備アイコン Texture の読み込みに失敗しました (" + guid + "): " + ex.GetBaseException().Message);
            }

            // The key has the form guid[subObject]; for example, guid "abc" with sub-object "icon"
            // gives "abc[icon]". With no sub-object, the fixed name shown is used in the brackets.
            string spriteKey = string.IsNullOrEmpty(subObject)
                ? guid + "[texParryIcon]"
                : guid + "[" + subObject + "]";
            try
            {
                Sprite sprite = Addressables.LoadAssetAsync<Sprite>(spriteKey).WaitForCompletion();
                // Same size rule as above, but only the width is checked here.
                if (sprite && sprite.texture && sprite.texture.width >= 8)
                {
                    Plugin.Log?.LogInfo("装備アイコンを Sprite キーで読み込みました: " + spriteKey);
                    return sprite;
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogWarning("装備アイコン Sprite の読み込みに失敗しました (" + spriteKey + "): " + ex.GetBaseException().Message);
            }
            return null;
        }

        /// <summary>
        /// Builds a one-charge secondary that needs a fresh key press for each use and runs on the
        /// parallel state machine instead of the body's usual machines.
        /// </summary>
        internal static SkillDef CreateSecondarySkill(
            string skillName,
            string nameToken,
            string descToken,
            SerializableEntityStateType state,
            float cooldown,
            Sprite icon,
            bool combatSkill)
        {
            SkillDef skill = ScriptableObject.CreateInstance<SkillDef>();
            skill.skillName = skillName;
            skill.skillNameToken = nameToken;
            skill.skillDescriptionToken = descToken;
            skill.activationState = state;
            skill.activationStateMachineName = ParallelStateMachineName;
            skill.baseRechargeInterval = cooldown;
            skill.baseMaxStock = 1;
            skill.rechargeStock = 1;
            skill.requiredStock = 1;
            skill.stockToConsume = 1;
            skill.interruptPriority = InterruptPriority.Skill;
            skill.isCombatSkill = combatSkill;
            skill.mustKeyPress = true;
            // Only combat skills stop sprinting when activated; leaving sprint never cancels any
            // of these skills.
            skill.cancelSprintingOnActivation = combatSkill;
            skill.canceledFromSprinting = false;
            skill.forceSprintDuringState = false;
            // Setting fullRestockOnAssign lets the skill start with its charge when it is
            // assigned.
            skill.fullRestockOnAssign = true;
            skill.icon = icon;
            ApplyReplacementSkillDefaults(skill);
            return skill;
        }

        /// <summary>
        /// Also called from RelicSecondaryOverride.ApplySkill, so defs built elsewhere get the same
        /// cooldown and stock behaviour before they are applied.
        /// </summary>
        internal static void ApplyReplacementSkillDefaults(SkillDef skill)
        {
            if (!skill)
            {
                return;
            }
            skill.resetCooldownTimerOnUse = false;
            skill.beginSkillCooldownOnSkillEnd = false;
            skill.dontAllowPastMaxStocks = false;
        }

        /// <summary>
        /// Safe to call repeatedly: nothing happens when the body already has a machine with the
        /// parallel name.
        /// </summary>
        internal static void EnsureParallelStateMachine(GameObject bodyObject)
        {
            if (!bodyObject || EntityStateMachine.FindByCustomName(bodyObject, ParallelStateMachineName))
            {
                return;
            }
            SerializableEntityStateType idle = new SerializableEntityStateType(typeof(Idle));
            EntityStateMachine parallel = bodyObject.AddComponent<EntityStateMachine>();
            parallel.customName = ParallelStateMachineName;
            parallel.initialStateType = idle;
            parallel.mainStateType = idle;

            // The machine is appended to the NetworkStateMachine array so its states sync over the
            // network. The array has a fixed size, so a new array one longer is built; with 2
            // existing machines, the result has 3 and the new one sits at index 2.
            NetworkStateMachine network = bodyObject.GetComponent<NetworkStateMachine>();
            if (network && network.stateMachines != null)
            {
                EntityStateMachine[] old = network.stateMachines;
                EntityStateMachine[] next = new EntityStateMachine[old.Length + 1];
                System.Array.Copy(old, next, old.Length);
                next[old.Length] = parallel;
                network.stateMachines = next;
            }
            // This runs after registration, so the machine enters Idle only once it is in the
            // networked list.
            parallel.SetNextStateToMain();
        }

        /// <summary>
        /// Reconciles the body with its current inventory. A chosen skill adds the override
        /// component if needed and applies the skill; with no skill, any existing component is
        /// destroyed.
        /// </summary>
        internal static void Sync(CharacterBody body)
        {
            if (!body)
            {
                return;
            }
            SkillDef skill = SkillFor(ChosenKind(body), body);
            RelicSecondaryOverride current = body.GetComponent<RelicSecondaryOverride>();
            if (skill && !current)
            {
                current = body.gameObject.AddComponent<RelicSecondaryOverride>();
            }
            if (skill && current)
            {
                current.ApplySkill(skill);
            }
            else if (!skill && current)
            {
                // Destroying the component runs its OnDisable, which removes the skill override
                // before the component goes away.
                Object.Destroy(current);
            }
        }
    }

    /// <summary>
    /// Holds at most one secondary override per body, keyed on this component as the override
    /// source. Removing the override depends on the body and SkillDef cached in ApplySkill.
    /// </summary>
    internal sealed class RelicSecondaryOverride : MonoBehaviour
    {
        private CharacterBody body;
        private SkillDef applied;

        internal void ApplySkill(SkillDef skill)
        {
            // The body is re-read on every call, so UnsetCurrent always acts on the body this
            // component sits on.
            body = GetComponent<CharacterBody>();
            if (!body || !body.skillLocator || !body.skillLocator.secondary || !skill)
            {
                return;
            }
            // The parry icon check runs before the same-skill early return, so it repeats on every
            // Sync even when the skill has not changed.
            if (skill == RelicParrySkill.Skill || skill == RelicParrySkill.SkillShort)
            {
                RelicParrySkill.EnsureIcon(body);
            }
            // Re-applying the same def would reset stock, so an unchanged skill is left alone.
            if (applied == skill)
            {
                return;
            }
            // The previous override is removed first; otherwise the secondary slot would keep two
            // Replacement overrides from this source.
            UnsetCurrent();
            applied = skill;
            RelicSecondaryReplace.ApplyReplacementSkillDefaults(skill);
            if (skill.activationStateMachineName == RelicSecondaryReplace.ParallelStateMachineName)
            {
                RelicSecondaryReplace.EnsureParallelStateMachine(body.gameObject);
            }
            body.skillLocator.secondary.SetSkillOverride(this, skill, GenericSkill.SkillOverridePriority.Replacement);
            // Stats are recalculated before stock is set so maxStock reflects the new def. Stock
            // is then filled so the replacement starts fully charged.
            body.RecalculateStats();
            GenericSkill secondary = body.skillLocator.secondary;
            if (secondary)
            {
                secondary.stock = secondary.maxStock;
            }
        }

        private void OnDisable()
        {
            UnsetCurrent();
        }

        /// <summary>
        /// Always clears applied, even when the body or slot is gone and no unset is possible, so a
        /// later ApplySkill never skips a skill because of a stale match.
        /// </summary>
        private void UnsetCurrent()
        {
            if (!body || !body.skillLocator || !body.skillLocator.secondary || !applied)
            {
                applied = null;
                return;
            }
            body.skillLocator.secondary.UnsetSkillOverride(this, applied, GenericSkill.SkillOverridePriority.Replacement);
            applied = null;
        }
    }
}
