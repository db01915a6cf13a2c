/*
 * Hooks the game's on-hit event and turns the relic effects an attacker owns into extra procs:
 * missiles, lightning, explosions, damage over time, buffs, freezes and stuns.
 * GlobalEventManager_OnHitEnemy runs the original handler first. Then, on the server, it walks
 * each owned relic's effects and picks a Fire, Try or Apply helper by effect kind. Many of those
 * helpers check a RelicProcChain bit on the incoming hit and mark the same bit on what they spawn,
 * so one relic's proc cannot set off the same family again. Delayed effects (the Genesis nova
 * charge, the runic meteor, the nano bug hold) are small MonoBehaviours ticked in FixedUpdate.
 * Effect prefabs and materials are loaded on first use and cached in static fields, and Register
 * must run to attach the three hooks that Unregister later removes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HG;
using RoR2;
using RoR2.Orbs;
using RoR2FirstMod.RelicRuntime;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics;

internal static class RelicOnHitHooks
{
    /// <summary>
    /// Seconds of Slow60 applied by SlowOnHit. Effect code "testcg0", or any three-character code
    /// starting with "cg", gets 6 seconds instead.
    /// </summary>
    private const float SlowDuration = 8f;

    /// <summary>
    /// Freeze length for FreezeOnHit through ApplyOnHit. Code "testrd0", or any three-character
    /// code starting with "rd", gets 4 seconds instead. The "testAl2" FreezeOnHit branch never
    /// reaches ApplyOnHit and passes its own Value instead.
    /// </summary>
    private const float FreezeDuration = 2f;

    /// <summary>
    /// Passed to SetStateOnHurt.SetStun by StunOnHit. It is applied only when the victim has a
    /// SetStateOnHurt that reports canBeStunned, so bodies without that component ignore the stun.
    /// </summary>
    private const float StunDuration = 2f;

    /// <summary>
    /// Seconds of the Weak buff from WeakOnHit. The timed buff is added on every proc, but gold is
    /// tried only when the victim was not already weakened before this proc.
    /// </summary>
    private const float WeakDuration = 6f;

    private const float GasolineStacks = 3f;

    /// <summary>
    /// Radius in metres and multiple of the attacker's damage stat for GasolineExplodeOnHit. With a
    /// damage stat of 12, the blast deals a flat 36 to every enemy within 20 m, with no falloff.
    /// </summary>
    private const float GasolineRadius = 20f;

    private const float GasolineDamageCoefficient = 3f;

    /// <summary>
    /// Used by HighDamageMegaExplosion: a 40 m blast with no falloff for 45 times the attacker's
    /// damage stat. An attacker with 20 damage deals 900 to everything in range.
    /// </summary>
    private const float MegaExplosionRadius = 40f;

    private const float MegaExplosionDamageCoefficient = 45f;

    private const float BehemothExplosionStacks = 25f;

    /// <summary>
    /// Fixed effect scale for the mega explosion visual. FireBehemothStyleExplosion does not use it
    /// and works out its own scale from a stack count.
    /// </summary>
    private const float BehemothExplosionEffectScale = 64f;

    private const float ForcedExplosionVisualScale = 3f;

    /// <summary>
    /// Factor applied to the golem laser explosion clone's localScale. The clone's particle systems
    /// are switched to hierarchy scaling first, so the factor reaches them as well.
    /// </summary>
    private const float GolemLaserExplosionVisualMultiplier = 5f;

    /// <summary>
    /// Fallback radius, used when the scrap launcher projectile prefab gives no positive
    /// blastRadius. The missile and firework explosion triples whatever radius
    /// ScrapLauncherVisualRadius returns for its effect scale, so the 7 m fallback gives 21.
    /// </summary>
    private const float ScrapLauncherExplosionRadius = 7f;

    /// <summary>
    /// Seconds for the Blight dot, the LunarRuin dot and buff, and the nano bug buff and hold
    /// window. The next two constants set the last two values.
    /// </summary>
    private const float BlightDuration = 5f;

    private const float LunarRuinDuration = 5f;

    private const float NanoBugDuration = 5f;

    /// <summary>
    /// Set only around calls to NanoBugDebuffController.OnDebuffInflicted made from this class.
    /// While it is true, the Finish hook skips the original Finish. ThreadStatic gives each thread
    /// its own copy, so a call on one thread cannot suppress Finish on another.
    /// </summary>
    [ThreadStatic]
    private static bool applyingRelicNanoBug;

    private static GameObject voidMissilePrefab;

    /// <summary>
    /// Multiple of the attacker's damage stat carried by each wisp orb, whatever the triggering
    /// hit's damage. Twenty wisps at 15 damage are 20 orbs of 45 each.
    /// </summary>
    private const float DiscipleWispDamageCoefficient = 3f;

    /// <summary>
    /// These are asset caches filled on first use. Each getter below checks its field for null
    /// first, so a failed load is tried again on the next call. Most load through Addressables and
    /// block with WaitForCompletion, which stalls the calling frame the first time only.
    /// </summary>
    private static Material beetleSphereMaterial;

    private static Material beetleJuiceMaterial;

    private static GameObject beetleSpitExplosionPrefab;

    private static GameObject chargeBeetleSpitPrefab;

    private static GameObject shatterspleenExplosionPrefab;

    private static GameObject iceRingExplosionPrefab;

    private static GameObject behemothExplosionPrefab;

    private static GameObject golemLaserImpactPrefab;

    /// <summary>
    /// An inactive clone of the golem laser impact, kept across scene loads, with its inner layers
    /// stripped. SpawnGolemLaserExplosion instantiates from this clone, never from the game's own
    /// prefab, so the game's prefab is left untouched.
    /// </summary>
    private static GameObject golemLaserOuterExplosionPrefab;

    private static GameObject toolbotScrapLauncherImpactPrefab;

    private static GameObject willoWispExplosionPrefab;

    /// <summary>
    /// Filled from the scrap launcher projectile's ProjectileExplosion.blastRadius when
    /// ToolbotScrapLauncherImpactPrefab first runs. If that radius is missing, the field is set to
    /// ScrapLauncherExplosionRadius. It stays 0 until that getter has run.
    /// </summary>
    private static float scrapLauncherVisualRadius;

    private static GameObject runicMeteorImpactPrefab;

    private static GameObject runicMeteorPredictPrefab;

    /// <summary>
    /// The ice blast deals 2.5 times the triggering hit's damage within 8 m and gives each body hit
    /// Slow80 for 3 seconds. The runic meteor below deals 20 times the attacker's damage stat.
    /// </summary>
    private const float IceBandDamageCoefficient = 2.5f;

    private const float IceBandSlowDuration = 3f;

    private const float IceBandRadius = 8f;

    private const float RunicMeteorDamageCoefficient = 20f;

    /// <summary>
    /// A marker kept on a victim for NanoBugDuration after a relic nano bug proc. While ExpireTime
    /// lies ahead, each tick it re-adds the NanoBug buff if it dropped, recreates the game's
    /// NanoBugDebuffController if none exists, and keeps that controller's ground expiry fields
    /// held. Once it expires it removes itself. The controller hooks and InflictNanoBug read it
    /// through RelicNanoBugActive.
    /// </summary>
    private sealed class RelicNanoBugHold : MonoBehaviour
    {
        /// <summary>
        /// The Time.time at which the hold lapses. InflictNanoBug moves it forward on every new
        /// proc and reuses an existing component, so repeated hits extend one hold instead of
        /// stacking several.
        /// </summary>
        internal float ExpireTime;

        internal bool IsActive => Time.time < ExpireTime;

        private void FixedUpdate()
        {
            if (!IsActive)
            {
                // Destroys only this component, leaving the body and any NanoBugDebuffController
                // in place. From then on RelicNanoBugActive is false for this body, so the Finish
                // hook lets the game's own Finish run.
                UnityEngine.Object.Destroy(this);
                return;
            }
            CharacterBody body = GetComponent<CharacterBody>();
            if (!(body == null) && !(DLC3Content.Buffs.NanoBug == null))
            {
                if (!body.HasBuff(DLC3Content.Buffs.NanoBug))
                {
                    // Re-adds the buff for just the time left on the hold, floored at 0.1 s. With
                    // ExpireTime 3.4 s away the buff lasts 3.4 s, not a fresh NanoBugDuration, so
                    // the buff and the hold end together.
                    body.AddTimedBuff(DLC3Content.Buffs.NanoBug, Mathf.Max(0.1f, ExpireTime - Time.time));
                }
                NanoBugDebuffController nanoBugDebuffController = NanoBugDebuffController.GetController(body);
                if (nanoBugDebuffController == null)
                {
                    // While the flag is set, the Finish hook skips the original Finish during this
                    // call. The finally clears the flag even if OnDebuffInflicted throws, so later
                    // Finish calls are not blocked.
                    applyingRelicNanoBug = true;
                    try
                    {
                        NanoBugDebuffController.OnDebuffInflicted(body);
                    }
                    finally
                    {
                        applyingRelicNanoBug = false;
                    }
                    nanoBugDebuffController = NanoBugDebuffController.GetController(body);
                }
                // Runs on every tick, including the tick a controller was just created, so its
                // groundExpireTime and groundTimer are reasserted for as long as the hold lasts.
                SuppressGroundExpire(nanoBugDebuffController);
            }
        }
    }

    /// <summary>
    /// A delayed meteor fixed at one world point. Begin stores the attacker, impact point, crit
    /// flag and proc mask. FixedUpdate shows the prediction effect at 0.6 s, then at 1 s plays the
    /// impact, fires a 10 m blast and destroys its own GameObject. The blast needs a live attacker
    /// body.
    /// </summary>
    private sealed class RelicRunicMeteorStrike : MonoBehaviour
    {
        private CharacterBody attackerBody;

        private Vector3 impact;

        private bool crit;

        private float age;

        private bool spawnedPredict;

        private bool detonated;

        private ProcChainMask procChainMask;

        /// <summary>
        /// Must be called right after AddComponent. Until then attackerBody is null and FixedUpdate
        /// will not detonate. The transform is moved only for the GameObject's sake; the effects
        /// and the blast use the stored impact point.
        /// </summary>
        internal void Begin(CharacterBody attacker, Vector3 impactPosition, bool isCrit, ProcChainMask mask)
        {
            attackerBody = attacker;
            impact = impactPosition;
            crit = isCrit;
            procChainMask = mask;
            base.transform.position = impactPosition;
        }

        private void FixedUpdate()
        {
            // Age adds up Time.fixedDeltaTime, so the warning and impact timings follow physics
            // ticks rather than rendered frames. spawnedPredict limits the warning to one spawn.
            age += Time.fixedDeltaTime;
            if (!spawnedPredict && age >= 0.6f)
            {
                spawnedPredict = true;
                RelicOnHitHooks.SpawnHitEffect(RelicOnHitHooks.RunicMeteorPredictPrefab(), impact, 10f);
            }
            float detonateDelay = 1f;
            if (!detonated && age >= detonateDelay && !(attackerBody == null))
            {
                detonated = true;
                RelicOnHitHooks.SpawnHitEffect(RelicOnHitHooks.RunicMeteorImpactPrefab(), impact, 10f);
                // A 10 m blast with no falloff for 20 times the attacker's current damage stat, so
                // 240 at 12 damage. It carries the Blast-marked mask from FireRunicMeteor, and
                // FireRunicMeteor returns early for hits already marked Blast, so the meteor's
                // hits cannot call down another meteor.
                new BlastAttack
                {
                    attacker = attackerBody.gameObject,
                    inflictor = attackerBody.gameObject,
                    teamIndex = (attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player),
                    position = impact,
                    radius = 10f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseDamage = attackerBody.damage * RunicMeteorDamageCoefficient,
                    baseForce = 5000f,
                    crit = crit,
                    procCoefficient = 0.2f,
                    procChainMask = procChainMask,
                    damageColorIndex = DamageColorIndex.Item,
                    attackerFiltering = AttackerFiltering.Default
                }.Fire();
                // Destroy takes effect at the end of the frame. The detonated flag stops any
                // second blast before then.
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }
    }

    /// <summary>
    /// A charging nova that follows its attacker. Begin picks a charge time, spawns the charge and
    /// area-indicator visuals and plays a sound. FixedUpdate moves itself and both visuals to the
    /// attacker's core each tick; once Time.fixedTime reaches explodeAt it calls
    /// DetonateGenesisNova once and destroys itself. OnDestroy also calls Cleanup, so the visuals
    /// are removed however the object ends.
    /// </summary>
    private sealed class RelicGenesisNovaCharge : MonoBehaviour
    {
        private CharacterBody body;

        private bool crit;

        private float explodeAt;

        private GameObject chargeVfx;

        private GameObject areaVfx;

        private bool fired;

        private ProcChainMask procChainMask;

        internal void Begin(CharacterBody attackerBody, bool isCrit, ProcChainMask mask)
        {
            body = attackerBody;
            crit = isCrit;
            procChainMask = mask;
            // Falls back from the nova item's charge time to the Vagrant mega nova's, then to 2 s.
            // Anything under 0.1 s counts as unset, so a zero or tiny value cannot make the nova
            // go off at once.
            float chargeDuration = EntityStates.VagrantNovaItem.ChargeState.baseDuration;
            if (chargeDuration < 0.1f)
            {
                chargeDuration = EntityStates.VagrantMonster.ChargeMegaNova.baseDuration;
            }
            if (chargeDuration < 0.1f)
            {
                chargeDuration = 2f;
            }
            // An absolute deadline on the fixed clock, compared with Time.fixedTime on each
            // physics tick in FixedUpdate.
            explodeAt = Time.fixedTime + chargeDuration;
            Vector3 corePosition = attackerBody.corePosition;
            base.transform.position = corePosition;
            GameObject chargingEffectPrefab = EntityStates.VagrantMonster.ChargeMegaNova.chargingEffectPrefab;
            if (chargingEffectPrefab != null)
            {
                chargeVfx = UnityEngine.Object.Instantiate(chargingEffectPrefab, corePosition, Quaternion.identity);
                ScaleParticleSystemDuration durationScaler = chargeVfx.GetComponent<ScaleParticleSystemDuration>();
                if (durationScaler != null)
                {
                    // Sets the effect's newDuration to the chosen charge time, so the charge
                    // particles last as long as the delay before detonation.
                    durationScaler.newDuration = chargeDuration;
                }
            }
            GameObject areaIndicatorPrefab = EntityStates.VagrantMonster.ChargeMegaNova.areaIndicatorPrefab;
            if (areaIndicatorPrefab != null)
            {
                areaVfx = UnityEngine.Object.Instantiate(areaIndicatorPrefab, corePosition, Quaternion.identity);
                // The same radius fallback chain as DetonateGenesisNova: the item blast radius,
                // then the mega nova radius, then 100. The indicator's scale therefore tracks the
                // blast, and the two chains must change together.
                float radius = ((EntityStates.VagrantNovaItem.DetonateState.blastRadius > 0f) ? EntityStates.VagrantNovaItem.DetonateState.blastRadius : ((EntityStates.VagrantMonster.ChargeMegaNova.novaRadius > 0f) ? EntityStates.VagrantMonster.ChargeMegaNova.novaRadius : 100f));
                areaVfx.transform.localScale = Vector3.one * radius;
            }
            string sound = EntityStates.VagrantNovaItem.ChargeState.chargeSound;
            if (string.IsNullOrEmpty(sound))
            {
                sound = EntityStates.VagrantMonster.ChargeMegaNova.chargingSoundString;
            }
            if (!string.IsNullOrEmpty(sound))
            {
                Util.PlaySound(sound, attackerBody.gameObject);
            }
        }

        private void FixedUpdate()
        {
            // If the body is gone, the charge stays where it last was. DetonateGenesisNova still
            // shows its visual there but skips the sound and the blast, because both need an
            // attacker.
            Vector3 corePosition = ((body != null) ? body.corePosition : base.transform.position);
            base.transform.position = corePosition;
            if (chargeVfx != null)
            {
                chargeVfx.transform.position = corePosition;
            }
            if (areaVfx != null)
            {
                areaVfx.transform.position = corePosition;
            }
            // !(t < explodeAt) is t >= explodeAt. The fired flag keeps detonation to one call,
            // since Destroy only takes effect at the end of the frame.
            if (!fired && !(Time.fixedTime < explodeAt))
            {
                fired = true;
                RelicOnHitHooks.DetonateGenesisNova(body, corePosition, crit, procChainMask);
                // Cleanup here and again in OnDestroy does no extra work the second time, because
                // it nulls each field after destroying it.
                Cleanup();
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }

        private void OnDestroy()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            if (chargeVfx != null)
            {
                UnityEngine.Object.Destroy(chargeVfx);
                chargeVfx = null;
            }
            if (areaVfx != null)
            {
                UnityEngine.Object.Destroy(areaVfx);
                areaVfx = null;
            }
        }
    }

    /// <summary>
    /// RelicProcChain.Warm is called before any hook is attached. Call Register once: each += adds
    /// another subscription, so registering twice would run every handler twice per hit.
    /// </summary>
    internal static void Register()
    {
        RelicProcChain.Warm();
        On.RoR2.GlobalEventManager.OnHitEnemy += GlobalEventManager_OnHitEnemy;
        On.RoR2.NanoBugDebuffController.FixedUpdate += NanoBugDebuffController_FixedUpdate;
        On.RoR2.NanoBugDebuffController.Finish += NanoBugDebuffController_Finish;
    }

    /// <summary>
    /// Removes the same three handlers Register attached. The -= must name the same methods, or the
    /// subscriptions stay.
    /// </summary>
    internal static void Unregister()
    {
        On.RoR2.GlobalEventManager.OnHitEnemy -= GlobalEventManager_OnHitEnemy;
        On.RoR2.NanoBugDebuffController.FixedUpdate -= NanoBugDebuffController_FixedUpdate;
        On.RoR2.NanoBugDebuffController.Finish -= NanoBugDebuffController_Finish;
    }

    /// <summary>
    /// Bleed and slow state are read before orig runs, because orig can apply bleed or slow itself.
    /// The extra-bleed, gold-on-slow and heal-on-slowed effects must compare against the victim's
    /// state from before this hit.
    /// </summary>
    private static void GlobalEventManager_OnHitEnemy(On.RoR2.GlobalEventManager.orig_OnHitEnemy orig, GlobalEventManager self, DamageInfo damageInfo, GameObject victim)
    {
        bool wasBleeding = VictimIsBleeding(victim);
        CharacterBody victimBodyBeforeHit = ((victim != null) ? victim.GetComponent<CharacterBody>() : null);
        bool wasSlowed = RelicSkillHooks.BodyHasSlowGoldTrigger(victimBodyBeforeHit);
        // The sure-proc flag is set before orig, so rolls made inside orig also see it. The
        // finally block always restores the earlier value, including after early returns or
        // exceptions, so it never carries over to the next hit and a nested hit keeps the outer one.
        bool previousSureProc = RelicKillPulse.SureProcThisHit;
        RelicKillPulse.SureProcThisHit = RelicKillPulse.AttackerHasSureProc((damageInfo != null && damageInfo.attacker != null) ? damageInfo.attacker.GetComponent<CharacterBody>() : null, damageInfo);
        try
        {
            orig(self, damageInfo, victim);
            // Relic procs run only on the server, and only for hits that were not rejected and
            // have both a victim and an attacker.
            if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || victim == null || damageInfo.attacker == null)
            {
                return;
            }
            CharacterBody attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
            CharacterBody victimBody = victim.GetComponent<CharacterBody>();
            if (attackerBody == null)
            {
                return;
            }
            // Sawmerang bleed runs before the proc-coefficient check, so it still applies on hits
            // whose proc coefficient is 0.
            TrySawmerangBleed(damageInfo, victim, attackerBody);
            if (damageInfo.procCoefficient <= 0f)
            {
                return;
            }
            // Minion stun also runs before the inventory check. It needs only the attacker body
            // and a positive proc coefficient.
            RelicMinionAllyHooks.TryMinionStunOnHit(damageInfo, attackerBody, victimBody);
            if (attackerBody.inventory == null)
            {
                return;
            }
            CharacterMaster attackerMaster = attackerBody.master;
            // Gold is fired only when this hit moved the victim from not slowed to slowed, judged
            // by BodyHasSlowGoldTrigger before and after orig.
            if (!wasSlowed && RelicSkillHooks.BodyHasSlowGoldTrigger(victimBody))
            {
                RelicSkillHooks.TryGoldOnSlow(attackerBody, attackerBody.corePosition);
            }
            // Each owned relic is visited with its stack count, and each effect is matched by
            // Kind, with some kinds split further by Code. Order matters: the Code-specific
            // BleedOnHit and FreezeOnHit branches must stay above the generic IsOnHit branch, or
            // those relics would fall through to the ordinary roll.
            RelicCatalog.ForEachOwned(attackerBody.inventory, delegate (RelicInfo relic, int count)
            {
                if (relic.Effects != null)
                {
                    foreach (RelicEffect effect in relic.Effects)
                    {
                        if (effect.Kind == RelicStatKind.AtgMissileOnHit)
                        {
                            // Each stack is its own missile attempt, so 3 stacks can launch up to
                            // 3 missiles. TryFireAtgMissile scales each chance by the hit's proc
                            // coefficient.
                            for (int i = 0; i < count; i++)
                            {
                                TryFireAtgMissile(damageInfo, victim, attackerBody, attackerMaster, effect.Value);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.MissileBurnOnHit)
                        {
                            // The stack count is passed on. TryMissileBurn rolls once per stack,
                            // and only for hits judged to come from missiles or fireworks.
                            TryMissileBurn(damageInfo, victim, attackerBody, attackerMaster, effect.Value, count);
                        }
                        else if (effect.Kind == RelicStatKind.MissileFireworkExplode)
                        {
                            TryMissileFireworkExplode(damageInfo, victim, attackerBody, attackerMaster, effect.Value, count);
                        }
                        else if (effect.Kind == RelicStatKind.ExtraBleedOnBleeding)
                        {
                            // Uses the bleed state from before orig, so bleed added by this same
                            // hit does not count. Each stack rolls Value*100*procCoefficient
                            // percent: a Value of 0.25 at proc coefficient 0.5 is a 12.5% chance
                            // per stack.
                            if (wasBleeding)
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    if (RelicKillPulse.RollOnHit(effect.Value * 100f * damageInfo.procCoefficient, attackerMaster))
                                    {
                                        ApplyOnHit(RelicStatKind.BleedOnHit, damageInfo, victim, attackerBody, victimBody, 1);
                                    }
                                }
                            }
                        }
                        else if (effect.Kind == RelicStatKind.UkuleleOnCrit)
                        {
                            // One ukulele attempt per stack. TryUkuleleOnCrit does its own crit
                            // check and roll each time.
                            for (int i = 0; i < count; i++)
                            {
                                TryUkuleleOnCrit(damageInfo, victim, attackerBody, attackerMaster, effect.Value);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.AirborneIceBandOnHit)
                        {
                            // IsAirborne is read once for the hit, and each stack then rolls
                            // separately for an ice blast. FireRunaldIceBlast skips hits already
                            // marked Ice, so ice blast damage cannot trigger another blast.
                            if (RelicStatHooks.IsAirborne(attackerBody))
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    if (RelicKillPulse.RollOnHit(effect.Value * 100f * damageInfo.procCoefficient, attackerMaster))
                                    {
                                        FireRunaldIceBlast(damageInfo, attackerBody, victimBody);
                                    }
                                }
                            }
                        }
                        else if (effect.Kind == RelicStatKind.AirborneRunicMeteorOnHit)
                        {
                            // Each successful stack roll spawns its own RelicRunicMeteorStrike,
                            // unless the hit is already marked Blast.
                            if (RelicStatHooks.IsAirborne(attackerBody))
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    if (RelicKillPulse.RollOnHit(effect.Value * 100f * damageInfo.procCoefficient, attackerMaster))
                                    {
                                        FireRunicMeteor(damageInfo, attackerBody, victimBody);
                                    }
                                }
                            }
                        }
                        else if (effect.Kind == RelicStatKind.GroundMissileOnHit)
                        {
                            if (RelicStatHooks.IsGrounded(attackerBody))
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    TryFireAtgMissile(damageInfo, victim, attackerBody, attackerMaster, effect.Value);
                                }
                            }
                        }
                        else if (effect.Kind == RelicStatKind.GroundAcidOnHit)
                        {
                            // The Acid mark is checked once for the hit, before the stack loop, so
                            // hits carrying that mark never spawn another zone.
                            if (RelicStatHooks.IsGrounded(attackerBody) && !RelicProcChain.Already(damageInfo, RelicProcChain.Acid))
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    if (RelicKillPulse.RollOnHit(effect.Value * 100f * damageInfo.procCoefficient, attackerMaster))
                                    {
                                        SpawnAcidZone(damageInfo, attackerBody, victimBody);
                                    }
                                }
                            }
                        }
                        else if (effect.Kind == RelicStatKind.FullHealthIgniteExplode)
                        {
                            // The attacker must be at full health at the moment of the hit. Each
                            // stack rolls its own ignite nova.
                            if (RelicStatHooks.IsHealthAtMax(attackerBody))
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    if (RelicKillPulse.RollOnHit(effect.Value * 100f * damageInfo.procCoefficient, attackerMaster))
                                    {
                                        FireIgniteNova(damageInfo, attackerBody, victimBody);
                                    }
                                }
                            }
                        }
                        else if (effect.Kind == RelicStatKind.GroundLightningOnHit)
                        {
                            // Each successful stack calls FireChargedPerforatorLightning. That
                            // method skips hits already marked Perforator.
                            if (RelicStatHooks.IsGrounded(attackerBody))
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    if (RelicKillPulse.RollOnHit(effect.Value * 100f * damageInfo.procCoefficient, attackerMaster))
                                    {
                                        FireChargedPerforatorLightning(damageInfo, attackerBody, victimBody);
                                    }
                                }
                            }
                        }
                        else if (effect.Kind == RelicStatKind.HighDamageCooldown || effect.Kind == RelicStatKind.HighDamageBarrier || effect.Kind == RelicStatKind.HighDamageFireworks || effect.Kind == RelicStatKind.HighDamageLunarRuin || effect.Kind == RelicStatKind.HighDamageWisps || effect.Kind == RelicStatKind.HighDamageImmune || effect.Kind == RelicStatKind.HighDamageMegaExplosion)
                        {
                            // The damage threshold is a multiple of the attacker's damage stat: 4
                            // for every high-damage kind, and 10 only for HighDamageImmune with
                            // code "testAl10". At a damage stat of 12 a hit needs 48, or 120 for
                            // that immune relic.
                            float multiple = ((effect.Kind == RelicStatKind.HighDamageImmune && effect.Code == "testAl10") ? 10f : 4f);
                            if (!IsDamageAtLeast(damageInfo, attackerBody, multiple))
                            {
                                // This continue moves to the relic's next effect. Inside the stack
                                // loop below, continue moves to the next stack instead.
                                continue;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                if (effect.Kind == RelicStatKind.HighDamageCooldown)
                                {
                                    if (attackerBody.skillLocator != null)
                                    {
                                        // Each stack takes Value seconds off every skill cooldown,
                                        // so 2 stacks at 1 s take off 2 s.
                                        attackerBody.skillLocator.DeductCooldownFromAllSkillsServer(effect.Value);
                                    }
                                    continue;
                                }
                                if (effect.Kind == RelicStatKind.HighDamageBarrier)
                                {
                                    if (attackerBody.healthComponent != null)
                                    {
                                        // Each stack grants barrier equal to Value times full
                                        // health: 0.1 on a 400-health body gives 40 barrier per
                                        // stack.
                                        attackerBody.healthComponent.AddBarrier(attackerBody.healthComponent.fullHealth * effect.Value);
                                    }
                                    continue;
                                }
                                if (effect.Kind == RelicStatKind.HighDamageImmune)
                                {
                                    BuffDef immune = RoR2Content.Buffs.Immune;
                                    if (immune)
                                    {
                                        // A Value of 0 or less falls back to 3 seconds of Immune.
                                        attackerBody.AddTimedBuff(immune, (effect.Value > 0f) ? effect.Value : 3f);
                                    }
                                    continue;
                                }
                                if (effect.Kind == RelicStatKind.HighDamageFireworks)
                                {
                                    // Skipped when the hit itself is already marked Firework.
                                    // Value rounds to the rocket count, and 0 or less gives 6, so
                                    // 0.4 rounds to 0 and fires 6.
                                    if (!RelicProcChain.Already(damageInfo, RelicProcChain.Firework))
                                    {
                                        int fireworkCount = Mathf.RoundToInt(effect.Value);
                                        RelicKillHooks.FireFireworks(attackerBody, attackerBody.corePosition, (fireworkCount > 0) ? fireworkCount : 6, damageInfo);
                                    }
                                    continue;
                                }
                                if (effect.Kind == RelicStatKind.HighDamageLunarRuin)
                                {
                                    int ruinStacks = Mathf.RoundToInt(effect.Value);
                                    // Adds to the victim's current lunarruin stacks through
                                    // SetBuffCount rather than a timed buff. Value rounds to the
                                    // count, and 0 or less gives 10.
                                    ApplyStageLunarRuin(victimBody, (ruinStacks > 0) ? ruinStacks : 10);
                                    continue;
                                }
                                if (effect.Kind == RelicStatKind.HighDamageMegaExplosion)
                                {
                                    FireMegaGasolineExplosion(damageInfo, attackerBody, victimBody);
                                    continue;
                                }
                                // Only HighDamageWisps reaches this point, since every other kind
                                // in this branch ends with continue above. A rounded count of 0 or
                                // less gives 20 wisps.
                                int wispCount = Mathf.RoundToInt(effect.Value);
                                FireDiscipleWisps(damageInfo, attackerBody, victimBody, (wispCount > 0) ? wispCount : 20);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.BleedOnHit && effect.Code == "testAl4")
                        {
                            // A fixed number of bleeds with no roll and no regard to the relic's
                            // stack count: Value rounded, or 4 when it rounds below 1.
                            int bleedStacks = Mathf.RoundToInt(effect.Value);
                            if (bleedStacks < 1)
                            {
                                bleedStacks = 4;
                            }
                            for (int i = 0; i < bleedStacks; i++)
                            {
                                ApplyOnHit(RelicStatKind.BleedOnHit, damageInfo, victim, attackerBody, victimBody, 1);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.BleedOnHit && effect.Code == "testreignA04")
                        {
                            // Always passes 4, whatever the Value or stack count.
                            RelicReignAspectHooks.ApplyMalachiteOnHit(damageInfo, victim, attackerBody, victimBody, 4);
                        }
                        else if (effect.Kind == RelicStatKind.MaxHealthReduceOnHit)
                        {
                            // Applied on every qualifying hit, with no roll and no stack scaling.
                            RelicReignAspectHooks.ApplySoulCut(victimBody);
                        }
                        else if (effect.Kind == RelicStatKind.VoidMissileOnHit)
                        {
                            // One call per hit, whatever the stack count. Value is the damage
                            // coefficient, and it defaults to 4 when not positive.
                            TryFireVoidMissile(damageInfo, victim, attackerBody, (effect.Value > 0f) ? effect.Value : 4f);
                        }
                        else if (effect.Kind == RelicStatKind.DiscipleWispsOnHit)
                        {
                            // No roll here, so every hit fires. Each stack sends wispsPerProc
                            // wisps at proc coefficient 0.2. A Value below 0.5 rounds to 0 and
                            // becomes 3.
                            int wispsPerProc = Mathf.RoundToInt(effect.Value);
                            if (wispsPerProc < 1)
                            {
                                wispsPerProc = 3;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                FireDiscipleWisps(damageInfo, attackerBody, victimBody, wispsPerProc, 0.2f);
                            }
                        }
                        else if (effect.Kind == RelicStatKind.FreezeOnHit && effect.Code == "testAl2")
                        {
                            // No roll and no stack scaling. Value is the freeze length in seconds,
                            // defaulting to 4.
                            ApplyFreeze(victimBody, (effect.Value > 0f) ? effect.Value : 4f);
                        }
                        else if (RelicEffects.IsOnHit(effect.Kind) && RelicKillPulse.RollOnHit(effect.Value * 100f * damageInfo.procCoefficient, attackerMaster))
                        {
                            ApplyOnHit(effect.Kind, damageInfo, victim, attackerBody, victimBody, count, effect.Code);
                        }
                    }
                }
            });
            // Runs after all relics, so the heal happens once per hit, using the slow state from
            // before orig.
            TryHealOnSlowedHit(attackerBody, wasSlowed);
        }
        finally
        {
            RelicKillPulse.SureProcThisHit = previousSureProc;
        }
    }

    /// <summary>
    /// Sums HealOnSlowedHit across the whole inventory and passes the total to HealFraction. It
    /// does nothing unless the victim was slowed before this hit and the total is positive.
    /// </summary>
    private static void TryHealOnSlowedHit(CharacterBody attackerBody, bool wasSlowed)
    {
        if (wasSlowed && !(attackerBody.healthComponent == null))
        {
            float effectTotal = RelicCatalog.GetEffectTotal(attackerBody.inventory, RelicStatKind.HealOnSlowedHit);
            if (!(effectTotal <= 0f))
            {
                attackerBody.healthComponent.HealFraction(effectTotal, default(ProcChainMask));
            }
        }
    }

    /// <summary>
    /// Only crits whose mask lacks ChainLightning can roll. The orb's own mask adds ChainLightning,
    /// so ukulele lightning cannot start more ukulele lightning. The orb deals 0.8 of the hit
    /// through Util.OnHitProcDamage and bounces up to 8 times within 20 m.
    /// </summary>
    private static void TryUkuleleOnCrit(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, CharacterMaster attackerMaster, float chanceFraction)
    {
        if (!damageInfo.crit || damageInfo.procChainMask.HasProc(ProcType.ChainLightning) || !RelicKillPulse.RollOnHit(chanceFraction * 100f * damageInfo.procCoefficient, attackerMaster))
        {
            return;
        }
        CharacterBody characterBody = ((victim != null) ? victim.GetComponent<CharacterBody>() : null);
        if (characterBody == null || characterBody.healthComponent == null || OrbManager.instance == null)
        {
            return;
        }
        // ProcChainMask is a struct, so AddProc on this local copy leaves damageInfo's mask
        // unchanged.
        ProcChainMask procChainMask = damageInfo.procChainMask;
        procChainMask.AddProc(ProcType.ChainLightning);
        LightningOrb orb = new LightningOrb
        {
            origin = damageInfo.position,
            damageValue = Util.OnHitProcDamage(damageInfo.damage, attackerBody.damage, 0.8f),
            isCrit = damageInfo.crit,
            bouncesRemaining = 8,
            teamIndex = (attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player),
            attacker = attackerBody.gameObject,
            inflictor = attackerBody.gameObject,
            procChainMask = procChainMask,
            procCoefficient = 0.2f,
            range = 20f,
            lightningType = LightningOrb.LightningType.Ukulele,
            damageColorIndex = DamageColorIndex.Item,
            damageCoefficientPerBounce = 1f,
            targetsToFindPerBounce = 1,
            bouncedObjects = new List<HealthComponent> { characterBody.healthComponent }
        };
        // The first search skips the struck victim through bouncedObjects. If nothing else is
        // near, the orb targets the struck hurtbox (or the victim's main hurtbox), clears the
        // exclusion list and resets bounces, so a lone enemy is still hit.
        HurtBox hurtBox = orb.PickNextTarget(damageInfo.position);
        if (hurtBox == null)
        {
            hurtBox = ((damageInfo.inflictedHurtbox != null) ? damageInfo.inflictedHurtbox : characterBody.mainHurtBox);
            orb.bouncedObjects = new List<HealthComponent>();
            orb.bouncesRemaining = 8;
        }
        if (!(hurtBox == null))
        {
            orb.target = hurtBox;
            OrbManager.instance.AddOrb(orb);
        }
    }

    /// <summary>
    /// True for ordinary Bleed or SuperBleed. A victim with no DotController counts as not
    /// bleeding.
    /// </summary>
    private static bool VictimIsBleeding(GameObject victim)
    {
        if (victim == null)
        {
            return false;
        }
        DotController dotController = DotController.FindDotController(victim);
        if (dotController == null)
        {
            return false;
        }
        return dotController.HasDotActive(DotController.DotIndex.Bleed) || dotController.HasDotActive(DotController.DotIndex.SuperBleed);
    }

    /// <summary>
    /// Applies only to hits that IsRelicSawHit recognises. For zero-proc hits the coefficient is
    /// treated as 1, so those hits still get a 3 s bleed rather than none.
    /// </summary>
    private static void TrySawmerangBleed(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody)
    {
        if (!RelicSawmerangSkill.IsRelicSawHit(damageInfo, attackerBody))
        {
            return;
        }
        float procCoefficient = ((damageInfo.procCoefficient > 0f) ? damageInfo.procCoefficient : 1f);
        DotController.InflictDot(victim, damageInfo.attacker, damageInfo.inflictedHurtbox, DotController.DotIndex.Bleed, 3f * procCoefficient);
    }

    /// <summary>
    /// No roll if the hit already carries the Missile proc or the chance is 0 or less. The missile
    /// leaves from the attacker's core and deals 3 times the hit through Util.OnHitProcDamage. The
    /// mask is passed on unchanged, so whether the Missile bit gets added is left to
    /// MissileUtils.FireMissile.
    /// </summary>
    private static void TryFireAtgMissile(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, CharacterMaster attackerMaster, float chanceFraction)
    {
        if (!damageInfo.procChainMask.HasProc(ProcType.Missile) && !(chanceFraction <= 0f) && RelicKillPulse.RollOnHit(chanceFraction * 100f * damageInfo.procCoefficient, attackerMaster))
        {
            GameObject missilePrefab = GlobalEventManager.CommonAssets.missilePrefab;
            if (!(missilePrefab == null))
            {
                float damage = Util.OnHitProcDamage(damageInfo.damage, attackerBody.damage, 3f);
                ProcChainMask procChainMask = damageInfo.procChainMask;
                MissileUtils.FireMissile(attackerBody.corePosition, attackerBody, procChainMask, victim, damage, damageInfo.crit, missilePrefab, DamageColorIndex.Item, true);
            }
        }
    }

    private static GameObject VoidMissilePrefab()
    {
        if (voidMissilePrefab == null)
        {
            voidMissilePrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC1_MissileVoid.MissileVoidProjectile_prefab).WaitForCompletion();
        }
        return voidMissilePrefab;
    }

    /// <summary>
    /// Skips hits already in a missile chain and adds the Missile bit to each orb, so void missiles
    /// cannot launch more missiles. It aims at the victim's main hurtbox, falling back to the
    /// struck one. With any MoreMissile it fires 3 orbs instead of 1, each also scaled by the
    /// MoreMissile damage multiplier.
    /// </summary>
    private static void TryFireVoidMissile(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, float damageCoefficient)
    {
        if (damageInfo.procChainMask.HasProc(ProcType.Missile) || attackerBody == null || OrbManager.instance == null)
        {
            return;
        }
        CharacterBody victimBody = ((victim != null) ? victim.GetComponent<CharacterBody>() : null);
        HurtBox target = ((victimBody != null) ? victimBody.mainHurtBox : damageInfo.inflictedHurtbox);
        if (target == null)
        {
            return;
        }
        int moreMissileCount = ((attackerBody.inventory != null) ? attackerBody.inventory.GetItemCountEffective(DLC1Content.Items.MoreMissile) : 0);
        float missileDamage = Util.OnHitProcDamage(damageInfo.damage, attackerBody.damage, damageCoefficient) * MissileUtils.GetMoreMissileDamageMultiplier(moreMissileCount);
        Vector3 origin = ((attackerBody.inputBank != null) ? attackerBody.inputBank.aimOrigin : attackerBody.corePosition);
        TeamIndex teamIndex = ((attackerBody.teamComponent != null) ? attackerBody.teamComponent.teamIndex : TeamIndex.Player);
        int missileCount = ((moreMissileCount > 0) ? 3 : 1);
        for (int i = 0; i < missileCount; i++)
        {
            MissileVoidOrb missileVoidOrb = new MissileVoidOrb();
            missileVoidOrb.origin = origin;
            missileVoidOrb.damageValue = missileDamage;
            missileVoidOrb.isCrit = damageInfo.crit;
            missileVoidOrb.teamIndex = teamIndex;
            missileVoidOrb.attacker = damageInfo.attacker;
            missileVoidOrb.procChainMask = damageInfo.procChainMask;
            missileVoidOrb.procCoefficient = 0.2f;
            missileVoidOrb.damageColorIndex = DamageColorIndex.Void;
            missileVoidOrb.target = target;
            MissileVoidOrb orb = missileVoidOrb;
            // procChainMask is a struct field of the orb, so AddProc changes only this orb's copy
            // and not damageInfo's mask.
            orb.procChainMask.AddProc(ProcType.Missile);
            OrbManager.instance.AddOrb(orb);
        }
    }

    /// <summary>
    /// Strikes with 12 times the triggering hit's damage, not the attacker's damage stat, so a
    /// 30-damage hit calls down 360. Hits already marked Perforator are skipped, and the strike's
    /// own mask is marked, so a strike cannot call another.
    /// </summary>
    private static void FireChargedPerforatorLightning(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
    {
        if (OrbManager.instance == null)
        {
            return;
        }
        HurtBox hurtBox = ((victimBody != null) ? victimBody.mainHurtBox : damageInfo.inflictedHurtbox);
        if (hurtBox == null)
        {
            return;
        }
        if (RelicProcChain.Already(damageInfo, RelicProcChain.Perforator))
        {
            return;
        }
        SimpleLightningStrikeOrb simpleLightningStrikeOrb = new SimpleLightningStrikeOrb();
        simpleLightningStrikeOrb.origin = hurtBox.transform.position;
        simpleLightningStrikeOrb.damageValue = damageInfo.damage * 12f;
        simpleLightningStrikeOrb.attacker = attackerBody.gameObject;
        simpleLightningStrikeOrb.teamIndex = (attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player);
        simpleLightningStrikeOrb.isCrit = damageInfo.crit;
        simpleLightningStrikeOrb.procCoefficient = 0.2f;
        simpleLightningStrikeOrb.procChainMask = RelicProcChain.Mark(damageInfo, RelicProcChain.Perforator);
        simpleLightningStrikeOrb.damageColorIndex = DamageColorIndex.Item;
        simpleLightningStrikeOrb.target = hurtBox;
        SimpleLightningStrikeOrb orb = simpleLightningStrikeOrb;
        OrbManager.instance.AddOrb(orb);
    }

    /// <summary>
    /// The same 4x test the high-damage relics use.
    /// </summary>
    private static bool IsRunaldDamageThreshold(DamageInfo damageInfo, CharacterBody attackerBody)
    {
        return IsDamageAtLeast(damageInfo, attackerBody, 4f);
    }

    /// <summary>
    /// False for a missing attacker or a damage stat of 0 or less; otherwise a threshold of 0 would
    /// let every hit pass. It compares the raw hit damage: 50 passes against 12 times 4.
    /// </summary>
    private static bool IsDamageAtLeast(DamageInfo damageInfo, CharacterBody attackerBody, float multiple)
    {
        return attackerBody != null && attackerBody.damage > 0f && damageInfo.damage >= attackerBody.damage * multiple;
    }

    /// <summary>
    /// Adds to the existing stacks instead of replacing them: 3 current plus 10 gives 13. These
    /// stacks are set directly and get no timer here.
    /// </summary>
    private static void ApplyStageLunarRuin(CharacterBody victimBody, int stacks)
    {
        if (!(victimBody == null) && stacks > 0)
        {
            BuffDef lunarruin = DLC2Content.Buffs.lunarruin;
            if (!(lunarruin == null))
            {
                int buffCount = victimBody.GetBuffCount(lunarruin);
                victimBody.SetBuffCount(lunarruin.buffIndex, buffCount + stacks);
            }
        }
    }

    /// <summary>
    /// All wisps share one Wisp-marked mask, so wisp hits cannot spawn more wisps. Each starts
    /// within 1.5 m of the attacker's core and deals 3 times the attacker's damage stat. The proc
    /// coefficient is 1 for the high-damage relic and 0.2 for the on-hit relic.
    /// </summary>
    private static void FireDiscipleWisps(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody, int count, float procCoefficient = 1f)
    {
        if (OrbManager.instance == null || count <= 0)
        {
            return;
        }
        HurtBox hurtBox = ((victimBody != null && victimBody.mainHurtBox != null) ? victimBody.mainHurtBox : damageInfo.inflictedHurtbox);
        if (hurtBox == null)
        {
            return;
        }
        if (RelicProcChain.Already(damageInfo, RelicProcChain.Wisp))
        {
            return;
        }
        Vector3 corePosition = attackerBody.corePosition;
        bool isCrit = damageInfo.crit;
        TeamIndex teamIndex = (attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player);
        float damageValue = attackerBody.damage * DiscipleWispDamageCoefficient;
        ProcChainMask procChainMask = RelicProcChain.Mark(damageInfo, RelicProcChain.Wisp);
        for (int i = 0; i < count; i++)
        {
            Vector3 origin = corePosition + UnityEngine.Random.insideUnitSphere * 1.5f;
            DevilOrb devilOrb = new DevilOrb();
            devilOrb.origin = origin;
            devilOrb.damageValue = damageValue;
            devilOrb.attacker = attackerBody.gameObject;
            devilOrb.teamIndex = teamIndex;
            devilOrb.isCrit = isCrit;
            devilOrb.procCoefficient = procCoefficient;
            devilOrb.procChainMask = procChainMask;
            devilOrb.scale = 1f;
            devilOrb.damageColorIndex = DamageColorIndex.Item;
            devilOrb.effectType = DevilOrb.EffectType.Wisp;
            devilOrb.target = hurtBox;
            DevilOrb orb = devilOrb;
            OrbManager.instance.AddOrb(orb);
        }
    }

    /// <summary>
    /// Unlike most on-hit rolls, the chance here is not scaled by the proc coefficient. Each
    /// successful stack applies three separate burns of count 1, each worth 1.5 times the
    /// attacker's damage stat in total.
    /// </summary>
    private static void TryMissileBurn(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, CharacterMaster attackerMaster, float chanceFraction, int count)
    {
        if (!IsMissileOrFirework(damageInfo))
        {
            return;
        }
        for (int i = 0; i < count; i++)
        {
            if (RelicKillPulse.RollOnHit(chanceFraction * 100f, attackerMaster))
            {
                for (int j = 0; j < 3; j++)
                {
                    InflictGasolineBurn(damageInfo, victim, attackerBody, 1);
                }
            }
        }
    }

    /// <summary>
    /// Each successful stack makes a 20 m blast at 1 times the hit's damage, shown with the scrap
    /// launcher effect at three times its radius (21 with the 7 m fallback). Because that override
    /// scale is always positive, the 10 stacks argument does not affect the visual here.
    /// </summary>
    private static void TryMissileFireworkExplode(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, CharacterMaster attackerMaster, float chanceFraction, int count)
    {
        if (!IsMissileOrFirework(damageInfo))
        {
            return;
        }
        for (int i = 0; i < count; i++)
        {
            if (RelicKillPulse.RollOnHit(chanceFraction * 100f, attackerMaster))
            {
                FireBehemothStyleExplosion(damageInfo, attackerBody, ((victim != null) ? victim.GetComponent<CharacterBody>() : null), 20f, 1f, 10f, ToolbotScrapLauncherImpactPrefab(), ScrapLauncherVisualRadius() * 3f);
            }
        }
    }

    /// <summary>
    /// Accepts hits whose mask has Missile, or whose inflictor's GameObject name contains
    /// "Firework" or "Missile" in any letter case. The name test catches projectiles that never set
    /// the Missile bit, so renaming such prefabs would stop the match.
    /// </summary>
    private static bool IsMissileOrFirework(DamageInfo damageInfo)
    {
        if (damageInfo.procChainMask.HasProc(ProcType.Missile))
        {
            return true;
        }
        if (damageInfo.inflictor == null)
        {
            return false;
        }
        string name = damageInfo.inflictor.name;
        return name.IndexOf("Firework", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("Missile", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Applies one on-hit effect. The count matters only for BurnOnHit, and effectCode only picks
    /// the durations for SlowOnHit and FreezeOnHit. Kinds without a case do nothing.
    /// </summary>
    private static void ApplyOnHit(RelicStatKind kind, DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, CharacterBody victimBody, int count, string effectCode = null)
    {
        switch (kind)
        {
            case RelicStatKind.BleedOnHit:
                // The bleed lasts 3 s scaled by the proc coefficient, so a 0.5-proc hit gives 1.5
                // s.
                DotController.InflictDot(victim, damageInfo.attacker, damageInfo.inflictedHurtbox, DotController.DotIndex.Bleed, 3f * damageInfo.procCoefficient);
                break;
            case RelicStatKind.BurnOnHit:
                InflictGasolineBurn(damageInfo, victim, attackerBody, count);
                break;
            case RelicStatKind.SlowOnHit:
                if (!(victimBody == null))
                {
                    // The slow state is read before the buff is added, so gold is tried only on
                    // the change into slowed.
                    bool wasSlowed = RelicSkillHooks.BodyIsSlowed(victimBody);
                    float duration = ((effectCode == "testcg0" || (effectCode != null && effectCode.Length == 3 && effectCode.StartsWith("cg"))) ? 6f : SlowDuration);
                    victimBody.AddTimedBuff(RoR2Content.Buffs.Slow60, duration);
                    if (!wasSlowed)
                    {
                        RelicSkillHooks.TryGoldOnSlow(attackerBody, attackerBody.corePosition);
                    }
                }
                break;
            case RelicStatKind.FreezeOnHit:
                ApplyFreeze(victimBody, (effectCode == "testrd0" || (effectCode != null && effectCode.Length == 3 && effectCode.StartsWith("rd"))) ? 4f : FreezeDuration);
                break;
            case RelicStatKind.StunOnHit:
                if (!(victimBody == null))
                {
                    SetStateOnHurt setStateOnHurt = victimBody.GetComponent<SetStateOnHurt>();
                    if (!(setStateOnHurt == null) && setStateOnHurt.canBeStunned)
                    {
                        setStateOnHurt.SetStun(StunDuration);
                    }
                }
                break;
            case RelicStatKind.GasolineExplodeOnHit:
                FireGasolineExplosion(damageInfo, attackerBody, victimBody);
                break;
            case RelicStatKind.ExposeOnHit:
                if (!(victimBody == null) && !(RoR2Content.Buffs.MercExpose == null))
                {
                    victimBody.AddTimedBuff(RoR2Content.Buffs.MercExpose, 10f);
                }
                break;
            case RelicStatKind.WeakOnHit:
                if (!(victimBody == null) && !(RoR2Content.Buffs.Weak == null))
                {
                    bool wasWeakened = RelicSkillHooks.BodyIsWeakened(victimBody);
                    victimBody.AddTimedBuff(RoR2Content.Buffs.Weak, WeakDuration);
                    if (!wasWeakened)
                    {
                        RelicSkillHooks.TryGoldOnSlow(attackerBody, attackerBody.corePosition);
                    }
                }
                break;
            case RelicStatKind.BlightOnHit:
                DotController.InflictDot(victim, damageInfo.attacker, damageInfo.inflictedHurtbox, DotController.DotIndex.Blight, BlightDuration);
                break;
            case RelicStatKind.LunarRuinOnHit:
                DotController.InflictDot(victim, damageInfo.attacker, damageInfo.inflictedHurtbox, DotController.DotIndex.LunarRuin, LunarRuinDuration);
                // The dot is added on every proc, but the lunarruin buff only when absent, so an
                // active buff keeps its existing timer.
                if (!(victimBody == null) && !(DLC2Content.Buffs.lunarruin == null) && !victimBody.HasBuff(DLC2Content.Buffs.lunarruin))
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

    private static void ApplyFreeze(CharacterBody victimBody, float duration)
    {
        // Does nothing to a victim already frozen, so a second freeze does not restart the timer.
        // Bodies without a freezable SetStateOnHurt are also left alone.
        if (victimBody == null || victimBody.healthComponent == null || victimBody.healthComponent.isInFrozenState)
        {
            return;
        }
        SetStateOnHurt setStateOnHurt = victimBody.GetComponent<SetStateOnHurt>();
        if (setStateOnHurt != null && setStateOnHurt.canBeFrozen)
        {
            setStateOnHurt.SetFrozen(duration);
        }
    }

    /// <summary>
    /// Order matters. The hold is created and its expiry set before OnDebuffInflicted, so the
    /// controller hooks already see an active hold while the game sets up the debuff. Afterwards
    /// the controller is given this attacker, team and hit as its attackerBody, attackerTeamIndex
    /// and initialDamageInfo.
    /// </summary>
    private static void InflictNanoBug(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
    {
        if (victimBody == null || DLC3Content.Buffs.NanoBug == null)
        {
            return;
        }
        RelicNanoBugHold relicNanoBugHold = victimBody.GetComponent<RelicNanoBugHold>();
        if (relicNanoBugHold == null)
        {
            relicNanoBugHold = victimBody.gameObject.AddComponent<RelicNanoBugHold>();
        }
        relicNanoBugHold.ExpireTime = Time.time + NanoBugDuration;
        victimBody.AddTimedBuff(DLC3Content.Buffs.NanoBug, NanoBugDuration);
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
        if (!(controller == null))
        {
            SuppressGroundExpire(controller);
            controller.attackerBody = attackerBody;
            controller.attackerTeamIndex = (attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player);
            controller.initialDamageInfo = damageInfo;
        }
    }

    /// <summary>
    /// False for a null body, a body without a hold, or a hold past ExpireTime. A hold that has
    /// expired but has not yet removed itself in FixedUpdate counts as inactive.
    /// </summary>
    private static bool RelicNanoBugActive(CharacterBody body)
    {
        RelicNanoBugHold hold = ((body != null) ? body.GetComponent<RelicNanoBugHold>() : null);
        return hold != null && hold.IsActive;
    }

    /// <summary>
    /// Called from the hold's tick, after InflictNanoBug, and on both sides of the controller's own
    /// FixedUpdate. The two fields are reasserted whatever the controller does with them in
    /// between.
    /// </summary>
    private static void SuppressGroundExpire(NanoBugDebuffController controller)
    {
        if (!(controller == null))
        {
            controller.groundExpireTime = 100000f;
            controller.groundTimer = 0f;
        }
    }

    /// <summary>
    /// Suppression runs before orig so orig reads the relic values, and again after so anything
    /// orig wrote is overwritten. Afterwards the buff is re-added for the hold's remaining time if
    /// it is gone.
    /// </summary>
    private static void NanoBugDebuffController_FixedUpdate(On.RoR2.NanoBugDebuffController.orig_FixedUpdate orig, NanoBugDebuffController self)
    {
        if (self != null && RelicNanoBugActive(self.victimBody))
        {
            SuppressGroundExpire(self);
        }
        orig(self);
        if (!(self == null) && RelicNanoBugActive(self.victimBody) && !(self.victimBody == null) && !(DLC3Content.Buffs.NanoBug == null))
        {
            SuppressGroundExpire(self);
            RelicNanoBugHold relicNanoBugHold = self.victimBody.GetComponent<RelicNanoBugHold>();
            if (!self.victimBody.HasBuff(DLC3Content.Buffs.NanoBug) && relicNanoBugHold != null)
            {
                self.victimBody.AddTimedBuff(DLC3Content.Buffs.NanoBug, Mathf.Max(0.1f, relicNanoBugHold.ExpireTime - Time.time));
            }
        }
    }

    /// <summary>
    /// Skips the game's Finish while this class is calling OnDebuffInflicted, and for any victim
    /// whose hold is active. Otherwise the original runs, so once a hold expires and removes
    /// itself, Finish works as normal.
    /// </summary>
    private static void NanoBugDebuffController_Finish(On.RoR2.NanoBugDebuffController.orig_Finish orig, NanoBugDebuffController self)
    {
        if (!applyingRelicNanoBug && !(self != null && RelicNanoBugActive(self.victimBody)))
        {
            orig(self);
        }
    }

    /// <summary>
    /// Only hits not already marked Blast start a nova. The nova's mask is Blast-marked so its
    /// damage cannot start another. crit is false when damageInfo is null.
    /// </summary>
    private static void FireGenesisNova(CharacterBody attackerBody, DamageInfo damageInfo)
    {
        if (!(attackerBody == null) && !RelicProcChain.Already(damageInfo, RelicProcChain.Blast))
        {
            GameObject chargeObject = new GameObject("RelicGenesisNovaCharge");
            chargeObject.AddComponent<RelicGenesisNovaCharge>().Begin(attackerBody, damageInfo != null && damageInfo.crit, RelicProcChain.Mark(damageInfo, RelicProcChain.Blast));
        }
    }

    /// <summary>
    /// Radius, damage coefficient and sound come from the nova item's detonate state, falling back
    /// to the Vagrant mega nova values and then to 100 radius and 60 times damage. The visual plays
    /// even without an attacker; the sound and the blast need one. With linear falloff and a damage
    /// stat of 12, the centre takes 720.
    /// </summary>
    private static void DetonateGenesisNova(CharacterBody attackerBody, Vector3 origin, bool crit, ProcChainMask procChainMask)
    {
        float radius = ((EntityStates.VagrantNovaItem.DetonateState.blastRadius > 0f) ? EntityStates.VagrantNovaItem.DetonateState.blastRadius : ((EntityStates.VagrantMonster.ChargeMegaNova.novaRadius > 0f) ? EntityStates.VagrantMonster.ChargeMegaNova.novaRadius : 100f));
        float damageCoefficient = ((EntityStates.VagrantNovaItem.DetonateState.blastDamageCoefficient > 0f) ? EntityStates.VagrantNovaItem.DetonateState.blastDamageCoefficient : 60f);
        float force = EntityStates.VagrantNovaItem.DetonateState.blastForce;
        GameObject novaEffectPrefab = EntityStates.VagrantMonster.FireMegaNova.novaEffectPrefab;
        if (novaEffectPrefab != null)
        {
            EffectManager.SpawnEffect(novaEffectPrefab, new EffectData
            {
                origin = origin,
                scale = radius
            }, transmit: true);
        }
        GameObject attackerObject = ((attackerBody != null) ? attackerBody.gameObject : null);
        if (!string.IsNullOrEmpty(EntityStates.VagrantNovaItem.DetonateState.explosionSound) && attackerObject != null)
        {
            Util.PlaySound(EntityStates.VagrantNovaItem.DetonateState.explosionSound, attackerObject);
        }
        else if (!string.IsNullOrEmpty(EntityStates.VagrantMonster.FireMegaNova.novaSoundString) && attackerObject != null)
        {
            Util.PlaySound(EntityStates.VagrantMonster.FireMegaNova.novaSoundString, attackerObject);
        }
        if (attackerBody == null)
        {
            return;
        }
        new BlastAttack
        {
            attacker = attackerBody.gameObject,
            inflictor = attackerBody.gameObject,
            teamIndex = (attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player),
            position = origin,
            radius = radius,
            falloffModel = BlastAttack.FalloffModel.Linear,
            baseDamage = attackerBody.damage * damageCoefficient,
            baseForce = force,
            bonusForce = Vector3.up * force,
            crit = crit,
            procCoefficient = 0.2f,
            procChainMask = procChainMask,
            damageColorIndex = DamageColorIndex.Item,
            attackerFiltering = AttackerFiltering.NeverHitSelf
        }.Fire();
    }

    private static void FireGasolineExplosion(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
    {
        FireGasolineStyleExplosion(damageInfo, attackerBody, victimBody, GasolineRadius, GasolineDamageCoefficient);
    }

    /// <summary>
    /// Differs from FireGasolineStyleExplosion in using the behemoth visual at fixed scale 64, 45
    /// times damage over 40 m, and proc coefficient 0.2. The effect's rotation follows the hit's
    /// force.
    /// </summary>
    private static void FireMegaGasolineExplosion(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
    {
        if (!RelicProcChain.Already(damageInfo, RelicProcChain.Blast))
        {
            Vector3 position = (victimBody ? victimBody.corePosition : damageInfo.position);
            GameObject effectPrefab = BehemothExplosionPrefab();
            if (effectPrefab != null)
            {
                EffectManager.SpawnEffect(effectPrefab, new EffectData
                {
                    origin = position,
                    scale = BehemothExplosionEffectScale,
                    rotation = Util.QuaternionSafeLookRotation(damageInfo.force)
                }, transmit: true);
            }
            new BlastAttack
            {
                attacker = attackerBody.gameObject,
                inflictor = attackerBody.gameObject,
                teamIndex = (attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player),
                position = position,
                radius = MegaExplosionRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = attackerBody.damage * MegaExplosionDamageCoefficient,
                crit = damageInfo.crit,
                procCoefficient = 0.2f,
                procChainMask = RelicProcChain.Mark(damageInfo, RelicProcChain.Blast),
                damageColorIndex = DamageColorIndex.Item,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }
    }

    /// <summary>
    /// Damage comes from the attacker's damage stat, not the hit. Proc coefficient 0.5 lets the
    /// blast's hits pass this file's proc-coefficient check, while the Blast mark stops them from
    /// triggering any Blast-checking relic again.
    /// </summary>
    private static void FireGasolineStyleExplosion(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody, float radius, float damageCoefficient)
    {
        if (RelicProcChain.Already(damageInfo, RelicProcChain.Blast))
        {
            return;
        }
        // Centres on the victim's core when the body exists, otherwise on the hit position.
        Vector3 position = (victimBody ? victimBody.corePosition : damageInfo.position);
        SpawnGolemLaserExplosion(position);
        new BlastAttack
        {
            attacker = attackerBody.gameObject,
            inflictor = attackerBody.gameObject,
            teamIndex = (attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player),
            position = position,
            radius = radius,
            falloffModel = BlastAttack.FalloffModel.None,
            baseDamage = attackerBody.damage * damageCoefficient,
            crit = damageInfo.crit,
            procCoefficient = 0.5f,
            procChainMask = RelicProcChain.Mark(damageInfo, RelicProcChain.Blast),
            damageColorIndex = DamageColorIndex.Item,
            attackerFiltering = AttackerFiltering.NeverHitSelf
        }.Fire();
    }

    /// <summary>
    /// Damage here is the triggering hit's damage times damageCoefficient. Without an override
    /// scale, the effect scale is 1.5 + 2.5 per stack, so 10 stacks give 26.5. A zero force falls
    /// back to Vector3.up for the rotation. With damageCoefficient 0 or no attacker, only the
    /// visual plays.
    /// </summary>
    private static void FireBehemothStyleExplosion(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody, float radius, float damageCoefficient, float behemothStacks, GameObject overrideEffectPrefab = null, float overrideEffectScale = 0f)
    {
        if (RelicProcChain.Already(damageInfo, RelicProcChain.Blast))
        {
            return;
        }
        Vector3 position = (victimBody ? victimBody.corePosition : damageInfo.position);
        GameObject effectPrefab = overrideEffectPrefab ? overrideEffectPrefab : BehemothExplosionPrefab();
        if (effectPrefab != null)
        {
            if (overrideEffectScale > 0f)
            {
                SpawnForcedScaleExplosion(effectPrefab, position, overrideEffectScale);
            }
            else
            {
                EffectManager.SpawnEffect(effectPrefab, new EffectData
                {
                    origin = position,
                    scale = 1.5f + 2.5f * behemothStacks,
                    rotation = Util.QuaternionSafeLookRotation(damageInfo.force.sqrMagnitude > 0f ? damageInfo.force : Vector3.up)
                }, transmit: true);
            }
        }
        if (!(damageCoefficient <= 0f) && !(attackerBody == null))
        {
            new BlastAttack
            {
                attacker = attackerBody.gameObject,
                inflictor = attackerBody.gameObject,
                teamIndex = (attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player),
                position = position,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damageInfo.damage * damageCoefficient,
                crit = damageInfo.crit,
                procCoefficient = 0.5f,
                procChainMask = RelicProcChain.Mark(damageInfo, RelicProcChain.Blast),
                damageColorIndex = DamageColorIndex.Item,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }
    }

    /// <summary>
    /// A zero-damage, non-crit 20 m blast used to find enemies in range. Each enemy hit gets three
    /// separate burns from InflictGasolineBurn. The Blast mark keeps these hits from starting
    /// another nova.
    /// </summary>
    private static void FireIgniteNova(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
    {
        if (RelicProcChain.Already(damageInfo, RelicProcChain.Blast))
        {
            return;
        }
        Vector3 position = (victimBody ? victimBody.corePosition : damageInfo.position);
        float effectScale = 19.2f;
        GameObject effectPrefab = WilloWispExplosionPrefab();
        if (effectPrefab != null)
        {
            SpawnHitEffect(effectPrefab, position, effectScale);
        }
        BlastAttack.Result result = new BlastAttack
        {
            attacker = attackerBody.gameObject,
            inflictor = attackerBody.gameObject,
            teamIndex = (attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player),
            position = position,
            radius = 20f,
            falloffModel = BlastAttack.FalloffModel.None,
            baseDamage = 0f,
            crit = false,
            procCoefficient = 0.5f,
            procChainMask = RelicProcChain.Mark(damageInfo, RelicProcChain.Blast),
            damageColorIndex = DamageColorIndex.Item,
            attackerFiltering = AttackerFiltering.NeverHitSelf
        }.Fire();
        if (result.hitPoints == null)
        {
            return;
        }
        foreach (BlastAttack.HitPoint hitPoint in result.hitPoints)
        {
            if (!(hitPoint.hurtBox == null) && !(hitPoint.hurtBox.healthComponent == null))
            {
                GameObject victimObject = hitPoint.hurtBox.healthComponent.gameObject;
                for (int j = 0; j < 3; j++)
                {
                    InflictGasolineBurn(damageInfo, victimObject, attackerBody, 1);
                }
            }
        }
    }

    /// <summary>
    /// Works from an attacker with no hit. A 13 m zero-damage blast around the attacker finds
    /// enemies, then a single roll, not scaled by any proc coefficient, decides whether every enemy
    /// found gets two 3 s bleeds. The mask is built by marking Blast on a null hit.
    /// </summary>
    internal static void FireBleedNova(CharacterBody attackerBody, CharacterMaster attackerMaster, float chanceFraction)
    {
        if (!(attackerBody == null))
        {
            Vector3 corePosition = attackerBody.corePosition;
            GameObject effectPrefab = ShatterspleenExplosionPrefab();
            if (effectPrefab != null)
            {
                EffectManager.SpawnEffect(effectPrefab, new EffectData
                {
                    origin = corePosition,
                    scale = 13f
                }, transmit: true);
            }
            BlastAttack.Result result = new BlastAttack
            {
                attacker = attackerBody.gameObject,
                inflictor = attackerBody.gameObject,
                teamIndex = (attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player),
                position = corePosition,
                radius = 13f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 0f,
                crit = false,
                procCoefficient = 1f,
                procChainMask = RelicProcChain.Mark(null, RelicProcChain.Blast),
                damageColorIndex = DamageColorIndex.Item,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
            // The visual and the blast happen whether or not the roll succeeds; the roll only
            // decides the bleeds.
            if (result.hitPoints != null && RelicKillPulse.RollOnHit(chanceFraction * 100f, attackerMaster))
            {
                foreach (BlastAttack.HitPoint hitPoint in result.hitPoints)
                {
                    if (!(hitPoint.hurtBox == null) && !(hitPoint.hurtBox.healthComponent == null))
                    {
                        GameObject victimObject = hitPoint.hurtBox.healthComponent.gameObject;
                        DotController.InflictDot(victimObject, attackerBody.gameObject, hitPoint.hurtBox, DotController.DotIndex.Bleed, 3f);
                        DotController.InflictDot(victimObject, attackerBody.gameObject, hitPoint.hurtBox, DotController.DotIndex.Bleed, 3f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the hit position unless it lies within 0.1 m of the world origin, which is treated as
    /// unset; then the victim's core is used instead. The zone receives an Acid-marked mask, and
    /// the GroundAcidOnHit branch skips hits carrying that mark.
    /// </summary>
    private static void SpawnAcidZone(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
    {
        Vector3 position = damageInfo.position;
        if (position.sqrMagnitude < 0.01f && victimBody)
        {
            position = victimBody.corePosition;
        }
        GameObject zoneObject = new GameObject("RelicAcidZone");
        zoneObject.transform.position = position;
        zoneObject.AddComponent<RelicAcidZone>().Begin(attackerBody, damageInfo.crit, RelicProcChain.Mark(damageInfo, RelicProcChain.Acid));
        PlayAcidZoneVisual(position);
    }

    /// <summary>
    /// Plays the beetle spit explosion and the charge beetle spit effects together at scale 15
    /// through RelicVfx.
    /// </summary>
    internal static void PlayAcidZoneVisual(Vector3 origin)
    {
        float scale = 15f;

        RelicVfx.Play(BeetleSpitExplosionPrefab(), origin, scale);
        RelicVfx.Play(ChargeBeetleSpitPrefab(), origin, scale);
    }

    /// <summary>
    /// Prefers the sphere material, falling back to the juice material, and adds no visual only
    /// when both failed to load. The sphere is 10 units across.
    /// </summary>
    private static void AttachBeetleWardVisual(Transform parent, Vector3 origin)
    {
        Material sphereMaterial = BeetleSphereMaterial();
        Material juiceMaterial = BeetleJuiceMaterial();
        if (!(sphereMaterial == null) || !(juiceMaterial == null))
        {
            float diameter = 10f;
            Material material = (sphereMaterial ? sphereMaterial : juiceMaterial);
            SpawnJuiceSphere(parent, origin, diameter, material, "RelicBeetleJuiceSphere");
        }
    }

    /// <summary>
    /// Builds a primitive sphere under the parent and removes its collider so it takes no part in
    /// physics, then turns off shadows. Position is set in world space after parenting, but
    /// localScale stays relative to the parent.
    /// </summary>
    private static void SpawnJuiceSphere(Transform parent, Vector3 origin, float diameter, Material material, string name)
    {
        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.name = name;
        sphere.transform.SetParent(parent, worldPositionStays: false);
        sphere.transform.position = origin;
        sphere.transform.rotation = Quaternion.identity;
        sphere.transform.localScale = Vector3.one * diameter;
        Collider collider = sphere.GetComponent<Collider>();
        if (collider)
        {
            UnityEngine.Object.Destroy(collider);
        }
        MeshRenderer meshRenderer = sphere.GetComponent<MeshRenderer>();
        if (!(meshRenderer == null))
        {
            meshRenderer.enabled = true;
            meshRenderer.sharedMaterial = material;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    private static Material BeetleSphereMaterial()
    {
        if (!(beetleSphereMaterial != null))
        {
            beetleSphereMaterial = Addressables.LoadAssetAsync<Material>("RoR2/Base/BeetleGroup/BeetleWard/matBeetleQueenSphere.mat").WaitForCompletion();
        }
        return beetleSphereMaterial;
    }

    private static Material BeetleJuiceMaterial()
    {
        if (!(beetleJuiceMaterial != null))
        {
            beetleJuiceMaterial = Addressables.LoadAssetAsync<Material>("RoR2/Base/BeetleGroup/BeetleWard/matBeetleJuice.mat").WaitForCompletion();
        }
        return beetleJuiceMaterial;
    }

    /// <summary>
    /// Tries the generated path constant first, then a literal path. Whichever returns non-null is
    /// cached.
    /// </summary>
    private static GameObject BeetleSpitExplosionPrefab()
    {
        if (beetleSpitExplosionPrefab == null)
        {
            beetleSpitExplosionPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_BeetleQueen.BeetleSpitExplosion_prefab).WaitForCompletion();
        }
        if (beetleSpitExplosionPrefab == null)
        {
            beetleSpitExplosionPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/BeetleQueen/BeetleSpitExplosion.prefab").WaitForCompletion();
        }
        return beetleSpitExplosionPrefab;
    }

    private static GameObject ChargeBeetleSpitPrefab()
    {
        if (chargeBeetleSpitPrefab == null)
        {
            chargeBeetleSpitPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_BeetleQueen.ChargeBeetleSpit_prefab).WaitForCompletion();
        }
        return chargeBeetleSpitPrefab;
    }

    private static GameObject ShatterspleenExplosionPrefab()
    {
        if (shatterspleenExplosionPrefab == null)
        {
            shatterspleenExplosionPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/BleedOnHitAndExplode/BleedOnHitAndExplode_Explosion.prefab").WaitForCompletion();
        }
        return shatterspleenExplosionPrefab;
    }

    /// <summary>
    /// Deals 2.5 times the hit within 8 m, and each body hit gets Slow80 for 3 s. Gold is tried
    /// once for each body not already slowed, so three fresh targets mean three gold attempts.
    /// </summary>
    private static void FireRunaldIceBlast(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
    {
        if (RelicProcChain.Already(damageInfo, RelicProcChain.Ice))
        {
            return;
        }
        Vector3 position = (victimBody ? victimBody.corePosition : damageInfo.position);
        GameObject effectPrefab = IceRingExplosionPrefab();
        if (effectPrefab != null)
        {
            SpawnHitEffect(effectPrefab, position, 8f);
        }
        BlastAttack.Result result = new BlastAttack
        {
            attacker = attackerBody.gameObject,
            inflictor = attackerBody.gameObject,
            teamIndex = (attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player),
            position = position,
            radius = IceBandRadius,
            falloffModel = BlastAttack.FalloffModel.None,
            baseDamage = damageInfo.damage * IceBandDamageCoefficient,
            crit = damageInfo.crit,
            procCoefficient = 0.5f,
            procChainMask = RelicProcChain.Mark(damageInfo, RelicProcChain.Ice),
            damageColorIndex = DamageColorIndex.Item,
            attackerFiltering = AttackerFiltering.Default
        }.Fire();
        if (result.hitPoints == null)
        {
            return;
        }
        foreach (BlastAttack.HitPoint hitPoint in result.hitPoints)
        {
            if (!(hitPoint.hurtBox == null) && !(hitPoint.hurtBox.healthComponent == null) && !(hitPoint.hurtBox.healthComponent.body == null))
            {
                CharacterBody body = hitPoint.hurtBox.healthComponent.body;
                bool wasSlowed = RelicSkillHooks.BodyIsSlowed(body);
                body.AddTimedBuff(RoR2Content.Buffs.Slow80, IceBandSlowDuration);
                if (!wasSlowed)
                {
                    RelicSkillHooks.TryGoldOnSlow(attackerBody, attackerBody.corePosition);
                }
            }
        }
    }

    /// <summary>
    /// The impact point comes from the game's MeteorAttackOnHighDamageUtil. The blast itself is
    /// delayed inside a RelicRunicMeteorStrike, which holds the Blast-marked mask.
    /// </summary>
    private static void FireRunicMeteor(DamageInfo damageInfo, CharacterBody attackerBody, CharacterBody victimBody)
    {
        if (RelicProcChain.Already(damageInfo, RelicProcChain.Blast))
        {
            return;
        }
        Vector3 meteorImpactLocation = MeteorAttackOnHighDamageUtil.GetMeteorImpactLocation(damageInfo, victimBody);
        GameObject strikeObject = new GameObject("RelicRunicMeteor");
        strikeObject.AddComponent<RelicRunicMeteorStrike>().Begin(attackerBody, meteorImpactLocation, damageInfo.crit, RelicProcChain.Mark(damageInfo, RelicProcChain.Blast));
    }

    /// <summary>
    /// Prefabs with an EffectComponent go through EffectManager with the radius as scale and are
    /// sent to clients. Others are instantiated on this machine only, with localScale set to the
    /// radius.
    /// </summary>
    private static void SpawnForcedScaleExplosion(GameObject prefab, Vector3 origin, float radiusMeters)
    {
        if (!(prefab == null))
        {
            EffectData effectData = new EffectData
            {
                origin = origin,
                scale = radiusMeters
            };
            if (prefab.GetComponent<EffectComponent>())
            {
                EffectManager.SpawnEffect(prefab, effectData, transmit: true);
                return;
            }
            GameObject instance = UnityEngine.Object.Instantiate(prefab, origin, Quaternion.identity);
            instance.transform.localScale = Vector3.one * radiusMeters;
        }
    }

    /// <summary>
    /// The clone is made inactive so the particle systems can be switched to hierarchy scaling and
    /// the transform enlarged before any system starts. Reactivating it then plays the enlarged
    /// effect. The instance exists only on this machine.
    /// </summary>
    private static void SpawnGolemLaserExplosion(Vector3 origin)
    {
        GameObject prefab = GolemLaserOuterExplosionPrefab();
        if (prefab == null)
        {
            return;
        }
        GameObject instance = UnityEngine.Object.Instantiate(prefab);
        if (instance == null)
        {
            return;
        }
        instance.SetActive(value: false);
        instance.transform.SetPositionAndRotation(origin, Quaternion.identity);
        foreach (ParticleSystem particleSystem in instance.GetComponentsInChildren<ParticleSystem>(includeInactive: true))
        {
            ParticleSystem.MainModule main = particleSystem.main;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
        }
        instance.transform.localScale *= GolemLaserExplosionVisualMultiplier;
        instance.SetActive(value: true);
    }

    /// <summary>
    /// Builds the clone once. It stays inactive so it never plays by itself, survives scene loads
    /// through DontDestroyOnLoad, and has its inner layers stripped. Returns null when no impact
    /// prefab is found, and the build is tried again on the next call.
    /// </summary>
    private static GameObject GolemLaserOuterExplosionPrefab()
    {
        if (golemLaserOuterExplosionPrefab != null)
        {
            return golemLaserOuterExplosionPrefab;
        }
        GameObject impactPrefab = GolemLaserImpactPrefab();
        if (impactPrefab == null)
        {
            return null;
        }
        golemLaserOuterExplosionPrefab = UnityEngine.Object.Instantiate(impactPrefab);
        golemLaserOuterExplosionPrefab.name = "RelicGolemLaserExplosionOuter";
        golemLaserOuterExplosionPrefab.SetActive(value: false);
        UnityEngine.Object.DontDestroyOnLoad(golemLaserOuterExplosionPrefab);
        StripInnerGolemExplosionVisuals(golemLaserOuterExplosionPrefab);
        return golemLaserOuterExplosionPrefab;
    }

    /// <summary>
    /// Disables every Light, keeps the root's own particle system and any layer
    /// ShouldKeepGolemExplosionLayer accepts, and deactivates the rest. If nothing was kept, every
    /// system is reactivated, so a prefab whose layers all fail the test still shows its full
    /// effect.
    /// </summary>
    private static void StripInnerGolemExplosionVisuals(GameObject root)
    {
        foreach (Light item in root.GetComponentsInChildren<Light>(includeInactive: true))
        {
            item.enabled = false;
        }
        ParticleSystem[] particleSystems = root.GetComponentsInChildren<ParticleSystem>(includeInactive: true);
        int keptCount = 0;
        foreach (ParticleSystem system in particleSystems)
        {
            if (system.transform == root.transform)
            {
                keptCount++;
            }
            else if (ShouldKeepGolemExplosionLayer(system))
            {
                keptCount++;
            }
            else
            {
                system.gameObject.SetActive(value: false);
            }
        }
        if (keptCount == 0)
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                particleSystems[i].gameObject.SetActive(value: true);
            }
        }
    }

    /// <summary>
    /// Matches on the GameObject name plus the renderer's material name. Keep-words are checked
    /// before drop-words, so a label such as "shockwave flare" is kept. Layers matching neither
    /// list are kept only for Donut, Circle or Rectangle emitter shapes.
    /// </summary>
    private static bool ShouldKeepGolemExplosionLayer(ParticleSystem system)
    {
        string label = system.gameObject.name;
        ParticleSystemRenderer particleRenderer = system.GetComponent<ParticleSystemRenderer>();
        if (particleRenderer && particleRenderer.sharedMaterial)
        {
            label = label + " " + particleRenderer.sharedMaterial.name;
        }
        if (NameContainsAny(label, "shockwave", "shock", "ring", "dust", "debris", "rock", "radial", "wave", "smoke"))
        {
            return true;
        }
        if (NameContainsAny(label, "flame", "zap", "flash", "spark", "point", "core", "glow", "flare", "fire", "hitspark", "light"))
        {
            return false;
        }
        ParticleSystemShapeType shapeType = system.shape.shapeType;
        if (shapeType != ParticleSystemShapeType.Donut && shapeType != ParticleSystemShapeType.Circle)
        {
            return shapeType == ParticleSystemShapeType.Rectangle;
        }
        return true;
    }

    /// <summary>
    /// A case-insensitive substring test that returns on the first token found, and false for an
    /// empty token list.
    /// </summary>
    private static bool NameContainsAny(string name, params string[] tokens)
    {
        for (int i = 0; i < tokens.Length; i++)
        {
            if (name.IndexOf(tokens[i], StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same split as SpawnForcedScaleExplosion, but scale is used only on the EffectManager path.
    /// Prefabs without an EffectComponent are instantiated locally at their own size.
    /// </summary>
    private static void SpawnHitEffect(GameObject prefab, Vector3 origin, float scale)
    {
        if (!(prefab == null))
        {
            if (prefab.GetComponent<EffectComponent>())
            {
                EffectManager.SpawnEffect(prefab, new EffectData
                {
                    origin = origin,
                    scale = scale
                }, transmit: true);
            }
            else
            {
                UnityEngine.Object.Instantiate(prefab, origin, Quaternion.identity);
            }
        }
    }

    private static GameObject IceRingExplosionPrefab()
    {
        if (iceRingExplosionPrefab == null)
        {
            iceRingExplosionPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_ElementalRings.IceRingExplosion_prefab).WaitForCompletion();
        }
        return iceRingExplosionPrefab;
    }

    /// <summary>
    /// Falls back to the legacy Resources path when the Addressables load returns null.
    /// </summary>
    private static GameObject BehemothExplosionPrefab()
    {
        if (behemothExplosionPrefab == null)
        {
            behemothExplosionPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Common_VFX.OmniExplosionVFXQuick_prefab).WaitForCompletion();
        }
        if (behemothExplosionPrefab == null)
        {
            behemothExplosionPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniExplosionVFXQuick");
        }
        return behemothExplosionPrefab;
    }

    /// <summary>
    /// The getter is called only to fill scrapLauncherVisualRadius. The 7 m fallback covers a
    /// radius that is still not positive.
    /// </summary>
    private static float ScrapLauncherVisualRadius()
    {
        ToolbotScrapLauncherImpactPrefab();
        return (scrapLauncherVisualRadius > 0f) ? scrapLauncherVisualRadius : ScrapLauncherExplosionRadius;
    }

    /// <summary>
    /// Takes the golem FireLaser state's static hitEffectPrefab when it is set, otherwise loads the
    /// golem explosion prefab.
    /// </summary>
    private static GameObject GolemLaserImpactPrefab()
    {
        if (!(golemLaserImpactPrefab != null))
        {
            golemLaserImpactPrefab = EntityStates.GolemMonster.FireLaser.hitEffectPrefab;
            if (golemLaserImpactPrefab == null)
            {
                golemLaserImpactPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Golem.ExplosionGolem_prefab).WaitForCompletion();
            }
        }
        return golemLaserImpactPrefab;
    }

    /// <summary>
    /// Searches the scrap launcher projectile for an explosion effect: ProjectileExplosion on the
    /// root, then in children (also taking its blastRadius), then ProjectileImpactExplosion's
    /// impactEffect, and finally a separate Toolbot explosion VFX. The whole search runs again on
    /// later calls only if no prefab was found.
    /// </summary>
    private static GameObject ToolbotScrapLauncherImpactPrefab()
    {
        if (!(toolbotScrapLauncherImpactPrefab != null))
        {
            GameObject projectilePrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Toolbot.ToolbotGrenadeLauncherProjectile_prefab).WaitForCompletion();
            if (projectilePrefab != null)
            {
                RoR2.Projectile.ProjectileExplosion projectileExplosion = projectilePrefab.GetComponent<RoR2.Projectile.ProjectileExplosion>();
                if (projectileExplosion == null)
                {
                    projectileExplosion = projectilePrefab.GetComponentInChildren<RoR2.Projectile.ProjectileExplosion>(includeInactive: true);
                }
                if (projectileExplosion != null)
                {
                    if (projectileExplosion.blastRadius > 0f)
                    {
                        scrapLauncherVisualRadius = projectileExplosion.blastRadius;
                    }
                    if (projectileExplosion.explosionEffect)
                    {
                        toolbotScrapLauncherImpactPrefab = projectileExplosion.explosionEffect;
                    }
                }
                if (!(toolbotScrapLauncherImpactPrefab != null))
                {
                    RoR2.Projectile.ProjectileImpactExplosion projectileImpactExplosion = projectilePrefab.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>();
                    if (projectileImpactExplosion == null)
                    {
                        projectileImpactExplosion = projectilePrefab.GetComponentInChildren<RoR2.Projectile.ProjectileImpactExplosion>(includeInactive: true);
                    }
                    if (projectileImpactExplosion != null && projectileImpactExplosion.impactEffect)
                    {
                        toolbotScrapLauncherImpactPrefab = projectileImpactExplosion.impactEffect;
                    }
                }
            }
            if (toolbotScrapLauncherImpactPrefab == null)
            {
                toolbotScrapLauncherImpactPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Toolbot.OmniExplosionVFXToolbotQuick_prefab).WaitForCompletion();
            }
            if (scrapLauncherVisualRadius <= 0f)
            {
                scrapLauncherVisualRadius = ScrapLauncherExplosionRadius;
            }
        }
        return toolbotScrapLauncherImpactPrefab;
    }

    /// <summary>
    /// Falls back to GlobalEventManager.CommonAssets.explodeOnDeathPrefab when the Addressables
    /// load returns null.
    /// </summary>
    private static GameObject WilloWispExplosionPrefab()
    {
        if (willoWispExplosionPrefab == null)
        {
            willoWispExplosionPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_ExplodeOnDeath.WilloWispExplosion_prefab).WaitForCompletion();
        }
        if (willoWispExplosionPrefab == null && GlobalEventManager.CommonAssets.explodeOnDeathPrefab)
        {
            willoWispExplosionPrefab = GlobalEventManager.CommonAssets.explodeOnDeathPrefab;
        }
        return willoWispExplosionPrefab;
    }

    internal static GameObject RunicMeteorImpactPrefab()
    {
        if (runicMeteorImpactPrefab == null)
        {
            runicMeteorImpactPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC2_Items_MeteorAttackOnHighDamage.RunicMeteorStrikeImpact_prefab).WaitForCompletion();
        }
        return runicMeteorImpactPrefab;
    }

    internal static GameObject RunicMeteorPredictPrefab()
    {
        if (runicMeteorPredictPrefab == null)
        {
            runicMeteorPredictPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC2_Items_MeteorAttackOnHighDamage.RunicMeteorStrikePredictionEffect_prefab).WaitForCompletion();
        }
        return runicMeteorPredictPrefab;
    }

    /// <summary>
    /// Total burn damage is (1 + count) * 0.75 times the attacker's damage stat: count 1 at 12
    /// damage gives 18, and count 3 gives 36. damageInfo.attacker is used as the attacker object.
    /// </summary>
    private static void InflictGasolineBurn(DamageInfo damageInfo, GameObject victim, CharacterBody attackerBody, int count)
    {
        InflictDotInfo inflictDotInfo = default(InflictDotInfo);
        inflictDotInfo.attackerObject = damageInfo.attacker;
        inflictDotInfo.victimObject = victim;
        inflictDotInfo.totalDamage = (1 + count) * 0.75f * attackerBody.damage;
        inflictDotInfo.damageMultiplier = 1f;
        inflictDotInfo.dotIndex = DotController.DotIndex.Burn;
        inflictDotInfo.hitHurtBox = damageInfo.inflictedHurtbox;
        InflictDotInfo dotInfo = inflictDotInfo;
        if (attackerBody.inventory != null)
        {
            // CheckDotForUpgrade takes the dot info by ref and may change it based on the
            // attacker's inventory before it is applied. Without an inventory the plain burn is
            // used.
            StrengthenBurnUtils.CheckDotForUpgrade(attackerBody.inventory, ref dotInfo);
        }
        DotController.InflictDot(ref dotInfo);
    }
}
