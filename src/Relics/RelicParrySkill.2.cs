/*
 * Builds a parry secondary that replaces the normal one. Register adds the entity state and two
 * SkillDefs, with 6 s and 3 s cooldowns, and sets a Harmony prefix on HealthComponent.ProcParry.
 * When the skill is used, the server gives the body a parrying buff for 0.5 s and a missed-parry
 * buff for 3.5 s. When ProcParry then runs for a body whose chosen replacement is parry, the
 * prefix calls OnSuccessfulParry instead of the original method. That rejects the hit, grants
 * brief invincibility, clears both parry buffs, adds a sure-proc buff and refunds 3 s of secondary
 * cooldown. Buffs, effect prefabs and the icon are resolved lazily and cached in static fields.
 * Unregister removes the patch.
 */
using System;
using System.Reflection;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    internal static class RelicParrySkill
    {
        internal const float CooldownSeconds = 6f;
        internal const float CooldownSecondsShort = 3f;
        internal const float ParryWindowSeconds = 0.5f;
        /// <summary>
        /// The missed-parry buff lasts 3 s longer than the parry window. A successful parry removes
        /// it, so it remains only after the window passes with no parry.
        /// </summary>
        internal const float MissedParrySeconds = 3.5f;
        internal const float InvincibleSeconds = 0.5f;
        internal const float SkillCooldownRefundSeconds = 3f;

        /// <summary>
        /// Null until Register patches ProcParry; Unregister sets it back to null so Register can
        /// patch again.
        /// </summary>
        static HarmonyLib.Harmony harmony;
        static BuffDef parryingBuff;
        static BuffDef missedParryBuff;
        static BuffDef sureProcBuff;
        static GameObject activateEffect;
        static GameObject successEffect;
        /// <summary>
        /// Cached result of the reflection search for GenericSkill.RunRecharge(float). It is
        /// searched again on each refund while no match is found.
        /// </summary>
        static MethodInfo runRecharge;
        static Sprite cachedIcon;

        internal static RoR2.Skills.SkillDef Skill { get; private set; }
        internal static RoR2.Skills.SkillDef SkillShort { get; private set; }

        internal static void Register()
        {
            bool ok;
            SerializableEntityStateType typeRef = R2API.ContentAddition.AddEntityState<RelicParryFireState>(out ok);
            if (!ok)
            {
                Plugin.Log?.LogError(
                    "調整版デウス エクス マキナの EntityState 登録に失敗しました。");
                return;
            }

            // Both defs share one state and both start with a null icon; EnsureIcon fills the icon
            // in later. They differ only in cooldown.
            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicParry",
                "TICK_RELIC_PARRY_NAME",
                "TICK_RELIC_PARRY_DESC",
                typeRef,
                CooldownSeconds,
                null,
                false);
            SkillShort = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicParryShort",
                "TICK_RELIC_PARRY_NAME",
                "TICK_RELIC_PARRY_DESC",
                typeRef,
                CooldownSecondsShort,
                null,
                false);

            // If the first AddSkillDef fails, the second is not attempted. Either way the failure
            // is only logged, and patching still goes ahead.
            if (!R2API.ContentAddition.AddSkillDef(Skill)
                || !R2API.ContentAddition.AddSkillDef(SkillShort))
            {
                Plugin.Log?.LogError(
                    "調整版デウス エクス マキナの SkillDef 登録に失敗しました。");
            }

            // The method is found by name, including non-public members. If it is missing, a
            // warning is logged and no patch is made, so OnSuccessfulParry is never reached
            // through the prefix.
            MethodInfo procParry = typeof(HealthComponent).GetMethod(
                "ProcParry", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (procParry == null)
            {
                Plugin.Log?.LogWarning(
                    "HealthComponent.ProcParry が見つかりません。");
                return;
            }

            // UnpatchSelf uses this id to remove only this instance's patches.
            harmony = new HarmonyLib.Harmony("tick.Relics_of_Reign.parry");
            harmony.Patch(
                procParry,
                prefix: new HarmonyLib.HarmonyMethod(
                    typeof(RelicParrySkill), nameof(ProcParryPrefix)));
        }

        internal static void Unregister()
        {
            harmony?.UnpatchSelf();
            harmony = null;
        }

        /// <summary>
        /// The listed effect codes always pick the 3 s def. Otherwise the first effect value
        /// chooses: a value above 3.01 gives the 6 s def, and anything else, including the default
        /// 3, gives the short one. For example, 5 gives Skill and 3 gives SkillShort. The small
        /// margin keeps a value near 3 on the short def.
        /// </summary>
        internal static RoR2.Skills.SkillDef SkillFor(CharacterBody body)
        {
            EnsureIcon(body);
            string effect = RelicSecondaryReplace.FirstEffectCode(
                body,
                RelicStatKind.ReplaceSecondaryParry);
            if (effect == "testm13b" || effect == "testlm02" || effect == "lmb")
            {
                return SkillShort;
            }

            float duration = RelicSecondaryReplace.FirstEffectValue(
                body,
                RelicStatKind.ReplaceSecondaryParry,
                3f);
            return duration > 3.01f ? Skill : SkillShort;
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            RelicStatKind? kind = RelicSecondaryReplace.ChosenKind(body);
            return kind.HasValue && kind.Value == RelicStatKind.ReplaceSecondaryParry;
        }

        /// <summary>
        /// There is no server check here; RelicParryFireState calls this only when
        /// NetworkServer.active is true.
        /// </summary>
        internal static void Activate(CharacterBody body)
        {
            if (!body)
            {
                return;
            }

            SpawnActivateEffect(body);
            BuffDef buff = ParryingBuff();
            if (buff)
            {
                body.AddTimedBuff(buff, ParryWindowSeconds);
            }
            BuffDef missed = MissedParryBuff();
            if (missed)
            {
                body.AddTimedBuff(missed, MissedParrySeconds);
            }
        }

        /// <summary>
        /// Setting rejected on the DamageInfo stops that hit from applying. The 0.5 s hidden
        /// invincibility then covers the hits that follow right after it.
        /// </summary>
        internal static void OnSuccessfulParry(CharacterBody body, DamageInfo damageInfo)
        {
            if (!body)
            {
                return;
            }

            BuffDef buff = ParryingBuff();
            if (buff)
            {
                body.RemoveBuff(buff);
            }
            SpawnSuccessEffect(body);
            if (damageInfo != null)
            {
                damageInfo.rejected = true;
            }
            if (RoR2Content.Buffs.HiddenInvincibility)
            {
                body.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, InvincibleSeconds);
            }
            BuffDef missed = MissedParryBuff();
            // The buff is removed only if present, so a body that parries without first using
            // Activate does not try to remove a missing buff.
            if (missed && body.HasBuff(missed))
            {
                body.RemoveBuff(missed);
            }
            GrantSureProc(body);
            RefundSecondaryCooldown(body);
        }

        /// <summary>
        /// Returning false skips the original ProcParry only for bodies whose chosen replacement is
        /// parry; every other body gets the game's own parry handling.
        /// </summary>
        static bool ProcParryPrefix(HealthComponent __instance, DamageInfo damageInfo)
        {
            CharacterBody body = __instance ? __instance.body : null;
            if (!OwnsReplacement(body))
            {
                return true;
            }
            OnSuccessfulParry(body, damageInfo);
            return false;
        }

        static void RefundSecondaryCooldown(CharacterBody body)
        {
            GenericSkill skill = body && body.skillLocator ? body.skillLocator.secondary : null;
            if (!skill)
            {
                return;
            }

            // Matching both the name and a single float parameter picks the right overload when
            // several RunRecharge methods exist.
            if (runRecharge == null)
            {
                MethodInfo[] methods = typeof(GenericSkill).GetMethods(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (MethodInfo method in methods)
                {
                    if (method.Name != "RunRecharge")
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 1 && parameters[0].ParameterType == typeof(float))
                    {
                        runRecharge = method;
                        break;
                    }
                }
            }
            if (runRecharge != null)
            {
                // Advances the skill's recharge by 3 s. If the method cannot be found, the
                // fallback refills stock to the maximum.
                runRecharge.Invoke(skill, new object[] { SkillCooldownRefundSeconds });
            }
            else
            {
                skill.stock = skill.maxStock;
            }
        }

        /// <summary>
        /// The effect attaches to the first child found, in the order Head, HeadCenter, Base, Root.
        /// If the model has no ChildLocator or none of these children, no halo is spawned.
        /// </summary>
        static void SpawnActivateEffect(CharacterBody body)
        {
            GameObject prefab = ActivateEffect();
            if (!prefab || !body.modelLocator || !body.modelLocator.modelTransform)
            {
                return;
            }
            ChildLocator locator = body.modelLocator.modelTransform.GetComponent<ChildLocator>();
            if (!locator)
            {
                return;
            }
            Vector3 point = body.corePosition;
            int index = -1;
            string[] names = { "Head", "HeadCenter", "Base", "Root" };
            for (int i = 0; i < names.Length; i++)
            {
                index = locator.FindChildIndex(names[i]);
                if (index >= 0)
                {
                    break;
                }
            }
            if (index < 0)
            {
                return;
            }
            point = locator.FindChild(index).position;
            EffectData data = new EffectData
            {
                origin = point,
                start = point,
                rotation = UnityEngine.Quaternion.identity,
                scale = body.radius
            };
            // Referencing the child transform lets the effect follow that bone instead of staying
            // at the spawn point.
            data.SetChildLocatorTransformReference(body.gameObject, index);
            EffectManager.SpawnEffect(prefab, data, true);
        }

        static void SpawnSuccessEffect(CharacterBody body)
        {
            GameObject prefab = SuccessEffect();
            if (!prefab)
            {
                return;
            }
            EffectManager.SpawnEffect(prefab, new EffectData
            {
                origin = body.corePosition,
                start = body.corePosition,
                scale = body.radius
            }, true);
        }

        internal static Sprite LoadIcon()
        {
            return EquipmentIcon(null);
        }

        /// <summary>
        /// A catalog search by name comes first, then the addressable asset. CatalogBuff then swaps
        /// in the catalog's instance. While the result is null, every call repeats the search.
        /// </summary>
        static BuffDef ParryingBuff()
        {
            if (!parryingBuff)
            {
                parryingBuff = FindBuff("Parrying", "bdParrying") ?? Addressables.LoadAssetAsync<BuffDef>(
                    "RoR2/DLC3/Parry/bdParrying.asset").WaitForCompletion();
                parryingBuff = CatalogBuff(parryingBuff);
            }
            return parryingBuff;
        }

        static BuffDef MissedParryBuff()
        {
            if (!missedParryBuff)
            {
                missedParryBuff = FindBuff("MissedParry", "bdMissedParry") ?? Addressables.LoadAssetAsync<BuffDef>(
                    "RoR2/DLC4/Enforcer/bdMissedParry.asset").WaitForCompletion();
                missedParryBuff = CatalogBuff(missedParryBuff);
            }
            return missedParryBuff;
        }

        /// <summary>
        /// False when the body or the buff asset is missing.
        /// </summary>
        internal static bool HasSureProc(CharacterBody body)
        {
            BuffDef buff = SureProcBuff();
            return body && buff && body.HasBuff(buff);
        }

        /// <summary>
        /// Adds a single stack only when the body has none, so repeated parries do not stack it.
        /// </summary>
        internal static void GrantSureProc(CharacterBody body)
        {
            BuffDef buff = SureProcBuff();
            if (!body || !buff || body.HasBuff(buff))
            {
                return;
            }
            body.AddBuff(buff);
        }

        static BuffDef SureProcBuff()
        {
            if (!sureProcBuff)
            {
                sureProcBuff = FindBuff("SureProc", "bdSureProc") ?? Addressables.LoadAssetAsync<BuffDef>(
                    "RoR2/DLC3/Buffs/bdSureProc.asset").WaitForCompletion();
                sureProcBuff = CatalogBuff(sureProcBuff);
            }
            return sureProcBuff;
        }

        /// <summary>
        /// Writes the same cached sprite into both SkillDefs. A missing sprite leaves the icons
        /// unchanged, and any exception is logged as a warning and not thrown.
        /// </summary>
        internal static void EnsureIcon(CharacterBody body = null)
        {
            try
            {
                Sprite icon = EquipmentIcon(body);
                if (!icon)
                {
                    return;
                }
                if (Skill)
                {
                    Skill.icon = icon;
                }
                if (SkillShort)
                {
                    SkillShort.icon = icon;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning($"調整版デウス エクス マキナのアイコン設定に失敗しました: {ex.Message}");
            }
        }

        /// <summary>
        /// Only a non-null sprite stays cached, so a failed load is tried again on the next call.
        /// </summary>
        internal static Sprite EquipmentIcon(CharacterBody body = null)
        {
            if (cachedIcon)
            {
                return cachedIcon;
            }
            cachedIcon = LoadParrySprite();
            return cachedIcon;
        }

        /// <summary>
        /// The sprite is read from the parry equipment's sprite reference keys first. If that
        /// yields nothing, a fixed asset key is tried; the result may still be null.
        /// </summary>
        static Sprite LoadParrySprite()
        {
            EquipmentDef equipment = FindParryEquipment();
            RelicSecondaryReplace.ReadSpriteReferenceKeys(equipment, out string guid, out string name);
            Sprite sprite = RelicSecondaryReplace.LoadSpriteFromGuid(guid, name);
            if (sprite)
            {
                return sprite;
            }

            return RelicSecondaryReplace.LoadSpriteFromGuid(
                "357ee6ea9c32b13438f1a2d5206791b1",
                "texParryIcon");
        }

        /// <summary>
        /// Three lookups are tried in order, and each swallows its own exceptions: a reflected
        /// DLC3Content.Equipment.Parry field, a catalog entry named exactly "Parry", then the
        /// addressable asset. If all fail, the result is null.
        /// </summary>
        static EquipmentDef FindParryEquipment()
        {
            try
            {
                Type contentType = typeof(DLC3Content).GetNestedType("Equipment");
                FieldInfo field = contentType?.GetField("Parry");
                if (field?.GetValue(null) is EquipmentDef found && found)
                {
                    return found;
                }
            }
            catch
            {
            }

            try
            {
                int count = EquipmentCatalog.equipmentCount;
                for (int i = 0; i < count; i++)
                {
                    EquipmentDef candidate = EquipmentCatalog.GetEquipmentDef((EquipmentIndex)i);
                    if (candidate && candidate.name == "Parry")
                    {
                        return candidate;
                    }
                }
            }
            catch
            {
            }

            try
            {
                EquipmentDef loaded = Addressables.LoadAssetAsync<EquipmentDef>(
                    "RoR2/DLC3/Parry/Parry.asset").WaitForCompletion();
                if (loaded)
                {
                    return loaded;
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Loaded once and reused. A failed load is retried on the next call.
        /// </summary>
        static GameObject ActivateEffect()
        {
            if (!activateEffect)
            {
                activateEffect = Addressables.LoadAssetAsync<GameObject>(
                    "RoR2/DLC3/Parry/ParryHalo.prefab").WaitForCompletion();
            }
            return activateEffect;
        }

        static GameObject SuccessEffect()
        {
            if (!successEffect)
            {
                successEffect = Addressables.LoadAssetAsync<GameObject>(
                    "RoR2/DLC3/Parry/ParryEffect.prefab").WaitForCompletion();
            }
            return successEffect;
        }

        /// <summary>
        /// Catalog index order decides the winner: the first buff whose name contains any of the
        /// given strings, ignoring case, is returned. Because this is a substring match, a longer
        /// name that contains the string also matches.
        /// </summary>
        static BuffDef FindBuff(params string[] names)
        {
            int count = BuffCatalog.buffCount;
            for (int i = 0; i < count; i++)
            {
                BuffDef candidate = BuffCatalog.GetBuffDef((BuffIndex)i);
                if (!candidate || string.IsNullOrEmpty(candidate.name))
                {
                    continue;
                }
                for (int n = 0; n < names.Length; n++)
                {
                    if (candidate.name.IndexOf(names[n], StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A buff that is null or has no catalog index is returned unchanged. Otherwise the
        /// catalog's own def at that index is preferred, falling back to the loaded one.
        /// </summary>
        static BuffDef CatalogBuff(BuffDef loaded)
        {
            if (!loaded || loaded.buffIndex == BuffIndex.None)
            {
                return loaded;
            }
            BuffDef catalog = BuffCatalog.GetBuffDef(loaded.buffIndex);
            return catalog ? catalog : loaded;
        }
    }

    /// <summary>
    /// Lasts 0.2 s and can be interrupted by anything. The server applies the parry buffs on enter,
    /// and the authority returns to the main state when the time is up.
    /// </summary>
    public class RelicParryFireState : BaseSkillState
    {
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (NetworkServer.active)
            {
                RelicParrySkill.Activate(base.characterBody);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }
    }
}
