/*
 * Creates the relic buff definitions, each borrowing its icon and colour from a base-game buff,
 * then hooks CharacterBody and HealthComponent so relic behaviour follows each body. Body start
 * and inventory changes both lead into Sync, which scans owned relics through RelicCatalog and
 * attaches or refreshes the per-body behaviour components before passing the body on to
 * RelicMinionHooks. Each visual-effects update redraws the zero-damage ring, the antler orb and
 * the Safer Spaces ready effect. Live effect instances are kept in dictionaries keyed by body
 * instance ID, and prefabs are loaded into static caches on first use. Register must run before
 * any of this takes effect; Unregister detaches the hooks and empties the dictionaries.
 */
using System;
using BepInEx;
using RoR2;
using RoR2BepInExPack;
using R2API;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Collections.Generic;

namespace RoR2FirstMod.Relics
{
    // Relic buffs plus the hooks that attach timed/conditional relic behaviours and their visuals.
    internal static class RelicTimedHooks
    {
        /// <summary>
        /// Matched as a case-insensitive substring against material names to pick out the skull
        /// parts of the Death Mark effect.
        /// </summary>
        private const string DeathMarkSkullMaterialToken = "DeathMarkSkull";

        /// <summary>
        /// Prefab caches filled on first use by the matching getter methods; Unity's null check
        /// means a missing or destroyed asset is loaded again on the next call.
        /// </summary>
        private static GameObject warCryEffectPrefab;
        private static GameObject teamWarCryActivationPrefab;
        private static GameObject deathMarkRingPrefab;
        private static GameObject elusiveAntlerOrbPrefab;
        private static GameObject saferSpacesReadyPrefab;
        private static GameObject saferSpacesProcPrefab;

        /// <summary>
        /// Live ring effect per body, keyed by GetInstanceID; an entry exists only while an effect
        /// instance is held for that body.
        /// </summary>
        private static readonly Dictionary<int, TemporaryVisualEffect> ZeroDamageRings = new Dictionary<int, TemporaryVisualEffect>();
        /// <summary>
        /// Same scheme as ZeroDamageRings, for the Safer Spaces ready effect.
        /// </summary>
        private static readonly Dictionary<int, TemporaryVisualEffect> SaferSpacesReadyEffects = new Dictionary<int, TemporaryVisualEffect>();

        /// <summary>
        /// Each BuffDef is created and added to content by its Register method and stays null until
        /// then, which is why readers test it before use.
        /// </summary>
        internal static BuffDef HarpoonSpeedBuff { get; private set; }
        internal static BuffDef HarpoonLiteBuff { get; private set; }
        internal static BuffDef FrenzyBuff { get; private set; }
        internal static BuffDef OpusBuff { get; private set; }
        internal static BuffDef NoCooldownBuff { get; private set; }
        internal static BuffDef EquipmentActivateDamageBuff { get; private set; }
        internal static BuffDef DamageBuff { get; private set; }
        internal static BuffDef SaferSpacesReadyBuff { get; private set; }
        internal static BuffDef ZeroDamageDebuff { get; private set; }
        internal static BuffDef SoulCutDebuff { get; private set; }
        internal static BuffDef AscensionDebuff { get; private set; }

        /// <summary>
        /// Buffs are created before the hooks are attached, so the first CharacterBody.Start or
        /// visual update already finds the BuffDefs set.
        /// </summary>
        internal static void Register()
        {
            RegisterHarpoonBuff();
            RegisterHarpoonLiteBuff();
            RegisterFrenzyBuff();
            RegisterOpusBuff();
            RegisterNoCooldownBuff();
            RegisterEquipmentActivateDamageBuff();
            RegisterDamageBuff();
            RegisterSaferSpacesReadyBuff();
            RegisterZeroDamageDebuff();
            RegisterSoulCutDebuff();
            RegisterAscensionDebuff();

            On.RoR2.CharacterBody.Start += CharacterBody_Start;
            On.RoR2.CharacterBody.OnInventoryChanged += CharacterBody_OnInventoryChanged;
            On.RoR2.CharacterBody.UpdateAllTemporaryVisualEffects += CharacterBody_UpdateAllTemporaryVisualEffects;
            On.RoR2.HealthComponent.GetBarrierDecayRate += HealthComponent_GetBarrierDecayRate;
            RelicReignSkyEffects.Register();
        }

