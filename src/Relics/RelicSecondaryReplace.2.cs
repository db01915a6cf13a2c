/*
 * Gives a player's secondary skill slot a skill that acts like an equipment item, chosen from the
 * relics the player owns. Sync is the entry point and can be called again at any time. It takes
 * the first ReplaceSecondary* effect found among owned relics, maps it through SkillFor to a
 * SkillDef from the matching per-equipment skill class, and stamps that equipment's icon on it. It
 * then hands the skill to a RelicSecondaryOverride component, which installs it as a
 * Replacement-priority override. When no kind is found, the component is destroyed, and its
 * OnDisable removes the override so the slot shows its own skill again. The remaining helpers load
 * icons synchronously through Addressables and build SkillDefs that share the same replacement
 * settings.
 */
using System;
using System.Reflection;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    // 所持レリックの ReplaceSecondary* 効果に応じて、プレイヤーのセカンダリスキルスロットを
    // 装備の機能を持つスキルに置き換える。専用の弾/範囲によるヒットは各スキル側で判定する。
    internal static class RelicSecondaryReplace
    {
        /// <summary>
        /// Holds the thirteen kinds that ChosenKind accepts. A kind listed here but missing from
        /// SkillFor makes SkillFor return null, and Sync then removes any override instead of
        /// applying one.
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

        // 所持レリックから最初に見つかる ReplaceSecondary* 種を返す。非所持なら null。
        internal static RelicStatKind? ChosenKind(CharacterBody body)
        {
            // The lambda captures chosen. ForEachOwned cannot be stopped early, so later callbacks
            // see HasValue and return at once; "first" means ForEachOwned's order, then the order
            // of each relic's Effects.
            RelicStatKind? chosen = null;
            if (!body || !body.inventory) return null;

            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                // Entries with a count of zero or less are skipped, as if the relic were not
                // owned.
                if (chosen.HasValue || count <= 0 || relic.Effects == null) return;
                foreach (var ef in relic.Effects)
                {
                    if (!IsReplacementKind(ef.Kind)) continue;
                    chosen = ef.Kind;
                    break;
                }
            });

            return chosen;
        }

        /// <summary>
        /// Returns the Value of the first matching effect among owned relics, which is not scaled
        /// by stack count. Returns fallback when the body or inventory is missing or nothing
        /// matches. For example, owned relics carrying this kind with values 3 then 5 give 3.
        /// </summary>
        internal static float FirstEffectValue(CharacterBody body, RelicStatKind kind, float fallback)
        {
            var value = fallback;
            var found = false;
            if (!body || !body.inventory) return value;

            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (found || count <= 0 || relic.Effects == null) return;
                foreach (var ef in relic.Effects)
                {
                    if (ef.Kind != kind) continue;
                    value = ef.Value;
                    found = true;
                    break;
                }
            });

            return value;
        }

        /// <summary>
        /// Works like FirstEffectValue but returns Code, with null when nothing matches.
        /// </summary>
        internal static string FirstEffectCode(CharacterBody body, RelicStatKind kind)
        {
            string code = null;
            // Uses a separate flag because Code may itself be null; a matching effect with a null
            // Code still stops the search and yields null.
            var found = false;
            if (!body || !body.inventory) return code;

            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (found || count <= 0 || relic.Effects == null) return;
                foreach (var ef in relic.Effects)
                {
                    if (ef.Kind != kind) continue;
                    code = ef.Code;
                    found = true;
                    break;
                }
            });

            return code;
        }

        /// <summary>
        /// Asks the hit predicates of the sawmerang, molotov, missile, capacitor, caffeinator, egg
        /// and backup skills in turn; the first true result ends the chain.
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
        /// A null kind, or one not listed here, leaves skill null; ApplyEquipmentIcon then does
        /// nothing and the null goes back to Sync. Molotov, missile, fruit and parry pass the body
        /// to their own SkillFor, which chooses among that class's skill definitions.
        /// </summary>
        internal static SkillDef SkillFor(RelicStatKind? kind, CharacterBody body)
        {
            SkillDef skill = null;
            if (kind == RelicStatKind.ReplaceSecondarySawmerang) skill = RelicSawmerangSkill.Skill;
            else if (kind == RelicStatKind.ReplaceSecondaryMolotov) skill = RelicMolotovSkill.SkillFor(body);
            else if (kind == RelicStatKind.ReplaceSecondaryMissile) skill = RelicMissileSkill.SkillFor(body);
            else if (kind == RelicStatKind.ReplaceSecondaryCapacitor) skill = RelicCapacitorSkill.Skill;
            else if (kind == RelicStatKind.ReplaceSecondaryCaffeinator) skill = RelicCaffeinatorSkill.Skill;
            else if (kind == RelicStatKind.ReplaceSecondaryEgg) skill = RelicEggSkill.Skill;
            else if (kind == RelicStatKind.ReplaceSecondaryBackup) skill = RelicBackupSkill.Skill;
            else if (kind == RelicStatKind.ReplaceSecondaryCube) skill = RelicCubeSkill.Skill;
            else if (kind == RelicStatKind.ReplaceSecondaryHud) skill = RelicHudSkill.Skill;
            else if (kind == RelicStatKind.ReplaceSecondaryElephant) skill = RelicElephantSkill.Skill;
            else if (kind == RelicStatKind.ReplaceSecondaryFruit) skill = RelicFruitSkill.SkillFor(body);
            else if (kind == RelicStatKind.ReplaceSecondaryParry) skill = RelicParrySkill.SkillFor(body);
            else if (kind == RelicStatKind.ReplaceSecondaryOpus) skill = RelicOpusSkill.Skill;
            // Runs on every call, so the equipment icon replaces whatever icon the skill was
            // created with.
            ApplyEquipmentIcon(skill, kind);
            return skill;
        }

        /// <summary>
        /// Each case passes a texture address, the content-pack EquipmentDef and the equipment
        /// asset address to LoadEquipmentIcon, which tries them in that order. Parry is the one
        /// case that takes its icon from RelicParrySkill. Any other kind returns null.
        /// </summary>
        internal static Sprite IconFor(RelicStatKind kind)
        {
            switch (kind)
            {
                case RelicStatKind.ReplaceSecondarySawmerang:
                    return LoadEquipmentIcon(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Saw.texSawmerangIcon_png,
                        RoR2Content.Equipment.Saw,
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Saw.Saw_asset);
                case RelicStatKind.ReplaceSecondaryMolotov:
                    return LoadEquipmentIcon(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_Molotov.texMolotovIcon_png,
                        DLC1Content.Equipment.Molotov,
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_Molotov.Molotov_asset);
                case RelicStatKind.ReplaceSecondaryMissile:
                    return LoadEquipmentIcon(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_CommandMissile.texMissileRackIcon_png,
                        RoR2Content.Equipment.CommandMissile,
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_CommandMissile.CommandMissile_asset);
                case RelicStatKind.ReplaceSecondaryCapacitor:
                    return LoadEquipmentIcon(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Lightning.texCapacitorIcon_png,
                        RoR2Content.Equipment.Lightning,
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Lightning.Lightning_asset);
                case RelicStatKind.ReplaceSecondaryCaffeinator:
                    return LoadEquipmentIcon(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_VendingMachine.texVendingMachineIcon_png,
                        DLC1Content.Equipment.VendingMachine,
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_VendingMachine.VendingMachine_asset);
                case RelicStatKind.ReplaceSecondaryEgg:
                    return LoadEquipmentIcon(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_FireBallDash.texEggIcon_png,
                        RoR2Content.Equipment.FireBallDash,
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_FireBallDash.FireBallDash_asset);
                case RelicStatKind.ReplaceSecondaryBackup:
                    return LoadEquipmentIcon(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_DroneBackup.texRadioIcon_png,
                        RoR2Content.Equipment.DroneBackup,
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_DroneBackup.DroneBackup_asset);
                case RelicStatKind.ReplaceSecondaryCube:
                    return LoadEquipmentIcon(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Blackhole.texGravCubeIcon_png,
                        RoR2Content.Equipment.Blackhole,
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Blackhole.Blackhole_asset);
                case RelicStatKind.ReplaceSecondaryHud:
                    return LoadEquipmentIcon(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_CritOnUse.texNeuralImplantIcon_png,
                        RoR2Content.Equipment.CritOnUse,
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_CritOnUse.CritOnUse_asset);
                case RelicStatKind.ReplaceSecondaryElephant:
                    return LoadEquipmentIcon(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_GainArmor.texElephantFigureIcon_png,
                        RoR2Content.Equipment.GainArmor,
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_GainArmor.GainArmor_asset);
                case RelicStatKind.ReplaceSecondaryFruit:
                    return LoadEquipmentIcon(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Fruit.texFruitIcon_png,
                        RoR2Content.Equipment.Fruit,
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Fruit.Fruit_asset);
                case RelicStatKind.ReplaceSecondaryParry:
                    return RelicParrySkill.EquipmentIcon(null);
                case RelicStatKind.ReplaceSecondaryOpus:
                    return LoadEquipmentIcon(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_TeamWarCry.texTeamWarCryIcon_png,
                        RoR2Content.Equipment.TeamWarCry,
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_TeamWarCry.TeamWarCry_asset);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A null icon leaves the skill's current icon unchanged. For the four kinds whose classes
        /// hold two SkillDefs, both definitions get the icon, not only the one SkillFor returned,
        /// so switching variants later shows the same icon.
        /// </summary>
        private static void ApplyEquipmentIcon(SkillDef skill, RelicStatKind? kind)
        {
            if (!skill || !kind.HasValue) return;
            var icon = IconFor(kind.Value);
            if (!icon) return;
            skill.icon = icon;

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
        /// Loads the texture by address first and, if that succeeds, wraps the whole texture in a
        /// new Sprite with a centred pivot at 100 pixels per unit. Otherwise it uses fallback, or
        /// loads the EquipmentDef by address when fallback is null, and returns its
        /// pickupIconSprite. It returns null when all of these fail. WaitForCompletion blocks until
        /// each load finishes. Exceptions from these loads are not caught here.
        /// </summary>
        internal static Sprite LoadEquipmentIcon(
            string textureAddress,
            EquipmentDef fallback,
            string equipmentAddress)
        {
            if (!string.IsNullOrEmpty(textureAddress))
            {
                var texture = UnityEngine.AddressableAssets.Addressables
                    .LoadAssetAsync<Texture2D>(textureAddress)
                    .WaitForCompletion();
                if (texture)
                {
                    // Sets bilinear filtering on the loaded texture object itself before the
                    // sprite is built on it.
                    texture.filterMode = FilterMode.Bilinear;
                    return Sprite.Create(
                        texture,
                        new Rect(0f, 0f, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f),
                        100f);
                }
            }

            var equipment = fallback;
            if (!equipment && !string.IsNullOrEmpty(equipmentAddress))
            {
                equipment = UnityEngine.AddressableAssets.Addressables
                    .LoadAssetAsync<EquipmentDef>(equipmentAddress)
                    .WaitForCompletion();
            }

            return equipment ? equipment.pickupIconSprite : null;
        }

        /// <summary>
        /// Reads the GUID and sub-object name of the equipment's pickupIconSpriteReference field by
        /// reflection and returns both through out parameters. Both stay null when the equipment,
        /// field or reference is missing.
        /// </summary>
        internal static void ReadSpriteReferenceKeys(EquipmentDef equipment, out string guid, out string subObject)
        {
            guid = null;
            subObject = null;
            if (!equipment) return;
            try
            {
                var field = equipment.GetType().GetField(
                    "pickupIconSpriteReference",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                var reference = field?.GetValue(equipment);
                if (reference == null) return;
                var type = reference.GetType();
                // Tries two spellings of each member name; ReadStringMember's null result lets ??
                // move on to the second.
                guid = ReadStringMember(type, reference, "m_AssetGUID") ?? ReadStringMember(type, reference, "m_assetGUID");
                subObject = ReadStringMember(type, reference, "m_SubObjectName") ?? ReadStringMember(type, reference, "m_subObjectName");
            }
            catch (Exception ex)
            {
                // An exception is only logged. Any key already read before it stays in its out
                // parameter, so guid can be set while subObject is null.
                Plugin.Log?.LogWarning("装備アイコン GUID の取得に失敗しました: " + ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Returns null for a missing field, a value that is not a string, an empty string or any
        /// reflection exception, so callers see all of these the same way.
        /// </summary>
        private static string ReadStringMember(Type type, object instance, string name)
        {
            try
            {
                var field = type.GetField(
                    name,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                var value = field?.GetValue(instance) as string;
                if (!string.IsNullOrEmpty(value)) return value;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Makes two attempts and returns null if both fail, logging each failure. It first loads
        /// the GUID as a Texture2D and builds a sprite from it. If that fails, it loads a Sprite by
        /// the key guid[subObject].
        /// </summary>
        internal static Sprite LoadSpriteFromGuid(string guid, string subObject)
        {
            if (string.IsNullOrEmpty(guid)) return null;

            try
            {
                var texture = UnityEngine.AddressableAssets.Addressables
                    .LoadAssetAsync<Texture2D>(guid)
                    .WaitForCompletion();
                // Textures narrower or shorter than 8 pixels are rejected, so the code moves on to
                // the Sprite attempt.
                if (texture && texture.width >= 8 && texture.height >= 8)
                {
                    texture.filterMode = FilterMode.Bilinear;
                    Plugin.Log?.LogInfo($"装備アイコンを Texture GUID で読み込みました: {guid} ({texture.width}x{texture.height})");
                    return Sprite.Create(
                        texture,
                        new Rect(0f, 0f, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f),
                        100f);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning("装備アイコン Texture の読み込みに失敗しました (" + guid + "): " + ex.GetBaseException().Message);
            }

            // Without a sub-object name, the key uses texParryIcon; for example, guid "abc" with
            // an empty subObject gives "abc[texParryIcon]".
            var key = string.IsNullOrEmpty(subObject) ? guid + "[texParryIcon]" : guid + "[" + subObject + "]";
            try
            {
                var sprite = UnityEngine.AddressableAssets.Addressables
                    .LoadAssetAsync<Sprite>(key)
                    .WaitForCompletion();
                // Only the width of the sprite's texture is checked against 8 here; the height is
                // not.
                if (sprite && sprite.texture && sprite.texture.width >= 8)
                {
                    Plugin.Log?.LogInfo("装備アイコンを Sprite キーで読み込みました: " + key);
                    return sprite;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning("装備アイコン Sprite の読み込みに失敗しました (" + key + "): " + ex.GetBaseException().Message);
            }

            return null;
        }

        /// <summary>
        /// Builds a one-charge skill that runs on the "Weapon" state machine at Skill interrupt
        /// priority and needs a fresh key press for each use. combatSkill controls both the combat
        /// flag and whether using the skill stops sprinting. fullRestockOnAssign makes the skill
        /// start charged when it is assigned.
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
            var skill = ScriptableObject.CreateInstance<SkillDef>();
            skill.skillName = skillName;
            skill.skillNameToken = nameToken;
            skill.skillDescriptionToken = descToken;
            skill.activationState = state;
            skill.activationStateMachineName = "Weapon";
            skill.baseRechargeInterval = cooldown;
            skill.baseMaxStock = 1;
            skill.rechargeStock = 1;
            skill.requiredStock = 1;
            skill.stockToConsume = 1;
            skill.interruptPriority = InterruptPriority.Skill;
            skill.isCombatSkill = combatSkill;
            skill.mustKeyPress = true;
            skill.cancelSprintingOnActivation = combatSkill;
            skill.canceledFromSprinting = false;
            skill.forceSprintDuringState = false;
            skill.fullRestockOnAssign = true;
            skill.icon = icon;
            ApplyReplacementSkillDefaults(skill);
            return skill;
        }

        /// <summary>
        /// Called both at creation and again in RelicSecondaryOverride.ApplySkill, so SkillDefs
        /// built elsewhere also get these three settings before they are applied.
        /// </summary>
        internal static void ApplyReplacementSkillDefaults(SkillDef skill)
        {
            if (!skill) return;
            skill.resetCooldownTimerOnUse = false;
            skill.beginSkillCooldownOnSkillEnd = false;
            skill.dontAllowPastMaxStocks = false;
        }

        // 所持レリックの状態を置き換えスキルに反映する。置換種がなければオーバーライドを解除して元スキルへ戻す。
        internal static void Sync(CharacterBody body)
        {
            if (!body) return;
            // Sync recomputes the kind and skill on each call; ApplySkill ignores a skill that is
            // already applied, so repeated calls do not refill stock.
            var kind = ChosenKind(body);
            var desired = SkillFor(kind, body);

            var behavior = body.GetComponent<RelicSecondaryOverride>();
            // The component is added only when there is a skill to apply; with no skill and no
            // component, nothing happens.
            if (desired && !behavior) behavior = body.gameObject.AddComponent<RelicSecondaryOverride>();
            if (desired && behavior)
            {
                behavior.ApplySkill(desired);
            }
            else if (!desired && behavior)
            {
                // Destroy runs Unity's OnDisable on the component, which removes the override.
                UnityEngine.Object.Destroy(behavior);
            }
        }
    }

    // セカンダリに適用中の置き換え SkillDef を追跡し、無効化されたときは解除して元のスキルへ戻す。
    internal sealed class RelicSecondaryOverride : MonoBehaviour
    {
        /// <summary>
        /// Cached by ApplySkill and used later by UnsetCurrent to reach the secondary slot.
        /// </summary>
        private CharacterBody body;
        /// <summary>
        /// The SkillDef this component currently has set as an override, or null when none is set.
        /// </summary>
        private SkillDef applied;

        /// <summary>
        /// Returns without changing state if the body, skill locator, secondary slot or skill is
        /// missing.
        /// </summary>
        internal void ApplySkill(SkillDef skill)
        {
            body = GetComponent<CharacterBody>();
            if (!body || !body.skillLocator || !body.skillLocator.secondary || !skill) return;
            // The parry icon is checked on every call, even when the same skill is already
            // applied.
            if (skill == RelicParrySkill.Skill || skill == RelicParrySkill.SkillShort) RelicParrySkill.EnsureIcon(body);
            if (applied == skill) return;

            // Removes the previous override first, so this component keeps at most one override on
            // the slot.
            UnsetCurrent();
            applied = skill;
            RelicSecondaryReplace.ApplyReplacementSkillDefaults(skill);
            body.skillLocator.secondary.SetSkillOverride(
                this, skill, GenericSkill.SkillOverridePriority.Replacement);
            // Stock is filled after stats are recalculated, so it uses the maxStock value from
            // that recalculation; switching skills therefore starts with a full charge.
            body.RecalculateStats();
            var secondary = body.skillLocator.secondary;
            if (secondary) secondary.stock = secondary.maxStock;
        }

        /// <summary>
        /// Runs both when the component is disabled and when Sync destroys it.
        /// </summary>
        private void OnDisable()
        {
            UnsetCurrent();
        }

        private void UnsetCurrent()
        {
            // With no slot left or nothing applied, there is no override to remove, so only the
            // tracked skill is cleared.
            if (!body || !body.skillLocator || !body.skillLocator.secondary || !applied)
            {
                applied = null;
                return;
            }

            body.skillLocator.secondary.UnsetSkillOverride(
                this, applied, GenericSkill.SkillOverridePriority.Replacement);
            applied = null;
        }
    }
}
