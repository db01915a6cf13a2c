/*
 * Drives the server-side periodic effects of owned relics on one CharacterBody. Each physics step
 * FixedUpdate advances a set of shared timers; when one reaches its interval it subtracts the
 * interval and PulseKind runs the matching effect once per owned copy of every relic carrying that
 * kind. Sure-proc and forgive-me pulses instead keep per-copy accumulators keyed by relic, effect
 * code and copy index, and forgive-me triggers are spread out through queued bursts. Harpoon speed
 * stacks added by pulses are drained every step afterwards, and a once-per-stage remainder grant
 * is tracked separately.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2;
using RoR2.Projectile;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    internal sealed class RelicTimedEffects : MonoBehaviour
    {
        internal const float BarrierDecayFractionPerSecond = 0.035f;

        /// <summary>
        /// Intervals are seconds of accumulated fixed time, which only advances while the body is
        /// alive on the server.
        /// </summary>
        private const float BarrierInterval = 10f;
        private const float FireworksInterval = 10f;
        private const float CooldownInterval = 5f;
        private const float HarpoonInterval = 10f;
        private const float HarpoonDecayInterval = 0.2f;
        /// <summary>
        /// 20 is the default when an effect gives no positive value; stacks are capped at 50 and
        /// one is removed every 0.2 s, so a full 50 drains in 10 s.
        /// </summary>
        private const int HarpoonStacksPerPulse = 20;
        private const int HarpoonStackCap = 50;
        private const float DaggerInterval = 10f;
        /// <summary>
        /// Each dagger pulse fires two rings of 10 bundles with 3 daggers each: 2 × 10 × 3 = 60
        /// projectiles per owned copy.
        /// </summary>
        private const int DaggerBundles = 10;
        private const int DaggersPerBundle = 3;
        private const float DaggerRadius = 6f;
        private const float DaggerExtraRadius = 3f;
        private const float DaggerDamageCoefficient = 3f;
        private const float HarpoonLiteInterval = 10f;
        private const float HarpoonLiteDuration = 4f;
        private const int HarpoonLiteStackCap = 3;
        private const float NullifyPulseInterval = 10f;
        private const float NullifyPulseRadius = 100f;
        private const float NullifyPulseDuration = 4f;

        private const float LightningPulseInterval = 5f;
        private const float LightningPulseRadius = 100f;
        private const float LightningPulseDamageCoefficient = 15f;
        private const float HealNovaBarrierInterval = 10f;
        private const float MagmaRainInterval = 0.5f;
        private const float SnapfreezePillarInterval = 10f;
        private const float GroundHealInterval = 1f;
        private const float DamageBuffInterval = 10f;
        private const float DamageBuffDuration = 6f;
        private const float BlightNovaInterval = 5f;
        private const float SureProcInterval = 6f;

        /// <summary>
        /// Shared by every instance and loaded on first use by DaggerPrefab.
        /// </summary>
        private static GameObject daggerPrefab;

        private CharacterBody body;
        private float barrierTimer;
        private float fireworksTimer;
        private float cooldownTimer;
        private float harpoonTimer;
        private float harpoonDecayTimer;
        private float daggerTimer;
        private float harpoonLiteTimer;
        private float nullifyPulseTimer;
        private float lightningPulseTimer;
        /// <summary>
        /// Starts at int.MinValue so the first TickRemainder that gets past its ownership check
        /// sees a stage change and clears remainderGranted.
        /// </summary>
        private int remainderStage = int.MinValue;
        private float healNovaBarrierTimer;
        private float magmaRainTimer;
        /// <summary>
        /// Incremented once per magma fire, so successive fires, including those for extra copies
        /// in the same pulse, get consecutive pattern numbers.
        /// </summary>
        private int magmaRainPattern;
        private float snapfreezePillarTimer;
        private float groundHealTimer;
        private float damageBuffTimer;
        private float blightNovaTimer;
        private bool remainderGranted;
        /// <summary>
        /// Entries are never removed, so a copy's progress is kept if the relic is lost and later
        /// held again.
        /// </summary>
        private readonly Dictionary<string, float> forgiveMeTimers = new Dictionary<string, float>();
        private readonly Dictionary<string, float> sureProcTimers = new Dictionary<string, float>();
        /// <summary>
        /// Queued forgive-me bursts, each holding the triggers still to fire and the wait before
        /// the next one.
        /// </summary>
        private readonly List<ForgiveMeBurst> forgiveMeBursts = new List<ForgiveMeBurst>();

        private struct ForgiveMeBurst
        {
            internal int Remaining;
            internal float Wait;
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void FixedUpdate()
        {
            // Effects run on the server only; while the body is dead or lacks health or inventory,
            // every timer is frozen rather than advanced.
            if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive || !body.inventory)
            {
                return;
            }

            // Every timer advances whether or not any relic uses it, so a newly acquired relic
            // fires on the shared schedule rather than a full interval after pickup.
            float dt = Time.fixedDeltaTime;
            barrierTimer += dt;
            fireworksTimer += dt;
            cooldownTimer += dt;
            harpoonTimer += dt;
            daggerTimer += dt;
            harpoonLiteTimer += dt;
            nullifyPulseTimer += dt;
            lightningPulseTimer += dt;
            healNovaBarrierTimer += dt;
            magmaRainTimer += dt;
            snapfreezePillarTimer += dt;
            groundHealTimer += dt;
            damageBuffTimer += dt;
            blightNovaTimer += dt;

            TickSureProc(dt);
            TickForgiveMe(dt);
            TickRemainder();

            // Subtracting the interval instead of zeroing keeps the overshoot so the long-run rate
            // stays exact; at most one pulse per timer fires per step.
            if (barrierTimer >= BarrierInterval)
            {
                barrierTimer -= BarrierInterval;
                // effect.Value is a fraction of full health; a relic held twice with 0.1 adds two
                // barriers of 10% each.
                PulseKind(RelicStatKind.BarrierPulse, effect => AddBarrier(effect.Value));
            }

            if (fireworksTimer >= FireworksInterval)
            {
                fireworksTimer -= FireworksInterval;
                PulseKind(
                    RelicStatKind.FireworksPulse,
                    effect =>
                    {
                        // A positive value is rounded to a firework count, e.g. 2.6 gives 3; zero
                        // or negative falls back to 6.
                        int count = effect.Value > 0f ? Mathf.RoundToInt(effect.Value) : 6;
                        RelicKillHooks.FireFireworks(body, body.corePosition, count);
                    });
            }

            if (cooldownTimer >= CooldownInterval)
            {
                cooldownTimer -= CooldownInterval;
                PulseKind(
                    RelicStatKind.CooldownPulse,
                    effect =>
                    {
                        // Value is the seconds removed from every skill's cooldown, 1 s when not
                        // positive.
                        float s = effect.Value > 0f ? effect.Value : 1f;
                        if (body.skillLocator)
                        {
                            body.skillLocator.DeductCooldownFromAllSkillsServer(s);
                        }
                    });
            }

            if (harpoonTimer >= HarpoonInterval)
            {
                harpoonTimer -= HarpoonInterval;
                PulseKind(
                    RelicStatKind.HarpoonSpeedPulse,
                    effect =>
                    {
                        // Rounded stack count, defaulting to 20; AddHarpoonStacks clamps the total
                        // to the cap.
                        int stacks = effect.Value > 0f ? Mathf.RoundToInt(effect.Value) : HarpoonStacksPerPulse;
                        AddHarpoonStacks(stacks);
                    });
            }

            if (daggerTimer >= DaggerInterval)
            {
                daggerTimer -= DaggerInterval;
                PulseKind(RelicStatKind.DaggerPulse, _ => FireDaggers());
            }

            if (harpoonLiteTimer >= HarpoonLiteInterval)
            {
                harpoonLiteTimer -= HarpoonLiteInterval;
                PulseKind(RelicStatKind.HarpoonLitePulse, _ => AddHarpoonLiteStack());
            }

            if (damageBuffTimer >= DamageBuffInterval)
            {
                damageBuffTimer -= DamageBuffInterval;
                PulseKind(
                    RelicStatKind.DamageBuffPulse,
                    effect =>
                    {
                        // The effect with code "testj6" always uses the 6 s default whatever its
                        // value; other effects use a positive value as the duration.
                        float d = effect.Code == "testj6" || effect.Value <= 0f ? DamageBuffDuration : effect.Value;
                        AddDamageBuff(d);
                    });
            }

            if (nullifyPulseTimer >= NullifyPulseInterval)
            {
                nullifyPulseTimer -= NullifyPulseInterval;
                PulseKind(
                    RelicStatKind.TimedNullifyPulse,
                    effect =>
                    {
                        float d = effect.Value > 0f ? effect.Value : NullifyPulseDuration;
                        PulseZeroDamageAndSlow(d);
                    });
            }

            if (lightningPulseTimer >= LightningPulseInterval)
            {
                lightningPulseTimer -= LightningPulseInterval;
                PulseKind(
                    RelicStatKind.NearbyCapacitorLightningPulse,
                    effect =>
                    {
                        // Value is the damage coefficient of each strike, 15 when not positive.
                        float d = effect.Value > 0f ? effect.Value : LightningPulseDamageCoefficient;
                        PulseCapacitorLightning(d);
                    });
            }

            if (healNovaBarrierTimer >= HealNovaBarrierInterval)
            {
                healNovaBarrierTimer -= HealNovaBarrierInterval;
                PulseKind(
                    RelicStatKind.HealNovaBarrierPulse,
                    effect =>
                    {
                        // Value is passed as the heal nova fraction, 0.5 when not positive.
                        float frac = effect.Value > 0f ? effect.Value : 0.5f;
                        RelicKillHooks.FireHealNova(body, body.corePosition, frac);
                    });
            }

            if (magmaRainTimer >= MagmaRainInterval)
            {
                magmaRainTimer -= MagmaRainInterval;
                PulseKind(
                    RelicStatKind.MagmaRainPulse,
                    effect =>
                    {
                        float grant = effect.Value > 0f ? effect.Value : 1f;
                        RelicReignSkyEffects.FireMagmaRain(body, magmaRainPattern, grant);
                        magmaRainPattern++;
                    });
            }

            if (snapfreezePillarTimer >= SnapfreezePillarInterval)
            {
                snapfreezePillarTimer -= SnapfreezePillarInterval;
                PulseKind(
                    RelicStatKind.SnapfreezePillarPulse,
                    effect =>
                    {
                        // grant defaults to 4 when the value is not positive.
                        float grant = effect.Value > 0f ? effect.Value : 4f;
                        RelicReignSkyEffects.FireSnapfreezeRing(body, grant);
                    });
            }

            if (blightNovaTimer >= BlightNovaInterval)
            {
                blightNovaTimer -= BlightNovaInterval;
                PulseKind(
                    RelicStatKind.BlightNovaPulse,
                    effect =>
                    {
                        // Code "testeb0" or a non-positive value gives 2 novas; otherwise the
                        // rounded value with a floor of 1, so 0.4 gives 1 and 3.6 gives 4.
                        int count = effect.Code == "testeb0" || effect.Value <= 0f
                            ? 2
                            : Mathf.Max(1, Mathf.RoundToInt(effect.Value));
                        RelicKillPulse.FireBlightNova(body, count);
                    });
            }

            // The one-second timer wraps whether or not the body is grounded, so grounding is
            // sampled only at the wrap and a second that ends airborne gives no heal.
            if (groundHealTimer >= GroundHealInterval)
            {
                groundHealTimer -= GroundHealInterval;
                if (RelicStatHooks.IsGrounded(body))
                {
                    PulseKind(
                        RelicStatKind.GroundHealthRegen,
                        effect =>
                        {
                            if (body.healthComponent)
                            {
                                // Value is the fraction of full health healed each grounded
                                // second, once per owned copy, with an empty proc chain mask.
                                body.healthComponent.HealFraction(effect.Value, default);
                            }
                        });
                }
            }

            // Decay runs after the pulses, so stacks added this step can lose one straight away if
            // the decay timer is already due.
            DecayHarpoonStacks(dt);
        }

        /// <summary>
        /// Each owned copy of a forgive-me effect has its own accumulator; whenever one reaches
        /// ForgiveMeInterval a burst of ForgiveMeBurstCount triggers is queued, and queued bursts
        /// then fire one trigger each per 0.2 s until empty.
        /// </summary>
        private void TickForgiveMe(float dt)
        {
            RelicCatalog.ForEachOwned(
                body.inventory,
                (relic, count) =>
                {
                    if (relic.Effects == null)
                    {
                        return;
                    }
                    foreach (RelicEffect effect in relic.Effects)
                    {
                        if (effect.Kind != RelicStatKind.ForgiveMePulse)
                        {
                            continue;
                        }
                        float interval = RelicKillPulse.ForgiveMeInterval(effect);
                        int count2 = RelicKillPulse.ForgiveMeBurstCount(effect);
                        // count is the number of copies held, so two copies keep two independent
                        // timers whose keys end in :0 and :1.
                        for (int remaining = 0; remaining < count; remaining++)
                        {
                            string key = relic.Id + ":" + effect.Code + ":" + remaining;
                            forgiveMeTimers.TryGetValue(key, out float acc);
                            acc += dt;
                            if (acc >= interval)
                            {
                                acc -= interval;
                                // Wait of 0 makes the burst's first trigger fire in this same
                                // call, as the wait drops to or below zero in the loop below.
                                forgiveMeBursts.Add(new ForgiveMeBurst { Remaining = count2, Wait = 0f });
                            }
                            forgiveMeTimers[key] = acc;
                        }
                    }
                });
            // Iterating backwards lets RemoveAt drop finished bursts without skipping an entry;
            // the struct is copied out, so its changes must be written back.
            for (int i = forgiveMeBursts.Count - 1; i >= 0; i--)
            {
                ForgiveMeBurst burst = forgiveMeBursts[i];
                burst.Wait -= dt;
                if (burst.Wait <= 0f && burst.Remaining > 0)
                {
                    RelicKillPulse.TriggerForgiveMe(body, body.corePosition);
                    burst.Remaining--;
                    // Example: a burst of 3 fires its triggers roughly 0, 0.2 and 0.4 s after
                    // being queued, then is removed.
                    burst.Wait = HarpoonDecayInterval;
                }
                if (burst.Remaining <= 0)
                {
                    forgiveMeBursts.RemoveAt(i);
                }
                else
                {
                    forgiveMeBursts[i] = burst;
                }
            }
        }

        /// <summary>
        /// Grants the remainder once per stage after RelicKillPulse.StageAge reaches 60, only while
        /// some owned relic has a ShapingExtraLife kind; the number of copies does not change the
        /// grant.
        /// </summary>
        private void TickRemainder()
        {
            if (!body.inventory)
            {
                return;
            }
            bool wanted = false;
            RelicCatalog.ForEachOwned(
                body.inventory,
                (relic, count) =>
                {
                    if (relic.HasKind(RelicStatKind.ShapingExtraLife))
                    {
                        wanted = true;
                    }
                });
            // Returning here also skips the stage comparison; it catches up on the next call that
            // gets past this point, because it compares against the last stage seen.
            if (!wanted)
            {
                return;
            }
            // With no run instance the stage is taken as 0.
            int stage = Run.instance ? Run.instance.stageClearCount : 0;
            if (stage != remainderStage)
            {
                remainderStage = stage;
                remainderGranted = false;
            }
            // A relic picked up after the 60 s mark grants on the very next step.
            if (!remainderGranted && RelicKillPulse.StageAge >= 60f)
            {
                remainderGranted = true;
                RelicKillPulse.GrantRemainder(body);
            }
        }

        /// <summary>
        /// Calls fire once for every owned copy of each effect whose kind matches, passing the
        /// effect so callers read its Value and Code; a relic with two matching effects held three
        /// times fires six times.
        /// </summary>
        private void PulseKind(RelicStatKind kind, System.Action<RelicEffect> fire)
        {
            RelicCatalog.ForEachOwned(
                body.inventory,
                (relic, count) =>
                {
                    if (relic.Effects == null)
                    {
                        return;
                    }
                    foreach (RelicEffect effect in relic.Effects)
                    {
                        if (effect.Kind != kind)
                        {
                            continue;
                        }
                        for (int i = 0; i < count; i++)
                        {
                            fire(effect);
                        }
                    }
                });
        }

        private void AddBarrier(float fraction)
        {
            if (body.healthComponent)
            {
                // Example: fraction 0.1 on 500 full health adds 50 barrier.
                body.healthComponent.AddBarrier(body.healthComponent.fullHealth * fraction);
            }
        }

        private void AddHarpoonStacks(int stacks)
        {
            BuffDef buff = RelicTimedHooks.HarpoonSpeedBuff;
            if (!buff || !body)
            {
                return;
            }
            // Example: with 40 stacks and 20 requested, max is min(50, 60) = 50, so 10 are added;
            // at or above the cap the loop does not run.
            int max = Mathf.Min(HarpoonStackCap, body.GetBuffCount(buff) + stacks);
            int current = body.GetBuffCount(buff);
            for (int i = current; i < max; i++)
            {
                body.AddBuff(buff);
            }
        }

        private void AddHarpoonLiteStack()
        {
            BuffDef buff = RelicTimedHooks.HarpoonLiteBuff;
            // Each stack is a separate 4 s timed buff, and none is added while 3 or more are
            // active.
            if (!buff || !body || body.GetBuffCount(buff) >= HarpoonLiteStackCap)
            {
                return;
            }
            body.AddTimedBuff(buff, HarpoonLiteDuration);
        }

        private void TickSureProc(float dt)
        {
            RelicCatalog.ForEachOwned(
                body.inventory,
                (relic, count) =>
                {
                    if (relic.Effects == null)
                    {
                        return;
                    }
                    foreach (RelicEffect effect in relic.Effects)
                    {
                        if (effect.Kind != RelicStatKind.SureProcPulse)
                        {
                            continue;
                        }
                        // Code "testec0" or a non-positive value uses the 6 s default; otherwise
                        // the value is the interval in seconds.
                        float interval = effect.Code == "testec0" || effect.Value <= 0f
                            ? SureProcInterval
                            : effect.Value;
                        for (int i = 0; i < count; i++)
                        {
                            string key = relic.Id + ":" + effect.Code + ":" + i;
                            sureProcTimers.TryGetValue(key, out float acc);
                            acc += dt;
                            // At most one grant per copy per step; the overshoot carries into the
                            // next accumulation.
                            if (acc >= interval)
                            {
                                acc -= interval;
                                RelicParrySkill.GrantSureProc(body);
                            }
                            sureProcTimers[key] = acc;
                        }
                    }
                });
        }

        private void AddDamageBuff(float duration)
        {
            BuffDef buff = RelicTimedHooks.DamageBuff;
            if (!buff || !body)
            {
                return;
            }
            // Non-positive durations fall back to 6 s here as well.
            body.AddTimedBuff(buff, duration > 0f ? duration : DamageBuffDuration);
        }

        private void PulseZeroDamageAndSlow(float duration)
        {
            // Called before the body check, so the icon assignment is attempted on every pulse.
            RelicTimedHooks.TryAssignZeroDamageIcon();
            if (!body)
            {
                return;
            }
            BuffDef slow80 = RoR2Content.Buffs.Slow80;
            BuffDef zeroDamage = RelicTimedHooks.ZeroDamageDebuff;
            // Proceeds when at least one of the two buffs exists and applies only those that do.
            if (!slow80 && !zeroDamage)
            {
                return;
            }

            TeamIndex selfTeam = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            float radiusSq = NullifyPulseRadius * NullifyPulseRadius;
            Vector3 center = body.corePosition;
            // Scans teams from TeamIndex.Player up to TeamIndex.Count, skipping the body's own
            // team.
            for (TeamIndex team = TeamIndex.Player; team < TeamIndex.Count; team++)
            {
                if (team == selfTeam)
                {
                    continue;
                }
                ReadOnlyCollection<TeamComponent> members = TeamComponent.GetTeamMembers(team);
                if (members == null)
                {
                    continue;
                }
                foreach (TeamComponent member in members)
                {
                    if (!member || !member.body || member.body == body)
                    {
                        continue;
                    }
                    CharacterBody target = member.body;
                    if (!target.healthComponent || !target.healthComponent.alive)
                    {
                        continue;
                    }
                    // Squared distances avoid a square root: a radius of 100 becomes 10,000.
                    if ((target.corePosition - center).sqrMagnitude > radiusSq)
                    {
                        continue;
                    }
                    if (slow80)
                    {
                        // Both debuffs last the pulse duration, 4 s by default.
                        target.AddTimedBuff(slow80, duration);
                    }
                    if (zeroDamage)
                    {
                        target.AddTimedBuff(zeroDamage, duration);
                    }
                }
            }
        }

        private void PulseCapacitorLightning(float damageCoefficient)
        {
            if (!body)
            {
                return;
            }
            // MarkPending is called before any strike of this pulse is fired.
            RelicCapacitorSkill.MarkPending(body);
            // One crit roll is shared by every strike in the pulse, so all of them crit or none
            // do.
            bool crit = Util.CheckRoll(body.crit, body.master);
            TeamIndex selfTeam = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            float radiusSq = LightningPulseRadius * LightningPulseRadius;
            Vector3 center = body.corePosition;
            for (TeamIndex team = TeamIndex.Player; team < TeamIndex.Count; team++)
            {
                if (team == selfTeam)
                {
                    continue;
                }
                ReadOnlyCollection<TeamComponent> members = TeamComponent.GetTeamMembers(team);
                if (members == null)
                {
                    continue;
                }
                foreach (TeamComponent member in members)
                {
                    if (!member || !member.body || member.body == body)
                    {
                        continue;
                    }
                    CharacterBody target = member.body;
                    if (!target.healthComponent || !target.healthComponent.alive)
                    {
                        continue;
                    }
                    if ((target.corePosition - center).sqrMagnitude > radiusSq)
                    {
                        continue;
                    }
                    // Targets without a main hurt box are skipped.
                    HurtBox hurtBox = target.mainHurtBox;
                    if (hurtBox)
                    {
                        RelicCapacitorSkill.FireLightningStrike(body, hurtBox, damageCoefficient, crit);
                    }
                }
            }
        }

        /// <summary>
        /// Removes one stack per 0.2 s of accumulated time, possibly several in one long step; the
        /// timer resets whenever the body has no stacks, so decay of a fresh set starts from zero.
        /// </summary>
        private void DecayHarpoonStacks(float dt)
        {
            BuffDef buff = RelicTimedHooks.HarpoonSpeedBuff;
            if (!buff || !body || body.GetBuffCount(buff) <= 0)
            {
                harpoonDecayTimer = 0f;
                return;
            }
            harpoonDecayTimer += dt;
            while (harpoonDecayTimer >= HarpoonDecayInterval && body.GetBuffCount(buff) > 0)
            {
                harpoonDecayTimer -= HarpoonDecayInterval;
                body.RemoveBuff(buff);
            }
        }

        private void FireDaggers()
        {
            GameObject prefab = DaggerPrefab();
            if (!prefab || !ProjectileManager.instance)
            {
                return;
            }
            // One crit roll covers all 60 daggers, each dealing three times body damage.
            bool crit = Util.CheckRoll(body.crit, body.master);
            float damage = body.damage * DaggerDamageCoefficient;
            Vector3 center = body.corePosition;
            // Two concentric rings, 6 and 3 units from the core position.
            FireDaggerRing(prefab, center, DaggerRadius, damage, crit);
            FireDaggerRing(prefab, center, DaggerExtraRadius, damage, crit);
        }

        private void FireDaggerRing(
            GameObject prefab,
            Vector3 center,
            float radius,
            float damage,
            bool crit)
        {
            for (int bundle = 0; bundle < DaggerBundles; bundle++)
            {
                // Bundles are 36° apart; each bundle's three daggers aim 120° apart starting from
                // its own yaw, e.g. the third bundle at 72° fires toward 72°, 192° and 312°.
                float ringYaw = bundle * (360f / DaggerBundles);
                Vector3 position = center + Quaternion.Euler(0f, ringYaw, 0f) * Vector3.forward * radius;
                for (int d = 0; d < DaggersPerBundle; d++)
                {
                    float aim = ringYaw + d * 120f;
                    // Adding Vector3.up to forward tilts each dagger 45° upward.
                    Vector3 dir = Quaternion.Euler(0f, aim, 0f) * (Vector3.forward + Vector3.up);
                    FireProjectileInfo info = new FireProjectileInfo
                    {
                        projectilePrefab = prefab,
                        position = position,
                        rotation = Util.QuaternionSafeLookRotation(dir),
                        owner = body.gameObject,
                        damage = damage,
                        force = 0f,
                        crit = crit,
                        damageColorIndex = DamageColorIndex.Bleed,
                    };
                    // Each projectile carries the bleed damage colour and no force.
                    ProjectileManager.instance.FireProjectile(info);
                }
            }
        }

        /// <summary>
        /// Loads the dagger projectile through Addressables on first call, blocking until it
        /// completes, and caches it in the static field.
        /// </summary>
        private static GameObject DaggerPrefab()
        {
            if (!daggerPrefab)
            {
                daggerPrefab = Addressables
                    .LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Dagger.DaggerProjectile_prefab)
                    .WaitForCompletion();
            }
            return daggerPrefab;
        }
    }
}
