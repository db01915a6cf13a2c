/*
 * Runs the timed relic effects for one body on the server. Each physics step FixedUpdate advances
 * one accumulator per effect family and subtracts the interval when it is reached. It then calls
 * PulseKind, which finds every owned relic effect of that kind and fires it once per stacked copy.
 * Sure Proc and Forgive Me instead keep one timer per copy in dictionaries, and Forgive Me queues
 * multi-shot bursts that fire across later steps. The Piece of Remainder reward is granted once
 * per stage, and Harpoon Speed stacks added by pulses are stripped one at a time by
 * DecayHarpoonStacks at the end of each step.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BepInEx;
using HG;
using R2API;
using RoR2.Items;
using RoR2.ScriptableObjects;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using RoR2;
using RoR2.Projectile;

namespace RoR2FirstMod.Relics
{
    // Drives every relic effect that fires on a fixed cadence.
    internal sealed class RelicTimedEffects : MonoBehaviour
    {
        internal const float BarrierDecayFractionPerSecond = 0.035f;
        private const float BarrierInterval = 10f;
        private const float FireworksInterval = 10f;
        private const float CooldownInterval = 5f;
        private const float HarpoonInterval = 10f;
        private const float HarpoonDecayInterval = 0.2f;
        /// <summary>
        /// HarpoonStacksPerPulse is only the default per copy; HarpoonStackCap bounds the total
        /// that pulses can build.
        /// </summary>
        private const int HarpoonStacksPerPulse = 20;
        private const int HarpoonStackCap = 50;
        private const float DaggerInterval = 10f;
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
        /// Shared across all instances and loaded on first use by DaggerPrefab.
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
        private float healNovaBarrierTimer;
        private float magmaRainTimer;
        /// <summary>
        /// Passed to FireMagmaRain as the pattern index and bumped once per fire, so with two
        /// copies it advances by two per pulse. It is never reset.
        /// </summary>
        private int magmaRainPattern;
        private float snapfreezePillarTimer;
        private float groundHealTimer;
        private float damageBuffTimer;
        private float blightNovaTimer;
        // Stage (stageClearCount) last observed, and whether the Piece of
        // Remainder reward has been granted during it.
        private int remainderStage = int.MinValue;
        private bool remainderGranted;

        /// <summary>
        /// Per-copy accumulators keyed as relic id, effect code and copy index joined by colons.
        /// Entries are created on first tick and kept afterward.
        /// </summary>
        private readonly Dictionary<string, float> forgiveMeTimers = new Dictionary<string, float>();
        private readonly Dictionary<string, float> sureProcTimers = new Dictionary<string, float>();

        // One in-flight Forgive Me burst awaiting its next shot.
        private struct ForgiveMeBurst
        {
            internal int Remaining;
            internal float Wait;
        }

        /// <summary>
        /// Bursts still firing. Several can overlap when copies reach their intervals close
        /// together.
        /// </summary>
        private readonly List<ForgiveMeBurst> forgiveMeBursts = new List<ForgiveMeBurst>();

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void FixedUpdate()
        {
            // Only the server runs these effects. All timers freeze while the body is dead or
            // lacks an inventory, and resume where they stopped.
            if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive || !body.inventory)
            {
                return;
            }

            // Each family timer runs whether or not a matching relic is owned, so a newly gained
            // relic fires at the next shared boundary, not a full interval after pickup.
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

            // Subtracting the interval instead of zeroing keeps the overshoot, so the 10-second
            // cadence does not drift by a step each cycle.
            if (barrierTimer >= BarrierInterval)
            {
                barrierTimer -= BarrierInterval;
                // The value is a fraction of full health. For example, a value of 0.1 with two
                // copies adds 20% of full health as barrier.
                PulseKind(RelicStatKind.BarrierPulse, effect => AddBarrier(effect.Value));
            }

            if (fireworksTimer >= FireworksInterval)
            {
                fireworksTimer -= FireworksInterval;
                PulseKind(RelicStatKind.FireworksPulse, effect =>
                {
                    // Non-positive values fall back to 6 fireworks; a value of 2.6 rounds to 3.
                    int count = effect.Value > 0f ? Mathf.RoundToInt(effect.Value) : 6;
                    RelicKillHooks.FireFireworks(body, body.corePosition, count);
                });
            }

            if (cooldownTimer >= CooldownInterval)
            {
                cooldownTimer -= CooldownInterval;
                PulseKind(RelicStatKind.CooldownPulse, effect =>
                {
                    // The default takes one second off every skill cooldown per copy.
                    float seconds = effect.Value > 0f ? effect.Value : 1f;
                    if (body.skillLocator)
                    {
                        body.skillLocator.DeductCooldownFromAllSkillsServer(seconds);
                    }
                });
            }

            if (harpoonTimer >= HarpoonInterval)
            {
                harpoonTimer -= HarpoonInterval;
                PulseKind(RelicStatKind.HarpoonSpeedPulse, effect =>
                {
                    // The default is 20 stacks per copy; AddHarpoonStacks clamps the total.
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
                PulseKind(RelicStatKind.DamageBuffPulse, effect =>
                {
                    // This effect code, or a non-positive value, always uses the 6-second default
                    // duration.
                    float dur = effect.Code == "testj6" || effect.Value <= 0f
                        ? DamageBuffDuration
                        : effect.Value;
                    AddDamageBuff(dur);
                });
            }

            if (nullifyPulseTimer >= NullifyPulseInterval)
            {
                nullifyPulseTimer -= NullifyPulseInterval;
                PulseKind(RelicStatKind.TimedNullifyPulse, effect =>
                {
                    float dur = effect.Value > 0f ? effect.Value : NullifyPulseDuration;
                    PulseZeroDamageAndSlow(dur);
                });
            }

            if (lightningPulseTimer >= LightningPulseInterval)
            {
                lightningPulseTimer -= LightningPulseInterval;
                PulseKind(RelicStatKind.NearbyCapacitorLightningPulse, effect =>
                {
                    // The default is a 15× damage coefficient per strike.
                    float k = effect.Value > 0f ? effect.Value : LightningPulseDamageCoefficient;
                    PulseCapacitorLightning(k);
                });
            }

            if (healNovaBarrierTimer >= HealNovaBarrierInterval)
            {
                healNovaBarrierTimer -= HealNovaBarrierInterval;
                PulseKind(RelicStatKind.HealNovaBarrierPulse, effect =>
                {
                    // A non-positive value becomes 0.5 before reaching FireHealNova.
                    float frac = effect.Value > 0f ? effect.Value : 0.5f;
                    RelicKillHooks.FireHealNova(body, body.corePosition, frac);
                });
            }

            if (magmaRainTimer >= MagmaRainInterval)
            {
                magmaRainTimer -= MagmaRainInterval;
                PulseKind(RelicStatKind.MagmaRainPulse, effect =>
                {
                    float scale = effect.Value > 0f ? effect.Value : 1f;
                    // FireMagmaRain receives the running pattern index and a scale that defaults
                    // to 1.
                    RelicReignSkyEffects.FireMagmaRain(body, magmaRainPattern, scale);
                    magmaRainPattern++;
                });
            }

            if (snapfreezePillarTimer >= SnapfreezePillarInterval)
            {
                snapfreezePillarTimer -= SnapfreezePillarInterval;
                PulseKind(RelicStatKind.SnapfreezePillarPulse, effect =>
                {
                    // A non-positive value becomes 4 before reaching FireSnapfreezeRing.
                    float k = effect.Value > 0f ? effect.Value : 4f;
                    RelicReignSkyEffects.FireSnapfreezeRing(body, k);
                });
            }

            if (blightNovaTimer >= BlightNovaInterval)
            {
                blightNovaTimer -= BlightNovaInterval;
                PulseKind(RelicStatKind.BlightNovaPulse, effect =>
                {
                    // This code or a non-positive value gives 2 waves. Otherwise the value is
                    // rounded with a floor of 1, so 0.4 gives 1 wave and 2.6 gives 3.
                    int waves = effect.Code == "testeb0" || effect.Value <= 0f
                        ? 2
                        : Mathf.Max(1, Mathf.RoundToInt(effect.Value));
                    RelicKillPulse.FireBlightNova(body, waves);
                });
            }

            if (groundHealTimer >= GroundHealInterval)
            {
                groundHealTimer -= GroundHealInterval;
                // Groundedness is sampled only on the one-second tick. The timer still advances
                // while airborne, so no ticks are banked for landing.
                if (RelicStatHooks.IsGrounded(body))
                {
                    PulseKind(RelicStatKind.GroundHealthRegen, effect =>
                    {
                        if (body.healthComponent)
                        {
                            // The value is used with no fallback, so an effect value of 0 heals
                            // nothing; default passes an empty proc chain mask.
                            body.healthComponent.HealFraction(effect.Value, default);
                        }
                    });
                }
            }

            // Decay runs every step, after the Harpoon pulse, so stacks added in this step already
            // count toward this step's removal check.
            DecayHarpoonStacks(dt);
        }

        // Each copy keeps its own timer, then queues a burst whose shots fire 0.2s apart.
        private void TickForgiveMe(float dt)
        {
            // Only relics currently owned advance their per-copy timers. Copies no longer held
            // stop ticking but keep their stored time.
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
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
                    // Interval and burst size come from the effect and are read once for all
                    // copies.
                    float interval = RelicKillPulse.ForgiveMeInterval(effect);
                    int shots = RelicKillPulse.ForgiveMeBurstCount(effect);
                    for (int i = 0; i < count; i++)
                    {
                        // Copy i gets its own key, so each copy keeps its own phase no matter when
                        // the other copies fire.
                        string key = relic.Id + ":" + effect.Code + ":" + i;
                        forgiveMeTimers.TryGetValue(key, out float t);
                        t += dt;
                        if (t >= interval)
                        {
                            t -= interval;
                            // A wait of 0 makes the first shot fire in the loop below, within this
                            // same call.
                            forgiveMeBursts.Add(new ForgiveMeBurst { Remaining = shots, Wait = 0f });
                        }
                        forgiveMeTimers[key] = t;
                    }
                }
            });

            // Walks backward so RemoveAt does not shift bursts that have not been visited yet.
            for (int i = forgiveMeBursts.Count - 1; i >= 0; i--)
            {
                ForgiveMeBurst burst = forgiveMeBursts[i];
                burst.Wait -= dt;
                // A burst queued with a count of 0 or less never fires; it is dropped below on the
                // same step.
                if (burst.Wait <= 0f && burst.Remaining > 0)
                {
                    RelicKillPulse.TriggerForgiveMe(body, body.corePosition);
                    burst.Remaining -= 1;
                    // Example: a 3-shot burst queued at time T fires at T, about T+0.2 and about
                    // T+0.4, each rounded up to a physics step.
                    burst.Wait = 0.2f; // 5 shots per second
                }
                if (burst.Remaining <= 0)
                {
                    forgiveMeBursts.RemoveAt(i);
                }
                else
                {
                    // ForgiveMeBurst is a struct, so the modified copy must be written back into
                    // the list.
                    forgiveMeBursts[i] = burst;
                }
            }
        }

        // While a relic with the Piece of Remainder effect is owned, grants its
        // reward once per stage after the stage has run for a minute.
        private void TickRemainder()
        {
            if (!body.inventory)
            {
                return;
            }
            bool wanted = false;
            // Any owned relic with the ShapingExtraLife kind enables the reward, however many
            // copies there are.
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (relic.HasKind(RelicStatKind.ShapingExtraLife))
                {
                    wanted = true;
                }
            });
            if (!wanted)
            {
                return;
            }
            // Without a run the stage reads as 0. The int.MinValue start makes the first observed
            // stage count as new.
            int stage = Run.instance ? Run.instance.stageClearCount : 0;
            if (stage != remainderStage)
            {
                remainderStage = stage;
                remainderGranted = false;
            }
            // StageAge comes from RelicKillPulse. The flag is set before granting, so each tracker
            // gives the reward at most once per stage.
            if (!remainderGranted && RelicKillPulse.StageAge >= 60f)
            {
                remainderGranted = true;
                RelicKillPulse.GrantRemainder(body);
            }
        }

        /// <summary>
        /// Calls fire once per copy for each matching effect, so a relic listing the same kind
        /// twice fires both entries.
        /// </summary>
        private void PulseKind(RelicStatKind kind, System.Action<RelicEffect> fire)
        {
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (relic.Effects == null)
                {
                    return;
                }
                // Pulses scale linearly with stack count; the per-effect value
                // is the per-interval base shared by every copy.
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

        /// <summary>
        /// Converts the fraction to an absolute barrier using full health at pulse time.
        /// </summary>
        private void AddBarrier(float fraction)
        {
            if (body.healthComponent)
            {
                body.healthComponent.AddBarrier(body.healthComponent.fullHealth * fraction);
            }
        }

        // Adds `stacks` Harpoon Speed buffs up to the stack cap; DecayHarpoonStacks
        // removes them again over time.
        private void AddHarpoonStacks(int stacks)
        {
            BuffDef buff = RelicTimedHooks.HarpoonSpeedBuff;
            if (!buff || !body)
            {
                return;
            }
            // Example: with 40 stacks and 20 added, the target is min(50, 60) = 50, so 10 are
            // added. At or above 50, nothing is added or removed.
            int target = Mathf.Min(HarpoonStackCap, body.GetBuffCount(buff) + stacks);
            int current = body.GetBuffCount(buff);
            while (current < target)
            {
                body.AddBuff(buff);
                current++;
            }
        }

        // Adds one timed Harpoon Speed lite stack while below its cap.
        private void AddHarpoonLiteStack()
        {
            BuffDef buff = RelicTimedHooks.HarpoonLiteBuff;
            // The cap counts existing stacks, so at 3 the pulse is skipped rather than refreshing
            // one. Each added stack lasts 4 seconds.
            if (!buff || !body || body.GetBuffCount(buff) >= HarpoonLiteStackCap)
            {
                return;
            }
            body.AddTimedBuff(buff, HarpoonLiteDuration);
        }

        // Grants a sure proc each time a copy's own timer reaches its period.
        private void TickSureProc(float dt)
        {
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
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
                    // This code, or a non-positive value, uses the 6-second default period.
                    float period = effect.Code == "testec0" || effect.Value <= 0f
                        ? SureProcInterval
                        : effect.Value;
                    // Each copy ticks its own timer.
                    for (int i = 0; i < count; i++)
                    {
                        string key = relic.Id + ":" + effect.Code + ":" + i;
                        sureProcTimers.TryGetValue(key, out float t);
                        t += dt;
                        // At most one grant per copy per step, since the check is an if, not a
                        // loop.
                        if (t >= period)
                        {
                            t -= period;
                            RelicParrySkill.GrantSureProc(body);
                        }
                        sureProcTimers[key] = t;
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
            // Falls back to 6 seconds for a non-positive duration.
            body.AddTimedBuff(buff, duration > 0f ? duration : DamageBuffDuration);
        }

        /// <summary>
        /// Applies Slow80 and the zero-damage debuff for the given duration to each living body
        /// within 100 units on any team but the owner's.
        /// </summary>
        private void PulseZeroDamageAndSlow(float duration)
        {
            // Called before the body check, so the icon assignment is attempted on every pulse.
            RelicTimedHooks.TryAssignZeroDamageIcon();
            if (!body)
            {
                return;
            }
            BuffDef slow = RoR2Content.Buffs.Slow80;
            BuffDef zero = RelicTimedHooks.ZeroDamageDebuff;
            // Proceeds if either buff exists and applies only the ones that do.
            if (!slow && !zero)
            {
                return;
            }
            // A body without a team component counts as TeamIndex.None, so no team is skipped.
            TeamIndex ownTeam = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            float rangeSq = NullifyPulseRadius * NullifyPulseRadius;
            Vector3 origin = body.corePosition;
            // Indices run from just past Neutral up to Count, so neutral bodies are never
            // affected.
            for (TeamIndex t = TeamIndex.Neutral + 1; t < TeamIndex.Count; t++)
            {
                if (t == ownTeam)
                {
                    continue;
                }
                ReadOnlyCollection<TeamComponent> teamMembers = TeamComponent.GetTeamMembers(t);
                if (teamMembers == null)
                {
                    continue;
                }
                foreach (TeamComponent teamMember in teamMembers)
                {
                    if (!teamMember || !teamMember.body || teamMember.body == body)
                    {
                        continue;
                    }
                    CharacterBody target = teamMember.body;
                    if (!target.healthComponent || !target.healthComponent.alive)
                    {
                        continue;
                    }
                    // Squared distances avoid a square root: the 100-unit radius becomes 10,000.
                    if ((target.corePosition - origin).sqrMagnitude > rangeSq)
                    {
                        continue;
                    }
                    if (slow)
                    {
                        target.AddTimedBuff(slow, duration);
                    }
                    if (zero)
                    {
                        target.AddTimedBuff(zero, duration);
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
            // The owner is marked before any strike fires, and the single crit roll below is
            // shared by every strike in this pulse.
            RelicCapacitorSkill.MarkPending(body);
            bool crit = Util.CheckRoll(body.crit, body.master);
            TeamIndex ownTeam = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            float rangeSq = NullifyPulseRadius * NullifyPulseRadius;
            Vector3 origin = body.corePosition;
            for (TeamIndex t = TeamIndex.Neutral + 1; t < TeamIndex.Count; t++)
            {
                if (t == ownTeam)
                {
                    continue;
                }
                ReadOnlyCollection<TeamComponent> teamMembers = TeamComponent.GetTeamMembers(t);
                if (teamMembers == null)
                {
                    continue;
                }
                foreach (TeamComponent teamMember in teamMembers)
                {
                    if (!teamMember || !teamMember.body || teamMember.body == body)
                    {
                        continue;
                    }
                    CharacterBody target = teamMember.body;
                    if (!target.healthComponent || !target.healthComponent.alive)
                    {
                        continue;
                    }
                    if ((target.corePosition - origin).sqrMagnitude > rangeSq)
                    {
                        continue;
                    }
                    // Bodies without a main hurt box cannot be targeted and are skipped.
                    HurtBox mainHurtBox = target.mainHurtBox;
                    if (!mainHurtBox)
                    {
                        continue;
                    }
                    RelicCapacitorSkill.FireLightningStrike(body, mainHurtBox, damageCoefficient, crit);
                }
            }
        }

        // Removes one Harpoon Speed stack every HarpoonDecayInterval while any remain.
        private void DecayHarpoonStacks(float dt)
        {
            BuffDef buff = RelicTimedHooks.HarpoonSpeedBuff;
            if (!buff || !body || body.GetBuffCount(buff) <= 0)
            {
                // Resetting while no stacks remain means new stacks wait a full 0.2 seconds before
                // the first removal.
                harpoonDecayTimer = 0f;
                return;
            }
            harpoonDecayTimer += dt;
            // Example: 20 stacks drain in about 4 seconds. The loop also catches up if one long
            // step covers several intervals.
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
            // One crit roll and 3× body damage apply to all 60 daggers: two rings, radius 6 and 3,
            // each of 10 bundles of 3.
            bool crit = Util.CheckRoll(body.crit, body.master);
            float damage = body.damage * DaggerDamageCoefficient;
            Vector3 center = body.corePosition;
            FireDaggerRing(prefab, center, DaggerRadius, damage, crit);
            FireDaggerRing(prefab, center, DaggerExtraRadius, damage, crit);
        }

        /// <summary>
        /// Fires DaggerBundles × DaggersPerBundle projectiles from points on a horizontal circle
        /// around the center.
        /// </summary>
        private void FireDaggerRing(GameObject prefab, Vector3 center, float radius, float damage, bool crit)
        {
            for (int bundle = 0; bundle < DaggerBundles; bundle++)
            {
                // Bundles sit 36 degrees apart, and the three daggers in a bundle fan out 120
                // degrees apart from its yaw; for example, bundle 1 aims at 36, 156 and 276
                // degrees.
                float baseYaw = bundle * (360f / DaggerBundles);
                // Example: bundle 1 on the 6-unit ring is placed 6 units from the center at 36
                // degrees yaw, at core height.
                Vector3 position = center + (Quaternion.Euler(0f, baseYaw, 0f) * Vector3.forward) * radius;
                for (int d = 0; d < DaggersPerBundle; d++)
                {
                    Vector3 direction = Quaternion.Euler(0f, baseYaw + d * (360f / DaggersPerBundle), 0f)
                        * (Vector3.forward + Vector3.up);
                    FireProjectileInfo info = new FireProjectileInfo
                    {
                        projectilePrefab = prefab,
                        position = position,
                        rotation = Util.QuaternionSafeLookRotation(direction),
                        owner = body.gameObject,
                        damage = damage,
                        force = 0f,
                        crit = crit,
                        damageColorIndex = DamageColorIndex.Bleed,
                    };
                    ProjectileManager.instance.FireProjectile(info);
                }
            }
        }

        private static GameObject DaggerPrefab()
        {
            if (!daggerPrefab)
            {
                // WaitForCompletion blocks until the asset loads, so only the first call pays for
                // the load.
                daggerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Dagger.DaggerProjectile_prefab).WaitForCompletion();
            }
            return daggerPrefab;
        }
    }
}
