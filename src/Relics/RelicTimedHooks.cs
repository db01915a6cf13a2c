/*
 * Creates and registers this mod's relic buffs and debuffs, borrowing icons and colours from the
 * game's own buffs where they load. It also hooks CharacterBody and HealthComponent so relic
 * helper components follow each body's inventory and relic-driven visual effects follow its buffs.
 * Register must run before any body uses these buffs. It creates every BuffDef first and then
 * attaches the hooks; Unregister detaches them again. Two dictionaries, keyed by body instance ID,
 * carry the ring and ready-state TemporaryVisualEffects from one visual update to the next. The
 * barrier hook replaces the game's barrier decay rate for bodies holding BarrierPulse relics.
 */
using System;
using System.Collections.Generic;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Static holder: all state lives in the static fields below and is shared by every body in the
    /// game.
    /// </summary>
    internal static class RelicTimedHooks
    {
        /// <summary>
        /// Prefab fields are filled lazily by their accessor methods and reloaded while the stored
        /// reference is Unity-null.
        /// </summary>
        private static GameObject warCryEffectPrefab;
        private static GameObject teamWarCryActivationPrefab;
        /// <summary>
        /// Maps a CharacterBody's GetInstanceID to its live zero-damage ring so
        /// UpdateSingleTemporaryVisualEffect gets the same instance back on each update; an entry
        /// is removed once the effect is gone.
        /// </summary>
        private static readonly Dictionary<int, TemporaryVisualEffect> ZeroDamageRings = new Dictionary<int, TemporaryVisualEffect>();
        private static GameObject deathMarkRingPrefab;
        private static GameObject elusiveAntlerOrbPrefab;
        /// <summary>
        /// Same scheme as ZeroDamageRings, but for the ready-state effect driven by
        /// SaferSpacesReadyBuff.
        /// </summary>
        private static readonly Dictionary<int, TemporaryVisualEffect> SaferSpacesReadyEffects = new Dictionary<int, TemporaryVisualEffect>();
        private static GameObject saferSpacesReadyPrefab;
        private static GameObject saferSpacesProcPrefab;

        /// <summary>
        /// Each BuffDef is set by its Register method; before Register runs they are null, and code
        /// here checks them for Unity truthiness before use.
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
        /// Buffs are built and added through ContentAddition before the hooks are attached, so hook
        /// code that runs later can find them set.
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

            // Start and OnInventoryChanged both lead to Sync, so helper components are added when
            // a body appears and updated when its items change.
            On.RoR2.CharacterBody.Start += CharacterBody_Start;
            On.RoR2.CharacterBody.OnInventoryChanged += CharacterBody_OnInventoryChanged;
            On.RoR2.CharacterBody.UpdateAllTemporaryVisualEffects += CharacterBody_UpdateAllTemporaryVisualEffects;
            On.RoR2.HealthComponent.GetBarrierDecayRate += HealthComponent_GetBarrierDecayRate;
            // RelicReignSkyEffects is registered and unregistered together with this class's
            // hooks.
            RelicReignSkyEffects.Register();
        }

        /// <summary>
        /// Detaches exactly the hooks Register attached. The BuffDef properties are left as they
        /// are.
        /// </summary>
        internal static void Unregister()
        {
            On.RoR2.CharacterBody.Start -= CharacterBody_Start;
            On.RoR2.CharacterBody.OnInventoryChanged -= CharacterBody_OnInventoryChanged;
            On.RoR2.CharacterBody.UpdateAllTemporaryVisualEffects -= CharacterBody_UpdateAllTemporaryVisualEffects;
            On.RoR2.HealthComponent.GetBarrierDecayRate -= HealthComponent_GetBarrierDecayRate;
            RelicReignSkyEffects.Unregister();
            // Clearing the maps drops references to effects of bodies that may no longer exist.
            // After this, no hook here adds to them.
            ZeroDamageRings.Clear();
            SaferSpacesReadyEffects.Clear();
        }

        /// <summary>
        /// Each Register method follows the same pattern: create the BuffDef, give it a TICK_ name
        /// and flags, and default it to white. It copies the icon and colour from a game buff when
        /// that buff loads, then adds the def. If no source loads, the buff keeps a white colour
        /// and no icon.
        /// </summary>
        private static void RegisterHarpoonBuff()
        {
            HarpoonSpeedBuff = ScriptableObject.CreateInstance<BuffDef>();
            HarpoonSpeedBuff.name = "TICK_RelicHarpoonSpeed";
            HarpoonSpeedBuff.canStack = true;
            HarpoonSpeedBuff.isDebuff = false;
            HarpoonSpeedBuff.isCooldown = false;
            HarpoonSpeedBuff.isHidden = false;
            HarpoonSpeedBuff.buffColor = Color.white;
            // WaitForCompletion blocks until the Addressables load ends. A failed load leaves
            // vanilla Unity-null, so the copy below is skipped.
            BuffDef vanilla = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_DLC1_MoveSpeedOnKill.bdKillMoveSpeed_asset).WaitForCompletion();
            if (vanilla)
            {
                HarpoonSpeedBuff.iconSprite = vanilla.iconSprite;
                HarpoonSpeedBuff.buffColor = vanilla.buffColor;
            }
            ContentAddition.AddBuffDef(HarpoonSpeedBuff);
        }

        /// <summary>
        /// Uses the same source buff as HarpoonSpeedBuff, so the two buffs look alike in the HUD.
        /// Both can stack.
        /// </summary>
        private static void RegisterHarpoonLiteBuff()
        {
            HarpoonLiteBuff = ScriptableObject.CreateInstance<BuffDef>();
            HarpoonLiteBuff.name = "TICK_RelicHarpoonLite";
            HarpoonLiteBuff.canStack = true;
            HarpoonLiteBuff.isDebuff = false;
            HarpoonLiteBuff.isCooldown = false;
            HarpoonLiteBuff.isHidden = false;
            HarpoonLiteBuff.buffColor = Color.white;
            BuffDef vanilla = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_DLC1_MoveSpeedOnKill.bdKillMoveSpeed_asset).WaitForCompletion();
            if (vanilla)
            {
                HarpoonLiteBuff.iconSprite = vanilla.iconSprite;
                HarpoonLiteBuff.buffColor = vanilla.buffColor;
            }
            ContentAddition.AddBuffDef(HarpoonLiteBuff);
        }

        /// <summary>
        /// Prefers the RoR2Content static reference and falls back to loading the asset by address
        /// when that reference is not yet set.
        /// </summary>
        private static void RegisterFrenzyBuff()
        {
            FrenzyBuff = ScriptableObject.CreateInstance<BuffDef>();
            FrenzyBuff.name = "TICK_RelicFrenzy";
            FrenzyBuff.canStack = false;
            FrenzyBuff.isDebuff = false;
            FrenzyBuff.isCooldown = false;
            FrenzyBuff.isHidden = false;
            FrenzyBuff.buffColor = Color.white;
            BuffDef vanilla = RoR2Content.Buffs.WarCryBuff;
            if (!vanilla)
            {
                vanilla = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_Base_WarCryOnMultiKill.bdWarCryBuff_asset).WaitForCompletion();
            }
            if (vanilla)
            {
                FrenzyBuff.iconSprite = vanilla.iconSprite;
                FrenzyBuff.buffColor = vanilla.buffColor;
            }
            ContentAddition.AddBuffDef(FrenzyBuff);
        }

        /// <summary>
        /// Three sources are tried in turn: TeamWarCry from RoR2Content, then TeamWarCry by
        /// address, then WarCryBuff.
        /// </summary>
        private static void RegisterOpusBuff()
        {
            OpusBuff = ScriptableObject.CreateInstance<BuffDef>();
            OpusBuff.name = "TICK_RelicOpus";
            OpusBuff.canStack = false;
            OpusBuff.isDebuff = false;
            OpusBuff.isCooldown = false;
            OpusBuff.isHidden = false;
            OpusBuff.buffColor = Color.white;
            BuffDef vanilla = RoR2Content.Buffs.TeamWarCry;
            if (!vanilla)
            {
                vanilla = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_Base_TeamWarCry.bdTeamWarCry_asset).WaitForCompletion();
            }
            // This last fallback gives Opus the same look as Frenzy when TeamWarCry is unavailable
            // by either route.
            if (!vanilla)
            {
                vanilla = RoR2Content.Buffs.WarCryBuff;
            }
            if (vanilla)
            {
                OpusBuff.iconSprite = vanilla.iconSprite;
                OpusBuff.buffColor = vanilla.buffColor;
            }
            ContentAddition.AddBuffDef(OpusBuff);
        }

        /// <summary>
        /// canStack is true here, unlike most of the other buffs that take a game buff's look.
        /// </summary>
        private static void RegisterNoCooldownBuff()
        {
            NoCooldownBuff = ScriptableObject.CreateInstance<BuffDef>();
            NoCooldownBuff.name = "TICK_RelicNoCooldowns";
            NoCooldownBuff.canStack = true;
            NoCooldownBuff.isDebuff = false;
            NoCooldownBuff.isCooldown = false;
            NoCooldownBuff.isHidden = false;
            NoCooldownBuff.buffColor = Color.white;
            BuffDef vanilla = RoR2Content.Buffs.NoCooldowns;
            if (!vanilla)
            {
                vanilla = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_Base_KillEliteFrenzy.bdNoCooldowns_asset).WaitForCompletion();
            }
            if (vanilla)
            {
                NoCooldownBuff.iconSprite = vanilla.iconSprite;
                NoCooldownBuff.buffColor = vanilla.buffColor;
            }
            ContentAddition.AddBuffDef(NoCooldownBuff);
        }

        private static void RegisterEquipmentActivateDamageBuff()
        {
            EquipmentActivateDamageBuff = ScriptableObject.CreateInstance<BuffDef>();
            EquipmentActivateDamageBuff.name = "TICK_RelicEquipmentActivateDamage";
            EquipmentActivateDamageBuff.canStack = false;
            EquipmentActivateDamageBuff.isDebuff = false;
            EquipmentActivateDamageBuff.isCooldown = false;
            EquipmentActivateDamageBuff.isHidden = false;
            EquipmentActivateDamageBuff.buffColor = Color.white;
            BuffDef vanilla = RoR2Content.Buffs.Energized;
            if (!vanilla)
            {
                vanilla = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_Base_EnergizedOnEquipmentUse.bdEnergized_asset).WaitForCompletion();
            }
            if (vanilla)
            {
                EquipmentActivateDamageBuff.iconSprite = vanilla.iconSprite;
                EquipmentActivateDamageBuff.buffColor = vanilla.buffColor;
            }
            ContentAddition.AddBuffDef(EquipmentActivateDamageBuff);
        }

        /// <summary>
        /// Two literal addresses are tried in turn, and the second is used only when the first
        /// yields nothing.
        /// </summary>
        private static void RegisterDamageBuff()
        {
            DamageBuff = ScriptableObject.CreateInstance<BuffDef>();
            DamageBuff.name = "TICK_RelicDamageBuff";
            DamageBuff.canStack = false;
            DamageBuff.isDebuff = false;
            DamageBuff.isCooldown = false;
            DamageBuff.isHidden = false;
            DamageBuff.buffColor = Color.white;
            BuffDef vanilla = Addressables.LoadAssetAsync<BuffDef>("RoR2/Base/Bandit2/bdBanditSkull.asset").WaitForCompletion();
            if (!vanilla)
            {
                vanilla = Addressables.LoadAssetAsync<BuffDef>("RoR2/Base/Common/bdBanditSkull.asset").WaitForCompletion();
            }
            if (vanilla)
            {
                DamageBuff.iconSprite = vanilla.iconSprite;
                DamageBuff.buffColor = vanilla.buffColor;
            }
            ContentAddition.AddBuffDef(DamageBuff);
        }

        /// <summary>
        /// Copies startSfx as well as the icon and colour, so the source buff's sound also plays
        /// when this buff is applied.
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
            BuffDef vanilla = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_DLC1_BearVoid.bdBearVoidReady_asset).WaitForCompletion();
            if (vanilla)
            {
                SaferSpacesReadyBuff.iconSprite = vanilla.iconSprite;
                SaferSpacesReadyBuff.buffColor = vanilla.buffColor;
                SaferSpacesReadyBuff.startSfx = vanilla.startSfx;
            }
            ContentAddition.AddBuffDef(SaferSpacesReadyBuff);
        }

        /// <summary>
        /// The icon step is done in TryAssignZeroDamageIcon, which can run again later if no icon
        /// is found now.
        /// </summary>
        private static void RegisterZeroDamageDebuff()
        {
            ZeroDamageDebuff = ScriptableObject.CreateInstance<BuffDef>();
            ZeroDamageDebuff.name = "TICK_RelicZeroDamage";
            ZeroDamageDebuff.canStack = false;
            ZeroDamageDebuff.isDebuff = true;
            ZeroDamageDebuff.isCooldown = false;
            ZeroDamageDebuff.isHidden = false;
            ZeroDamageDebuff.buffColor = Color.white;
            // At this point ZeroDamageDebuff is set and has no icon yet, so the guard in
            // TryAssignZeroDamageIcon lets the lookup proceed.
            TryAssignZeroDamageIcon();
            ContentAddition.AddBuffDef(ZeroDamageDebuff);
        }

        /// <summary>
        /// Internal and idempotent: a second call returns at once and keeps the first BuffDef, so
        /// ContentAddition never receives it twice.
        /// </summary>
        internal static void RegisterSoulCutDebuff()
        {
            if (SoulCutDebuff)
            {
                return;
            }

            SoulCutDebuff = ScriptableObject.CreateInstance<BuffDef>();
            SoulCutDebuff.name = "TICK_RelicSoulCut";
            SoulCutDebuff.canStack = false;
            SoulCutDebuff.isDebuff = true;
            SoulCutDebuff.isCooldown = false;
            SoulCutDebuff.isHidden = false;
            SoulCutDebuff.buffColor = Color.white;
            // Any exception from the load is swallowed and leaves vanilla null, so the debuff is
            // still registered, only without a copied icon.
            BuffDef vanilla = null;
            try
            {
                vanilla = Addressables.LoadAssetAsync<BuffDef>("RoR2/DLC2/bdSoulCost.asset").WaitForCompletion();
            }
            catch
            {
            }
            if (vanilla)
            {
                SoulCutDebuff.iconSprite = vanilla.iconSprite;
                SoulCutDebuff.buffColor = vanilla.buffColor;
            }

            ContentAddition.AddBuffDef(SoulCutDebuff);
        }

        /// <summary>
        /// Same guard and exception handling as RegisterSoulCutDebuff. This debuff can stack,
        /// unlike Soul Cut.
        /// </summary>
        internal static void RegisterAscensionDebuff()
        {
            if (AscensionDebuff)
            {
                return;
            }

            AscensionDebuff = ScriptableObject.CreateInstance<BuffDef>();
            AscensionDebuff.name = "TICK_RelicAscension";
            AscensionDebuff.canStack = true;
            AscensionDebuff.isDebuff = true;
            AscensionDebuff.isCooldown = false;
            AscensionDebuff.isHidden = false;
            AscensionDebuff.buffColor = Color.white;
            BuffDef vanilla = null;
            try
            {
                vanilla = Addressables.LoadAssetAsync<BuffDef>("RoR2/DLC4/CursedBook/bdSacrificeRitualMarked.asset").WaitForCompletion();
            }
            catch
            {
            }
            if (vanilla)
            {
                AscensionDebuff.iconSprite = vanilla.iconSprite;
                AscensionDebuff.buffColor = vanilla.buffColor;
            }

            ContentAddition.AddBuffDef(AscensionDebuff);
        }

        /// <summary>
        /// Safe to call many times. It does nothing until ZeroDamageDebuff exists, and nothing once
        /// an icon has been assigned. CharacterBody_Start calls it again, so a lookup that fails
        /// during Register is retried when a body starts.
        /// </summary>
        internal static void TryAssignZeroDamageIcon()
        {
            if (!ZeroDamageDebuff || ZeroDamageDebuff.iconSprite)
            {
                return;
            }
            // The RoR2Content static is tried first. Only when it is not set are the addresses
            // below tried in order.
            BuffDef vanilla = RoR2Content.Buffs.Slow50;
            if (!vanilla)
            {
                // Candidate addresses for the same buff. The loop stops at the first one that
                // loads, and a throwing load counts as a miss.
                string[] paths =
                {
                    "RoR2/Base/Common/bdSlow50.asset",
                    "RoR2/Base/Common/Buffs/bdSlow50.asset",
                    "RoR2/Base/SlowOnHit/bdSlow50.asset"
                };
                for (int i = 0; i < paths.Length; i++)
                {
                    try
                    {
                        vanilla = Addressables.LoadAssetAsync<BuffDef>(paths[i]).WaitForCompletion();
                    }
                    catch
                    {
                        vanilla = null;
                    }
                    if (vanilla)
                    {
                        break;
                    }
                }
            }

            // A buff found without a sprite is not used either, so the icon stays unset and a
            // later call tries again.
            if (!vanilla || !vanilla.iconSprite)
            {
                return;
            }
            ZeroDamageDebuff.iconSprite = vanilla.iconSprite;
            ZeroDamageDebuff.buffColor = vanilla.buffColor;
        }

        /// <summary>
        /// Lazy cache for the Death Mark ring prefab. A failed load is retried on the next call,
        /// since the field stays Unity-null.
        /// </summary>
        private static GameObject DeathMarkRingPrefab()
        {
            if (!deathMarkRingPrefab)
            {
                deathMarkRingPrefab = Addressables.LoadAssetAsync<GameObject>(
                    GameAssetPathsBetter.RoR2_Base_DeathMark.DeathMarkEffect_prefab).WaitForCompletion();
            }
            return deathMarkRingPrefab;
        }

        /// <summary>
        /// Case-insensitive ordinal substring test over every shared material name. It returns
        /// false for a null renderer, an empty token, or when no material matches; for example, the
        /// token DeathMarkSkull matches a material named matDeathMarkSkull.
        /// </summary>
        private static bool MaterialNameContains(Renderer renderer, string token)
        {
            if (!renderer || string.IsNullOrEmpty(token))
            {
                return false;
            }
            Material[] materials = renderer.sharedMaterials;
            if (materials == null)
            {
                return false;
            }
            for (int i = 0; i < materials.Length; i++)
            {
                Material m = materials[i];
                // Unity-null entries in the material array are skipped rather than dereferenced.
                if (m && m.name.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reuses the Death Mark ring without its skull. It hides mesh, skinned and particle
        /// renderers whose materials mention DeathMarkSkull, and it silences every non-looping
        /// particle system under root, matched or not.
        /// </summary>
        private static void StripDeathMarkSkull(Transform root)
        {
            if (!root)
            {
                return;
            }

            // The true argument includes inactive children, so parts that switch on later are also
            // hidden.
            MeshRenderer[] meshes = root.GetComponentsInChildren<MeshRenderer>(true);
            for (int i = 0; i < meshes.Length; i++)
            {
                MeshRenderer mr = meshes[i];
                if (mr && MaterialNameContains(mr, "DeathMarkSkull"))
                {
                    mr.enabled = false;
                }
            }

            SkinnedMeshRenderer[] skins = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            for (int i = 0; i < skins.Length; i++)
            {
                SkinnedMeshRenderer sr = skins[i];
                if (sr && MaterialNameContains(sr, "DeathMarkSkull"))
                {
                    sr.enabled = false;
                }
            }

            ParticleSystem[] systems = root.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = 0; i < systems.Length; i++)
            {
                ParticleSystem ps = systems[i];
                if (!ps)
                {
                    continue;
                }
                // Looping systems keep running. Non-looping ones are stopped, cleared and have
                // emission turned off, so a later Play emits nothing.
                if (!ps.main.loop)
                {
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    ParticleSystem.EmissionModule emission = ps.emission;
                    emission.enabled = false;
                }
            }

            ParticleSystemRenderer[] psRenderers = root.GetComponentsInChildren<ParticleSystemRenderer>(true);
            for (int i = 0; i < psRenderers.Length; i++)
            {
                ParticleSystemRenderer pr = psRenderers[i];
                if (pr && MaterialNameContains(pr, "DeathMarkSkull"))
                {
                    pr.enabled = false;
                }
            }
        }

        /// <summary>
        /// Runs after the game updates its own temporary effects, once per update call for each
        /// body. It then brings the ring, the antler orb component and the ready effect in line
        /// with the body's current buffs.
        /// </summary>
        private static void CharacterBody_UpdateAllTemporaryVisualEffects(On.RoR2.CharacterBody.orig_UpdateAllTemporaryVisualEffects orig, CharacterBody self)
        {
            // The original runs first, so the game's effects, including its Death Mark ring, are
            // updated before this code reads the buffs.
            orig(self);
            UpdateZeroDamageRing(self);
            EnsureAntlerOrbVisual(self);
            UpdateSaferSpacesReadyEffect(self);
        }

        /// <summary>
        /// Shows the ring prefab around a body that has ZeroDamageDebuff, sized by self.radius.
        /// </summary>
        private static void UpdateZeroDamageRing(CharacterBody self)
        {
            if (!self || !ZeroDamageDebuff)
                return;
            GameObject prefab = DeathMarkRingPrefab();
            if (!prefab)
                return;

            bool active = self.HasBuff(ZeroDamageDebuff);
            // With the game's own DeathMark buff present, the ring is treated as inactive so it is
            // not drawn alongside the game's ring.
            if (active && RoR2Content.Buffs.DeathMark && self.HasBuff(RoR2Content.Buffs.DeathMark))
                active = false;

            // The instance ID is the key, so each body keeps its own effect between calls.
            int id = self.GetInstanceID();
            ZeroDamageRings.TryGetValue(id, out TemporaryVisualEffect tempEffect);
            // The game helper gets the stored effect by ref, creates or updates it according to
            // active, and writes back whatever instance remains.
            self.UpdateSingleTemporaryVisualEffect(ref tempEffect, prefab, self.radius, active);
            // Stripping is repeated on every update while the effect exists. Entries whose effect
            // is gone are removed so the map does not keep dead bodies.
            if (tempEffect)
            {
                StripDeathMarkSkull(tempEffect.transform);
                ZeroDamageRings[id] = tempEffect;
            }
            else
            {
                ZeroDamageRings.Remove(id);
            }
        }

        /// <summary>
        /// Shows the ready effect while the body holds at least one stack of SaferSpacesReadyBuff.
        /// </summary>
        private static void UpdateSaferSpacesReadyEffect(CharacterBody self)
        {
            if (!self || !SaferSpacesReadyBuff)
                return;
            GameObject prefab = SaferSpacesReadyPrefab();
            if (!prefab)
                return;

            // GetBuffCount is used because the buff can stack. Any count above zero counts as
            // active.
            bool active = self.GetBuffCount(SaferSpacesReadyBuff) > 0;
            int id = self.GetInstanceID();
            SaferSpacesReadyEffects.TryGetValue(id, out TemporaryVisualEffect tempEffect);
            self.UpdateSingleTemporaryVisualEffect(ref tempEffect, prefab, self.radius, active);
            if (tempEffect)
            {
                SaferSpacesReadyEffects[id] = tempEffect;
            }
            else
            {
                SaferSpacesReadyEffects.Remove(id);
            }
        }

        /// <summary>
        /// Spawns the proc effect at origin facing against force. For example, a force of (0,0,5)
        /// gives a rotation looking along (0,0,-5); a zero force makes it face straight up.
        /// </summary>
        internal static void PlaySaferSpacesBlockEffect(Vector3 origin, Vector3 force)
        {
            GameObject prefab = SaferSpacesProcPrefab();
            if (!prefab)
                return;
            EffectData data = new EffectData
            {
                origin = origin,
                rotation = Util.QuaternionSafeLookRotation(force != Vector3.zero ? -force : Vector3.up)
            };
            // The true argument asks EffectManager to transmit the effect to other clients as
            // well.
            EffectManager.SpawnEffect(prefab, data, true);
        }

        /// <summary>
        /// Both prefab accessors cache on success and retry the load while the field is Unity-null.
        /// </summary>
        private static GameObject SaferSpacesReadyPrefab()
        {
            if (!saferSpacesReadyPrefab)
            {
                saferSpacesReadyPrefab = Addressables.LoadAssetAsync<GameObject>(
                    GameAssetPathsBetter.RoR2_DLC1_BearVoid.BearVoidEffect_prefab).WaitForCompletion();
            }
            return saferSpacesReadyPrefab;
        }

        private static GameObject SaferSpacesProcPrefab()
        {
            if (!saferSpacesProcPrefab)
            {
                saferSpacesProcPrefab = Addressables.LoadAssetAsync<GameObject>(
                    GameAssetPathsBetter.RoR2_DLC1_BearVoid.BearVoidProc_prefab).WaitForCompletion();
            }
            return saferSpacesProcPrefab;
        }

        /// <summary>
        /// Keeps a RelicAntlerOrbVisual on the body exactly while it holds DamageBuff, adding the
        /// component or removing it as needed.
        /// </summary>
        internal static void EnsureAntlerOrbVisual(CharacterBody body)
        {
            if (!body)
            {
                return;
            }
            RelicAntlerOrbVisual existing = body.GetComponent<RelicAntlerOrbVisual>();
            // If DamageBuff was never registered, hasVisual is false and any existing visual is
            // removed.
            bool hasVisual = DamageBuff && body.HasBuff(DamageBuff);
            if (!hasVisual)
            {
                if (existing)
                {
                    // CleanupNow is called before Destroy because Unity destroys the component
                    // only at the end of the frame.
                    existing.CleanupNow();
                    UnityEngine.Object.Destroy(existing);
                }
                return;
            }
            // A component already present is kept, so repeated updates never add a second one.
            if (!!existing)
            {
                return;
            }
            body.gameObject.AddComponent<RelicAntlerOrbVisual>();
        }

        /// <summary>
        /// Returns the cached orb prefab. Otherwise it loads the pickup prefab, falling back to the
        /// buff pickup VFX prefab when that load yields nothing.
        /// </summary>
        internal static GameObject ElusiveAntlerOrbPrefab()
        {
            if (elusiveAntlerOrbPrefab)
            {
                return elusiveAntlerOrbPrefab;
            }

            elusiveAntlerOrbPrefab = Addressables.LoadAssetAsync<GameObject>(
                GameAssetPathsBetter.RoR2_DLC2_Items_SpeedBoostPickup.ElusiveAntlersPickup_prefab).WaitForCompletion();
            // If both loads fail, the field stays Unity-null and the next call tries both again.
            if (!elusiveAntlerOrbPrefab)
            {
                elusiveAntlerOrbPrefab = Addressables.LoadAssetAsync<GameObject>(
                    GameAssetPathsBetter.RoR2_DLC2_Items_SpeedBoostPickup.ElusiveAntlersBuffPickupVFX_prefab).WaitForCompletion();
            }
            return elusiveAntlerOrbPrefab;
        }

        /// <summary>
        /// True when the body exists and holds Frenzy or Opus. A buff that was never registered is
        /// treated as absent.
        /// </summary>
        internal static bool HasWarCryVisualBuff(CharacterBody body)
        {
            return body && ((FrenzyBuff && body.HasBuff(FrenzyBuff)) || (OpusBuff && body.HasBuff(OpusBuff)));
        }

        /// <summary>
        /// Only adds RelicFrenzyVisual. Nothing in this method removes it when the buffs end.
        /// </summary>
        internal static void EnsureFrenzyVisual(CharacterBody body)
        {
            if (!HasWarCryVisualBuff(body))
            {
                return;
            }
            if (!body.GetComponent<RelicFrenzyVisual>())
            {
                body.gameObject.AddComponent<RelicFrenzyVisual>();
            }
        }

        /// <summary>
        /// Lazy-loading accessors for the war cry prefabs. They are public to the rest of the mod
        /// and use the same retry-while-null caching as the others.
        /// </summary>
        internal static GameObject TeamWarCryActivationPrefab()
        {
            if (!teamWarCryActivationPrefab)
            {
                teamWarCryActivationPrefab = Addressables.LoadAssetAsync<GameObject>(
                    GameAssetPathsBetter.RoR2_Base_TeamWarCry.TeamWarCryActivation_prefab).WaitForCompletion();
            }
            return teamWarCryActivationPrefab;
        }

        internal static GameObject WarCryEffectPrefab()
        {
            if (!warCryEffectPrefab)
            {
                warCryEffectPrefab = Addressables.LoadAssetAsync<GameObject>(
                    GameAssetPathsBetter.RoR2_Base_WarCryOnMultiKill.WarCryEffect_prefab).WaitForCompletion();
            }
            return warCryEffectPrefab;
        }

        /// <summary>
        /// The original Start runs before Sync, so the body's own setup is finished before
        /// components are added to it.
        /// </summary>
        private static void CharacterBody_Start(On.RoR2.CharacterBody.orig_Start orig, CharacterBody self)
        {
            orig(self);
            // Retries the zero-damage icon lookup on each body start, in case the game buff was
            // not loadable during Register. It returns at once once an icon is set.
            TryAssignZeroDamageIcon();
            Sync(self);
        }

        /// <summary>
        /// The original runs first so Sync reads the updated inventory.
        /// </summary>
        private static void CharacterBody_OnInventoryChanged(On.RoR2.CharacterBody.orig_OnInventoryChanged orig, CharacterBody self)
        {
            orig(self);
            Sync(self);
        }

        /// <summary>
        /// Makes the body's helper components match its inventory, and can be called from elsewhere
        /// in the mod. RelicTimedEffects and RelicAirborneTracker are added when any timed relic is
        /// owned but are not removed here. RelicConditionTracker is added, refreshed or destroyed
        /// to match.
        /// </summary>
        internal static void Sync(CharacterBody body)
        {
            if (!body)
            {
                return;
            }
            // False for a body with no inventory, so such bodies get no timed components.
            bool need = HasAnyTimedRelic(body);
            RelicTimedEffects existing = body.GetComponent<RelicTimedEffects>();
            // Each component is checked separately, so one that is missing is added even when the
            // other already exists.
            if (need && !existing)
            {
                body.gameObject.AddComponent<RelicTimedEffects>();
            }
            if (need && !body.GetComponent<RelicAirborneTracker>())
            {
                body.gameObject.AddComponent<RelicAirborneTracker>();
            }
            // Three cases for the tracker: add it if needed and absent, destroy it if present and
            // no longer needed, refresh it if needed and present. Nothing happens when it is
            // neither needed nor present.
            bool needCondition = HasConditionRelic(body);
            RelicConditionTracker tracker = body.GetComponent<RelicConditionTracker>();
            if (needCondition && !tracker)
            {
                body.gameObject.AddComponent<RelicConditionTracker>();
            }
            else if (!needCondition && tracker)
            {
                UnityEngine.Object.Destroy(tracker);
            }
            else if (needCondition && tracker)
            {
                tracker.Refresh();
            }

            // Minion handling is passed on to RelicMinionHooks with the same body after this
            // class's own components are settled.
            RelicMinionHooks.Sync(body);
        }

        /// <summary>
        /// True if any owned relic carries one of the nearby-range or full-health kinds listed. A
        /// body or inventory that is Unity-null gives false.
        /// </summary>
        private static bool HasConditionRelic(CharacterBody body)
        {
            if (!body || !body.inventory)
            {
                return false;
            }
            bool found = false;
            // ForEachOwned has no early exit here; the lambda sets found and all owned relics are
            // still visited.
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (relic.HasKind(RelicStatKind.NearbyAttackSpeed) ||
                    relic.HasKind(RelicStatKind.NearbyDamageTaken) ||
                    relic.HasKind(RelicStatKind.NearbyLunarRuin) ||
                    relic.HasKind(RelicStatKind.NearbyBleedNova) ||
                    relic.HasKind(RelicStatKind.NearbyReduceAndRetaliate) ||
                    relic.HasKind(RelicStatKind.FullHealthDamage) ||
                    relic.HasKind(RelicStatKind.FullHealthCrit) ||
                    relic.HasKind(RelicStatKind.FullHealthNoCooldown) ||
                    relic.HasKind(RelicStatKind.FullHealthBlockDamageStacks))
                {
                    found = true;
                }
            });
            return found;
        }

        /// <summary>
        /// True if any owned relic carries one of the pulse, airborne or grounded kinds listed.
        /// Such a relic is what makes Sync add RelicTimedEffects and RelicAirborneTracker.
        /// </summary>
        private static bool HasAnyTimedRelic(CharacterBody body)
        {
            if (!body || !body.inventory)
            {
                return false;
            }
            bool found = false;
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (relic.HasKind(RelicStatKind.BarrierPulse) || relic.HasKind(RelicStatKind.FireworksPulse) || relic.HasKind(RelicStatKind.CooldownPulse) || relic.HasKind(RelicStatKind.HarpoonSpeedPulse) || relic.HasKind(RelicStatKind.DaggerPulse) || relic.HasKind(RelicStatKind.HarpoonLitePulse) || relic.HasKind(RelicStatKind.DamageBuffPulse) || relic.HasKind(RelicStatKind.TimedNullifyPulse) || relic.HasKind(RelicStatKind.NearbyCapacitorLightningPulse) || relic.HasKind(RelicStatKind.HealNovaBarrierPulse) || relic.HasKind(RelicStatKind.MagmaRainPulse) || relic.HasKind(RelicStatKind.SnapfreezePillarPulse) || relic.HasKind(RelicStatKind.BlightNovaPulse) || relic.HasKind(RelicStatKind.SureProcPulse) || relic.HasKind(RelicStatKind.ForgiveMePulse) || relic.HasKind(RelicStatKind.ShapingExtraLife) || relic.HasKind(RelicStatKind.AirborneCooldown) || relic.HasKind(RelicStatKind.AirborneMoveSpeed) || relic.HasKind(RelicStatKind.AirborneIceBandOnHit) || relic.HasKind(RelicStatKind.AirborneRunicMeteorOnHit) || relic.HasKind(RelicStatKind.GroundMissileOnHit) || relic.HasKind(RelicStatKind.GroundHealthRegen) || relic.HasKind(RelicStatKind.GroundPearlOnKill) || relic.HasKind(RelicStatKind.GroundLightningOnHit))
                {
                    found = true;
                }
            });
            return found;
        }

        /// <summary>
        /// Replaces the barrier decay rate for bodies holding BarrierPulse relics and leaves every
        /// other body at the game's value.
        /// </summary>
        private static float HealthComponent_GetBarrierDecayRate(On.RoR2.HealthComponent.orig_GetBarrierDecayRate orig, HealthComponent self)
        {
            // The original is always called first, so its value can be returned unchanged on every
            // fallback path.
            float vanilla = orig(self);
            if (!self || !self.body || !self.body.inventory)
            {
                return vanilla;
            }
            int pulses = 0;
            // Counts BarrierPulse once per matching effect per relic, multiplied by the stack
            // count. A relic listing the kind twice at count 2 adds 4.
            RelicCatalog.ForEachOwned(self.body.inventory, (relic, count) =>
            {
                foreach (RelicEffect e in relic.Effects)
                {
                    if (e.Kind == RelicStatKind.BarrierPulse)
                    {
                        pulses += count;
                    }
                }
            });
            // No BarrierPulse effects leaves the game's rate in place.
            if (pulses <= 0)
            {
                return vanilla;
            }
            // The rate grows with full health and pulse total and ignores the original value. For
            // example, full health 500 with pulses 3 gives 500 × 0.035 × 3 = 52.5.
            return self.fullHealth * 0.035f * pulses;
        }
    }
}
