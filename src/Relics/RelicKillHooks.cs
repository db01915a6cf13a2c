/*
 * Runs relic effects on the server when a character dies, and offers a few of them as entry points
 * for other relic code. The global death event is routed through the killer's owned relics, and
 * each effect kind dispatches to a helper that spawns a networked object, queues an orb, drops a
 * pickup or edits skill cooldowns. The helpers load their game assets on first use through
 * Addressables and cache them in static fields. Heal novas work in two parts: a purely visual
 * pulse whose own healing is zeroed by the pulse-state hook, and a one-second delayed object that
 * does the real healing. Register must run before any effect fires, and Unregister removes both
 * handlers.
 */
using System.Collections.Generic;
using System.Reflection;
using EntityStates;
using EntityStates.Drone.DroneCopycat;
using HG;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using RoR2BepInExPack;
using RoR2FirstMod.RelicRuntime;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics;

/// <summary>
/// Static hub for on-kill relic effects, with private helper components for the freeze disc orb,
/// the pinned black hole and the delayed heal nova.
/// </summary>
internal static class RelicKillHooks
{
    /// <summary>
    /// Default tuning values; several are used only as fallbacks when a relic's configured value or
    /// a reflected game field is missing or not positive.
    /// </summary>
    private const int FireworkCount = 3;
    private const float FireworkDamageCoefficient = 1f;
    private const float BlackHoleDuration = 4f;
    private const float FreezeDiscDamageCoefficient = 2f;
    private const int FreezeDiscBounces = 6;
    private const float HealNovaDelaySeconds = 1f;
    private const float CooldownOnKillSeconds = 1f;
    private const int SquidTurretCount = 2;
    private const float SquidTurretRadius = 3f;
    private const float SquidTurretDamageMultiplier = 5f;
    /// <summary>
    /// Used only as a fallback radius for marked nova pulses; the actual ally heal and the visual
    /// effects use a literal radius of 60.
    /// </summary>
    private const float HealNovaRadius = 60f;
    private const float HealFraction = 0.5f;
    private const float DefaultDiscBounceRange = 40f;
    private const float DefaultDiscTravelSpeed = 40f;
    private const float DefaultProcCoefficient = 1f;
    private const float DefaultDamageCoefficientPerBounce = 1f;

    /// <summary>
    /// Lazily loaded asset caches, each filled by its accessor method on first call and reused
    /// afterwards.
    /// </summary>
    private static GameObject? fireworkLauncherPrefab;
    private static GameObject? gravSpherePrefab;
    private static GameObject? healNovaPulsePrefab;
    private static GameObject? healNovaChargePrefab;
    private static GameObject? freezeDiscOrbEffect;
    private static PickupDropTable? smallChestDropTable;
    private static CharacterSpawnCard? squidTurretSpawnCard;

    /// <summary>
    /// Subscribes the death handler and the heal nova pulse hook; calling it twice would add each
    /// handler twice.
    /// </summary>
    internal static void Register()
    {
        GlobalEventManager.onCharacterDeathGlobal += GlobalEventManager_onCharacterDeathGlobal;
        On.EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse.OnEnter += TeleporterHealNovaPulse_OnEnter;
    }

    /// <summary>
    /// Removes exactly the two handlers that Register adds.
    /// </summary>
    internal static void Unregister()
    {
        GlobalEventManager.onCharacterDeathGlobal -= GlobalEventManager_onCharacterDeathGlobal;
        On.EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse.OnEnter -= TeleporterHealNovaPulse_OnEnter;
    }

