/*
 * Adds extra on-hit effects to Risk of Rain 2 attacks, driven by the relics the attacker owns, and
 * keeps some of those effects running over time. Register wraps the game's OnHitEnemy and two
 * NanoBugDebuffController methods. After the normal hit logic runs, the OnHitEnemy wrapper walks
 * each owned relic effect and rolls or checks each one. It then fires an effect such as a debuff,
 * DoT, orb, BlastAttack or spawned helper object. Prefabs and materials load lazily into static
 * fields on first use. Three nested MonoBehaviours carry the effects that last past the hit: a
 * held Nano-Bug debuff, a delayed meteor and a charged nova.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using EntityStates;
using EntityStates.VagrantMonster;
using EntityStates.VagrantNovaItem;
using HG;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using R2API.Utils;
using RoR2.Orbs;
using RoR2.Projectile;

namespace RoR2FirstMod.Relics
{
    // Relic on-hit hooks: hook OnHitEnemy once, roll each owned relic's chance, then apply its effect.
    internal static class RelicOnHitHooks
    {
        /// <summary>
        /// Buff and DoT durations in seconds, used as the default when an effect code does not pick
        /// a different duration.
        /// </summary>
        private const float SlowDuration = 8f;
        private const float FreezeDuration = 2f;
        private const float StunDuration = 2f;
        private const float WeakDuration = 6f;

        /// <summary>
        /// Burn, explosion and visual tuning: radii are in metres, damage coefficients multiply
        /// attacker damage unless a method says it scales the hit damage, and the effect scales are
        /// passed straight to EffectData or the transform.
        /// </summary>
        private const float GasolineStacks = 3f;
        private const float GasolineRadius = 20f;
        private const float GasolineDamageCoefficient = 3f;
        private const float MegaExplosionRadius = 40f;
        private const float MegaExplosionDamageCoefficient = 45f;
        private const float BehemothExplosionStacks = 25f;
        private const float BehemothExplosionEffectScale = 64f;
        private const float ForcedExplosionVisualScale = 3f;
        private const float GolemLaserExplosionVisualMultiplier = 5f;
        private const float ScrapLauncherExplosionRadius = 7f; // ToolbotGrenadeLauncherProjectile.prefab
        private const float BlightDuration = 5f;
        private const float LunarRuinDuration = 5f;

        // Nano-Bug hold duration.
        private const float NanoBugDuration = 5f;

        // Suppresses the bug chain's Finish while our own reapply runs.
        [ThreadStatic]
        private static bool applyingRelicNanoBug;

        /// <summary>
        /// Cached void missile prefab, filled on the first call to VoidMissilePrefab and reused
        /// after that.
        /// </summary>
        private static GameObject voidMissilePrefab;

        // ---- Wisps ----------------------------------------------------------------------------

        // Each wisp deals this multiple of attacker damage.
        private const float DiscipleWispDamageCoefficient = 3f;

        // ---- Acid zone visuals ----------------------------------------------------------------

        private static Material beetleSphereMaterial;
        /// <summary>
        /// Fallback material for the acid zone sphere, used only when the beetle sphere material
        /// fails to load.
        /// </summary>
        private static Material beetleJuiceMaterial;

        // Beetle spit explosion used as the acid burst.
        private static GameObject beetleSpitExplosionPrefab;

        // ---- Shatterspleen style --------------------------------------------------------------

        // RoR2/Base/BleedOnHitAndExplode/BleedOnHitAndExplode_Explosion.prefab (crimson explosion).
        private static GameObject shatterspleenExplosionPrefab;

        // ---- Ice blast ------------------------------------------------------------------------

        // RoR2/Base/ElementalRings/IceRingExplosion.prefab, visual-only.
        private static GameObject iceRingExplosionPrefab;

        // ---- Explosions -----------------------------------------------------------------------

        // Behemoth explosion effect (OmniExplosionVFXQuick).
        private static GameObject behemothExplosionPrefab;

        // Golem laser impact effect.
        private static GameObject golemLaserImpactPrefab;

        // Clone of the Golem laser impact with the inner visuals stripped.
        private static GameObject golemLaserOuterExplosionPrefab;

        // Scrap Launcher explosion visual.
        private static GameObject toolbotScrapLauncherImpactPrefab;

        // RoR2/Base/ExplodeOnDeath/WilloWispExplosion.prefab — ignite burst visual.
        private static GameObject willoWispExplosionPrefab;

        // Scrap Launcher blast radius in metres (from ToolbotGrenadeLauncherProjectile.prefab).
        private static float scrapLauncherVisualRadius;

        // Meteor strike on hit.
        private static GameObject runicMeteorImpactPrefab;
        /// <summary>
        /// Prediction marker shown before the meteor lands; it loads lazily like the impact prefab
        /// above.
        /// </summary>
        private static GameObject runicMeteorPredictPrefab;

        // ---- Constants ------------------------------------------------------------------------

        // Ice blast: 2.5 × hit damage in an 8 m radius, slows everything caught in it for 3 s.
        private const float IceBandDamageCoefficient = 2.5f;
        /// <summary>
        /// Slow length in seconds for each body caught in the ice blast; the blast radius below is
        /// also used as its hit radius.
        /// </summary>
        private const float IceBandSlowDuration = 3f;
        private const float IceBandRadius = 8f;

        // Meteor strike: 20 × attacker damage in a 10 m radius, fired with a 5000 force kick.
        private const float RunicMeteorDamageCoefficient = 20f;

        // ---- Hook registration ----------------------------------------------------------------

        internal static void Register()
        {
            // The three hooks work as a set: the OnHitEnemy hook starts relic Nano-Bug holds, and
            // the FixedUpdate and Finish hooks keep those holds alive. Register must run once
            // before any relic effect can fire.
            On.RoR2.GlobalEventManager.OnHitEnemy += GlobalEventManager_OnHitEnemy;
            On.RoR2.NanoBugDebuffController.FixedUpdate += NanoBugDebuffController_FixedUpdate;
            On.RoR2.NanoBugDebuffController.Finish += NanoBugDebuffController_Finish;
        }

        /// <summary>
        /// Removes exactly the handlers that Register added; calling it without a prior Register
        /// leaves nothing attached and does no harm to the event lists.
        /// </summary>
        internal static void Unregister()
        {
            On.RoR2.GlobalEventManager.OnHitEnemy -= GlobalEventManager_OnHitEnemy;
            On.RoR2.NanoBugDebuffController.FixedUpdate -= NanoBugDebuffController_FixedUpdate;
            On.RoR2.NanoBugDebuffController.Finish -= NanoBugDebuffController_Finish;
        }

        // ---- OnHitEnemy dispatch --------------------------------------------------------------

        private static void GlobalEventManager_OnHitEnemy(On.RoR2.GlobalEventManager.orig_OnHitEnemy orig, GlobalEventManager self, DamageInfo damageInfo, GameObject victim)
        {
            // Snapshot pre-existing state before vanilla runs, so the hit itself doesn't count.
            bool wasBleeding = VictimIsBleeding(victim);
            // The victim body is read before orig so the slow check sees the state from before
            // this hit, not a slow that this hit's own processing adds.
            CharacterBody victimBodyPre = victim ? victim.GetComponent<CharacterBody>() : null;
            bool wasSlowed = RelicSkillHooks.BodyHasSlowGoldTrigger(victimBodyPre);

            // The attacker body is looked up separately from the later attackerBody because this
            // runs before the damageInfo null check that follows orig.
            CharacterBody attackerForProcPulse = damageInfo != null && damageInfo.attacker
                ? damageInfo.attacker.GetComponent<CharacterBody>()
                : null;
            // SureProcThisHit is set for the whole call and is read by RollOnHit; the finally
            // block restores the earlier value, so an exception cannot leave it set for a later hit.
            bool previousSureProc = RelicKillPulse.SureProcThisHit;
            // RollOnHit calls made anywhere during this hit, including inside helpers, see this
            // value until the finally block restores it.
            RelicKillPulse.SureProcThisHit = RelicKillPulse.AttackerHasSureProc(attackerForProcPulse, damageInfo);
            try
            {
                // The vanilla on-hit logic runs first, so every relic effect below comes after
                // item procs and after any buffs the game applies for this hit.
                orig(self, damageInfo, victim);

                // Relic effects are server-only; clients and rejected hits fall out here, and the
                // finally block still restores SureProcThisHit.
                if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || !victim)
                {
                    return;
                }
                if (!damageInfo.attacker)
                {
                    return;
                }

                CharacterBody attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
                CharacterBody victimBody = victim.GetComponent<CharacterBody>();
                if (!attackerBody)
                {
                    return;
                }

                // Sawmerang bleed runs before the proc coefficient gate, so a relic saw hit with
                // zero proc coefficient still bleeds.
                TrySawmerangBleed(damageInfo, victim, attackerBody);

                // Any hit that cannot proc stops here; this skips the minion stun, gold-on-slow,
                // every relic effect and the slowed-hit heal below.
                if (damageInfo.procCoefficient <= 0f)
                {
                    return;
                }
                RelicMinionAllyHooks.TryMinionStunOnHit(damageInfo, attackerBody, victimBody);
                if (!attackerBody.inventory)
                {
                    return;
                }

                // The master is passed to RollOnHit so the roll can use per-master state; it may
                // be null for bodies without a master.
                CharacterMaster attackerMaster = attackerBody.master;

                // Gold relic: only a newly applied slow triggers.
                bool newlySlowed = !wasSlowed && RelicSkillHooks.BodyHasSlowGoldTrigger(victimBody);
                // wasSlowed was sampled before orig, so only a slow added during vanilla
                // processing of this very hit counts as new.
                if (newlySlowed)
                {
                    RelicSkillHooks.TryGoldOnSlow(attackerBody, attackerBody.corePosition);
                }

                // The callback runs once per owned relic; count is the number of copies, and most
                // branches below roll or fire once per copy.
                RelicCatalog.ForEachOwned(attackerBody.inventory, (relic, count) =>
                {
                    if (relic.Effects == null)
                    {
                        return;
                    }

                    // Branch order matters: code-specific cases such as BleedOnHit with "testAl4"
                    // or FreezeOnHit with "testAl2" are tested before the generic else, so those
                    // codes never take the chance-based path.
                    foreach (RelicEffect effect in relic.Effects)
                    {
                        if (effect.Kind == RelicStatKind.AtgMissileOnHit)
                        {
                            for (int i = 0; i < count; i++)
                            {
                                // Each copy rolls separately inside TryFireAtgMissile, so three
                                // copies at 0.1 give three independent rolls and can fire up to
                                // three missiles.
                                TryFireAtgMissile(damageInfo, victim, attackerBody, attackerMaster, effect.Value);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.MissileBurnOnHit)
                        {
                            // This path passes count through and loops inside the helper; unlike
                            // most branches, its chance ignores the proc coefficient.
                            TryMissileBurn(damageInfo, victim, attackerBody, attackerMaster, effect.Value, count);
                        }
                        else if (effect.Kind == RelicStatKind.MissileFireworkExplode)
                        {
                            TryMissileFireworkExplode(damageInfo, victim, attackerBody, attackerMaster, effect.Value, count);
                        }
                        else if (effect.Kind == RelicStatKind.ExtraBleedOnBleeding)
                        {
                            // Uses the bleed state from before orig, so a bleed that this hit just
                            // applied does not enable the extra bleed.
                            if (!wasBleeding)
                            {
                                continue;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                // The fraction is scaled by 100 and by the proc coefficient before
                                // the roll; for example, 0.1 with proc 0.5 gives 5.
                                float chance = effect.Value * 100f * damageInfo.procCoefficient;
                                if (!RelicKillPulse.RollOnHit(chance, attackerMaster))
                                {
                                    continue;
                                }
                                // Count 1 is passed so each successful copy adds exactly one
                                // bleed.
                                ApplyOnHit(RelicStatKind.BleedOnHit, damageInfo, victim, attackerBody, victimBody, 1);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.UkuleleOnCrit)
                        {
                            for (int i = 0; i < count; i++)
                            {
                                // Crit and proc-chain gating happen inside the helper, so a
                                // non-crit hit just returns from each of the count calls.
                                TryUkuleleOnCrit(damageInfo, victim, attackerBody, attackerMaster, effect.Value);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.AirborneIceBandOnHit)
                        {
                            // Only while the player is airborne.
                            if (!RelicStatHooks.IsAirborne(attackerBody))
                            {
                                // The airborne check is made once per effect, before the per-copy
                                // rolls.
                                continue;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                // Same scaling as the other rolled effects: 0.2 with proc 1 gives
                                // 20, and each copy rolls independently.
                                float chance = effect.Value * 100f * damageInfo.procCoefficient;
                                if (!RelicKillPulse.RollOnHit(chance, attackerMaster))
                                {
                                    continue;
                                }
                                // Center on the hit target's position.
                                FireRunaldIceBlast(damageInfo, attackerBody, victimBody);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.AirborneRunicMeteorOnHit)
                        {
                            // Airborne meteor strike at the hit target.
                            if (!RelicStatHooks.IsAirborne(attackerBody))
                            {
                                continue;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                // Each success spawns its own delayed meteor object, so two lucky
                                // copies drop two meteors on the same spot.
                                float chance = effect.Value * 100f * damageInfo.procCoefficient;
                                if (!RelicKillPulse.RollOnHit(chance, attackerMaster))
                                {
                                    continue;
                                }
                                FireRunicMeteor(damageInfo, attackerBody, victimBody);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.GroundMissileOnHit)
                        {
                            // Grounded-gated on-hit ATG missile.
                            if (!RelicStatHooks.IsGrounded(attackerBody))
                            {
                                continue;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                // Same behaviour as AtgMissileOnHit, but only while the attacker
                                // is grounded.
                                TryFireAtgMissile(damageInfo, victim, attackerBody, attackerMaster, effect.Value);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.GroundAcidOnHit)
                        {
                            // Grounded-gated acid zone.
                            if (!RelicStatHooks.IsGrounded(attackerBody))
                            {
                                continue;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                // Each successful roll creates a separate acid zone object, with
                                // its own sphere visual and spit burst.
                                float chance = effect.Value * 100f * damageInfo.procCoefficient;
                                if (!RelicKillPulse.RollOnHit(chance, attackerMaster))
                                {
                                    continue;
                                }
                                SpawnAcidZone(damageInfo, attackerBody, victimBody);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.FullHealthIgniteExplode)
                        {
                            // Only at full health: a 20 m ignite burst around the target.
                            if (!RelicStatHooks.IsHealthAtMax(attackerBody))
                            {
                                // IsHealthAtMax is checked once; if the attacker is below full
                                // health, none of the copies roll.
                                continue;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                float chance = effect.Value * 100f * damageInfo.procCoefficient;
                                if (!RelicKillPulse.RollOnHit(chance, attackerMaster))
                                {
                                    continue;
                                }
                                // Each success burns every enemy within 20 m three times, so two
                                // successful copies give six burn applications per enemy.
                                FireIgniteNova(damageInfo, attackerBody, victimBody);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.GroundLightningOnHit)
                        {
                            // Grounded-gated lightning strike.
                            if (!RelicStatHooks.IsGrounded(attackerBody))
                            {
                                continue;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                float chance = effect.Value * 100f * damageInfo.procCoefficient;
                                if (!RelicKillPulse.RollOnHit(chance, attackerMaster))
                                {
                                    continue;
                                }
                                // The strike deals 12 times the hit's damage with zero proc
                                // coefficient, so it cannot start further on-hit chains.
                                FireChargedPerforatorLightning(damageInfo, attackerBody, victimBody);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.HighDamageCooldown
                            || effect.Kind == RelicStatKind.HighDamageBarrier
                            || effect.Kind == RelicStatKind.HighDamageFireworks
                            || effect.Kind == RelicStatKind.HighDamageLunarRuin
                            || effect.Kind == RelicStatKind.HighDamageMegaExplosion
                            || effect.Kind == RelicStatKind.HighDamageWisps
                            || effect.Kind == RelicStatKind.HighDamageImmune)
                        {
                            // Only HighDamageImmune with code "testAl10" needs 10 times attacker
                            // damage; every other high-damage kind needs 4 times. With attacker
                            // damage 12, that means 120 or 48.
                            float requiredMultiple = effect.Kind == RelicStatKind.HighDamageImmune && effect.Code == "testAl10" ? 10f : 4f;
                            if (!IsDamageAtLeast(damageInfo, attackerBody, requiredMultiple))
                            {
                                continue;
                            }
                            // No roll is made here: once the threshold is met, every copy applies
                            // its effect, so two cooldown copies deduct the value twice.
                            for (int i = 0; i < count; i++)
                            {
                                if (effect.Kind == RelicStatKind.HighDamageCooldown)
                                {
                                    if (attackerBody.skillLocator)
                                    {
                                        // effect.Value is passed straight to
                                        // DeductCooldownFromAllSkillsServer as the amount to take
                                        // off each skill's cooldown.
                                        attackerBody.skillLocator.DeductCooldownFromAllSkillsServer(effect.Value);
                                    }
                                }
                                else if (effect.Kind == RelicStatKind.HighDamageBarrier)
                                {
                                    if (attackerBody.healthComponent)
                                    {
                                        // Barrier is a fraction of full health; for example, value
                                        // 0.1 with 500 full health adds 50 barrier per copy.
                                        attackerBody.healthComponent.AddBarrier(
                                            attackerBody.healthComponent.fullHealth * effect.Value);
                                    }
                                }
                                else if (effect.Kind == RelicStatKind.HighDamageImmune)
                                {
                                    BuffDef immune = RoR2Content.Buffs.Immune;
                                    if (immune)
                                    {
                                        // Duration = the relic's stat value.
                                        attackerBody.AddTimedBuff(immune, effect.Value > 0f ? effect.Value : 3f);
                                    }
                                }
                                else if (effect.Kind == RelicStatKind.HighDamageFireworks)
                                {
                                    // The value is rounded to a firework count, and anything that
                                    // rounds to 0 or less falls back to 6.
                                    int n = Mathf.RoundToInt(effect.Value);
                                    RelicKillHooks.FireFireworks(
                                        attackerBody,
                                        attackerBody.corePosition,
                                        n > 0 ? n : 6);
                                }
                                else if (effect.Kind == RelicStatKind.HighDamageLunarRuin)
                                {
                                    int n = Mathf.RoundToInt(effect.Value);
                                    // Value 9.6 rounds to 10 stacks; 0 or less also falls back to
                                    // 10.
                                    ApplyStageLunarRuin(victimBody, n > 0 ? n : 10);
                                }
                                else if (effect.Kind == RelicStatKind.HighDamageMegaExplosion)
                                {
                                    // The effect is a fixed 45 times attacker damage in 40 m, not
                                    // scaled by the hit.
                                    FireMegaGasolineExplosion(damageInfo, attackerBody, victimBody);
                                }
                                else
                                {
                                    // Summon wisps on big hits.
                                    int n = Mathf.RoundToInt(effect.Value);
                                    // These wisps use proc coefficient 1, unlike the
                                    // DiscipleWispsOnHit wisps, which use 0.
                                    FireDiscipleWisps(damageInfo, attackerBody, victimBody, n > 0 ? n : 20, 1f);
                                }
                            }
                        }
                        else if (effect.Kind == RelicStatKind.BleedOnHit
                            && effect.Code == "testAl4")
                        {
                            // Guaranteed bleed stacks per hit.
                            int bleedCount = Mathf.RoundToInt(effect.Value);
                            // A value that rounds below 1 falls back to 4 stacks. The loop ignores
                            // count, so extra copies of this relic add nothing.
                            if (bleedCount < 1)
                            {
                                bleedCount = 4;
                            }
                            // Each iteration calls ApplyOnHit with count 1, so each stack lasts 3
                            // × procCoefficient seconds.
                            for (int i = 0; i < bleedCount; i++)
                            {
                                ApplyOnHit(RelicStatKind.BleedOnHit, damageInfo, victim, attackerBody, victimBody, 1);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.BleedOnHit
                            && effect.Code == "testreignA04")
                        {
                            // Count is not used here; the last argument is fixed at 4.
                            RelicReignAspectHooks.ApplyMalachiteOnHit(
                                damageInfo, victim, attackerBody, victimBody, 4);
                        }
                        else if (effect.Kind == RelicStatKind.MaxHealthReduceOnHit)
                        {
                            // Runs on every proccing hit, with no roll and no per-copy loop.
                            RelicReignAspectHooks.ApplySoulCut(victimBody);
                        }
                        else if (effect.Kind == RelicStatKind.VoidMissileOnHit)
                        {
                            // There is no roll: each proccing hit fires, and the damage
                            // coefficient falls back to 4 when the value is not positive.
                            TryFireVoidMissile(damageInfo, victim, attackerBody, effect.Value > 0f ? effect.Value : 4f);
                        }
                        else if (effect.Kind == RelicStatKind.DiscipleWispsOnHit)
                        {
                            // Wisps on every attack, without proc coefficient.
                            int thornCount = Mathf.RoundToInt(effect.Value);
                            // Value 0 or below falls back to 3 wisps per copy; for example, value
                            // 3 with two copies fires 6 wisps, each dealing 3 × attacker damage.
                            if (thornCount < 1)
                            {
                                thornCount = 3;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                FireDiscipleWisps(damageInfo, attackerBody, victimBody, thornCount, 0f);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.FreezeOnHit
                            && effect.Code == "testAl2")
                        {
                            // Guaranteed freeze.
                            ApplyFreeze(victimBody, effect.Value > 0f ? effect.Value : 4f);
                        }
                        else
                        {
                            // Kinds not listed above and not on-hit, such as passive stat kinds,
                            // are skipped here.
                            if (!RelicEffects.IsOnHit(effect.Kind))
                            {
                                continue;
                            }

                            float chance = effect.Value * 100f * damageInfo.procCoefficient;
                            if (!RelicKillPulse.RollOnHit(chance, attackerMaster))
                            {
                                continue;
                            }

                            // The full copy count is passed, but ApplyOnHit only uses it for the
                            // burn; the other kinds apply once per successful roll no matter how
                            // many copies are owned.
                            ApplyOnHit(effect.Kind, damageInfo, victim, attackerBody, victimBody, count, effect.Code);
                        }
                    }
                });

                // Heal only for hits on victims that were already slowed before vanilla ran.
                TryHealOnSlowedHit(attackerBody, wasSlowed);
            }
            finally
            {
                // Restoring the saved value rather than clearing it keeps an outer value intact
                // when OnHitEnemy runs again inside orig.
                RelicKillPulse.SureProcThisHit = previousSureProc;
            }
        }

        // Heal a fraction of full health for each hit that landed on an already-slowed victim.
        private static void TryHealOnSlowedHit(CharacterBody attackerBody, bool wasSlowed)
        {
            // The attackerBody passed in has already been checked non-null by the caller.
            if (!wasSlowed || !attackerBody.healthComponent)
            {
                return;
            }
            // Summed fraction across owned items.
            float total = RelicCatalog.GetEffectTotal(attackerBody.inventory, RelicStatKind.HealOnSlowedHit);
            if (total <= 0f)
            {
                return;
            }
            // For example, a total of 0.03 heals 3% of full health; a default proc chain mask is
            // passed.
            attackerBody.healthComponent.HealFraction(total, default(ProcChainMask));
        }

        // Ukulele-style chain lightning on crit.
        private static void TryUkuleleOnCrit(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, CharacterMaster attackerMaster, float chanceFraction)
        {
            // The Rings proc in the chain blocks this, so the lightning orb's own hits, which
            // carry Rings, cannot start another chain.
            if (!damageInfo.crit || damageInfo.procChainMask.HasProc(ProcType.Rings))
            {
                return;
            }

            // The crit check comes before the roll, so non-crit hits never spend a roll.
            float chance = chanceFraction * 100f * damageInfo.procCoefficient;
            if (!RelicKillPulse.RollOnHit(chance, attackerMaster))
            {
                return;
            }

            CharacterBody victimBody = victim ? victim.GetComponent<CharacterBody>() : null;
            if (!victimBody || !victimBody.healthComponent || !OrbManager.instance)
            {
                return;
            }

            // Marking the proc chain keeps the orb from triggering this relic again.
            ProcChainMask chainMask = damageInfo.procChainMask;
            chainMask.AddProc(ProcType.Rings);

            // The damage is the triggering hit scaled by 0.8 through the game's on-hit proc
            // helper; the orb bounces up to 8 times within 20 m, and each bounce hits with proc
            // 0.2.
            LightningOrb orb = new LightningOrb
            {
                origin = damageInfo.position,
                damageValue = Util.OnHitProcDamage(damageInfo.damage, attackerBody.damage, 0.8f),
                isCrit = damageInfo.crit,
                bouncesRemaining = 8,
                teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player,
                attacker = attackerBody.gameObject,
                inflictor = attackerBody.gameObject,
                procChainMask = chainMask,
                procCoefficient = 0.2f,
                range = 20f,
                lightningType = LightningOrb.LightningType.Ukulele,
                damageColorIndex = DamageColorIndex.Item,
                damageCoefficientPerBounce = 1f,
                targetsToFindPerBounce = 1,
                bouncedObjects = new List<HealthComponent> { victimBody.healthComponent }
            };

            // Always chain to a fresh nearby enemy if one is in range; only fall back to the struck
            // victim when nothing else is. bouncedObjects excludes the victim for the search, and
            // clearing it / refilling bouncesRemaining on fallback lets the bolt hit them again.
            HurtBox target = orb.PickNextTarget(damageInfo.position);
            if (!target)
            {
                // Fallback target: the exact hurtbox that was hit if known, otherwise the victim's
                // main hurtbox.
                target = damageInfo.inflictedHurtbox ? damageInfo.inflictedHurtbox : victimBody.mainHurtBox;
                // Emptying bouncedObjects lets later bounces pick the victim again; without it the
                // victim would stay excluded for the whole chain.
                orb.bouncedObjects = new List<HealthComponent>();
                orb.bouncesRemaining = 8;
            }
            if (!target)
            {
                return;
            }
            orb.target = target;
            // Only a non-null target reaches this point, so AddOrb always gets an orb aimed at a
            // valid hurtbox.
            OrbManager.instance.AddOrb(orb);
        }

        private static bool VictimIsBleeding(GameObject victim)
        {
            if (!victim)
            {
                return false;
            }
            // Returns false when no DotController exists, which covers victims that have never had
            // a DoT.
            DotController dotController = DotController.FindDotController(victim);
            // Bleed or hemorrhage.
            return dotController
                && (dotController.HasDotActive(DotController.DotIndex.Bleed)
                    || dotController.HasDotActive(DotController.DotIndex.SuperBleed));
        }

        // Bleed the relic Sawmerang's victim for 3 s.
        private static void TrySawmerangBleed(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody)
        {
            // The saw-hit test is in RelicSawmerangSkill; every other hit returns here without any
            // bleed.
            if (!RelicSawmerangSkill.IsRelicSawHit(damageInfo, attackerBody))
            {
                return;
            }
            // The third argument below is the bleed duration: 3 × proc coefficient, or a flat 3 s
            // when the hit's proc is 0 or less. Proc 0.5 gives 1.5 s.
            float dotMultiplier = damageInfo.procCoefficient > 0f ? damageInfo.procCoefficient : 1f;
            DotController.InflictDot(
                victim,
                damageInfo.attacker,
                damageInfo.inflictedHurtbox,
                DotController.DotIndex.Bleed,
                3f * dotMultiplier,
                1f);
        }

        // ATG missile on hit (server).
        private static void TryFireAtgMissile(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, CharacterMaster attackerMaster, float chanceFraction)
        {
            if (damageInfo.procChainMask.HasProc(ProcType.Missile))
            {
                // The missile's own explosion must not fire more missiles.
                return;
            }

            // A zero or negative chance returns before the roll, so the RNG is not advanced for
            // disabled copies.
            if (chanceFraction <= 0f)
            {
                return;
            }

            float chance = chanceFraction * 100f * damageInfo.procCoefficient;
            if (!RelicKillPulse.RollOnHit(chance, attackerMaster))
            {
                return;
            }

            // Uses the game's shared ATG missile prefab and gives up quietly if it has not loaded.
            GameObject missilePrefab = GlobalEventManager.CommonAssets.missilePrefab;
            if (!missilePrefab)
            {
                return;
            }

            // The missile deals 3 times the triggering hit through the game's on-hit proc damage
            // helper, and it starts from the attacker's core.
            float damage = Util.OnHitProcDamage(damageInfo.damage, attackerBody.damage, 3f);
            ProcChainMask procChainMask = damageInfo.procChainMask;
            // The incoming proc chain is passed through unchanged.
            MissileUtils.FireMissile(
                attackerBody.corePosition,
                attackerBody,
                procChainMask,
                victim,
                damage,
                damageInfo.crit,
                missilePrefab,
                DamageColorIndex.Item,
                canRememberTarget: true);
        }

        /// <summary>
        /// Loaded synchronously with WaitForCompletion on first use, which blocks for that first
        /// call; later calls return the cached prefab.
        /// </summary>
        private static GameObject VoidMissilePrefab()
        {
            if (!voidMissilePrefab)
            {
                voidMissilePrefab = Addressables.LoadAssetAsync<GameObject>(
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_MissileVoid.MissileVoidProjectile_prefab).WaitForCompletion();
            }
            return voidMissilePrefab;
        }

        private static void TryFireVoidMissile(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, float damageCoefficient)
        {
            // Hits already tagged Missile return here, which keeps void missile hits from firing
            // more void missiles.
            if (damageInfo.procChainMask.HasProc(ProcType.Missile) || !attackerBody || !OrbManager.instance)
            {
                return;
            }

            CharacterBody victimBody = victim ? victim.GetComponent<CharacterBody>() : null;
            // Prefers the victim's main hurtbox and falls back to the struck hurtbox when the
            // victim has no body.
            HurtBox target = victimBody ? victimBody.mainHurtBox : damageInfo.inflictedHurtbox;
            if (!target)
            {
                return;
            }

            // The effective MoreMissile count both changes the damage multiplier and switches the
            // volley from one orb to three.
            int moreMissileCount = attackerBody.inventory ? attackerBody.inventory.GetItemCountEffective(DLC1Content.Items.MoreMissile) : 0;
            float damageValue = Util.OnHitProcDamage(damageInfo.damage, attackerBody.damage, damageCoefficient)
                * MissileUtils.GetMoreMissileDamageMultiplier(moreMissileCount);
            Vector3 aimOrigin = attackerBody.inputBank ? attackerBody.inputBank.aimOrigin : attackerBody.corePosition;
            TeamIndex teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;
            // Any MoreMissile stack gives 3 orbs; more stacks never add orbs beyond that, only
            // change the damage multiplier.
            int orbCount = 1 + (moreMissileCount > 0 ? 2 : 0);
            for (int i = 0; i < orbCount; i++)
            {
                MissileVoidOrb orb = new MissileVoidOrb
                {
                    origin = aimOrigin,
                    damageValue = damageValue,
                    isCrit = damageInfo.crit,
                    teamIndex = teamIndex,
                    attacker = damageInfo.attacker,
                    procChainMask = damageInfo.procChainMask,
                    procCoefficient = 0.2f,
                    damageColorIndex = DamageColorIndex.Void,
                    target = target
                };
                // This changes only this orb's copy of the proc chain; the Missile tag on its hit
                // is what stops the recursion checked at the top.
                orb.procChainMask.AddProc(ProcType.Missile);
                OrbManager.instance.AddOrb(orb);
            }
        }

        // Lightning strike at the victim (server-only).
        private static void FireChargedPerforatorLightning(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
        {
            if (!OrbManager.instance)
            {
                return;
            }

            // Uses the same main-hurtbox-first fallback as the void missile.
            HurtBox target = victimBody ? victimBody.mainHurtBox : damageInfo.inflictedHurtbox;
            if (!target)
            {
                return;
            }

            // Origin is set to the target's own position, so the strike lands on the target.
            SimpleLightningStrikeOrb orb = new SimpleLightningStrikeOrb
            {
                origin = target.transform.position,
                damageValue = damageInfo.damage * 12f,
                attacker = attackerBody.gameObject,
                teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player,
                isCrit = damageInfo.crit,
                procCoefficient = 0f,
                damageColorIndex = DamageColorIndex.Item,
                target = target
            };
            OrbManager.instance.AddOrb(orb);
        }

        private static bool IsRunaldDamageThreshold(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            return IsDamageAtLeast(damageInfo, attackerBody, 4f);
        }

        // True when the hit deals at least the given multiple of attacker damage.
        private static bool IsDamageAtLeast(DamageInfo damageInfo, CharacterBody attackerBody, float multiple)
        {
            // The damage must be positive: an attacker with 0 damage never meets any threshold,
            // and this also avoids a threshold of 0. For example, damage 12 and multiple 4 need a
            // hit of 48 or more.
            return attackerBody
                && attackerBody.damage > 0f
                && damageInfo.damage >= attackerBody.damage * multiple;
        }

        // Adds Lunar Ruin buff stacks.
        private static void ApplyStageLunarRuin(CharacterBody victimBody, int stacks)
        {
            // Stacks of 0 or below and missing bodies are ignored.
            if (!victimBody || stacks <= 0)
            {
                return;
            }
            BuffDef lunarRuin = DLC2Content.Buffs.lunarruin;
            if (!lunarRuin)
            {
                return;
            }
            int current = victimBody.GetBuffCount(lunarRuin);
            // Adds to the existing count through SetBuffCount rather than AddTimedBuff; for
            // example, 3 existing stacks plus 10 gives 13.
            victimBody.SetBuffCount(lunarRuin.buffIndex, current + stacks);
        }

        // Fires count wisp orbs at the victim, each dealing 3 × attacker damage.
        private static void FireDiscipleWisps(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody, int count, float procCoefficient = 1f)
        {
            // A missing OrbManager or a non-positive count fires nothing.
            if (!OrbManager.instance || count <= 0)
            {
                return;
            }
            HurtBox target = victimBody && victimBody.mainHurtBox
                ? victimBody.mainHurtBox
                : damageInfo.inflictedHurtbox;
            if (!target)
            {
                return;
            }
            Vector3 origin = attackerBody.corePosition;
            bool crit = damageInfo.crit;
            TeamIndex teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;
            // Damage comes from the attacker's damage stat, not from the hit, so a weak proc still
            // sends full-strength wisps.
            float baseDamage = attackerBody.damage * DiscipleWispDamageCoefficient;
            for (int i = 0; i < count; i++)
            {
                // Each wisp starts at a random point within 1.5 m of the attacker's core, so the
                // volley spreads out.
                Vector3 spawn = origin + UnityEngine.Random.insideUnitSphere * 1.5f;
                OrbManager.instance.AddOrb(new DevilOrb
                {
                    origin = spawn,
                    damageValue = baseDamage,
                    attacker = attackerBody.gameObject,
                    teamIndex = teamIndex,
                    isCrit = crit,
                    procCoefficient = procCoefficient,
                    scale = 1f,
                    damageColorIndex = DamageColorIndex.Item,
                    effectType = DevilOrb.EffectType.Wisp,
                    target = target
                });
            }
        }

        // Missile- or firework-tagged hit: 3 burns per successful roll, one roll per stacked copy.
        private static void TryMissileBurn(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, CharacterMaster attackerMaster, float chanceFraction, int count)
        {
            // The chance is not scaled by proc coefficient here, so 0.25 rolls 25 on every missile
            // or firework hit.
            if (!IsMissileOrFirework(damageInfo))
            {
                return;
            }
            for (int i = 0; i < count; i++)
            {
                float chance = chanceFraction * 100f;
                if (!RelicKillPulse.RollOnHit(chance, attackerMaster))
                {
                    continue;
                }
                // Each success applies three separate burns, each with count 1 and so 1.5 ×
                // attacker damage in total.
                for (int d = 0; d < 3; d++)
                {
                    InflictGasolineBurn(damageInfo, victim, attackerBody, 1);
                }
            }
        }

        // Explosion when a missile- or firework-tagged hit connects, one roll per stacked copy.
        private static void TryMissileFireworkExplode(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, CharacterMaster attackerMaster, float chanceFraction, int count)
        {
            if (!IsMissileOrFirework(damageInfo))
            {
                return;
            }
            for (int i = 0; i < count; i++)
            {
                // As in TryMissileBurn, proc coefficient is not part of the chance.
                float chance = chanceFraction * 100f;
                if (!RelicKillPulse.RollOnHit(chance, attackerMaster))
                {
                    continue;
                }
                CharacterBody victimBody = victim ? victim.GetComponent<CharacterBody>() : null;
                // 20 m radius, 1 times the hit damage and 10 behemoth stacks. The override scale
                // is set, so the scrap-launcher visual is shown at three times its radius (7 m × 3
                // = 21 with the fallback radius), and the behemoth-stack scale is not used.
                FireBehemothStyleExplosion(
                    damageInfo,
                    attackerBody,
                    victimBody,
                    20f,
                    1f,
                    10f,
                    ToolbotScrapLauncherImpactPrefab(),
                    ScrapLauncherVisualRadius() * 3f);
            }
        }

        private static bool IsMissileOrFirework(DamageInfo damageInfo)
        {
            // The Missile proc tag is checked first; the inflictor name is only a fallback for
            // hits with no such tag.
            if (damageInfo.procChainMask.HasProc(ProcType.Missile))
            {
                return true;
            }
            if (!damageInfo.inflictor)
            {
                return false;
            }
            // Case-insensitive substring match, so an inflictor named "MissileProjectile(Clone)"
            // counts.
            string inflictorName = damageInfo.inflictor.name;
            return inflictorName.IndexOf("Firework", StringComparison.OrdinalIgnoreCase) >= 0
                || inflictorName.IndexOf("Missile", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // ---- Per-hit application --------------------------------------------------------------

        // Applies an on-hit effect; count scales only the burn.
        private static void ApplyOnHit(RelicStatKind kind, DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, CharacterBody victimBody, int count, string effectCode = null)
        {
            switch (kind)
            {
                // The bleed duration is 3 × proc coefficient, for example 1.5 s at proc 0.5.
                case RelicStatKind.BleedOnHit:
                    DotController.InflictDot(
                        victim,
                        damageInfo.attacker,
                        damageInfo.inflictedHurtbox,
                        DotController.DotIndex.Bleed,
                        3f * damageInfo.procCoefficient);
                    break;

                case RelicStatKind.BurnOnHit:
                    // count here is the number of relic copies, so two copies give (1 + 2) × 0.75
                    // = 2.25 × attacker damage in one burn.
                    InflictGasolineBurn(damageInfo, victim, attackerBody, count);
                    break;

                case RelicStatKind.SlowOnHit:
                    if (victimBody)
                    {
                        // Gold relic: only a newly applied slow triggers.
                        bool wasSlowed = RelicSkillHooks.BodyIsSlowed(victimBody);
                        // Code "testcg0", or any 3-character code starting with "cg", gives 6 s;
                        // every other code, including null, uses the 8 s default.
                        float slowDuration = effectCode == "testcg0" || (effectCode != null && effectCode.Length == 3 && effectCode.StartsWith("cg"))
                            ? 6f
                            : SlowDuration;
                        // Slow60 is added even when the victim is already slowed; only the gold
                        // trigger depends on wasSlowed.
                        victimBody.AddTimedBuff(RoR2Content.Buffs.Slow60, slowDuration);
                        if (!wasSlowed)
                        {
                            RelicSkillHooks.TryGoldOnSlow(attackerBody, attackerBody.corePosition);
                        }
                    }
                    break;

                case RelicStatKind.FreezeOnHit:
                    // Code "testrd0", or any 3-character code starting with "rd", freezes for 4 s;
                    // all others use the 2 s default.
                    float freezeDuration = effectCode == "testrd0" || (effectCode != null && effectCode.Length == 3 && effectCode.StartsWith("rd"))
                        ? 4f
                        : FreezeDuration;
                    ApplyFreeze(victimBody, freezeDuration);
                    break;

                case RelicStatKind.StunOnHit:
                    if (victimBody)
                    {
                        SetStateOnHurt setStateOnHurt = victimBody.GetComponent<SetStateOnHurt>();
                        // Bodies without SetStateOnHurt, or ones that cannot be stunned, are left
                        // alone.
                        if (setStateOnHurt && setStateOnHurt.canBeStunned)
                        {
                            setStateOnHurt.SetStun(StunDuration);
                        }
                    }
                    break;

                case RelicStatKind.GasolineExplodeOnHit:
                    FireGasolineExplosion(damageInfo, attackerBody, victimBody);
                    break;

                case RelicStatKind.ExposeOnHit:
                    // Exposes the victim for a fixed 10 s with the game's MercExpose buff.
                    if (victimBody && RoR2Content.Buffs.MercExpose)
                    {
                        victimBody.AddTimedBuff(RoR2Content.Buffs.MercExpose, 10f);
                    }
                    break;

                case RelicStatKind.WeakOnHit:
                    if (victimBody && RoR2Content.Buffs.Weak)
                    {
                        // Only a newly applied weaken triggers the gold relic.
                        bool wasWeakened = RelicSkillHooks.BodyIsWeakened(victimBody);
                        // The gold relic shares TryGoldOnSlow with slows, so a newly applied
                        // weaken triggers it the same way.
                        victimBody.AddTimedBuff(RoR2Content.Buffs.Weak, WeakDuration);
                        if (!wasWeakened)
                        {
                            RelicSkillHooks.TryGoldOnSlow(attackerBody, attackerBody.corePosition);
                        }
                    }
                    break;

                case RelicStatKind.BlightOnHit:
                    // Blight uses the DoT's default damage multiplier and a fixed 5 s duration.
                    DotController.InflictDot(
                        victim,
                        damageInfo.attacker,
                        damageInfo.inflictedHurtbox,
                        DotController.DotIndex.Blight,
                        BlightDuration);
                    break;

                case RelicStatKind.LunarRuinOnHit:
                    // LunarRuin DoT plus the lunarruin buff.
                    DotController.InflictDot(
                        victim,
                        damageInfo.attacker,
                        damageInfo.inflictedHurtbox,
                        DotController.DotIndex.LunarRuin,
                        LunarRuinDuration);
                    // The timed buff is added only when it is missing, so repeat hits do not
                    // refresh it, while the DoT above is applied on every hit.
                    if (victimBody && DLC2Content.Buffs.lunarruin && !victimBody.HasBuff(DLC2Content.Buffs.lunarruin))
                    {
                        victimBody.AddTimedBuff(DLC2Content.Buffs.lunarruin, LunarRuinDuration);
                    }
                    break;

                case RelicStatKind.NanoBugOnHit:
                    InflictNanoBug(damageInfo, attackerBody, victimBody);
                    break;

                case RelicStatKind.HauntOnHit:
                    RelicKillPulse.ApplyHaunt(attackerBody, victimBody);
                    break;

                case RelicStatKind.GenesisNovaOnHit:
                    FireGenesisNova(attackerBody, damageInfo);
                    break;
            }
        }

        // Freezes the victim unless it is already frozen or can't be frozen.
        private static void ApplyFreeze(CharacterBody victimBody, float duration)
        {
            // An already frozen victim is not frozen again, so a repeat freeze does not extend or
            // restart the current one.
            if (!victimBody || !victimBody.healthComponent || victimBody.healthComponent.isInFrozenState)
            {
                return;
            }
            SetStateOnHurt setStateOnHurt = victimBody.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt && setStateOnHurt.canBeFrozen)
            {
                setStateOnHurt.SetFrozen(duration);
            }
        }

        // Nano-Bug: start/refresh the bug chain on the struck enemy for NanoBugDuration.
        private static void InflictNanoBug(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
        {
            if (!victimBody || !DLC3Content.Buffs.NanoBug)
            {
                return;
            }

            // The hold is created or refreshed before the buff and the chain start, so the Finish
            // and FixedUpdate hooks already see an open window.
            RelicNanoBugHold hold = victimBody.GetComponent<RelicNanoBugHold>();
            if (!hold)
            {
                hold = victimBody.gameObject.AddComponent<RelicNanoBugHold>();
            }
            // Each hit pushes the window to 5 s after now.
            hold.ExpireTime = Time.time + NanoBugDuration;

            victimBody.AddTimedBuff(DLC3Content.Buffs.NanoBug, NanoBugDuration);
            // The flag makes the Finish hook skip the original while OnDebuffInflicted runs, and
            // the finally block clears it even if the call throws.
            applyingRelicNanoBug = true;
            try
            {
                NanoBugDebuffController.OnDebuffInflicted(victimBody);
            }
            finally
            {
                applyingRelicNanoBug = false;
            }

            NanoBugDebuffController controller = NanoBugDebuffController.GetController(victimBody);
            if (!controller)
            {
                return;
            }

            // Pushes the ground expiry out as soon as the controller exists, before its next
            // FixedUpdate can act on it.
            RelicOnHitHooks.SuppressGroundExpire(controller);

            // Fresh attacker/team/initialDamageInfo on every hit.
            controller.attackerBody = attackerBody;
            controller.attackerTeamIndex = attackerBody.teamComponent
                ? attackerBody.teamComponent.teamIndex
                : TeamIndex.Player;
            // Overwritten on every hit, so the controller always uses the latest attacker and
            // damage info for later damage.
            controller.initialDamageInfo = damageInfo;
        }

        // True while a relic hold is present on the body and its window is open.
        private static bool RelicNanoBugActive(CharacterBody body)
        {
            // A missing body or missing hold counts as inactive.
            RelicNanoBugHold hold = body ? body.GetComponent<RelicNanoBugHold>() : null;
            return hold && hold.IsActive;
        }

        // Pushes the controller's ground expiry out of reach and resets its ground timer.
        private static void SuppressGroundExpire(NanoBugDebuffController controller)
        {
            if (!controller)
            {
                return;
            }
            // Sets the ground expiry to a far-off time and resets the ground timer; these two
            // fields are the only controller state this method changes.
            controller.groundExpireTime = 100000f;
            controller.groundTimer = 0f;
        }

        // Keeps a held victim's ground expiry suppressed and its Nano-Bug buff alive.
        private static void NanoBugDebuffController_FixedUpdate(On.RoR2.NanoBugDebuffController.orig_FixedUpdate orig, NanoBugDebuffController self)
        {
            // Suppressing before orig keeps that frame's logic from expiring the chain on the
            // ground.
            if (self && RelicNanoBugActive(self.victimBody))
            {
                RelicOnHitHooks.SuppressGroundExpire(self);
            }
            orig(self);

            // Checked again after orig because orig may have changed the state; the hold may also
            // have destroyed itself this frame.
            if (!self || !RelicNanoBugActive(self.victimBody) || !self.victimBody || !DLC3Content.Buffs.NanoBug)
            {
                return;
            }

            // Repeated after orig in case orig reset the ground fields.
            RelicOnHitHooks.SuppressGroundExpire(self);

            // Keep the Nano-Bug buff alive until the hold window ends.
            RelicNanoBugHold hold = self.victimBody.GetComponent<RelicNanoBugHold>();
            if (!self.victimBody.HasBuff(DLC3Content.Buffs.NanoBug) && hold)
            {
                // Reapplies the buff only for the time left in the window, with at least 0.1 s;
                // 0.03 s left still gives a 0.1 s buff.
                self.victimBody.AddTimedBuff(DLC3Content.Buffs.NanoBug, Mathf.Max(0.1f, hold.ExpireTime - Time.time));
            }
        }

        // Skips the original Finish while the hold window is open or our own reapply runs.
        private static void NanoBugDebuffController_Finish(On.RoR2.NanoBugDebuffController.orig_Finish orig, NanoBugDebuffController self)
        {
            // Once the hold window has closed and no relic reapply is running, Finish runs
            // normally and the chain ends.
            if (applyingRelicNanoBug
                || (self && RelicNanoBugActive(self.victimBody)))
            {
                return;
            }
            orig(self);
        }

        // Genesis Loop style nova: charge on the attacker, then detonate.
        private static void FireGenesisNova(CharacterBody attackerBody, DamageInfo damageInfo)
        {
            if (!attackerBody)
            {
                return;
            }

            // A new standalone object carries the charge, so it outlives the hit and tracks the
            // attacker each physics step.
            RelicGenesisNovaCharge charge = new GameObject("RelicGenesisNovaCharge")
                .AddComponent<RelicGenesisNovaCharge>();
            charge.Begin(attackerBody, damageInfo != null && damageInfo.crit);
        }

        // The detonating half of the nova.
        private static void DetonateGenesisNova(CharacterBody attackerBody, Vector3 origin, bool crit)
        {
            // Radius fallback chain: DetonateState.blastRadius, then ChargeMegaNova.novaRadius,
            // then 100 m when neither is positive.
            float blastRadius = DetonateState.blastRadius > 0f ? DetonateState.blastRadius
                : ChargeMegaNova.novaRadius > 0f ? ChargeMegaNova.novaRadius : 100f;
            // The coefficient falls back to 60 × attacker damage when the game value is not
            // positive.
            float damageCoefficient = DetonateState.blastDamageCoefficient > 0f
                ? DetonateState.blastDamageCoefficient : 60f;
            float blastForce = DetonateState.blastForce;

            GameObject novaEffect = FireMegaNova.novaEffectPrefab;
            if (novaEffect)
            {
                // The effect is spawned before the attacker check, so the visual still plays if
                // the attacker died during the charge.
                EffectManager.SpawnEffect(novaEffect, new EffectData
                {
                    origin = origin,
                    scale = blastRadius
                }, true);
            }

            // DetonateState's sound is preferred; FireMegaNova's sound is used only when the first
            // is empty.
            if (!string.IsNullOrEmpty(DetonateState.explosionSound) && attackerBody)
            {
                Util.PlaySound(DetonateState.explosionSound, attackerBody.gameObject);
            }
            else if (!string.IsNullOrEmpty(FireMegaNova.novaSoundString) && attackerBody)
            {
                Util.PlaySound(FireMegaNova.novaSoundString, attackerBody.gameObject);
            }

            // No attacker means no blast: BlastAttack needs the attacker's object and damage stat.
            if (!attackerBody)
            {
                return;
            }

            // Linear falloff means damage drops with distance from the centre; the force pushes
            // both outward and upward.
            new BlastAttack
            {
                attacker = attackerBody.gameObject,
                inflictor = attackerBody.gameObject,
                teamIndex = attackerBody.teamComponent
                    ? attackerBody.teamComponent.teamIndex
                    : TeamIndex.Player,
                position = origin,
                radius = blastRadius,
                falloffModel = BlastAttack.FalloffModel.Linear,
                baseDamage = attackerBody.damage * damageCoefficient,
                baseForce = blastForce,
                bonusForce = Vector3.up * blastForce,
                crit = crit,
                procCoefficient = 0f,
                damageColorIndex = DamageColorIndex.Item,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        // 20 m, 3 × attacker damage explosion at the victim.
        private static void FireGasolineExplosion(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
        {
            // Damage is 3 × attacker damage in 20 m with no falloff, shown with the stripped Golem
            // laser visual at a fixed scale.
            FireGasolineStyleExplosion(damageInfo, attackerBody, victimBody, GasolineRadius, GasolineDamageCoefficient);
        }

        // 40 m, 45 × attacker damage explosion with the Behemoth effect.
        private static void FireMegaGasolineExplosion(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
        {
            // The explosion is centred on the victim's core, or on the hit position if there is no
            // victim body.
            Vector3 origin = victimBody ? victimBody.corePosition : damageInfo.position;
            GameObject effectPrefab = BehemothExplosionPrefab();
            if (effectPrefab)
            {
                EffectManager.SpawnEffect(effectPrefab, new EffectData
                {
                    origin = origin,
                    scale = BehemothExplosionEffectScale,
                    rotation = Util.QuaternionSafeLookRotation(damageInfo.force)
                }, true);
            }

            // No falloff: every enemy within 40 m takes the full 45 × attacker damage, with proc 0
            // and the incoming proc chain.
            new BlastAttack
            {
                attacker = attackerBody.gameObject,
                inflictor = attackerBody.gameObject,
                teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player,
                position = origin,
                radius = MegaExplosionRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = attackerBody.damage * MegaExplosionDamageCoefficient,
                crit = damageInfo.crit,
                procCoefficient = 0f,
                procChainMask = damageInfo.procChainMask,
                damageColorIndex = DamageColorIndex.Item,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        // Golem laser explosion visual plus a blast at the victim (server-only).
        private static void FireGasolineStyleExplosion(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody, float radius, float damageCoefficient)
        {
            // Same centring rule as the other explosions: victim core first, hit position
            // otherwise.
            Vector3 origin = victimBody ? victimBody.corePosition : damageInfo.position;
            SpawnGolemLaserExplosion(origin);

            // Proc 0 and NeverHitSelf, so the blast neither procs items nor damages the attacker.
            new BlastAttack
            {
                attacker = attackerBody.gameObject,
                inflictor = attackerBody.gameObject,
                teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player,
                position = origin,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = attackerBody.damage * damageCoefficient,
                crit = damageInfo.crit,
                procCoefficient = 0f,
                procChainMask = damageInfo.procChainMask,
                damageColorIndex = DamageColorIndex.Item,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        // Explosion with the Behemoth effect or an override effect, damage scaled from the hit.
        private static void FireBehemothStyleExplosion(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody, float radius, float damageCoefficient, float behemothStacks, GameObject overrideEffectPrefab = null, float overrideEffectScale = 0f)
        {
            // The override prefab replaces the behemoth effect when one is given.
            Vector3 origin = victimBody ? victimBody.corePosition : damageInfo.position;
            GameObject effectPrefab = overrideEffectPrefab ? overrideEffectPrefab : BehemothExplosionPrefab();
            if (effectPrefab)
            {
                // A positive override scale uses the forced-scale path; otherwise the scale is 1.5
                // + 2.5 × stacks, for example 26.5 for 10 stacks.
                if (overrideEffectScale > 0f)
                {
                    SpawnForcedScaleExplosion(effectPrefab, origin, overrideEffectScale);
                }
                else
                {
                    // A zero force vector falls back to pointing up, so the look rotation always
                    // gets a non-zero direction.
                    EffectManager.SpawnEffect(effectPrefab, new EffectData
                    {
                        origin = origin,
                        scale = 1.5f + 2.5f * behemothStacks,
                        rotation = Util.QuaternionSafeLookRotation(
                            damageInfo.force.sqrMagnitude > 0f ? damageInfo.force : Vector3.up)
                    }, true);
                }
            }

            // A coefficient of 0 or below makes this a visual-only explosion.
            if (damageCoefficient <= 0f || !attackerBody)
            {
                return;
            }

            // Damage scales the triggering hit rather than the attacker stat; for example, a
            // 40-damage hit at coefficient 1 deals 40 to everything in range.
            new BlastAttack
            {
                attacker = attackerBody.gameObject,
                inflictor = attackerBody.gameObject,
                teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player,
                position = origin,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damageInfo.damage * damageCoefficient,
                crit = damageInfo.crit,
                procCoefficient = 0f,
                procChainMask = damageInfo.procChainMask,
                damageColorIndex = DamageColorIndex.Item,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        // Ignite burst: Will-o'-the-Wisp explosion visual and 3 burns on every enemy within 20 m.
        private static void FireIgniteNova(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
        {
            Vector3 origin = victimBody ? victimBody.corePosition : damageInfo.position;
            // Fixed scale for the wisp burst visual; it applies only if the prefab has an
            // EffectComponent.
            const float WillowEffectScale = 19.2f;
            GameObject willowPrefab = WilloWispExplosionPrefab();
            if (willowPrefab)
            {
                SpawnHitEffect(willowPrefab, origin, WillowEffectScale);
            }

            // A zero-damage BlastAttack is used only to collect the enemies within 20 m; the burns
            // below deliver the damage.
            BlastAttack.Result result = new BlastAttack
            {
                attacker = attackerBody.gameObject,
                inflictor = attackerBody.gameObject,
                teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player,
                position = origin,
                radius = 20f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 0f,
                crit = false,
                procCoefficient = 0f,
                damageColorIndex = DamageColorIndex.Item,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();

            // The burns are skipped when the blast result has no hit points list.
            if (result.hitPoints == null)
            {
                return;
            }

            foreach (BlastAttack.HitPoint hitPoint in result.hitPoints)
            {
                if (!hitPoint.hurtBox || !hitPoint.hurtBox.healthComponent)
                {
                    continue;
                }
                GameObject hitVictim = hitPoint.hurtBox.healthComponent.gameObject;
                for (int d = 0; d < 3; d++)
                {
                    // Three burns with count 1 each, so every enemy hit takes 3 × 1.5 × attacker
                    // damage in burns, and the attacker's burn upgrades can change the type.
                    InflictGasolineBurn(damageInfo, hitVictim, attackerBody, 1);
                }
            }
        }

        // Shatterspleen-style bleed burst around the attacker — server-only BlastAttack + bleed per victim.
        internal static void FireBleedNova(CharacterBody attackerBody, CharacterMaster attackerMaster, float chanceFraction)
        {
            if (!attackerBody)
            {
                return;
            }

            // Unlike the other novas, this one is centred on the attacker, not the victim.
            Vector3 origin = attackerBody.corePosition;
            GameObject explosionPrefab = ShatterspleenExplosionPrefab();
            if (explosionPrefab)
            {
                EffectManager.SpawnEffect(explosionPrefab, new EffectData
                {
                    origin = origin,
                    scale = 13f
                }, true);
            }

            // A zero-damage BlastAttack in 13 m is used only to find victims; the visual above
            // uses the same 13.
            BlastAttack.Result result = new BlastAttack
            {
                attacker = attackerBody.gameObject,
                inflictor = attackerBody.gameObject,
                teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player,
                position = origin,
                radius = 13f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 0f,
                crit = false,
                procCoefficient = 0f,
                damageColorIndex = DamageColorIndex.Item,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();

            if (result.hitPoints == null)
            {
                return;
            }

            // One roll for the whole explosion, not one per hit point.
            bool procBleed = RelicKillPulse.RollOnHit(chanceFraction * 100f, attackerMaster);
            if (!procBleed)
            {
                return;
            }

            foreach (BlastAttack.HitPoint hitPoint in result.hitPoints)
            {
                if (!hitPoint.hurtBox || !hitPoint.hurtBox.healthComponent)
                {
                    continue;
                }
                GameObject victim = hitPoint.hurtBox.healthComponent.gameObject;

                // Two separate 3 s bleed stacks per hit point, each at damage multiplier 1.
                DotController.InflictDot(
                    victim,
                    attackerBody.gameObject,
                    hitPoint.hurtBox,
                    DotController.DotIndex.Bleed,
                    3f,
                    1f);
                DotController.InflictDot(
                    victim,
                    attackerBody.gameObject,
                    hitPoint.hurtBox,
                    DotController.DotIndex.Bleed,
                    3f,
                    1f);
            }
        }

        // Spawns an acid ground zone at the hit.
        private static void SpawnAcidZone(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
        {
            // Hit position first, victim-body position as the fallback when the hit carries none.
            Vector3 origin = damageInfo.position;
            // A position within 0.1 m of the world origin counts as no position, so the zone moves
            // to the victim's core.
            if (origin.sqrMagnitude < 0.01f && victimBody)
            {
                origin = victimBody.corePosition;
            }

            GameObject zoneObject = new GameObject("RelicAcidZone");
            zoneObject.transform.position = origin;
            // Begin on the zone component receives the attacker and the crit flag; the zone's own
            // behaviour lives in RelicAcidZone.
            RelicAcidZone zone = zoneObject.AddComponent<RelicAcidZone>();
            zone.Begin(attackerBody, damageInfo.crit);
            // Parenting the sphere to the zone object makes it follow the zone and removes it when
            // the zone object is destroyed.
            AttachBeetleWardVisual(zoneObject.transform, origin);
            // Spit burst at the hit site.
            SpawnAcidShotImpactExplosion(origin);
        }

        // Beetle spit explosion at the hit position, scaled 3×.
        private static void SpawnAcidShotImpactExplosion(Vector3 origin)
        {
            GameObject explosionPrefab = BeetleSpitExplosionPrefab();
            if (!explosionPrefab)
            {
                return;
            }

            // Clone inactive, switch particle systems to hierarchy scaling, then scale the clone 3×.
            GameObject explosion = UnityEngine.Object.Instantiate(explosionPrefab);
            if (!explosion)
            {
                return;
            }
            // Deactivating before changes means the particle systems only start once the new
            // scaling mode and scale are in place.
            explosion.SetActive(false);
            explosion.transform.SetPositionAndRotation(origin, Quaternion.identity);
            ParticleSystem[] systems = explosion.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = 0; i < systems.Length; i++)
            {
                ParticleSystem.MainModule main = systems[i].main;
                // With Hierarchy scaling, particle systems follow the transform scale; without it,
                // the 3× localScale would not enlarge the particles.
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
            explosion.transform.localScale *= 3f;
            explosion.SetActive(true);
        }

        // Visual-only beetle sphere parented to the acid zone.
        private static void AttachBeetleWardVisual(Transform parent, Vector3 origin)
        {
            Material sphereMat = BeetleSphereMaterial();
            Material juiceMat = BeetleJuiceMaterial();
            // With neither material loaded, no sphere is made; the zone itself still works.
            if (!sphereMat && !juiceMat)
            {
                return;
            }
            // 10 m diameter, which equals a 5 m radius.
            float wardDiameter = 10f;
            Material outerMat = sphereMat ? sphereMat : juiceMat;
            SpawnJuiceSphere(parent, origin, wardDiameter, outerMat, "RelicBeetleJuiceSphere");
        }

        // Collider-less sphere primitive with the given material and diameter.
        private static void SpawnJuiceSphere(Transform parent, Vector3 origin, float diameter, Material material, string name)
        {
            // A Unity primitive sphere is 1 unit across, so the localScale below equals the
            // diameter in metres.
            GameObject sphereObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphereObject.name = name;
            // worldPositionStays false, then the world position is set explicitly, so the sphere
            // sits at origin whatever the parent transform is.
            sphereObject.transform.SetParent(parent, false);
            sphereObject.transform.position = origin;
            sphereObject.transform.rotation = Quaternion.identity;
            sphereObject.transform.localScale = Vector3.one * diameter;
            // The primitive's collider is removed so the visual cannot block movement or shots.
            Collider sphereCollider = sphereObject.GetComponent<Collider>();
            if (sphereCollider)
            {
                UnityEngine.Object.Destroy(sphereCollider);
            }
            MeshRenderer sphereRenderer = sphereObject.GetComponent<MeshRenderer>();
            if (!sphereRenderer)
            {
                return;
            }
            sphereRenderer.enabled = true;
            sphereRenderer.sharedMaterial = material;
            // Shadows are turned off for this translucent visual.
            sphereRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        /// <summary>
        /// Cached after the first synchronous load; a failed load is retried on every later call
        /// while the field stays null.
        /// </summary>
        private static Material BeetleSphereMaterial()
        {
            if (!beetleSphereMaterial)
            {
                beetleSphereMaterial = Addressables.LoadAssetAsync<Material>(
                    "RoR2/Base/BeetleGroup/BeetleWard/matBeetleQueenSphere.mat").WaitForCompletion();
            }
            return beetleSphereMaterial;
        }

        private static Material BeetleJuiceMaterial()
        {
            if (!beetleJuiceMaterial)
            {
                beetleJuiceMaterial = Addressables.LoadAssetAsync<Material>(
                    "RoR2/Base/BeetleGroup/BeetleWard/matBeetleJuice.mat").WaitForCompletion();
            }
            return beetleJuiceMaterial;
        }

        private static GameObject BeetleSpitExplosionPrefab()
        {
            if (!beetleSpitExplosionPrefab)
            {
                beetleSpitExplosionPrefab = Addressables.LoadAssetAsync<GameObject>(
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_BeetleQueen.BeetleSpitExplosion_prefab).WaitForCompletion();
            }
            // Falls back to a second address string if the generated path constant did not load.
            if (!beetleSpitExplosionPrefab)
            {
                beetleSpitExplosionPrefab = Addressables.LoadAssetAsync<GameObject>(
                    "RoR2/Base/BeetleQueen/BeetleSpitExplosion.prefab").WaitForCompletion();
            }
            return beetleSpitExplosionPrefab;
        }

        private static GameObject ShatterspleenExplosionPrefab()
        {
            if (!shatterspleenExplosionPrefab)
            {
                shatterspleenExplosionPrefab = Addressables.LoadAssetAsync<GameObject>(
                    "RoR2/Base/BleedOnHitAndExplode/BleedOnHitAndExplode_Explosion.prefab").WaitForCompletion();
            }
            return shatterspleenExplosionPrefab;
        }

        // ---- Ice blast ------------------------------------------------------------------------

        // Ice blast centered on the hit target: damage plus a 3 s slow on everything hit.
        private static void FireRunaldIceBlast(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
        {
            // Centred on the victim's core if it has a body, otherwise on the hit position.
            Vector3 origin = victimBody ? victimBody.corePosition : damageInfo.position;
            GameObject ringPrefab = IceRingExplosionPrefab();
            if (ringPrefab)
            {
                const float IceOrbEffectScale = 8f;
                SpawnHitEffect(ringPrefab, origin, IceOrbEffectScale);
            }

            // Damage is 2.5 × the hit's damage, for example 100 for a 40-damage hit. Default
            // filtering is used here, not NeverHitSelf.
            BlastAttack.Result icyResult = new BlastAttack
            {
                attacker = attackerBody.gameObject,
                inflictor = attackerBody.gameObject,
                teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player,
                position = origin,
                radius = IceBandRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damageInfo.damage * IceBandDamageCoefficient,
                crit = damageInfo.crit,
                procCoefficient = 0f,
                damageColorIndex = DamageColorIndex.Item,
                attackerFiltering = AttackerFiltering.Default
            }.Fire();

            if (icyResult.hitPoints == null)
            {
                return;
            }

            foreach (BlastAttack.HitPoint hitPoint in icyResult.hitPoints)
            {
                if (hitPoint.hurtBox && hitPoint.hurtBox.healthComponent && hitPoint.hurtBox.healthComponent.body)
                {
                    // Each body with a health component gets Slow80 for 3 s, whether or not it was
                    // already slowed.
                    CharacterBody hitBody = hitPoint.hurtBox.healthComponent.body;
                    bool wasSlowed = RelicSkillHooks.BodyIsSlowed(hitBody);
                    hitBody.AddTimedBuff(RoR2Content.Buffs.Slow80, IceBandSlowDuration);
                    // Gold relic: each newly slowed enemy may trigger it.
                    if (!wasSlowed)
                    {
                        // Only bodies that were not slowed before call the gold trigger, so three
                        // fresh enemies make three calls and an already slowed one makes none.
                        RelicSkillHooks.TryGoldOnSlow(attackerBody, attackerBody.corePosition);
                    }
                }
            }
        }

        // Meteor strike at the vanilla meteor impact location for this hit.
        private static void FireRunicMeteor(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
        {
            // The game's own meteor helper picks the landing spot for this hit and victim.
            Vector3 impactPosition = MeteorAttackOnHighDamageUtil.GetMeteorImpactLocation(damageInfo, victimBody);
            GameObject strikeObject = new GameObject("RelicRunicMeteor");
            RelicRunicMeteorStrike strike = strikeObject.AddComponent<RelicRunicMeteorStrike>();
            // The strike object handles the timing and damage; nothing else is done here.
            strike.Begin(attackerBody, impactPosition, damageInfo.crit);
        }

        // Spawns an effect at the given scale: through EffectManager for EffectComponent prefabs,
        // otherwise as a clone scaled directly.
        private static void SpawnForcedScaleExplosion(GameObject prefab, Vector3 origin, float radiusMeters)
        {
            if (!prefab)
            {
                return;
            }

            EffectData effectData = new EffectData
            {
                origin = origin,
                scale = radiusMeters
            };
            // EffectComponent prefabs take the scale through EffectData and are networked by
            // EffectManager; for others, the local clone's transform scale is set directly to the
            // given value.
            if (prefab.GetComponent<EffectComponent>())
            {
                EffectManager.SpawnEffect(prefab, effectData, true);
                return;
            }

            GameObject clone = UnityEngine.Object.Instantiate(prefab, origin, Quaternion.identity);
            clone.transform.localScale = Vector3.one * radiusMeters;
        }

        // Golem laser explosion visual (outer layers only), scaled 5×.
        private static void SpawnGolemLaserExplosion(Vector3 origin)
        {
            // Uses the stripped, inactive template made once by GolemLaserOuterExplosionPrefab.
            GameObject outerPrefab = GolemLaserOuterExplosionPrefab();
            if (!outerPrefab)
            {
                return;
            }

            // Clone inactive, switch particle systems to hierarchy scaling, then scale the clone.
            GameObject explosion = UnityEngine.Object.Instantiate(outerPrefab);
            if (!explosion)
            {
                return;
            }
            explosion.SetActive(false);
            explosion.transform.SetPositionAndRotation(origin, Quaternion.identity);
            ParticleSystem[] systems = explosion.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = 0; i < systems.Length; i++)
            {
                ParticleSystem.MainModule main = systems[i].main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
            // Uniform 5× enlargement of whatever scale the template has.
            explosion.transform.localScale *= RelicOnHitHooks.GolemLaserExplosionVisualMultiplier;
            explosion.SetActive(true);
        }

        private static GameObject GolemLaserOuterExplosionPrefab()
        {
            // Built once and cached; later calls return the same template.
            if (golemLaserOuterExplosionPrefab)
            {
                return golemLaserOuterExplosionPrefab;
            }
            GameObject golemPrefab = GolemLaserImpactPrefab();
            if (!golemPrefab)
            {
                return null;
            }
            // A copy is kept so the shared game prefab is never changed; only this copy is
            // stripped.
            golemLaserOuterExplosionPrefab = UnityEngine.Object.Instantiate(golemPrefab);
            golemLaserOuterExplosionPrefab.name = "RelicGolemLaserExplosionOuter";
            // The template stays inactive so its effects never play; spawns instantiate it and
            // activate their copies.
            golemLaserOuterExplosionPrefab.SetActive(false);
            // DontDestroyOnLoad keeps the template across scene changes, so the cached reference
            // stays valid.
            UnityEngine.Object.DontDestroyOnLoad(golemLaserOuterExplosionPrefab);
            StripInnerGolemExplosionVisuals(golemLaserOuterExplosionPrefab);
            return golemLaserOuterExplosionPrefab;
        }

        // Disables lights and keeps only the outer particle layers; if none would remain, keeps all.
        private static void StripInnerGolemExplosionVisuals(GameObject root)
        {
            foreach (Light lightComponent in root.GetComponentsInChildren<Light>(true))
            {
                lightComponent.enabled = false;
            }

            ParticleSystem[] systems = root.GetComponentsInChildren<ParticleSystem>(true);
            int kept = 0;
            for (int i = 0; i < systems.Length; i++)
            {
                ParticleSystem system = systems[i];
                // A particle system on the root object is always kept and counts toward kept.
                if (system.transform == root.transform)
                {
                    kept++;
                    continue;
                }
                if (ShouldKeepGolemExplosionLayer(system))
                {
                    kept++;
                    continue;
                }
                system.gameObject.SetActive(false);
            }

            // kept is 0 only when no system was on the root and none passed the name or shape
            // test; everything is then re-enabled, so the effect is never left empty.
            if (kept == 0)
            {
                for (int i = 0; i < systems.Length; i++)
                {
                    systems[i].gameObject.SetActive(true);
                }
            }
        }

        private static bool ShouldKeepGolemExplosionLayer(ParticleSystem system)
        {
            // The renderer's material name is added so a layer can match on its material even when
            // the object name is generic.
            string name = system.gameObject.name;
            ParticleSystemRenderer renderer = system.GetComponent<ParticleSystemRenderer>();
            if (renderer && renderer.sharedMaterial)
            {
                name += " " + renderer.sharedMaterial.name;
            }

            // Keep words are checked first, so a layer named "SparkRing" stays because "ring"
            // matches before "spark".
            if (NameContainsAny(name, "shockwave", "shock", "ring", "dust", "debris", "rock", "radial", "wave", "smoke"))
            {
                return true;
            }
            // This is the inner-burst group: such layers are hidden unless a keep word matched
            // above.
            if (NameContainsAny(name, "flame", "zap", "flash", "spark", "point", "core", "glow", "flare", "fire", "hitspark", "light"))
            {
                return false;
            }

            // Layers that match no word are judged by emitter shape; flat shapes such as Donut,
            // Circle and Rectangle count as outer layers.
            ParticleSystemShapeType shape = system.shape.shapeType;
            return shape == ParticleSystemShapeType.Donut
                || shape == ParticleSystemShapeType.Circle
                || shape == ParticleSystemShapeType.Rectangle;
        }

        private static bool NameContainsAny(string name, params string[] tokens)
        {
            for (int i = 0; i < tokens.Length; i++)
            {
                // Case-insensitive substring match: returns true on the first token found, false
                // when none match or the list is empty.
                if (name.IndexOf(tokens[i], StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static void SpawnHitEffect(GameObject prefab, Vector3 origin, float scale)
        {
            if (!prefab)
            {
                return;
            }
            // EffectComponent-based prefabs go through EffectManager; others are instantiated directly.
            if (prefab.GetComponent<EffectComponent>())
            {
                EffectManager.SpawnEffect(prefab, new EffectData
                {
                    origin = origin,
                    scale = scale
                }, true);
                return;
            }
            // The direct-instantiate path ignores the scale argument, so the prefab appears at its
            // authored size.
            UnityEngine.Object.Instantiate(prefab, origin, Quaternion.identity);
        }

        private static GameObject IceRingExplosionPrefab()
        {
            if (!iceRingExplosionPrefab)
            {
                iceRingExplosionPrefab = Addressables.LoadAssetAsync<GameObject>(
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_ElementalRings.IceRingExplosion_prefab).WaitForCompletion();
            }
            return iceRingExplosionPrefab;
        }

        private static GameObject BehemothExplosionPrefab()
        {
            if (!behemothExplosionPrefab)
            {
                // Addressables first; the legacy resource path below is the fallback if that load
                // returns null.
                behemothExplosionPrefab = Addressables.LoadAssetAsync<GameObject>(
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_VFX.OmniExplosionVFXQuick_prefab).WaitForCompletion();
            }
            if (!behemothExplosionPrefab)
            {
                behemothExplosionPrefab = LegacyResourcesAPI.Load<GameObject>(
                    "Prefabs/Effects/OmniEffect/OmniExplosionVFXQuick");
            }
            return behemothExplosionPrefab;
        }

        private static float ScrapLauncherVisualRadius()
        {
            // Loading the prefab also caches the radius.
            ToolbotScrapLauncherImpactPrefab();
            // Falls back to 7 m when the loader found no positive radius.
            return scrapLauncherVisualRadius > 0f ? scrapLauncherVisualRadius : ScrapLauncherExplosionRadius;
        }

        private static GameObject GolemLaserImpactPrefab()
        {
            if (!golemLaserImpactPrefab)
            {
                // Prefers the prefab already referenced by the game's Golem laser state, and loads
                // it only when that is unset.
                golemLaserImpactPrefab = EntityStates.GolemMonster.FireLaser.hitEffectPrefab;
                if (!golemLaserImpactPrefab)
                {
                    golemLaserImpactPrefab = Addressables.LoadAssetAsync<GameObject>(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Golem.ExplosionGolem_prefab).WaitForCompletion();
                }
            }
            return golemLaserImpactPrefab;
        }

        private static GameObject ToolbotScrapLauncherImpactPrefab()
        {
            // All lookup below runs only while the prefab is uncached; the radius is cached as a
            // side effect of the first lookup.
            if (!toolbotScrapLauncherImpactPrefab)
            {
                GameObject projectilePrefab = Addressables.LoadAssetAsync<GameObject>(
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Toolbot.ToolbotGrenadeLauncherProjectile_prefab).WaitForCompletion();
                if (projectilePrefab)
                {
                    // Searches for ProjectileExplosion on the root first, then in the children
                    // including inactive ones, to read the blast radius and explosion effect.
                    ProjectileExplosion explode = projectilePrefab.GetComponent<ProjectileExplosion>();
                    if (!explode)
                    {
                        explode = projectilePrefab.GetComponentInChildren<ProjectileExplosion>(true);
                    }
                    if (explode)
                    {
                        if (explode.blastRadius > 0f)
                        {
                            scrapLauncherVisualRadius = explode.blastRadius;
                        }
                        if (explode.explosionEffect)
                        {
                            toolbotScrapLauncherImpactPrefab = explode.explosionEffect;
                        }
                    }
                    if (!toolbotScrapLauncherImpactPrefab)
                    {
                        // Used only if ProjectileExplosion gave no effect; the impact component's
                        // impactEffect is the second choice.
                        ProjectileImpactExplosion impact = projectilePrefab.GetComponent<ProjectileImpactExplosion>();
                        if (!impact)
                        {
                            impact = projectilePrefab.GetComponentInChildren<ProjectileImpactExplosion>(true);
                        }
                        if (impact && impact.impactEffect)
                        {
                            toolbotScrapLauncherImpactPrefab = impact.impactEffect;
                        }
                    }
                }
                if (!toolbotScrapLauncherImpactPrefab)
                {
                    // If no effect was found on the projectile, a generic Toolbot explosion VFX is
                    // loaded as the last choice.
                    toolbotScrapLauncherImpactPrefab = Addressables.LoadAssetAsync<GameObject>(
                        RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Toolbot.OmniExplosionVFXToolbotQuick_prefab).WaitForCompletion();
                }
                // Ensures the radius is positive after the first lookup, even if no explosion
                // component reported one.
                if (scrapLauncherVisualRadius <= 0f)
                {
                    scrapLauncherVisualRadius = ScrapLauncherExplosionRadius;
                }
            }
            return toolbotScrapLauncherImpactPrefab;
        }

        private static GameObject WilloWispExplosionPrefab()
        {
            if (!willoWispExplosionPrefab)
            {
                willoWispExplosionPrefab = Addressables.LoadAssetAsync<GameObject>(
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_ExplodeOnDeath.WilloWispExplosion_prefab).WaitForCompletion();
            }
            // The game's shared explode-on-death prefab is the fallback when the address load
            // fails.
            if (!willoWispExplosionPrefab && GlobalEventManager.CommonAssets.explodeOnDeathPrefab)
            {
                willoWispExplosionPrefab = GlobalEventManager.CommonAssets.explodeOnDeathPrefab;
            }
            return willoWispExplosionPrefab;
        }

        /// <summary>
        /// Internal so other relic code can reuse the cached meteor impact visual.
        /// </summary>
        internal static GameObject RunicMeteorImpactPrefab()
        {
            if (!runicMeteorImpactPrefab)
            {
                runicMeteorImpactPrefab = Addressables.LoadAssetAsync<GameObject>(
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC2_Items_MeteorAttackOnHighDamage.RunicMeteorStrikeImpact_prefab).WaitForCompletion();
            }
            return runicMeteorImpactPrefab;
        }

        internal static GameObject RunicMeteorPredictPrefab()
        {
            if (!runicMeteorPredictPrefab)
            {
                runicMeteorPredictPrefab = Addressables.LoadAssetAsync<GameObject>(
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC2_Items_MeteorAttackOnHighDamage.RunicMeteorStrikePredictionEffect_prefab).WaitForCompletion();
            }
            return runicMeteorPredictPrefab;
        }

        // Burn DoT of (1 + count) × 0.75 × attacker damage, upgraded by the attacker's burn items.
        private static void InflictGasolineBurn(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, int count)
        {
            // Total burn damage is (1 + count) × 0.75 × attacker damage; for example, count 1 and
            // damage 12 give 18.
            InflictDotInfo dot = new InflictDotInfo
            {
                attackerObject = damageInfo.attacker,
                victimObject = victim,
                totalDamage = (1 + count) * 0.75f * attackerBody.damage,
                damageMultiplier = 1f,
                dotIndex = DotController.DotIndex.Burn,
                hitHurtBox = damageInfo.inflictedHurtbox
            };
            if (attackerBody.inventory)
            {
                // The attacker's burn-upgrade items may modify the DoT info in place before it is
                // inflicted.
                StrengthenBurnUtils.CheckDotForUpgrade(attackerBody.inventory, ref dot);
            }
            DotController.InflictDot(ref dot);
        }

        // ---- Relic state components -----------------------------------------------------------

        // Holds the Nano-Bug debuff on its body while the relic window is open; destroys itself
        // once the window has elapsed.
        private sealed class RelicNanoBugHold : MonoBehaviour
        {
            /// <summary>
            /// Absolute Time.time when the window closes; InflictNanoBug pushes it forward on each
            /// hit.
            /// </summary>
            internal float ExpireTime;

            internal bool IsActive => Time.time < ExpireTime;

            private void FixedUpdate()
            {
                // Only the component is destroyed, not the body; after that, the hooks stop
                // holding and the chain can end normally.
                if (!IsActive)
                {
                    UnityEngine.Object.Destroy(this);
                    return;
                }

                // Re-apply the buff when it lapses while the window is open.
                CharacterBody body = GetComponent<CharacterBody>();
                if (!body || !DLC3Content.Buffs.NanoBug)
                {
                    return;
                }
                if (!body.HasBuff(DLC3Content.Buffs.NanoBug))
                {
                    // Reapplies the buff only for the rest of the window, with a 0.1 s minimum,
                    // matching the controller hook.
                    body.AddTimedBuff(DLC3Content.Buffs.NanoBug, Mathf.Max(0.1f, ExpireTime - Time.time));
                }
                NanoBugDebuffController controller = NanoBugDebuffController.GetController(body);
                // If the chain's controller is gone while the window is still open, the chain is
                // restarted here.
                if (!controller)
                {
                    // Restart the chain without letting Finish run.
                    applyingRelicNanoBug = true;
                    try
                    {
                        NanoBugDebuffController.OnDebuffInflicted(body);
                    }
                    finally
                    {
                        applyingRelicNanoBug = false;
                    }
                    // GetController may still return null; SuppressGroundExpire accepts a null
                    // controller and returns.
                    controller = NanoBugDebuffController.GetController(body);
                }
                RelicOnHitHooks.SuppressGroundExpire(controller);
            }
        }

        // Meteor strike: prediction effect after 0.6 s, impact and blast after 1 s.
        private sealed class RelicRunicMeteorStrike : MonoBehaviour
        {
            /// <summary>
            /// Attacker, landing point and crit are set once by Begin; age counts fixed-step time
            /// since the object started.
            /// </summary>
            private CharacterBody attackerBody;
            private Vector3 impact;
            private bool crit;
            private float age;
            private bool spawnedPredict;
            private bool detonated;

            internal void Begin(CharacterBody attacker, Vector3 impactPosition, bool isCrit)
            {
                attackerBody = attacker;
                impact = impactPosition;
                crit = isCrit;
                transform.position = impactPosition;
            }

            private void FixedUpdate()
            {
                // Timing uses the fixed timestep, so it follows simulation time.
                age += Time.fixedDeltaTime;
                // The prediction marker appears once, 0.6 s in, at scale 10.
                if (!spawnedPredict && age >= 0.6f)
                {
                    spawnedPredict = true;
                    SpawnHitEffect(RunicMeteorPredictPrefab(), impact, 10f);
                }

                float settle = 1f;

                // detonated makes the blast run once. The blast waits until 1 s and needs a living
                // attacker, because its damage comes from the attacker.
                if (detonated || age < settle || !attackerBody)
                {
                    return;
                }

                detonated = true;
                SpawnHitEffect(RunicMeteorImpactPrefab(), impact, 10f);
                // 20 × attacker damage in 10 m with no falloff, 5000 base force, proc 0 and
                // Default filtering.
                new BlastAttack
                {
                    attacker = attackerBody.gameObject,
                    inflictor = attackerBody.gameObject,
                    teamIndex = attackerBody.teamComponent
                        ? attackerBody.teamComponent.teamIndex
                        : TeamIndex.Player,
                    position = impact,
                    radius = 10f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseDamage = attackerBody.damage * RunicMeteorDamageCoefficient,
                    baseForce = 5000f,
                    crit = crit,
                    procCoefficient = 0f,
                    damageColorIndex = DamageColorIndex.Item,
                    attackerFiltering = AttackerFiltering.Default
                }.Fire();

                // The strike object is destroyed right after the blast.
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        // Charge visuals and sound that follow the attacker, then the nova detonation.
        private sealed class RelicGenesisNovaCharge : MonoBehaviour
        {
            private CharacterBody body;
            private bool crit;
            private float explodeAt;
            private GameObject chargeVfx;
            private GameObject areaVfx;
            private bool fired;

            internal void Begin(CharacterBody attackerBody, bool isCrit)
            {
                body = attackerBody;
                crit = isCrit;
                // Charge time fallback: ChargeState.baseDuration, then
                // ChargeMegaNova.baseDuration, then 2 s, whenever a value is under 0.1 s.
                float duration = ChargeState.baseDuration;
                if (duration < 0.1f)
                {
                    duration = ChargeMegaNova.baseDuration;
                }
                if (duration < 0.1f)
                {
                    duration = 2f;
                }
                // Stored on the fixedTime clock, the same clock FixedUpdate compares against.
                explodeAt = Time.fixedTime + duration;
                Vector3 center = attackerBody.corePosition;
                transform.position = center;

                GameObject chargePrefab = ChargeMegaNova.chargingEffectPrefab;
                if (chargePrefab)
                {
                    chargeVfx = UnityEngine.Object.Instantiate(chargePrefab, center, Quaternion.identity);
                    // Stretches the charging particles to the chosen duration so they end when the
                    // nova fires.
                    ScaleParticleSystemDuration durationScaler = chargeVfx.GetComponent<ScaleParticleSystemDuration>();
                    if (durationScaler)
                    {
                        durationScaler.newDuration = duration;
                    }
                }
                GameObject areaPrefab = ChargeMegaNova.areaIndicatorPrefab;
                if (areaPrefab)
                {
                    areaVfx = UnityEngine.Object.Instantiate(areaPrefab, center, Quaternion.identity);
                    // Uses the same radius fallback chain as DetonateGenesisNova, so the ring
                    // matches the blast size.
                    float ringRadius = DetonateState.blastRadius > 0f ? DetonateState.blastRadius
                        : ChargeMegaNova.novaRadius > 0f ? ChargeMegaNova.novaRadius
                        : 100f;
                    areaVfx.transform.localScale = Vector3.one * ringRadius;
                }
                string windupSound = ChargeState.chargeSound;
                // The charge sound falls back to ChargeMegaNova's sound when ChargeState's is
                // empty.
                if (string.IsNullOrEmpty(windupSound))
                {
                    windupSound = ChargeMegaNova.chargingSoundString;
                }
                if (!string.IsNullOrEmpty(windupSound))
                {
                    Util.PlaySound(windupSound, attackerBody.gameObject);
                }
            }

            private void FixedUpdate()
            {
                // If the attacker is gone, the last position is kept, and the nova still goes off
                // there.
                Vector3 origin = body ? body.corePosition : transform.position;
                transform.position = origin;
                if (chargeVfx)
                {
                    chargeVfx.transform.position = origin;
                }
                if (areaVfx)
                {
                    areaVfx.transform.position = origin;
                }
                // fired makes the detonation run once, on the first fixed step at or after
                // explodeAt.
                if (fired || Time.fixedTime < explodeAt)
                {
                    return;
                }
                fired = true;
                RelicOnHitHooks.DetonateGenesisNova(body, origin, crit);
                // The visuals are cleared before Destroy; OnDestroy calls Cleanup again, which
                // does nothing the second time because the fields were nulled.
                Cleanup();
                UnityEngine.Object.Destroy(gameObject);
            }

            private void OnDestroy()
            {
                // Also covers destruction by other means, such as a scene change, so the separate
                // VFX objects are not left behind.
                Cleanup();
            }

            private void Cleanup()
            {
                if (chargeVfx)
                {
                    UnityEngine.Object.Destroy(chargeVfx);
                    chargeVfx = null;
                }
                if (areaVfx)
                {
                    UnityEngine.Object.Destroy(areaVfx);
                    areaVfx = null;
                }
            }
        }
    }
}