        /// <summary>
        /// Only the hooks and the per-body effect dictionaries are undone here; the BuffDef
        /// properties and prefab caches keep their values.
        /// </summary>
        internal static void Unregister()
        {
            On.RoR2.CharacterBody.Start -= CharacterBody_Start;
            On.RoR2.CharacterBody.OnInventoryChanged -= CharacterBody_OnInventoryChanged;
            On.RoR2.CharacterBody.UpdateAllTemporaryVisualEffects -= CharacterBody_UpdateAllTemporaryVisualEffects;
            On.RoR2.HealthComponent.GetBarrierDecayRate -= HealthComponent_GetBarrierDecayRate;
            RelicReignSkyEffects.Unregister();
            ZeroDamageRings.Clear();
            SaferSpacesReadyEffects.Clear();
        }

        /// <summary>
        /// Copies icon and colour from the game's kill move-speed buff; if the load returns
        /// nothing, the buff stays white with no icon. It can stack.
        /// </summary>
        private static void RegisterHarpoonBuff()
        {
            HarpoonSpeedBuff = ScriptableObject.CreateInstance<BuffDef>();
            HarpoonSpeedBuff.name = "TICK_RelicHarpoonSpeed";
            HarpoonSpeedBuff.canStack = true; HarpoonSpeedBuff.isDebuff = false;
            HarpoonSpeedBuff.isCooldown = false; HarpoonSpeedBuff.isHidden = false;
            HarpoonSpeedBuff.buffColor = Color.white;
            var bd = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_DLC1_MoveSpeedOnKill.bdKillMoveSpeed_asset).WaitForCompletion();
            if (bd) { HarpoonSpeedBuff.iconSprite = bd.iconSprite; HarpoonSpeedBuff.buffColor = bd.buffColor; }
            ContentAddition.AddBuffDef(HarpoonSpeedBuff);
        }
        /// <summary>
        /// Uses the same source asset as HarpoonSpeedBuff, so both show an identical icon and
        /// colour; only the name tells them apart.
        /// </summary>
        private static void RegisterHarpoonLiteBuff()
        {
            HarpoonLiteBuff = ScriptableObject.CreateInstance<BuffDef>();
            HarpoonLiteBuff.name = "TICK_RelicHarpoonLite";
            HarpoonLiteBuff.canStack = true; HarpoonLiteBuff.isDebuff = false;
            HarpoonLiteBuff.isCooldown = false; HarpoonLiteBuff.isHidden = false;
            HarpoonLiteBuff.buffColor = Color.white;
            var bd = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_DLC1_MoveSpeedOnKill.bdKillMoveSpeed_asset).WaitForCompletion();
            if (bd) { HarpoonLiteBuff.iconSprite = bd.iconSprite; HarpoonLiteBuff.buffColor = bd.buffColor; }
            ContentAddition.AddBuffDef(HarpoonLiteBuff);
        }
        /// <summary>
        /// Takes the War Cry buff from RoR2Content first and loads it by address only when that
        /// reference is not set. Not stackable.
        /// </summary>
        private static void RegisterFrenzyBuff()
        {
            FrenzyBuff = ScriptableObject.CreateInstance<BuffDef>();
            FrenzyBuff.name = "TICK_RelicFrenzy";
            FrenzyBuff.canStack = false; FrenzyBuff.isDebuff = false;
            FrenzyBuff.isCooldown = false; FrenzyBuff.isHidden = false;
            FrenzyBuff.buffColor = Color.white;
            var bd = RoR2.RoR2Content.Buffs.WarCryBuff;
            if (!bd)
                bd = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_Base_WarCryOnMultiKill.bdWarCryBuff_asset).WaitForCompletion();
            if (bd) { FrenzyBuff.iconSprite = bd.iconSprite; FrenzyBuff.buffColor = bd.buffColor; }
            ContentAddition.AddBuffDef(FrenzyBuff);
        }

        /// <summary>
        /// Three-step fallback for the look: the team war cry from RoR2Content, then the same buff
        /// by address, then the plain War Cry buff; the first one found supplies icon and colour.
        /// </summary>
        private static void RegisterOpusBuff()
        {
            OpusBuff = ScriptableObject.CreateInstance<BuffDef>();
            OpusBuff.name = "TICK_RelicOpus";
            OpusBuff.canStack = false; OpusBuff.isDebuff = false;
            OpusBuff.isCooldown = false; OpusBuff.isHidden = false;
            OpusBuff.buffColor = Color.white;
            var bd = RoR2.RoR2Content.Buffs.TeamWarCry;
            if (!bd)
                bd = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_Base_TeamWarCry.bdTeamWarCry_asset).WaitForCompletion();
            if (!bd)
                bd = RoR2.RoR2Content.Buffs.WarCryBuff;
            if (bd) { OpusBuff.iconSprite = bd.iconSprite; OpusBuff.buffColor = bd.buffColor; }
            ContentAddition.AddBuffDef(OpusBuff);
        }
        /// <summary>
        /// Stackable buff with the look of the game's NoCooldowns buff, taken from RoR2Content or,
        /// failing that, loaded by address.
        /// </summary>
        private static void RegisterNoCooldownBuff()
        {
            NoCooldownBuff = ScriptableObject.CreateInstance<BuffDef>();
            NoCooldownBuff.name = "TICK_RelicNoCooldowns";
            NoCooldownBuff.canStack = true; NoCooldownBuff.isDebuff = false;
            NoCooldownBuff.isCooldown = false; NoCooldownBuff.isHidden = false;
            NoCooldownBuff.buffColor = Color.white;
            var bd = RoR2.RoR2Content.Buffs.NoCooldowns;
            if (!bd)
                bd = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_Base_KillEliteFrenzy.bdNoCooldowns_asset).WaitForCompletion();
            if (bd) { NoCooldownBuff.iconSprite = bd.iconSprite; NoCooldownBuff.buffColor = bd.buffColor; }
            ContentAddition.AddBuffDef(NoCooldownBuff);
        }

        /// <summary>
        /// Not stackable; looks like the Energized buff, found in RoR2Content or loaded by address.
        /// </summary>
        private static void RegisterEquipmentActivateDamageBuff()
        {
            EquipmentActivateDamageBuff = ScriptableObject.CreateInstance<BuffDef>();
            EquipmentActivateDamageBuff.name = "TICK_RelicEquipmentActivateDamage";
            EquipmentActivateDamageBuff.canStack = false; EquipmentActivateDamageBuff.isDebuff = false;
            EquipmentActivateDamageBuff.isCooldown = false; EquipmentActivateDamageBuff.isHidden = false;
            EquipmentActivateDamageBuff.buffColor = Color.white;
            var bd = RoR2.RoR2Content.Buffs.Energized;
            if (!bd)
                bd = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_Base_EnergizedOnEquipmentUse.bdEnergized_asset).WaitForCompletion();
            if (bd) { EquipmentActivateDamageBuff.iconSprite = bd.iconSprite; EquipmentActivateDamageBuff.buffColor = bd.buffColor; }
            ContentAddition.AddBuffDef(EquipmentActivateDamageBuff);
        }

        /// <summary>
        /// Not stackable. Two addresses are tried in turn; the second is loaded only when the first
        /// yields nothing.
        /// </summary>
        private static void RegisterDamageBuff()
        {
            DamageBuff = ScriptableObject.CreateInstance<BuffDef>();
            DamageBuff.name = "TICK_RelicDamageBuff";
            DamageBuff.canStack = false; DamageBuff.isDebuff = false;
            DamageBuff.isCooldown = false; DamageBuff.isHidden = false;
            DamageBuff.buffColor = Color.white;
            // Borrows the Bandit skull buff's icon and colour.
            var bd = Addressables.LoadAssetAsync<BuffDef>("RoR2/Base/Bandit2/bdBanditSkull.asset").WaitForCompletion();
            if (!bd)
                bd = Addressables.LoadAssetAsync<BuffDef>("RoR2/Base/Common/bdBanditSkull.asset").WaitForCompletion();
            if (bd) { DamageBuff.iconSprite = bd.iconSprite; DamageBuff.buffColor = bd.buffColor; }
            ContentAddition.AddBuffDef(DamageBuff);
        }

        /// <summary>
        /// Besides icon and colour this also copies startSfx from the source buff. It stacks, and
        /// UpdateSaferSpacesReadyEffect treats any count above zero as ready.
        /// </summary>
        private static void RegisterSaferSpacesReadyBuff()
        {
            SaferSpacesReadyBuff = ScriptableObject.CreateInstance<BuffDef>();
            SaferSpacesReadyBuff.name = "TICK_RelicSaferSpacesReady";
            SaferSpacesReadyBuff.canStack = true;
            SaferSpacesReadyBuff.isDebuff = false;
            SaferSpacesReadyBuff.isCooldown = false;
            SaferSpacesReadyBuff.isHidden = false;
            SaferSpacesReadyBuff.buffColor = Color.white;
            var bd = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_DLC1_BearVoid.bdBearVoidReady_asset).WaitForCompletion();
            if (bd)
            {
                SaferSpacesReadyBuff.iconSprite = bd.iconSprite;
                SaferSpacesReadyBuff.buffColor = bd.buffColor;
                SaferSpacesReadyBuff.startSfx = bd.startSfx;
            }
            ContentAddition.AddBuffDef(SaferSpacesReadyBuff);
        }

        // The icon may not be available yet at registration; TryAssignZeroDamageIcon retries later.
        private static void RegisterZeroDamageDebuff()
        {
            // Marked as a debuff and not stackable; it starts white with no icon until one is
            // found.
            ZeroDamageDebuff = ScriptableObject.CreateInstance<BuffDef>();
            ZeroDamageDebuff.name = "TICK_RelicZeroDamage";
            ZeroDamageDebuff.canStack = false; ZeroDamageDebuff.isDebuff = true;
            ZeroDamageDebuff.isCooldown = false; ZeroDamageDebuff.isHidden = false;
            ZeroDamageDebuff.buffColor = Color.white;
            TryAssignZeroDamageIcon();
            ContentAddition.AddBuffDef(ZeroDamageDebuff);
        }

        // Reuses the soul cost buff's icon.
        internal static void RegisterSoulCutDebuff()
        {
            // The guard makes repeated calls a no-op, so this internal method can run again
            // without adding a second BuffDef.
            if (SoulCutDebuff) return;
            SoulCutDebuff = ScriptableObject.CreateInstance<BuffDef>();
            SoulCutDebuff.name = "TICK_RelicSoulCut";
            SoulCutDebuff.canStack = false; SoulCutDebuff.isDebuff = true;
            SoulCutDebuff.isCooldown = false; SoulCutDebuff.isHidden = false;
            SoulCutDebuff.buffColor = Color.white;
            BuffDef bd = null;
            // A failed load is swallowed and leaves bd null, so the debuff keeps its white colour
            // and no icon.
            try { bd = Addressables.LoadAssetAsync<BuffDef>("RoR2/DLC2/bdSoulCost.asset").WaitForCompletion(); } catch { }
            if (bd) { SoulCutDebuff.iconSprite = bd.iconSprite; SoulCutDebuff.buffColor = bd.buffColor; }
            ContentAddition.AddBuffDef(SoulCutDebuff);
        }

        // Stacking debuff that reuses the sacrifice ritual "marked" status icon.
        internal static void RegisterAscensionDebuff()
        {
            // Same repeat-call guard as RegisterSoulCutDebuff; unlike that one, this debuff
            // stacks.
            if (AscensionDebuff) return;
            AscensionDebuff = ScriptableObject.CreateInstance<BuffDef>();
            AscensionDebuff.name = "TICK_RelicAscension";
            AscensionDebuff.canStack = true; AscensionDebuff.isDebuff = true;
            AscensionDebuff.isCooldown = false; AscensionDebuff.isHidden = false;
            AscensionDebuff.buffColor = Color.white;
            BuffDef bd = null;
            try { bd = Addressables.LoadAssetAsync<BuffDef>("RoR2/DLC4/CursedBook/bdSacrificeRitualMarked.asset").WaitForCompletion(); } catch { }
            if (bd) { AscensionDebuff.iconSprite = bd.iconSprite; AscensionDebuff.buffColor = bd.buffColor; }
            ContentAddition.AddBuffDef(AscensionDebuff);
        }

        /// <summary>
        /// Called at registration and again on every CharacterBody.Start; once the icon is set the
        /// first check returns at once. It tries the RoR2Content Slow50 reference, then each
        /// address in order, stopping at the first that loads. If nothing with an icon turns up,
        /// the debuff is left unchanged and the next body start tries again.
        /// </summary>
        internal static void TryAssignZeroDamageIcon()
        {
            if (!ZeroDamageDebuff || ZeroDamageDebuff.iconSprite) return;
            var slow = RoR2.RoR2Content.Buffs.Slow50;
            if (!slow)
            {
                string[] slowPaths =
                {
                    "RoR2/Base/Common/bdSlow50.asset",
                    "RoR2/Base/Common/Buffs/bdSlow50.asset",
                    "RoR2/Base/SlowOnHit/bdSlow50.asset",
                };
                foreach (var path in slowPaths)
                {
                    // A load that throws counts as not found and the loop moves on to the next
                    // address.
                    try { slow = Addressables.LoadAssetAsync<BuffDef>(path).WaitForCompletion(); }
                    catch { slow = null; }
                    if (slow) break;
                }
            }
            // A source buff without an icon is not used at all, not even for its colour.
            if (!slow || !slow.iconSprite) return;
            ZeroDamageDebuff.iconSprite = slow.iconSprite;
            ZeroDamageDebuff.buffColor = slow.buffColor;
        }

        /// <summary>
        /// Loaded once and reused; the ring effects of every body share this one prefab.
        /// </summary>
        private static GameObject DeathMarkRingPrefab()
        {
            if (!deathMarkRingPrefab)
                deathMarkRingPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_DeathMark.DeathMarkEffect_prefab).WaitForCompletion();
            return deathMarkRingPrefab;
        }

        /// <summary>
        /// Returns true when any shared material's name contains the token, ignoring case. A null
        /// renderer, an empty token or a null material array all give false, and null entries in
        /// the array are skipped.
        /// </summary>
        private static bool MaterialNameContains(Renderer renderer, string token)
        {
            if (!renderer || string.IsNullOrEmpty(token)) return false;
            var mats = renderer.sharedMaterials;
            if (mats == null) return false;
            for (int i = 0; i < mats.Length; i++)
            {
                var m = mats[i];
                if (m && m.name.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        // Hides the skull parts of the Death Mark effect so only the ring remains.
        private static void StripDeathMarkSkull(Transform root)
        {
            // GetComponentsInChildren with true also reaches inactive children, so parts that
            // become active later are already hidden.
            if (!root) return;
            foreach (var mr in root.GetComponentsInChildren<MeshRenderer>(true))
                if (mr && MaterialNameContains(mr, DeathMarkSkullMaterialToken)) mr.enabled = false;
            foreach (var smr in root.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                if (smr && MaterialNameContains(smr, DeathMarkSkullMaterialToken)) smr.enabled = false;
            foreach (var ps in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Stop the non-looping particles; looping ones are left running.
                if (!ps || ps.main.loop) continue;
                // StopEmittingAndClear also removes particles already alive, and with emission
                // disabled a later Play emits nothing. This step tests no material, so it hits
                // skull and ring particles alike.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var emission = ps.emission;
                emission.enabled = false;
            }
            // Particle renderers are hidden by material, using the same test as the mesh renderers
            // above.
            foreach (var psr in root.GetComponentsInChildren<ParticleSystemRenderer>(true))
                if (psr && MaterialNameContains(psr, DeathMarkSkullMaterialToken)) psr.enabled = false;
        }

        private static void CharacterBody_UpdateAllTemporaryVisualEffects(
            On.RoR2.CharacterBody.orig_UpdateAllTemporaryVisualEffects orig, RoR2.CharacterBody self)
        {
            // The game's own effect update runs first; the three relic visuals follow on every
            // call.
            orig(self);
            UpdateZeroDamageRing(self);
            EnsureAntlerOrbVisual(self);
            UpdateSaferSpacesReadyEffect(self);
        }

        /// <summary>
        /// Shows the Death Mark prefab as a ring while ZeroDamageDebuff is on the body, except when
        /// the body also carries the game's DeathMark buff, in which case the ring is hidden.
        /// </summary>
        private static void UpdateZeroDamageRing(RoR2.CharacterBody self)
        {
            if (!self || !ZeroDamageDebuff) return;

            bool shouldShow = self.HasBuff(ZeroDamageDebuff);
            if (shouldShow && RoR2Content.Buffs.DeathMark && self.HasBuff(RoR2Content.Buffs.DeathMark))
                shouldShow = false;

            GameObject prefab = DeathMarkRingPrefab();
            // A missing prefab returns before the dictionary is touched, so any stored effect
            // stays as it was.
            if (!prefab) return;

            int key = self.GetInstanceID();
            ZeroDamageRings.TryGetValue(key, out var old);

            // The stored instance is passed by ref and may be created, replaced or cleared by the
            // game method; whatever comes back decides whether the entry is kept or removed. The
            // body radius sizes the effect.
            self.UpdateSingleTemporaryVisualEffect(ref old, prefab, self.radius, shouldShow);
            if (old)
            {
                // Stripping runs on every update while the effect exists, not only when it is
                // first created.
                StripDeathMarkSkull(old.transform);
                ZeroDamageRings[key] = old;
            }
            else ZeroDamageRings.Remove(key);
        }

        /// <summary>
        /// Same store-or-remove pattern as UpdateZeroDamageRing, with readiness taken as a buff
        /// count above zero and no parts stripped.
        /// </summary>
        private static void UpdateSaferSpacesReadyEffect(RoR2.CharacterBody self)
        {
            if (!self || !SaferSpacesReadyBuff) return;
            GameObject prefab = SaferSpacesReadyPrefab();
            if (!prefab) return;
            bool show = self.GetBuffCount(SaferSpacesReadyBuff) > 0;
            int key = self.GetInstanceID();
            SaferSpacesReadyEffects.TryGetValue(key, out var old);
            self.UpdateSingleTemporaryVisualEffect(ref old, prefab, self.radius, show);
            if (old) SaferSpacesReadyEffects[key] = old;
            else SaferSpacesReadyEffects.Remove(key);
        }

        // Visual only: spawns the BearVoidProc effect facing away from the incoming force.
        internal static void PlaySaferSpacesBlockEffect(Vector3 origin, Vector3 force)
        {
            GameObject fx = SaferSpacesProcPrefab();
            if (!fx) return;
            // The rotation faces along the negated force; a zero force has no direction, so
            // straight up is used instead. Example: a hit pushing along +X gives an effect facing
            // -X.
            var data = new EffectData
            {
                origin = origin,
                rotation = Util.QuaternionSafeLookRotation(force != Vector3.zero ? -force : Vector3.up),
            };
            // Passing true asks EffectManager to transmit the effect over the network rather than
            // spawn it only locally.
            EffectManager.SpawnEffect(fx, data, true);
        }

        /// <summary>
        /// Ready-state visual used by UpdateSaferSpacesReadyEffect, loaded by address on first call
        /// and then reused.
        /// </summary>
        private static GameObject SaferSpacesReadyPrefab()
        {
            if (!saferSpacesReadyPrefab)
                saferSpacesReadyPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC1_BearVoid.BearVoidEffect_prefab).WaitForCompletion();
            return saferSpacesReadyPrefab;
        }

        // BearVoidProc explosion visual.
        private static GameObject SaferSpacesProcPrefab()
        {
            if (!saferSpacesProcPrefab)
                saferSpacesProcPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC1_BearVoid.BearVoidProc_prefab).WaitForCompletion();
            return saferSpacesProcPrefab;
        }

        // Adds the antler orb component while DamageBuff is present and removes it otherwise. Idempotent.
        internal static void EnsureAntlerOrbVisual(RoR2.CharacterBody body)
        {
            if (!body) return;
            var existing = body.GetComponent<RelicAntlerOrbVisual>();
            // needsOrb is also false when DamageBuff is not registered, which removes any orb
            // already present.
            bool needsOrb = DamageBuff && body.HasBuff(DamageBuff);
            if (!needsOrb)
            {
                // CleanupNow runs before Destroy because Unity removes a destroyed component only
                // at the end of the frame.
                if (existing) { existing.CleanupNow(); UnityEngine.Object.Destroy(existing); }
                return;
            }
            if (!existing) body.gameObject.AddComponent<RelicAntlerOrbVisual>();
        }

        // Elusive Antlers prefab for the orb. Tries the pickup first, then the buff pickup VFX.
        internal static GameObject ElusiveAntlerOrbPrefab()
        {
            if (elusiveAntlerOrbPrefab) return elusiveAntlerOrbPrefab;
            elusiveAntlerOrbPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC2_Items_SpeedBoostPickup.ElusiveAntlersPickup_prefab).WaitForCompletion();
            // The second address is loaded only when the first fails; if both fail, null is
            // returned and the next call retries.
            if (!elusiveAntlerOrbPrefab)
                elusiveAntlerOrbPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC2_Items_SpeedBoostPickup.ElusiveAntlersBuffPickupVFX_prefab).WaitForCompletion();
            return elusiveAntlerOrbPrefab;
        }

        internal static bool HasWarCryVisualBuff(RoR2.CharacterBody body)
        {
            // && binds tighter than ||, so this is true when the body exists and holds FrenzyBuff
            // or OpusBuff; a buff that is not registered counts as absent.
            return body &&
                (FrenzyBuff && body.HasBuff(FrenzyBuff) ||
                    OpusBuff && body.HasBuff(OpusBuff));
        }

        /// <summary>
        /// Only adds RelicFrenzyVisual when a war cry buff is present; it never removes the
        /// component when the buffs end.
        /// </summary>
        internal static void EnsureFrenzyVisual(RoR2.CharacterBody body)
        {
            if (!HasWarCryVisualBuff(body)) return;
            if (!body.GetComponent<RelicFrenzyVisual>())
                body.gameObject.AddComponent<RelicFrenzyVisual>();
        }

        /// <summary>
        /// Cached loader: loads the prefab by address on the first call and returns the same object
        /// afterwards, as WarCryEffectPrefab does.
        /// </summary>
        internal static GameObject TeamWarCryActivationPrefab()
        {
            if (!teamWarCryActivationPrefab)
                teamWarCryActivationPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_TeamWarCry.TeamWarCryActivation_prefab).WaitForCompletion();
            return teamWarCryActivationPrefab;
        }

        internal static GameObject WarCryEffectPrefab()
        {
            if (!warCryEffectPrefab)
                warCryEffectPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_WarCryOnMultiKill.WarCryEffect_prefab).WaitForCompletion();
            return warCryEffectPrefab;
        }

        private static void CharacterBody_Start(On.RoR2.CharacterBody.orig_Start orig, RoR2.CharacterBody self)
        {
            // TryAssignZeroDamageIcon runs here as well as at registration, giving the icon
            // another chance each time a body starts; Sync follows once the original Start has
            // finished.
            orig(self);
            TryAssignZeroDamageIcon();
            Sync(self);
        }

        private static void CharacterBody_OnInventoryChanged(On.RoR2.CharacterBody.orig_OnInventoryChanged orig, RoR2.CharacterBody self)
        {
            // Every inventory change re-runs Sync, so gaining or losing a relic updates the body's
            // components.
            orig(self);
            Sync(self);
        }

        // Attaches the relic behaviour components the body's inventory calls for.
        internal static void Sync(RoR2.CharacterBody body)
        {
            if (!body) return;
            // HasAnyTimedRelic decides both components below; Sync only ever adds these two and
            // never removes them when the relics are gone.
            bool has = HasAnyTimedRelic(body);
            var existing = body.GetComponent<RelicTimedEffects>();
            if (has && !existing)
                body.gameObject.AddComponent<RelicTimedEffects>();

            if (has && !body.GetComponent<RelicAirborneTracker>())
                body.gameObject.AddComponent<RelicAirborneTracker>();

            // Condition tracker: added, removed or refreshed to match the inventory.
            bool hasConditional = HasConditionRelic(body);
            var tracker = body.GetComponent<RelicConditionTracker>();
            if (hasConditional && !tracker) body.gameObject.AddComponent<RelicConditionTracker>();
            else if (!hasConditional && tracker) UnityEngine.Object.Destroy(tracker);
            else if (hasConditional && tracker) tracker.Refresh();

            // Minion handling runs on every call, whether or not the body holds any relic.
            RelicMinionHooks.Sync(body);
        }

        /// <summary>
        /// True when any owned relic has at least one of the listed nearby or full-health kinds.
        /// The callback visits every owned relic with no early exit and ignores count, so found
        /// only ever changes from false to true.
        /// </summary>
        private static bool HasConditionRelic(RoR2.CharacterBody body)
        {
            if (!body || !body.inventory) return false;
            bool found = false;
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (relic.HasKind(RelicStatKind.NearbyAttackSpeed) || relic.HasKind(RelicStatKind.NearbyDamageTaken)
                    || relic.HasKind(RelicStatKind.NearbyLunarRuin) || relic.HasKind(RelicStatKind.NearbyBleedNova)
                    || relic.HasKind(RelicStatKind.NearbyReduceAndRetaliate) || relic.HasKind(RelicStatKind.FullHealthDamage)
                    || relic.HasKind(RelicStatKind.FullHealthCrit) || relic.HasKind(RelicStatKind.FullHealthNoCooldown)
                    || relic.HasKind(RelicStatKind.FullHealthBlockDamageStacks)) found = true;
            });
            return found;
        }

        /// <summary>
        /// Same scan as HasConditionRelic, over the pulse, airborne, ground and extra-life kinds;
        /// one match on any owned relic is enough.
        /// </summary>
        private static bool HasAnyTimedRelic(RoR2.CharacterBody body)
        {
            if (!body || !body.inventory) return false;
            bool found = false;
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (relic.HasKind(RelicStatKind.BarrierPulse) ||
                    relic.HasKind(RelicStatKind.FireworksPulse) ||
                    relic.HasKind(RelicStatKind.CooldownPulse) ||
                    relic.HasKind(RelicStatKind.HarpoonSpeedPulse) ||
                    relic.HasKind(RelicStatKind.DaggerPulse) ||
                    relic.HasKind(RelicStatKind.HarpoonLitePulse) ||
                    relic.HasKind(RelicStatKind.DamageBuffPulse) ||
                    relic.HasKind(RelicStatKind.TimedNullifyPulse) ||
                    relic.HasKind(RelicStatKind.NearbyCapacitorLightningPulse) ||
                    relic.HasKind(RelicStatKind.HealNovaBarrierPulse) ||
                    relic.HasKind(RelicStatKind.MagmaRainPulse) ||
                    relic.HasKind(RelicStatKind.SnapfreezePillarPulse) ||
                    relic.HasKind(RelicStatKind.BlightNovaPulse) ||
                    relic.HasKind(RelicStatKind.SureProcPulse) ||
                    relic.HasKind(RelicStatKind.ForgiveMePulse) ||
                    relic.HasKind(RelicStatKind.ShapingExtraLife) ||
                    relic.HasKind(RelicStatKind.AirborneCooldown) ||
                    relic.HasKind(RelicStatKind.AirborneMoveSpeed) ||
                    relic.HasKind(RelicStatKind.AirborneIceBandOnHit) ||
                    relic.HasKind(RelicStatKind.AirborneRunicMeteorOnHit) ||
                    relic.HasKind(RelicStatKind.GroundMissileOnHit) ||
                    relic.HasKind(RelicStatKind.GroundHealthRegen) ||
                    relic.HasKind(RelicStatKind.GroundPearlOnKill) ||
                    relic.HasKind(RelicStatKind.GroundLightningOnHit)) found = true;
            });
            return found;
        }

        // With BarrierPulse relics held, barrier decays at 3.5% of full health per second per stack.
        private static float HealthComponent_GetBarrierDecayRate(On.RoR2.HealthComponent.orig_GetBarrierDecayRate orig, RoR2.HealthComponent self)
        {
            float baseRate = orig(self);
            // The base rate is returned unchanged when the body or inventory is missing, or when
            // no BarrierPulse relic is owned.
            if (!self || !self.body || !self.body.inventory) return baseRate;
            int pulses = 0;
            // pulses adds the relic's stack count once per BarrierPulse effect, so a relic
            // carrying two such effects counts double.
            RelicCatalog.ForEachOwned(self.body.inventory, (relic, count) =>
            {
                foreach (var eff in relic.Effects)
                    if (eff.Kind == RelicStatKind.BarrierPulse) pulses += count;
            });
            if (pulses <= 0) return baseRate;
            // The result replaces the base rate instead of adding to it. Example: fullHealth 400
            // with two stacks gives 400 × 0.035 × 2 = 28.
            return self.fullHealth * 0.035f * pulses;
        }
    }
}