    /// <summary>
    /// Resolves the kill origin once, then walks every relic the attacker owns with its stack count
    /// and fires each effect kind that relic carries.
    /// </summary>
    private static void GlobalEventManager_onCharacterDeathGlobal(DamageReport report)
    {
        // Effects only run on the server and need an attacker body with an inventory, so
        // environment or inventory-less kills do nothing.
        if (!NetworkServer.active || report == null || !report.attackerBody || !report.attackerBody.inventory)
        {
            return;
        }

        CharacterBody attackerBody = report.attackerBody;
        // Kills of the attacker's own team never trigger relics.
        if (attackerBody.teamComponent && report.victimTeamIndex == attackerBody.teamComponent.teamIndex)
        {
            return;
        }

        // Origin falls back from the victim's core position, to the damage position, to the
        // attacker's own core position.
        Vector3 origin = report.victimBody
            ? report.victimBody.corePosition
            : report.damageInfo != null
                ? report.damageInfo.position
                : attackerBody.corePosition;

        // The callback is given the relic and how many copies are owned; most effects repeat once
        // per copy.
        RelicCatalog.ForEachOwned(attackerBody.inventory, delegate (RelicInfo relic, int count)
        {
            if (relic.Effects == null)
            {
                return;
            }

            foreach (RelicEffect effect in relic.Effects)
            {
                if (effect.Kind == RelicStatKind.FireworksOnKill)
                {
                    // If the killing blow already came from a relic firework, no new fireworks
                    // launch, which stops fireworks kills from chaining endlessly.
                    if (RelicProcChain.Already(report.damageInfo, RelicProcChain.Firework))
                    {
                        continue;
                    }
                    // The effect value is rounded to a shot count, falling back to three when it
                    // rounds below one; for example 4.4 gives 4 and 0.4 gives 3, and each copy
                    // launches its own salvo.
                    int configured = Mathf.RoundToInt(effect.Value);
                    int remaining = configured >= 1 ? configured : FireworkCount;
                    for (int i = 0; i < count; i++)
                    {
                        FireFireworks(attackerBody, origin, remaining, null);
                    }
                }
                else if (effect.Kind == RelicStatKind.BlackHoleOnKill)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // The effect value is a chance fraction scaled to a percentage for the
                        // luck-aware roll; 0.1 means 10 percent, and three copies make three
                        // separate rolls, so several black holes can spawn from one kill.
                        if (Util.CheckRoll(effect.Value * 100f, attackerBody.master))
                        {
                            FireBlackHole(attackerBody, origin);
                        }
                    }
                }
                else if (effect.Kind == RelicStatKind.HealNovaOnKill)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (Util.CheckRoll(effect.Value * 100f, attackerBody.master))
                        {
                            // Kill-triggered novas pass zero barrier, so they only heal.
                            FireHealNova(attackerBody, origin, 0f);
                        }
                    }
                }
                else if (effect.Kind == RelicStatKind.FreezeDiscOnKill)
                {
                    // A kill made by a relic disc does not launch another disc.
                    if (RelicProcChain.Already(report.damageInfo, RelicProcChain.Disc))
                    {
                        continue;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        if (Util.CheckRoll(effect.Value * 100f, attackerBody.master))
                        {
                            FireFreezeDisc(attackerBody, origin, report.victimBody, report.damageInfo);
                        }
                    }
                }
                else if (effect.Kind == RelicStatKind.CooldownOnKill)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Each copy deducts its amount again, so two copies at 0.5 seconds remove
                        // one second in total; a non-positive value falls back to one second.
                        ShortenAllCooldowns(attackerBody, effect.Value > 0f ? effect.Value : CooldownOnKillSeconds);
                    }
                }
                else if (effect.Kind == RelicStatKind.ChestItemOnKill)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (Util.CheckRoll(effect.Value * 100f, attackerBody.master))
                        {
                            DropChestItem(origin);
                        }
                    }
                }
                else if (effect.Kind == RelicStatKind.GroundPearlOnKill)
                {
                    // The pearl chance is only rolled while the attacker is grounded.
                    if (RelicStatHooks.IsGrounded(attackerBody))
                    {
                        for (int i = 0; i < count; i++)
                        {
                            if (Util.CheckRoll(effect.Value * 100f, attackerBody.master))
                            {
                                DropIrradiantPearl(origin);
                            }
                        }
                    }
                }
                else if (effect.Kind == RelicStatKind.SquidTurretsOnKill)
                {
                    for (int i = 0; i < count; i++)
                    {
                        SpawnSquidTurrets(attackerBody, origin);
                    }
                }
                else if (effect.Kind == RelicStatKind.WightOnKill)
                {
                    // No wights are fired while the pulse flag is set; the effect also fires once
                    // per copy inside FireWights rather than rolling a chance.
                    if (RelicKillPulse.IsForgiveMePulse)
                    {
                        continue;
                    }
                    FireWights(attackerBody, origin, count, report.damageInfo);
                }
            }
        });
    }

    /// <summary>
    /// Entry point for other relic code to fire wights from every owned wight relic, with no source
    /// damage passed on.
    /// </summary>
    internal static void FireOwnedWights(CharacterBody attackerBody, Vector3 origin)
    {
        if (!attackerBody || !attackerBody.inventory)
        {
            return;
        }

        RelicCatalog.ForEachOwned(attackerBody.inventory, delegate (RelicInfo relic, int count)
        {
            if (relic.Effects == null)
            {
                return;
            }

            foreach (RelicEffect effect in relic.Effects)
            {
                if (effect.Kind == RelicStatKind.WightOnKill)
                {
                    FireWights(attackerBody, origin, count, null);
                }
            }
        });
    }

    /// <summary>
    /// Fires one wight per owned copy through RelicKillPulse.
    /// </summary>
    private static void FireWights(CharacterBody attackerBody, Vector3 origin, int count, DamageInfo? source)
    {
        for (int i = 0; i < count; i++)
        {
            RelicKillPulse.FireWight(attackerBody, origin, source);
        }
    }

    private static void FireFireworks(CharacterBody attackerBody, Vector3 origin)
    {
        FireFireworks(attackerBody, origin, FireworkCount);
    }

    /// <summary>
    /// Spawns a networked firework launcher above the origin that fires the given number of rockets
    /// for the attacker's team.
    /// </summary>
    internal static void FireFireworks(CharacterBody attackerBody, Vector3 origin, int remaining, DamageInfo? source = null)
    {
        // Skips launching when the source damage is already marked as firework damage.
        if (RelicProcChain.Already(source, RelicProcChain.Firework))
        {
            return;
        }

        // If the prefab fails to load nothing is spawned.
        GameObject launcherPrefab = FireworkLauncherPrefab();
        if (!launcherPrefab)
        {
            return;
        }

        // One unit above the origin so the launcher does not start inside the ground.
        GameObject launcher = UnityEngine.Object.Instantiate(launcherPrefab, origin + Vector3.up, Quaternion.identity);
        FireworkLauncher firework = launcher.GetComponent<FireworkLauncher>();
        if (firework)
        {
            firework.owner = attackerBody.gameObject;
            firework.team = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;
            // Crit is rolled once for the whole launcher.
            firework.crit = Util.CheckRoll(attackerBody.crit, attackerBody.master);
            firework.remaining = remaining;
            firework.damageCoefficient = FireworkDamageCoefficient;
            // Marks the rockets' proc chain so kills they make are seen by the firework check in
            // the death handler.
            firework.procChainMask = RelicProcChain.Mark(source, RelicProcChain.Firework);
        }

        NetworkServer.Spawn(launcher);
    }

    /// <summary>
    /// Spawns a stationary gravity sphere at the origin owned by the attacker's team, with its pull
    /// and lifetime both set to four seconds.
    /// </summary>
    private static void FireBlackHole(CharacterBody attackerBody, Vector3 origin)
    {
        GameObject gravPrefab = GravSpherePrefab();
        if (!gravPrefab)
        {
            return;
        }

        GameObject grav = UnityEngine.Object.Instantiate(gravPrefab, origin, Quaternion.identity);
        ProjectileController projectile = grav.GetComponent<ProjectileController>();
        if (projectile)
        {
            projectile.owner = attackerBody.gameObject;
        }

        TeamFilter teamFilter = grav.GetComponent<TeamFilter>();
        if (teamFilter)
        {
            teamFilter.teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;
        }

        ProjectileSimple simple = grav.GetComponent<ProjectileSimple>();
        if (simple)
        {
            // Zero forward speed and no later velocity changes keep the projectile from moving off
            // on its own.
            simple.lifetime = BlackHoleDuration;
            simple.desiredForwardSpeed = 0f;
            simple.updateAfterFiring = false;
            simple.enableVelocityOverLifetime = false;
            simple.oscillate = false;
            simple.SetForwardSpeed(0f);
        }

        Rigidbody rb = grav.GetComponent<Rigidbody>();
        if (rb)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            // Locking all three position axes stops physics from moving the sphere; the anchor
            // component below also re-pins it every physics step.
            rb.constraints = RigidbodyConstraints.FreezePositionX
                             | RigidbodyConstraints.FreezePositionY
                             | RigidbodyConstraints.FreezePositionZ;
        }

        ProjectileSteerTowardTarget steer = grav.GetComponent<ProjectileSteerTowardTarget>();
        if (steer)
        {
            // Steering is turned off so the sphere never homes toward a target.
            steer.enabled = false;
        }

        // Reuses an anchor already on the prefab or adds one, then gives it the point to hold.
        RelicBlackHoleAnchor anchor = grav.GetComponent<RelicBlackHoleAnchor>();
        if (!anchor)
        {
            anchor = grav.AddComponent<RelicBlackHoleAnchor>();
        }

        anchor.Origin = origin;

        // Pull components on the root and on children are both given the same duration.
        foreach (PullNearby pull in grav.GetComponents<PullNearby>())
        {
            pull.pullDuration = BlackHoleDuration;
        }

        foreach (PullNearby pull in grav.GetComponentsInChildren<PullNearby>())
        {
            pull.pullDuration = BlackHoleDuration;
        }

        NetworkServer.Spawn(grav);
    }

    /// <summary>
    /// Plays the nova visual right away and schedules the real heal one second later through a new,
    /// unnetworked GameObject that removes itself afterwards.
    /// </summary>
    internal static void FireHealNova(CharacterBody attackerBody, Vector3 origin, float barrierFraction)
    {
        TeamIndex teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;

        SpawnHealNovaVisual(teamIndex, origin);
        GameObject pending = new("RelicHealNovaDelay");
        RelicHealNovaDelay delay = pending.AddComponent<RelicHealNovaDelay>();
        delay.Begin(teamIndex, origin, barrierFraction);
    }

    /// <summary>
    /// Tries the charge effect first, then the pulse effect, through RelicVfx; only when neither
    /// plays does it fall back to instantiating the pulse prefab directly.
    /// </summary>
    private static void SpawnHealNovaVisual(TeamIndex teamIndex, Vector3 origin)
    {
        if (RelicVfx.Play(HealNovaChargePrefab(), origin, 60f))
        {
            RelicVfx.Play(HealNovaPulsePrefab(), origin, 60f);
            return;
        }

        if (RelicVfx.Play(HealNovaPulsePrefab(), origin, 60f))
        {
            return;
        }

        // In the fallback, the instantiated nova is marked with the team so the pulse hook can
        // find it and zero its own healing.
        GameObject novaPrefab = HealNovaPulsePrefab();
        if (!novaPrefab)
        {
            return;
        }

        GameObject nova = UnityEngine.Object.Instantiate(novaPrefab, origin, Quaternion.identity);
        RelicHealNovaMarker marker = nova.GetComponent<RelicHealNovaMarker>();
        if (!marker)
        {
            marker = nova.AddComponent<RelicHealNovaMarker>();
        }

        marker.TeamIndex = teamIndex;

        TeamFilter teamFilter = nova.GetComponent<TeamFilter>();
        if (teamFilter)
        {
            teamFilter.teamIndex = teamIndex;
        }

        EntityStateMachine[] stateMachines = nova.GetComponents<EntityStateMachine>();
        for (int i = 0; i < stateMachines.Length; i++)
        {
            if (stateMachines[i])
            {
                // Forces every state machine on the nova into the pulse state, which triggers the
                // OnEnter hook below.
                stateMachines[i].SetNextState(new EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse());
            }
        }
    }

    /// <summary>
    /// Heals every living member of the team whose position is within 60 units of the origin by
    /// half of their health, and adds barrier when a positive fraction is given.
    /// </summary>
    private static void HealAlliesOnce(TeamIndex teamIndex, Vector3 origin, float barrierFraction)
    {
        var team = TeamComponent.GetTeamMembers(teamIndex);
        if (team == null)
        {
            return;
        }

        // Squared distance avoids a square root per member; 60 units squared is 3600.
        float maxSqr = 60f * 60f;
        for (int i = 0; i < team.Count; i++)
        {
            TeamComponent? teamComponent = team[i];
            if (!teamComponent || (teamComponent.transform.position - origin).sqrMagnitude > maxSqr)
            {
                continue;
            }

            HealthComponent? health = teamComponent.GetComponent<HealthComponent>();
            if (health)
            {
                // Heals 50 percent through the game's fractional heal with an empty proc chain
                // mask.
                health.HealFraction(HealFraction, default);
                if (barrierFraction > 0f)
                {
                    // Barrier scales with full health; 400 health at a fraction of 0.25 adds 100
                    // barrier.
                    health.AddBarrier(health.fullHealth * barrierFraction);
                }
            }
        }
    }

    /// <summary>
    /// Runs the original pulse entry, then adjusts only pulses on objects that carry the relic
    /// marker and leaves teleporter novas alone.
    /// </summary>
    private static void TeleporterHealNovaPulse_OnEnter(On.EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse.orig_OnEnter orig, EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse self)
    {
        orig(self);

        RelicHealNovaMarker? marker = self.outer ? self.outer.GetComponent<RelicHealNovaMarker>() : null;
        if (!marker || self.healPulse == null)
        {
            return;
        }

        // Restricts the pulse to the marked team.
        TeamMask mask = default;
        mask.AddTeam(marker.TeamIndex);
        self.healPulse.teamMask = mask;
        // The pulse's own healing is set to zero so allies are not healed twice; the healing comes
        // from the delayed HealAlliesOnce instead.
        self.healPulse.healFractionValue = 0f;
        // A pulse with no positive radius gets the 60 unit fallback, and its final radius follows
        // when that is also not positive.
        if (self.radius <= 0f)
        {
            self.radius = HealNovaRadius;
        }

        if (self.healPulse.finalRadius <= 0f)
        {
            self.healPulse.finalRadius = self.radius;
        }
    }

    /// <summary>
    /// Launches a bouncing freeze disc orb from the kill origin at the nearest living enemy, doing
    /// nothing if there is no orb manager or no target in range.
    /// </summary>
    private static void FireFreezeDisc(CharacterBody attackerBody, Vector3 origin, CharacterBody? victimBody, DamageInfo? source)
    {
        if (!OrbManager.instance)
        {
            return;
        }

        // Range, speed, proc coefficient and per-bounce damage scaling are read from the game's
        // laser disc state, with this class's defaults used when a field cannot be read.
        float range = ReadFireLaserFloat("discBounceRange", DefaultDiscBounceRange);
        RelicFreezeDiscOrb orb = new()
        {
            origin = origin,
            orbEffect = FreezeDiscOrbEffect(),
            speed = ReadFireLaserFloat("discTravelSpeed", DefaultDiscTravelSpeed),
            damageValue = attackerBody.damage * FreezeDiscDamageCoefficient,
            attacker = attackerBody.gameObject,
            inflictor = attackerBody.gameObject,
            bouncesRemaining = FreezeDiscBounces,
            bouncedObjects = [],
            teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player,
            isCrit = Util.CheckRoll(attackerBody.crit, attackerBody.master),
            procCoefficient = ReadFireLaserFloat("discProcCoefficient", DefaultProcCoefficient),
            procChainMask = RelicProcChain.Mark(source, RelicProcChain.Disc),
            range = range,
            damageCoefficientPerBounce = ReadFireLaserFloat("damageCoefficientPerBounce", DefaultDamageCoefficientPerBounce),
            damageType = DamageType.Freeze2s
        };

        // The dying victim is pre-listed as already hit so the disc does not target its corpse.
        if (victimBody && victimBody.healthComponent)
        {
            orb.bouncedObjects.Add(victimBody.healthComponent);
        }

        HurtBox? target = orb.PickNextTarget(origin);
        if (!target)
        {
            return;
        }

        orb.target = target;
        OrbManager.instance.AddOrb(orb);
    }

    /// <summary>
    /// Calls the server-side skill cooldown deduction only when the attacker has a skill locator.
    /// </summary>
    private static void ShortenAllCooldowns(CharacterBody attackerBody, float seconds)
    {
        if (attackerBody && attackerBody.skillLocator)
        {
            attackerBody.skillLocator.DeductCooldownFromAllSkillsServer(seconds);
        }
    }

    /// <summary>
    /// Rolls one item from the small chest drop table and throws it up from the origin as a pickup
    /// droplet.
    /// </summary>
    private static void DropChestItem(Vector3 origin)
    {
        PickupDropTable dropTable = SmallChestDropTable();
        if (!dropTable || !Run.instance)
        {
            return;
        }

        // The table is regenerated for the current run before rolling, and the run's treasure
        // generator picks the item.
        dropTable.Regenerate(Run.instance);
        UniquePickup pickup = dropTable.GeneratePickup(Run.instance.treasureRng);
        if (!pickup.isValid)
        {
            return;
        }

        // Mostly straight up at 20 units, with a random jitter of at most 2 so several drops do
        // not stack exactly.
        Vector3 impulse = Vector3.up * 20f + UnityEngine.Random.insideUnitSphere * 2f;
        PickupDropletController.CreatePickupDroplet(pickup, origin, impulse);
    }

    /// <summary>
    /// Drops one irradiant pearl pickup at the origin, skipping it when the item or its pickup
    /// index is not valid.
    /// </summary>
    private static void DropIrradiantPearl(Vector3 origin)
    {
        if (!RoR2Content.Items.ShinyPearl)
        {
            return;
        }

        PickupIndex index = PickupCatalog.FindPickupIndex(RoR2Content.Items.ShinyPearl.itemIndex);
        UniquePickup pickup = new(index);
        if (!pickup.isValid)
        {
            return;
        }

        Vector3 impulse = Vector3.up * 20f + UnityEngine.Random.insideUnitSphere * 2f;
        PickupDropletController.CreatePickupDroplet(pickup, origin, impulse);
    }

    /// <summary>
    /// Asks the director to place two squid turrets on opposite sides of the kill point, on the
    /// attacker's team and summoned by the attacker, beyond the team member limit.
    /// </summary>
    private static void SpawnSquidTurrets(CharacterBody attackerBody, Vector3 origin)
    {
        CharacterSpawnCard card = SquidTurretSpawnCard();
        if (!card || !DirectorCore.instance)
        {
            return;
        }

        Vector3 basePosition = ProjectToGround(origin);
        TeamIndex teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;
        // Uses the run's treasure generator when a run exists, otherwise a fresh generator.
        Xoroshiro128Plus rng = Run.instance ? Run.instance.treasureRng : new Xoroshiro128Plus(0UL);

        for (int i = 0; i < SquidTurretCount; i++)
        {
            // Holds the angle step in degrees; with two turrets it is 180, so turret 0 sits 3
            // units along +X and turret 1 3 units along -X from the base.
            const float circleRadius = 360f / SquidTurretCount;
            float angle = i * circleRadius * Mathf.Deg2Rad;
            Vector3 offset = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * SquidTurretRadius;
            // Each spot is lifted two units and projected again so turrets land on the local floor
            // even on slopes.
            Vector3 samplePosition = ProjectToGround(basePosition + offset + Vector3.up * 2f);
            DirectorPlacementRule placement = new()
            {
                placementMode = DirectorPlacementRule.PlacementMode.Direct,
                position = samplePosition
            };

            DirectorSpawnRequest request = new(card, placement, rng)
            {
                teamIndexOverride = teamIndex,
                summonerBodyObject = attackerBody.gameObject,
                ignoreTeamMemberLimit = true
            };
            // The boost is applied from the spawn callback because the turret's master only exists
            // once the director spawns it.
            request.onSpawnedServer += OnRelicSquidSpawned;
            DirectorCore.instance.TrySpawnObject(request);
        }
    }

    /// <summary>
    /// Multiplies the spawned turret's base and per-level damage by five, flags it mechanical and
    /// recalculates stats.
    /// </summary>
    private static void OnRelicSquidSpawned(SpawnCard.SpawnResult spawnResult)
    {
        void Boost(CharacterBody body)
        {
            if (!body)
            {
                return;
            }

            body.baseDamage *= SquidTurretDamageMultiplier;
            body.levelDamage *= SquidTurretDamageMultiplier;
            body.bodyFlags |= CharacterBody.BodyFlags.Mechanical;
            body.RecalculateStats();
        }

        if (spawnResult.spawnedInstance == null)
        {
            return;
        }

        CharacterMaster? master = spawnResult.spawnedInstance.GetComponent<CharacterMaster>();
        if (!master)
        {
            return;
        }

        CharacterBody? body = master.GetBody();
        if (body)
        {
            Boost(body);
        }
        else
        {
            // If the body has not been created yet, the boost is deferred until the master's body
            // starts.
            master.onBodyStart += Boost;
        }
    }

    /// <summary>
    /// Casts from 8 units above the point straight down up to 400 units against world geometry,
    /// ignoring triggers, and returns the input point unchanged when nothing is hit.
    /// </summary>
    private static Vector3 ProjectToGround(Vector3 origin)
    {
        if (Physics.Raycast(origin + Vector3.up * 8f, Vector3.down, out RaycastHit hit, 400f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
        {
            return hit.point;
        }

        return origin;
    }

    /// <summary>
    /// Each asset accessor loads synchronously through Addressables on first call, blocking until
    /// done, and returns the cached asset after that.
    /// </summary>
    private static PickupDropTable SmallChestDropTable()
    {
        if (!smallChestDropTable)
        {
            smallChestDropTable = Addressables.LoadAssetAsync<PickupDropTable>(GameAssetPathsBetter.RoR2_Base_Chest1.dtChest1_asset).WaitForCompletion();
        }

        return smallChestDropTable;
    }

    private static CharacterSpawnCard SquidTurretSpawnCard()
    {
        if (!squidTurretSpawnCard)
        {
            squidTurretSpawnCard = Addressables.LoadAssetAsync<CharacterSpawnCard>(GameAssetPathsBetter.RoR2_Base_Squid.cscSquidTurret_asset).WaitForCompletion();
        }

        return squidTurretSpawnCard;
    }

    private static GameObject FireworkLauncherPrefab()
    {
        if (!fireworkLauncherPrefab)
        {
            fireworkLauncherPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Firework.FireworkLauncher_prefab).WaitForCompletion();
        }

        return fireworkLauncherPrefab;
    }

    private static GameObject GravSpherePrefab()
    {
        if (!gravSpherePrefab)
        {
            gravSpherePrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Blackhole.GravSphere_prefab).WaitForCompletion();
        }

        return gravSpherePrefab;
    }

    private static GameObject HealNovaPulsePrefab()
    {
        if (!healNovaPulsePrefab)
        {
            healNovaPulsePrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_TPHealingNova.TeleporterHealNovaPulse_prefab).WaitForCompletion();
        }

        return healNovaPulsePrefab;
    }

    private static GameObject HealNovaChargePrefab()
    {
        if (!healNovaChargePrefab)
        {
            healNovaChargePrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_TPHealingNova.ChargeTPHealingNova_prefab).WaitForCompletion();
        }

        return healNovaChargePrefab;
    }

    /// <summary>
    /// Same lazy synchronous load as the other accessors, written as an early return.
    /// </summary>
    private static GameObject FreezeDiscOrbEffect()
    {
        if (freezeDiscOrbEffect)
        {
            return freezeDiscOrbEffect;
        }

        freezeDiscOrbEffect = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPaths.Version_1_39_0.RoR2_DLC3_Drones.LaserDiscOrbEffect_prefab).WaitForCompletion();
        return freezeDiscOrbEffect;
    }

    /// <summary>
    /// Reads a static float field from the laser disc state by name through reflection, returning
    /// the fallback when the field is missing, is not a float, is not positive, or reading throws.
    /// </summary>
    private static float ReadFireLaserFloat(string fieldName, float fallback)
    {
        try
        {
            FieldInfo? field = typeof(FireLaserDisc).GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null)
            {
                object? value = field.GetValue(null);
                if (value is float result && result > 0f)
                {
                    return result;
                }
            }
        }
        catch
        {
        }

        return fallback;
    }

    /// <summary>
    /// Custom orb that damages its target on arrival, applies the freeze damage type, and chains to
    /// the nearest unhit enemy until its bounce budget runs out.
    /// </summary>
    private sealed class RelicFreezeDiscOrb : Orb
    {
        internal GameObject? orbEffect;
        internal float speed = DefaultDiscTravelSpeed;
        internal float damageValue;
        internal float procCoefficient = DefaultProcCoefficient;
        internal GameObject? attacker;
        internal GameObject? inflictor;
        internal int bouncesRemaining;
        internal List<HealthComponent>? bouncedObjects;
        internal float range = DefaultDiscBounceRange;
        internal TeamIndex teamIndex;
        internal bool isCrit;
        internal ProcChainMask procChainMask;
        internal float damageCoefficientPerBounce = DefaultDamageCoefficientPerBounce;
        internal DamageColorIndex damageColorIndex;
        internal DamageType damageType;
        /// <summary>
        /// Kept between bounces so each chained orb reuses one search object.
        /// </summary>
        private BullseyeSearch? search;

        /// <summary>
        /// Sets the flight time from distance and speed and plays the travel effect toward the
        /// target when one is set.
        /// </summary>
        public override void Begin()
        {
            // Distance 20 at speed 40 gives 0.5 seconds; distance 2 gives 0.05 and is raised to
            // the 0.15 second minimum, and speeds below 1 are treated as 1.
            duration = Mathf.Max(0.15f, distanceToTarget / Mathf.Max(1f, speed));
            if (!orbEffect)
            {
                return;
            }

            EffectData effectData = new()
            {
                origin = origin,
                genericFloat = duration
            };
            effectData.SetHurtBoxReference(target);
            EffectManager.SpawnEffect(orbEffect, effectData, true);
        }

        /// <summary>
        /// Deals damage and triggers the game's on-hit item handling, then queues the next bounce
        /// from the target's position.
        /// </summary>
        public override void OnArrival()
        {
            if (!target)
            {
                return;
            }

            HealthComponent? victim = target.healthComponent;
            if (victim)
            {
                DamageInfo damageInfo = new()
                {
                    damage = damageValue,
                    attacker = attacker,
                    inflictor = inflictor,
                    force = Vector3.zero,
                    crit = isCrit,
                    procChainMask = procChainMask,
                    procCoefficient = procCoefficient,
                    position = target.transform.position,
                    damageColorIndex = damageColorIndex,
                    damageType = damageType,
                    inflictedHurtbox = target
                };
                victim.TakeDamage(damageInfo);
                if (GlobalEventManager.instance)
                {
                    GlobalEventManager.instance.OnHitEnemy(damageInfo, victim.gameObject);
                    GlobalEventManager.instance.OnHitAll(damageInfo, victim.gameObject);
                }
            }

            // An orb with zero bounces left stops here, so the first orb with six bounces leads to
            // at most seven hits in total.
            if (bouncesRemaining <= 0)
            {
                return;
            }

            // The list is shared by every orb in the chain, so each health component is hit at
            // most once per disc.
            if (bouncedObjects != null && victim)
            {
                bouncedObjects.Add(victim);
            }

            HurtBox? next = PickNextTarget(target.transform.position);
            if (!next)
            {
                return;
            }

            // The next orb copies all settings, scales damage by the per-bounce coefficient and
            // has one fewer bounce; with a coefficient of 1 every hit does the same damage.
            OrbManager.instance.AddOrb(new RelicFreezeDiscOrb
            {
                search = search,
                orbEffect = orbEffect,
                origin = target.transform.position,
                target = next,
                attacker = attacker,
                inflictor = inflictor,
                teamIndex = teamIndex,
                damageValue = damageValue * damageCoefficientPerBounce,
                bouncesRemaining = bouncesRemaining - 1,
                isCrit = isCrit,
                bouncedObjects = bouncedObjects,
                procChainMask = procChainMask,
                procCoefficient = procCoefficient,
                damageColorIndex = damageColorIndex,
                damageCoefficientPerBounce = damageCoefficientPerBounce,
                speed = speed,
                range = range,
                damageType = damageType
            });
        }

        /// <summary>
        /// Returns the closest living hurt box within range that is on an enemy team and not yet
        /// hit, or null when none qualifies.
        /// </summary>
        internal HurtBox? PickNextTarget(Vector3 searchOrigin)
        {
            search ??= new BullseyeSearch();
            search.searchOrigin = searchOrigin;
            search.searchDirection = Vector3.zero;
            // Searches every team except neutral and the disc's own team, with no line-of-sight
            // check, sorted by distance.
            search.teamMaskFilter = TeamMask.allButNeutral;
            search.teamMaskFilter.RemoveTeam(teamIndex);
            search.filterByLoS = false;
            search.sortMode = BullseyeSearch.SortMode.Distance;
            search.maxDistanceFilter = range;
            search.RefreshCandidates();
            // Creates the hit list if it is missing so the contains check below always has a list.
            bouncedObjects ??= [];
            foreach (HurtBox hurtBox in search.GetResults())
            {
                if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive && !bouncedObjects.Contains(hurtBox.healthComponent))
                {
                    return hurtBox;
                }
            }

            return null;
        }
    }
    /// <summary>
    /// Holds the black hole at its spawn point by resetting its position and zeroing its speed and
    /// velocities on every physics step.
    /// </summary>
    private sealed class RelicBlackHoleAnchor : MonoBehaviour
    {
        internal Vector3 Origin;
        private Rigidbody? rigidbody;
        private ProjectileSimple? simple;

        private void Awake()
        {
            rigidbody = GetComponent<Rigidbody>();
            simple = GetComponent<ProjectileSimple>();
        }

        private void FixedUpdate()
        {
            transform.position = Origin;
            if (simple)
            {
                simple.desiredForwardSpeed = 0f;
                simple.SetForwardSpeed(0f);
            }

            if (rigidbody)
            {
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Temporary object that waits one second of fixed time, heals the team once and then destroys
    /// itself.
    /// </summary>
    private sealed class RelicHealNovaDelay : MonoBehaviour
    {
        private TeamIndex teamIndex;
        private Vector3 origin;
        private float barrierFraction;
        private float spawnAt;
        private bool spawned;

        internal void Begin(TeamIndex team, Vector3 position, float barrier)
        {
            teamIndex = team;
            origin = position;
            barrierFraction = barrier;
            // Uses fixed time because the check runs in FixedUpdate.
            spawnAt = Time.fixedTime + HealNovaDelaySeconds;
            transform.position = position;
        }

        private void FixedUpdate()
        {
            // The spawned flag makes sure the heal runs only once even if another physics step
            // arrives before destruction.
            if (spawned || Time.fixedTime < spawnAt)
            {
                return;
            }

            spawned = true;
            HealAlliesOnce(teamIndex, origin, barrierFraction);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Tags relic-spawned nova objects with their team so the pulse hook can tell them apart from
    /// teleporter novas.
    /// </summary>
    private sealed class RelicHealNovaMarker : MonoBehaviour
    {
        internal TeamIndex TeamIndex;
    }
}
