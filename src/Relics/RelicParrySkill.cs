/*
 * Builds a parry secondary from two SkillDefs that share one entity state and differ only in
 * cooldown, 6 s and 3 s. A Harmony prefix on HealthComponent.ProcParry takes over the parry for
 * bodies whose chosen replacement is this skill. On the server, pressing the skill gives a 0.5 s
 * parrying buff and a 3.5 s missed-parry buff. A successful parry rejects the hit, clears both
 * buffs, grants 0.5 s hidden invincibility and the sure-proc buff, and pulls the secondary's
 * recharge forward by 3 s. Buffs, effects, the icon and a reflected method are looked up on first
 * use and cached in static fields; Unregister removes the patch.
 */
using System;
using System.Reflection;
using EntityStates;
using HarmonyLib;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics {
    /// <summary>デウス エクス マキナ Parry の調整版。
    /// 再使用時間は通常 6 秒、効果によっては 3 秒。
    /// 成功時はセカンダリの再使用時間を 3 秒分進める。</summary>
    internal static class RelicParrySkill {
        internal const float CooldownSeconds = 6f;
        internal const float CooldownSecondsShort = 3f;
        internal const float ParryWindowSeconds = 0.5f;
        /// <summary>
        /// Outlasts the 0.5 s window, so a missed parry leaves the missed-parry buff on for 3 s
        /// after the parrying buff ends.
        /// </summary>
        internal const float MissedParrySeconds = 3.5f;
        internal const float InvincibleSeconds = 0.5f;
        internal const float SkillCooldownRefundSeconds = 3f;

        /// <summary>
        /// Held so Unregister can remove exactly the patches made under this instance's id.
        /// </summary>
        private static Harmony harmony;
        private static BuffDef parryingBuff, missedParryBuff, sureProcBuff;
        private static GameObject activateEffect, successEffect;
        /// <summary>
        /// Found once by reflection in RefundSecondaryCooldown and reused; null means not found yet
        /// or absent.
        /// </summary>
        private static MethodInfo runRecharge;
        private static Sprite cachedIcon;

        internal static SkillDef Skill { get; private set; }
        internal static SkillDef SkillShort { get; private set; }

        internal static void Register() {
            SerializableEntityStateType entityState = R2API.ContentAddition.AddEntityState<RelicParryFireState>(out bool ok);
            if (!ok) {
                Plugin.Log?.LogError("調整版デウス エクス マキナの EntityState 登録に失敗しました。");
                return;
            }
            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicParry", "TICK_RELIC_PARRY_NAME", "TICK_RELIC_PARRY_DESC",
                entityState, CooldownSeconds, null, beginSkillCooldownOnSkillEnd: false);
            SkillShort = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicParryShort", "TICK_RELIC_PARRY_NAME", "TICK_RELIC_PARRY_DESC",
                entityState, CooldownSecondsShort, null, beginSkillCooldownOnSkillEnd: false);
            // The || short-circuits, so if Skill fails to register SkillShort is not attempted;
            // both cases give the same log.
            if (!R2API.ContentAddition.AddSkillDef(Skill) || !R2API.ContentAddition.AddSkillDef(SkillShort))
                Plugin.Log?.LogError("調整版デウス エクス マキナの SkillDef 登録に失敗しました。");

            // Patching goes ahead even if SkillDef registration failed; only a missing ProcParry
            // method stops it.
            MethodInfo procParry = typeof(HealthComponent).GetMethod(
                "ProcParry", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (procParry == null) {
                Plugin.Log?.LogWarning("HealthComponent.ProcParry が見つかりません。");
                return;
            }
            harmony = new Harmony("tick.Relics_of_Reign.parry");
            // The prefix runs before every ProcParry call and can skip the game's own handling.
            harmony.Patch(procParry, prefix: new HarmonyMethod(typeof(RelicParrySkill), nameof(ProcParryPrefix)));
        }

        internal static void Unregister() {
            harmony?.UnpatchSelf();
            harmony = null;
        }

        /// <summary>
        /// Called from SkillFor on every lookup; after the first successful load it only reassigns
        /// the cached sprite, and any exception is logged rather than thrown.
        /// </summary>
        internal static void EnsureIcon(CharacterBody body = null) {
            try {
                Sprite icon = EquipmentIcon(body);
                if (!icon) return;
                if (Skill) Skill.icon = icon;
                if (SkillShort) SkillShort.icon = icon;
            } catch (Exception e) {
                Plugin.Log?.LogWarning("調整版デウス エクス マキナのアイコン設定に失敗しました: " + e.Message);
            }
        }

        internal static Sprite EquipmentIcon(CharacterBody body = null) {
            // The Unity null check reloads when the cached sprite is destroyed or a previous load
            // returned nothing.
            if (cachedIcon) return cachedIcon;
            cachedIcon = LoadParrySprite();
            return cachedIcon;
        }

        private static Sprite LoadParrySprite() {
            // Keys read from the Parry equipment's own sprite reference are tried first; the fixed
            // guid and name pair is only a fallback.
            RelicSecondaryReplace.ReadSpriteReferenceKeys(FindParryEquipment(),
                out string guid, out string index);
            Sprite fromRuntimeKeys = RelicSecondaryReplace.LoadSpriteFromGuid(guid, index);
            if (fromRuntimeKeys) return fromRuntimeKeys;

            return RelicSecondaryReplace.LoadSpriteFromGuid(
                "357ee6ea9c32b13438f1a2d5206791b1", "texParryIcon");
        }

        private static EquipmentDef FindParryEquipment() {
            try {
                // Three lookups in order, each guarded: the content field, a catalog scan for the
                // exact name "Parry", and a blocking Addressables load; null when all fail.
                if (typeof(DLC3Content).GetNestedType("Equipment")?.GetField("Parry")?.GetValue(null) is EquipmentDef equipment
                    && equipment)
                    return equipment;
            } catch { /* DLC 未所持またはフィールド変更 */ }
            try {
                for (int i = EquipmentCatalog.equipmentCount, index = 0; index < i; index++) {
                    EquipmentDef def = EquipmentCatalog.GetEquipmentDef((EquipmentIndex)index);
                    if (def && def.name == "Parry") return def;
                }
            } catch { /* Addressables へフォールバック */ }
            try {
                // WaitForCompletion blocks the calling thread until the asset is loaded.
                EquipmentDef loaded = Addressables.LoadAssetAsync<EquipmentDef>(
                    "RoR2/DLC3/Parry/Parry.asset").WaitForCompletion();
                if (loaded) return loaded;
            } catch { }
            return null;
        }

        internal static SkillDef SkillFor(CharacterBody body) {
            EnsureIcon(body);
            string code = RelicSecondaryReplace.FirstEffectCode(body, RelicStatKind.ReplaceSecondaryParry);
            // These three effect codes always choose the 3 s skill, whatever the effect value is.
            if (code == "testm13b" || code == "testlm02" || code == "lmb") return SkillShort;
            // The default 3 sends bodies without a value to SkillShort. A value of 6 is above 3.01
            // and returns Skill, while 3 or 3.005 returns SkillShort; the 0.01 margin keeps values
            // close to 3 on the short skill.
            float seconds = RelicSecondaryReplace.FirstEffectValue(body, RelicStatKind.ReplaceSecondaryParry,
                CooldownSecondsShort);
            return seconds > CooldownSecondsShort + 0.01f ? Skill : SkillShort;
        }

        internal static bool OwnsReplacement(CharacterBody body) =>
            RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryParry;

        internal static void Activate(CharacterBody body) {
            if (!body) return;
            SpawnActivateEffect(body);
            BuffDef parrying = ParryingBuff();
            // Each buff is skipped on its own if its definition cannot be found.
            if (parrying) body.AddTimedBuff(parrying, ParryWindowSeconds);

            BuffDef missed = MissedParryBuff();
            if (missed) body.AddTimedBuff(missed, MissedParrySeconds);
        }

        internal static void OnSuccessfulParry(CharacterBody body, DamageInfo damageInfo) {
            if (!body) return;
            BuffDef parrying = ParryingBuff();
            // Ends the parry window at once, so one window yields one success.
            if (parrying) body.RemoveBuff(parrying);
            SpawnSuccessEffect(body);
            // Rejecting marks the incoming hit so it is not applied.
            if (damageInfo != null) damageInfo.rejected = true;

            if (RoR2Content.Buffs.HiddenInvincibility)
                body.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, InvincibleSeconds);

            BuffDef missed = MissedParryBuff();
            // Removed only if present, so a success clears the missed-parry penalty that Activate
            // set.
            if (missed && body.HasBuff(missed)) body.RemoveBuff(missed);
            GrantSureProc(body);
            RefundSecondaryCooldown(body);
        }

        /// <summary>
        /// Returning false skips the original ProcParry for bodies that own this replacement; every
        /// other body gets the game's own parry.
        /// </summary>
        private static bool ProcParryPrefix(HealthComponent __instance, DamageInfo damageInfo) {
            CharacterBody body = __instance ? __instance.body : null;
            if (!OwnsReplacement(body)) return true;

            OnSuccessfulParry(body, damageInfo);
            return false;
        }

        private static void RefundSecondaryCooldown(CharacterBody body) {
            GenericSkill skill = body && body.skillLocator ? body.skillLocator.secondary : null;
            if (!skill) return;
            if (runRecharge == null) {
                // Looks for an instance method named RunRecharge that takes a single float, so
                // other overloads are ignored.
                foreach (MethodInfo method in typeof(GenericSkill).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if (method.Name != "RunRecharge") continue;
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 1 && parameters[0].ParameterType == typeof(float)) {
                        runRecharge = method;
                        break;
                    }
                }
            }
            if (runRecharge != null) {
                // Advances the recharge by 3 s, e.g. a 6 s cooldown with 4 s left drops to 1 s.
                runRecharge.Invoke(skill, new object[] { SkillCooldownRefundSeconds });
                return;
            }
            // Without that method the secondary is refilled to full stock instead.
            skill.stock = skill.maxStock;
        }

        private static void SpawnActivateEffect(CharacterBody body) {
            GameObject effect = ActivateEffect();
            if (!effect || !body.modelLocator || !body.modelLocator.modelTransform) return;
            ChildLocator locator = body.modelLocator.modelTransform.GetComponent<ChildLocator>();
            if (!locator) return;

            Vector3 origin = body.corePosition;
            int childIndex = -1;
            // The first name the model's child locator knows wins; if none match, no activation
            // effect is spawned.
            string[] candidates = { "Head", "HeadCenter", "Base", "Root" };
            for (int i = 0; i < candidates.Length; i++) {
                childIndex = locator.FindChildIndex(candidates[i]);
                if (childIndex >= 0) break;
            }
            if (childIndex < 0) return;

            origin = locator.FindChild(childIndex).position;
            var data = new EffectData {
                origin = origin,
                start = origin,
                rotation = Quaternion.identity,
                scale = body.radius
            };
            // Ties the effect to that child on the body so it follows the model.
            data.SetChildLocatorTransformReference(body.gameObject, childIndex);
            EffectManager.SpawnEffect(effect, data, true);
        }

        private static void SpawnSuccessEffect(CharacterBody body) {
            GameObject effect = SuccessEffect();
            if (!effect) return;
            EffectManager.SpawnEffect(effect, new EffectData {
                origin = body.corePosition,
                start = body.corePosition,
                scale = body.radius
            }, true);
        }

        internal static Sprite LoadIcon() => EquipmentIcon();

        private static BuffDef ParryingBuff() {
            if (!parryingBuff) {
                // A catalog name search comes first and Addressables second; CatalogBuff then
                // swaps in the catalog's instance.
                parryingBuff =
                    FindBuff("Parrying", "bdParrying")
                    ?? Addressables.LoadAssetAsync<BuffDef>("RoR2/DLC3/Parry/bdParrying.asset").WaitForCompletion();
                parryingBuff = CatalogBuff(parryingBuff);
            }
            return parryingBuff;
        }

        private static BuffDef MissedParryBuff() {
            if (!missedParryBuff) {
                missedParryBuff =
                    FindBuff("MissedParry", "bdMissedParry")
                    ?? Addressables.LoadAssetAsync<BuffDef>("RoR2/DLC4/Enforcer/bdMissedParry.asset").WaitForCompletion();
                missedParryBuff = CatalogBuff(missedParryBuff);
            }
            return missedParryBuff;
        }

        internal static bool HasSureProc(CharacterBody body) {
            BuffDef buff = SureProcBuff();
            return body && buff && body.HasBuff(buff);
        }

        internal static void GrantSureProc(CharacterBody body) {
            BuffDef buff = SureProcBuff();
            // Added only when absent, so the sure-proc buff never goes above one stack from here.
            if (!body || !buff || body.HasBuff(buff)) return;
            body.AddBuff(buff);
        }

        private static BuffDef SureProcBuff() {
            if (!sureProcBuff) {
                sureProcBuff =
                    FindBuff("SureProc", "bdSureProc")
                    ?? Addressables.LoadAssetAsync<BuffDef>("RoR2/DLC3/Buffs/bdSureProc.asset").WaitForCompletion();
                sureProcBuff = CatalogBuff(sureProcBuff);
            }
            return sureProcBuff;
        }

        private static GameObject ActivateEffect() {
            if (!activateEffect)
                activateEffect = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC3/Parry/ParryHalo.prefab").WaitForCompletion();
            return activateEffect;
        }

        private static GameObject SuccessEffect() {
            if (!successEffect)
                successEffect = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC3/Parry/ParryEffect.prefab").WaitForCompletion();
            return successEffect;
        }

        private static BuffDef FindBuff(params string[] names) {
            // Returns the first buff in catalog order whose name contains any given string,
            // case-insensitively; unnamed entries are skipped.
            for (int i = BuffCatalog.buffCount, index = 0; index < i; index++) {
                BuffDef def = BuffCatalog.GetBuffDef((BuffIndex)index);
                if (!def || string.IsNullOrEmpty(def.name)) continue;
                for (int nameIndex = 0; nameIndex < names.Length; nameIndex++)
                    if (def.name.IndexOf(names[nameIndex], StringComparison.OrdinalIgnoreCase) >= 0)
                        return def;
            }
            return null;
        }

        private static BuffDef CatalogBuff(BuffDef loaded) {
            // A BuffIndex of None means the definition was never registered, so the loaded object
            // is returned as is.
            if (loaded && loaded.buffIndex != BuffIndex.None) {
                BuffDef cataloged = BuffCatalog.GetBuffDef(loaded.buffIndex);
                if (cataloged) return cataloged;
            }
            return loaded;
        }
    }

    /// <summary>セカンダリを押すと 0.5 秒間の受け流し状態になる。</summary>
    public class RelicParryFireState : BaseSkillState {
        /// <summary>
        /// The state ends after 0.2 s, but the parry window is set by the 0.5 s buff, so it
        /// outlasts the state.
        /// </summary>
        public static float duration = 0.2f;

        public override void OnEnter() {
            base.OnEnter();
            // Buffs and effects are applied only on the server; other peers just run the state's
            // timer.
            if (NetworkServer.active) RelicParrySkill.Activate(base.characterBody);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }
}
