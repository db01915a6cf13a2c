/*
 * On the server, when a character dies, this class looks up the relics in the killer's inventory
 * and fires each relic's kill effect, repeating most of them once per stack. The effects are
 * fireworks, a gravity sphere pinned in place, a delayed healing nova, a bouncing freezing disc,
 * cooldown reduction, chest-item and pearl drops, squid turrets and wights. Game assets are loaded
 * the first time they are needed and cached in static fields. The healing nova has two parts: a
 * marked teleporter pulse prefab supplies only the visual, because a hook on the pulse's OnEnter
 * zeroes its own healing. The real heal is applied one second later by a small delay component.
 * The nested disc orb re-queues itself through OrbManager for each bounce, and every orb in a
 * chain shares one hit list and one search object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using RoR2.Projectile;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using EntityStates.TeleporterHealNovaController;

namespace RoR2FirstMod.Relics {
    /// <summary>
    /// Static host for the hooks. The cached asset fields are tested with Unity's overloaded bool,
    /// so an asset that Unity reports as destroyed is loaded again on next use.
    /// </summary>
    internal static class RelicKillHooks {
        private static GameObject fireworkLauncherPrefab;
        private static GameObject gravSpherePrefab;
        private static PickupDropTable smallChestDropTable;
        private static CharacterSpawnCard squidTurretSpawnCard;
        private static GameObject healNovaPulsePrefab;
        private static GameObject freezeDiscOrbEffect;

        /// <summary>
        /// Used as the firework count when a FireworksOnKill effect's value rounds below 1.
        /// </summary>
        private const int FireworkCount = 3;
        private const float FireworkDamageCoefficient = 1f;
        private const float BlackHoleDuration = 4f;
        private const float FreezeDiscDamageCoefficient = 2f;
        private const int FreezeDiscBounces = 6;
        /// <summary>
        /// Gap between spawning the nova visual and applying its heal, measured in fixed time by
        /// RelicHealNovaDelay.
        /// </summary>
        private const float HealNovaDelaySeconds = 1f;
        /// <summary>
        /// Fallback cooldown reduction when a CooldownOnKill effect's value is zero or negative.
        /// </summary>
        private const float CooldownOnKillSeconds = 1f;
        /// <summary>
        /// Each SquidTurretsOnKill trigger places two turrets, one on each side of the kill point,
        /// three units away, with damage multiplied by five.
        /// </summary>
        private const int SquidTurretCount = 2;
        private const float SquidTurretRadius = 3f;
        private const float SquidTurretDamageMultiplier = 5f;

        /// <summary>
        /// Call once for each Unregister. C# event and hook subscriptions stack, so registering
        /// twice would fire every effect twice per kill.
        /// </summary>
        internal static void Register() {
            GlobalEventManager.onCharacterDeathGlobal += GlobalEventManager_onCharacterDeathGlobal;
            On.EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse.OnEnter += TeleporterHealNovaPulse_OnEnter;
        }

        internal static void Unregister() {
            GlobalEventManager.onCharacterDeathGlobal -= GlobalEventManager_onCharacterDeathGlobal;
            On.EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse.OnEnter -= TeleporterHealNovaPulse_OnEnter;
        }

        /// <summary>
        /// Runs for every death in the run, but does nothing unless this is the server and the
        /// killer has a body with an inventory.
        /// </summary>
        private static void GlobalEventManager_onCharacterDeathGlobal(DamageReport report) {
            if (!NetworkServer.active || report == null || !report.attackerBody || !report.attackerBody.inventory) {
                return;
            }
            CharacterBody attackerBody = report.attackerBody;
            // Kills of the attacker's own team are ignored. An attacker with no team component
            // skips this check entirely.
            if (attackerBody.teamComponent && report.victimTeamIndex == attackerBody.teamComponent.teamIndex) {
                return;
            }
            // The effect origin is the victim's core position. If there is no victim body, the
            // damage position is used, and if there is no damage info, the attacker's own
            // position.
            Vector3 origin = report.victimBody ? report.victimBody.corePosition : (report.damageInfo != null ? report.damageInfo.position : attackerBody.corePosition);
            // The count given with each relic sets how many times its effects repeat. Effects on
            // relics with a null list are skipped.
            RelicCatalog.ForEachOwned(attackerBody.inventory, (relic, count) => {
                if (relic.Effects == null) {
                    return;
                }
                foreach (RelicEffect effect in relic.Effects) {
                    if (effect.Kind == RelicStatKind.FireworksOnKill) {
                        // Value is rounded to a firework count. For example, 2.4 gives 2, while
                        // 0.3 rounds to 0 and falls back to 3. Each stack spawns its own launcher.
                        int payload = Mathf.RoundToInt(effect.Value);
                        if (payload < 1) {
                            payload = FireworkCount;
                        }
                        for (int i = 0; i < count; i++) {
                            FireFireworks(attackerBody, origin, payload);
                        }
                    } else if (effect.Kind == RelicStatKind.BlackHoleOnKill) {
                        for (int i = 0; i < count; i++) {
                            // Value is a chance from 0 to 1, scaled to a percent for CheckRoll,
                            // with the attacker's master passed as well. Each stack rolls on its
                            // own: with 0.25 and three stacks, that is three separate 25% rolls.
                            if (!Util.CheckRoll(effect.Value * 100f, attackerBody.master)) {
                                continue;
                            }
                            FireBlackHole(attackerBody, origin);
                        }
                    } else if (effect.Kind == RelicStatKind.HealNovaOnKill) {
                        for (int i = 0; i < count; i++) {
                            if (!Util.CheckRoll(effect.Value * 100f, attackerBody.master)) {
                                continue;
                            }
                            // A barrier fraction of zero makes this nova heal only and add no
                            // barrier.
                            FireHealNova(attackerBody, origin, 0f);
                        }
                    } else if (effect.Kind == RelicStatKind.FreezeDiscOnKill) {
                        for (int i = 0; i < count; i++) {
                            if (!Util.CheckRoll(effect.Value * 100f, attackerBody.master)) {
                                continue;
                            }
                            // The victim is passed so that the disc does not pick the body that
                            // just died as its first target.
                            FireFreezeDisc(attackerBody, origin, report.victimBody);
                        }
                    } else if (effect.Kind == RelicStatKind.CooldownOnKill) {
                        for (int i = 0; i < count; i++) {
                            // Stacks add up linearly. A value of 0 with three stacks falls back to
                            // one second per pass, so three seconds are removed in total.
                            ShortenAllCooldowns(attackerBody, effect.Value > 0f ? effect.Value : CooldownOnKillSeconds);
                        }
                    } else if (effect.Kind == RelicStatKind.ChestItemOnKill) {
                        for (int i = 0; i < count; i++) {
                            if (!Util.CheckRoll(effect.Value * 100f, attackerBody.master)) {
                                continue;
                            }
                            DropChestItem(origin);
                        }
                    } else if (effect.Kind == RelicStatKind.GroundPearlOnKill) {
                        // The grounded check is made once for the whole effect. Here `continue`
                        // moves on to the relic's next effect, while the `continue` inside the
                        // loop below only skips a failed roll.
                        if (!RelicStatHooks.IsGrounded(attackerBody)) {
                            continue;
                        }
                        for (int i = 0; i < count; i++) {
                            if (!Util.CheckRoll(effect.Value * 100f, attackerBody.master)) {
                                continue;
                            }
                            DropIrradiantPearl(origin);
                        }
                    } else if (effect.Kind == RelicStatKind.SquidTurretsOnKill) {
                        for (int i = 0; i < count; i++) {
                            SpawnSquidTurrets(attackerBody, origin);
                        }
                    } else if (effect.Kind == RelicStatKind.WightOnKill) {
                        // While RelicKillPulse.IsForgiveMePulse is true, deaths do not fire
                        // wights. Otherwise the whole stack count is handed to FireWights in one
                        // call.
                        if (RelicKillPulse.IsForgiveMePulse) {
                            continue;
                        }
                        FireWights(attackerBody, origin, count);
                    }
                }
            });
        }

        /// <summary>
        /// Fires only the WightOnKill effects of the given body's relics, once per stack. It has
        /// none of the server, team or IsForgiveMePulse checks used in the death handler, so
        /// callers must apply any such conditions themselves.
        /// </summary>
        internal static void FireOwnedWights(CharacterBody attackerBody, Vector3 origin) {
            if (!attackerBody || !attackerBody.inventory) {
                return;
            }
            RelicCatalog.ForEachOwned(attackerBody.inventory, (relic, count) => {
                if (relic.Effects == null) {
                    return;
                }
                foreach (RelicEffect effect in relic.Effects) {
                    if (effect.Kind != RelicStatKind.WightOnKill) {
                        continue;
                    }
                    FireWights(attackerBody, origin, count);
                }
            });
        }

        /// <summary>
        /// One RelicKillPulse.FireWight call per stack, all from the same origin.
        /// </summary>
        private static void FireWights(CharacterBody attackerBody, Vector3 origin, int count) {
            for (int i = 0; i < count; i++) {
                RelicKillPulse.FireWight(attackerBody, origin);
            }
        }

        /// <summary>
        /// Convenience overload that launches the default count of three fireworks.
        /// </summary>
        private static void FireFireworks(CharacterBody attackerBody, Vector3 origin) {
            FireFireworks(attackerBody, origin, FireworkCount);
        }

        /// <summary>
        /// Spawns one firework launcher one unit above the origin. It belongs to the attacker and
        /// uses the attacker's team, falling back to Player. `remaining` sets how many rockets it
        /// sends, and crit is rolled once for the whole volley.
        /// </summary>
        internal static void FireFireworks(CharacterBody attackerBody, Vector3 origin, int remaining) {
            GameObject prefab = FireworkLauncherPrefab();
            if (!prefab) {
                return;
            }

            GameObject instance = UnityEngine.Object.Instantiate(prefab, origin + Vector3.up, Quaternion.identity);
            FireworkLauncher launcher = instance.GetComponent<FireworkLauncher>();
            if (launcher) {
                launcher.owner = attackerBody.gameObject;
                launcher.team = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;
                launcher.crit = Util.CheckRoll(attackerBody.crit, attackerBody.master);
                launcher.remaining = remaining;
                launcher.damageCoefficient = FireworkDamageCoefficient;
            }
            // Spawn replicates the object to clients, so all launcher fields are set before this
            // call.
            NetworkServer.Spawn(instance);
        }

        /// <summary>
        /// Spawns a gravity sphere at the kill point and removes every way it could move, so it
        /// pulls enemies in for four seconds without drifting.
        /// </summary>
        private static void FireBlackHole(CharacterBody attackerBody, Vector3 origin) {
            GameObject prefab = GravSpherePrefab();
            if (!prefab) {
                return;
            }

            GameObject instance = UnityEngine.Object.Instantiate(prefab, origin, Quaternion.identity);
            ProjectileController controller = instance.GetComponent<ProjectileController>();
            if (controller) {
                controller.owner = attackerBody.gameObject;
            }
            TeamFilter teamFilter = instance.GetComponent<TeamFilter>();
            if (teamFilter) {
                teamFilter.teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;
            }
            ProjectileSimple simple = instance.GetComponent<ProjectileSimple>();
            if (simple) {
                // The lifetime is four seconds, and speed is forced to zero both in the settings
                // and on the live body.
                simple.lifetime = BlackHoleDuration;
                simple.desiredForwardSpeed = 0f;
                simple.updateAfterFiring = false;
                simple.enableVelocityOverLifetime = false;
                simple.oscillate = false;
                simple.SetForwardSpeed(0f);
            }

            Rigidbody body = instance.GetComponent<Rigidbody>();
            if (body) {
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
                // FreezePosition keeps physics from moving the body. The anchor component below
                // also resets the position on every physics step.
                body.constraints = RigidbodyConstraints.FreezePosition;
            }

            ProjectileSteerTowardTarget steer = instance.GetComponent<ProjectileSteerTowardTarget>();
            if (steer) {
                // Steering is turned off so the sphere cannot turn toward a target and move.
                steer.enabled = false;
            }

            // The anchor is added if the prefab lacks one. Its Origin is set after AddComponent,
            // which is fine because the anchor reads Origin only in FixedUpdate.
            RelicBlackHoleAnchor anchor = instance.GetComponent<RelicBlackHoleAnchor>();
            if (!anchor) {
                anchor = instance.AddComponent<RelicBlackHoleAnchor>();
            }
            anchor.Origin = origin;

            // Each pull is stretched to the same four seconds as the lifetime.
            // GetComponentsInChildren also returns the root's own components, so those receive the
            // value a second time.
            PullNearby[] pulls = instance.GetComponents<PullNearby>();
            foreach (PullNearby pull in pulls) {
                pull.pullDuration = BlackHoleDuration;
            }
            PullNearby[] childPulls = instance.GetComponentsInChildren<PullNearby>();
            foreach (PullNearby pull in childPulls) {
                pull.pullDuration = BlackHoleDuration;
            }
            NetworkServer.Spawn(instance);
        }

        /// <summary>
        /// The visual pulse appears now, and the heal follows after HealNovaDelaySeconds.
        /// barrierFraction is a fraction of full health added as barrier, where zero means none.
        /// </summary>
        internal static void FireHealNova(CharacterBody attackerBody, Vector3 origin, float barrierFraction) {
            TeamIndex teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;
            SpawnHealNovaVisual(teamIndex, origin);

            // The delay runs on a fresh GameObject that destroys itself after its single heal.
            // Begin must be called before its first FixedUpdate.
            RelicHealNovaDelay wait = new GameObject("RelicHealNovaDelay").AddComponent<RelicHealNovaDelay>();
            wait.Begin(teamIndex, origin, barrierFraction);
        }

        /// <summary>
        /// Spawns the teleporter healing nova prefab only for its visuals and marks it with the
        /// team. The marker must be present when TeleporterHealNovaPulse.OnEnter runs, because the
        /// hook uses it to turn off the pulse's own healing.
        /// </summary>
        private static void SpawnHealNovaVisual(TeamIndex teamIndex, Vector3 origin) {
            GameObject prefab = HealNovaPulsePrefab();
            if (!prefab) {
                return;
            }

            GameObject instance = UnityEngine.Object.Instantiate(prefab, origin, Quaternion.identity);
            RelicHealNovaMarker marker = instance.GetComponent<RelicHealNovaMarker>();
            if (!marker) {
                marker = instance.AddComponent<RelicHealNovaMarker>();
            }
            marker.TeamIndex = teamIndex;
            TeamFilter teamFilter = instance.GetComponent<TeamFilter>();
            if (teamFilter) {
                teamFilter.teamIndex = teamIndex;
            }
            NetworkServer.Spawn(instance);
            // After spawning, each state machine on the instance is pushed into the pulse state so
            // the nova plays right away.
            EntityStateMachine[] machines = instance.GetComponents<EntityStateMachine>();
            for (int i = 0; i < machines.Length; i++) {
                if (machines[i]) {
                    machines[i].SetNextState(new TeleporterHealNovaPulse());
                }
            }
        }

        /// <summary>
        /// Heals every living member of the team within 60 units of the origin by half their
        /// maximum health. Distance is compared squared against 3600. With a barrier fraction of
        /// 0.2 and 500 full health, 100 barrier is also added.
        /// </summary>
        private static void HealAlliesOnce(TeamIndex teamIndex, Vector3 origin, float barrierFraction) {
            System.Collections.ObjectModel.ReadOnlyCollection<TeamComponent> members = TeamComponent.GetTeamMembers(teamIndex);
            if (members == null) {
                return;
            }

            float radiusSqr = 60f * 60f;
            for (int i = 0; i < members.Count; i++) {
                TeamComponent member = members[i];
                if (!member || (member.transform.position - origin).sqrMagnitude > radiusSqr) {
                    continue;
                }
                HealthComponent health = member.GetComponent<HealthComponent>();
                if (!health) {
                    continue;
                }
                health.HealFraction(0.5f, default(ProcChainMask));
                if (barrierFraction > 0f) {
                    health.AddBarrier(health.fullHealth * barrierFraction);
                }
            }
        }

        /// <summary>
        /// Runs for every TeleporterHealNovaPulse, including ones this code did not spawn. Pulses
        /// without a RelicHealNovaMarker keep the original behavior.
        /// </summary>
        private static void TeleporterHealNovaPulse_OnEnter(On.EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse.orig_OnEnter orig, TeleporterHealNovaPulse self) {
            orig(self);
            RelicHealNovaMarker marker = self.outer ? self.outer.GetComponent<RelicHealNovaMarker>() : null;
            if (!marker || self.healPulse == null) {
                return;
            }
            TeamMask teamMask = default(TeamMask);
            teamMask.AddTeam(marker.TeamIndex);
            // Marked pulses affect only the marked team, and their heal fraction is set to zero,
            // so the actual healing comes only from HealAlliesOnce.
            self.healPulse.teamMask = teamMask;
            self.healPulse.healFractionValue = 0f;
            // A missing radius defaults to 60, matching the range HealAlliesOnce uses, and the
            // final radius follows it if it is also unset.
            if (self.radius <= 0f) {
                self.radius = 60f;
            }
            if (self.healPulse.finalRadius <= 0f) {
                self.healPulse.finalRadius = self.radius;
            }
        }

        /// <summary>
        /// Launches one freezing disc orb that bounces between nearby enemies. It does nothing if
        /// there is no OrbManager or no valid first target.
        /// </summary>
        private static void FireFreezeDisc(CharacterBody attackerBody, Vector3 origin, CharacterBody victimBody) {
            if (!OrbManager.instance) {
                return;
            }

            // Speed, bounce range, proc and per-bounce coefficients are read by reflection from
            // the drone disc state, falling back to the values given here.
            float bounceRange = ReadFireLaserFloat("discBounceRange", 40f);
            RelicFreezeDiscOrb orb = new RelicFreezeDiscOrb {
                origin = origin,
                orbEffect = FreezeDiscOrbEffect(),
                speed = ReadFireLaserFloat("discTravelSpeed", 40f),
                damageValue = attackerBody.damage * FreezeDiscDamageCoefficient,
                attacker = attackerBody.gameObject,
                inflictor = attackerBody.gameObject,
                bouncesRemaining = FreezeDiscBounces,
                bouncedObjects = new List<HealthComponent>(),
                teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player,
                isCrit = Util.CheckRoll(attackerBody.crit, attackerBody.master),
                procCoefficient = ReadFireLaserFloat("discProcCoefficient", 1f),
                range = bounceRange,
                damageCoefficientPerBounce = ReadFireLaserFloat("damageCoefficientPerBounce", 1f),
                damageType = DamageType.Freeze2s
            };
            // The victim is recorded as already hit, so it cannot be the first target even while
            // its health component is still marked alive.
            if (victimBody && victimBody.healthComponent) {
                orb.bouncedObjects.Add(victimBody.healthComponent);
            }

            // The first target is searched from the kill point. If nothing qualifies, the orb is
            // dropped without being queued.
            HurtBox target = orb.PickNextTarget(origin);
            if (!target) {
                return;
            }
            orb.target = target;
            OrbManager.instance.AddOrb(orb);
        }

        private static void ShortenAllCooldowns(CharacterBody attackerBody, float seconds) {
            if (attackerBody && attackerBody.skillLocator) {
                // Stays on the server path. Nothing happens if the body or its skill locator is
                // missing.
                attackerBody.skillLocator.DeductCooldownFromAllSkillsServer(seconds);
            }
        }

        /// <summary>
        /// Rolls one item from the small chest drop table using the run's treasure RNG and throws
        /// it upward. The table is regenerated against the current run before each roll.
        /// </summary>
        private static void DropChestItem(Vector3 origin) {
            PickupDropTable table = SmallChestDropTable();
            if (!table || !Run.instance) {
                return;
            }
            table.Regenerate(Run.instance);
            UniquePickup pickup = table.GeneratePickup(Run.instance.treasureRng);
            if (!pickup.isValid) {
                return;
            }
            // Mostly upward: 20 units per second straight up plus a random offset of up to 2 in
            // any direction.
            Vector3 velocity = Vector3.up * 20f + UnityEngine.Random.insideUnitSphere * 2f;
            PickupDropletController.CreatePickupDroplet(pickup, origin, velocity);
        }

        /// <summary>
        /// Drops one ShinyPearl pickup at the origin with the same throw as the chest item. It is
        /// skipped if the item definition or pickup index is invalid.
        /// </summary>
        private static void DropIrradiantPearl(Vector3 origin) {
            if (!RoR2Content.Items.ShinyPearl) {
                return;
            }
            PickupIndex index = PickupCatalog.FindPickupIndex(RoR2Content.Items.ShinyPearl.itemIndex);
            UniquePickup pickup = new UniquePickup(index);
            if (!pickup.isValid) {
                return;
            }
            Vector3 velocity = Vector3.up * 20f + UnityEngine.Random.insideUnitSphere * 2f;
            PickupDropletController.CreatePickupDroplet(pickup, origin, velocity);
        }

        /// <summary>
        /// Spawns SquidTurretCount squid turrets for the attacker's team, placed on the ground
        /// around the kill point and tied to the attacker as summoner.
        /// </summary>
        private static void SpawnSquidTurrets(CharacterBody attackerBody, Vector3 origin) {
            CharacterSpawnCard card = SquidTurretSpawnCard();
            if (!card || !DirectorCore.instance) {
                return;
            }
            // The origin is snapped to the ground first, because kill points can be in the air.
            Vector3 groundOrigin = ProjectToGround(origin);
            TeamIndex teamIndex = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;
            // Without a run, a generator with a fixed seed is used instead of the run's treasure
            // RNG.
            Xoroshiro128Plus rng = Run.instance ? Run.instance.treasureRng : new Xoroshiro128Plus(0UL);
            for (int i = 0; i < SquidTurretCount; i++) {
                // The angles are spaced 180 degrees apart. For two turrets, i=0 and i=1 give
                // offsets (3,0,0) and (-3,0,0).
                float angle = i * (180f * Mathf.Deg2Rad);
                Vector3 scatter = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * SquidTurretRadius;
                // Each scattered point is lifted 2 units and projected down again, so each turret
                // sits on the ground under its own offset.
                Vector3 spawnPosition = ProjectToGround(groundOrigin + scatter + Vector3.up * 2f);
                DirectorSpawnRequest request = new DirectorSpawnRequest(
                    card,
                    new DirectorPlacementRule {
                        placementMode = DirectorPlacementRule.PlacementMode.Direct,
                        position = spawnPosition
                    },
                    rng
                ) {
                    // The team override and the ignored team-member limit let the turrets spawn on
                    // the attacker's side even when that team is full.
                    teamIndexOverride = teamIndex,
                    summonerBodyObject = attackerBody.gameObject,
                    ignoreTeamMemberLimit = true
                };
                request.onSpawnedServer += OnRelicSquidSpawned;
                DirectorCore.instance.TrySpawnObject(request);
            }
        }

        /// <summary>
        /// Applies the damage boost once the spawned master has a body. If the body is not up yet,
        /// the boost waits for the master's onBodyStart.
        /// </summary>
        private static void OnRelicSquidSpawned(SpawnCard.SpawnResult spawnResult) {
            if (spawnResult.spawnedInstance == null) {
                return;
            }
            CharacterMaster master = spawnResult.spawnedInstance.GetComponent<CharacterMaster>();
            if (!master) {
                return;
            }
            CharacterBody body = master.GetBody();
            if (body) {
                ApplySquidBoost(body);
            } else {
                master.onBodyStart += ApplySquidBoost;
            }
        }

        /// <summary>
        /// Casts 400 units down from 8 units above the point against world geometry only, ignoring
        /// triggers. On a miss, the point is returned unchanged.
        /// </summary>
        private static Vector3 ProjectToGround(Vector3 origin) {
            Vector3 from = origin + Vector3.up * 8f;
            if (Physics.Raycast(from, Vector3.down, out RaycastHit hit, 400f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) {
                return hit.point;
            }
            return origin;
        }

        /// <summary>
        /// Every asset loader below blocks on WaitForCompletion the first time it runs, then
        /// returns the cached reference.
        /// </summary>
        private static PickupDropTable SmallChestDropTable() {
            if (!smallChestDropTable) {
                smallChestDropTable = Addressables.LoadAssetAsync<PickupDropTable>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Chest1.dtChest1_asset).WaitForCompletion();
            }
            return smallChestDropTable;
        }

        private static CharacterSpawnCard SquidTurretSpawnCard() {
            if (!squidTurretSpawnCard) {
                squidTurretSpawnCard = Addressables.LoadAssetAsync<CharacterSpawnCard>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Squid.cscSquidTurret_asset).WaitForCompletion();
            }
            return squidTurretSpawnCard;
        }

        private static GameObject FireworkLauncherPrefab() {
            if (!fireworkLauncherPrefab) {
                fireworkLauncherPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Firework.FireworkLauncher_prefab).WaitForCompletion();
            }
            return fireworkLauncherPrefab;
        }

        private static GameObject GravSpherePrefab() {
            if (!gravSpherePrefab) {
                gravSpherePrefab = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Blackhole.GravSphere_prefab).WaitForCompletion();
            }
            return gravSpherePrefab;
        }

        private static GameObject HealNovaPulsePrefab() {
            if (!healNovaPulsePrefab) {
                healNovaPulsePrefab = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_TPHealingNova.TeleporterHealNovaPulse_prefab).WaitForCompletion();
            }
            return healNovaPulsePrefab;
        }

        private static GameObject FreezeDiscOrbEffect() {
            if (freezeDiscOrbEffect) {
                return freezeDiscOrbEffect;
            }
            freezeDiscOrbEffect = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPaths.Version_1_39_0.RoR2_DLC3_Drones.LaserDiscOrbEffect_prefab).WaitForCompletion();
            return freezeDiscOrbEffect;
        }

        /// <summary>
        /// Looks up a static field of any visibility on FireLaserDisc. Only a positive float is
        /// accepted. A missing field, a wrong type, zero or a reflection exception all yield the
        /// fallback.
        /// </summary>
        private static float ReadFireLaserFloat(string fieldName, float fallback) {
            try {
                FieldInfo field = typeof(EntityStates.Drone.DroneCopycat.FireLaserDisc).GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null && field.GetValue(null) is float value && value > 0f) {
                    return value;
                }
            } catch {
            }
            return fallback;
        }

        /// <summary>
        /// Multiplies base and per-level damage by five, marks the body Mechanical, and
        /// recalculates stats. Each call multiplies again, so a body should get it only once. For
        /// example, base damage 12 becomes 60.
        /// </summary>
        internal static void ApplySquidBoost(CharacterBody body) {
            if (!body) {
                return;
            }
            body.baseDamage *= SquidTurretDamageMultiplier;
            body.levelDamage *= SquidTurretDamageMultiplier;
            body.bodyFlags |= CharacterBody.BodyFlags.Mechanical;
            body.RecalculateStats();
        }

        /// <summary>
        /// Bouncing disc orb. Each arrival deals damage and then queues a new orb of this type
        /// toward the next unhit enemy, carrying over all its settings.
        /// </summary>
        private sealed class RelicFreezeDiscOrb : Orb {
            internal GameObject orbEffect;
            internal float damageValue;
            internal GameObject attacker;
            internal GameObject inflictor;
            internal int bouncesRemaining;
            internal List<HealthComponent> bouncedObjects;
            internal TeamIndex teamIndex;
            internal bool isCrit;
            internal float speed = 40f;
            internal float procCoefficient = 1f;
            internal ProcChainMask procChainMask;
            internal DamageColorIndex damageColorIndex;
            internal float range = 40f;
            internal float damageCoefficientPerBounce = 1f;
            internal DamageType damageType = DamageType.Generic;
            /// <summary>
            /// Created lazily in PickNextTarget and handed to each follow-up orb, so one search
            /// object serves the whole chain.
            /// </summary>
            private BullseyeSearch search;

            public override void Begin() {
                // Travel time is distance divided by speed, with speed at least 1 and duration at
                // least 0.15 seconds. For example, 20 units at speed 40 takes 0.5 seconds, while 2
                // units would take 0.05 and is raised to 0.15.
                duration = Mathf.Max(0.15f, distanceToTarget / Mathf.Max(1f, speed));
                if (!orbEffect) {
                    return;
                }
                EffectData effectData = new EffectData {
                    origin = origin,
                    genericFloat = duration
                };
                effectData.SetHurtBoxReference(target);
                // The effect is only visual. Its genericFloat carries the duration so the visual
                // can time its flight to match the orb.
                EffectManager.SpawnEffect(orbEffect, effectData, true);
            }

            public override void OnArrival() {
                if (!target) {
                    return;
                }

                HealthComponent healthComponent = target.healthComponent;
                if (healthComponent) {
                    DamageInfo damageInfo = new DamageInfo {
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
                    healthComponent.TakeDamage(damageInfo);
                    if (GlobalEventManager.instance) {
                        GlobalEventManager.instance.OnHitEnemy(damageInfo, healthComponent.gameObject);
                        GlobalEventManager.instance.OnHitAll(damageInfo, healthComponent.gameObject);
                    }
                }

                // With per-bounce coefficient c, the nth hit deals the starting damage times c to
                // the power n-1. The default c is 1, which keeps damage flat.
                if (bouncesRemaining <= 0) {
                    return;
                }

                // The list is the same object throughout the chain, so adding the current target
                // here keeps every later orb from picking it again.
                if (bouncedObjects != null && healthComponent) {
                    bouncedObjects.Add(healthComponent);
                }
                HurtBox nextTarget = PickNextTarget(target.transform.position);
                if (!nextTarget) {
                    return;
                }
                OrbManager.instance.AddOrb(new RelicFreezeDiscOrb {
                    search = search,
                    orbEffect = orbEffect,
                    origin = target.transform.position,
                    target = nextTarget,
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
            /// Finds the nearest hurt box within range on any team except neutral and the orb's
            /// own, ignoring line of sight. The first result whose health component is alive and
            /// not in bouncedObjects is returned, or null if none qualifies.
            /// </summary>
            internal HurtBox PickNextTarget(Vector3 searchOrigin) {
                if (search == null) {
                    search = new BullseyeSearch();
                }
                search.searchOrigin = searchOrigin;
                search.searchDirection = Vector3.zero;
                search.teamMaskFilter = TeamMask.allButNeutral;
                search.teamMaskFilter.RemoveTeam(teamIndex);
                search.filterByLoS = false;
                search.sortMode = BullseyeSearch.SortMode.Distance;
                search.maxDistanceFilter = range;
                search.RefreshCandidates();
                if (bouncedObjects == null) {
                    bouncedObjects = new List<HealthComponent>();
                }
                foreach (HurtBox result in search.GetResults()) {
                    if (result && result.healthComponent && result.healthComponent.alive && !bouncedObjects.Contains(result.healthComponent)) {
                        return result;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Holds the gravity sphere in place: on every physics step it puts the object back at
        /// Origin and clears its forward speed and Rigidbody motion.
        /// </summary>
        private sealed class RelicBlackHoleAnchor : MonoBehaviour {
            internal Vector3 Origin;

            private Rigidbody rigidbody;
            private ProjectileSimple simple;

            private void Awake() {
                rigidbody = GetComponent<Rigidbody>();
                simple = GetComponent<ProjectileSimple>();
            }

            private void FixedUpdate() {
                transform.position = Origin;
                if (simple) {
                    simple.desiredForwardSpeed = 0f;
                    simple.SetForwardSpeed(0f);
                }
                if (rigidbody) {
                    rigidbody.velocity = Vector3.zero;
                    rigidbody.angularVelocity = Vector3.zero;
                }
            }
        }

        /// <summary>
        /// One-shot timer for the heal part of the nova. Begin records what to heal and when, and
        /// after HealNovaDelaySeconds of fixed time a single FixedUpdate heals and then destroys
        /// this object.
        /// </summary>
        private sealed class RelicHealNovaDelay : MonoBehaviour {
            private TeamIndex teamIndex;
            private Vector3 origin;
            private float barrierFraction;
            private float spawnAt;
            private bool spawned;

            internal void Begin(TeamIndex team, Vector3 position, float barrier) {
                teamIndex = team;
                origin = position;
                barrierFraction = barrier;
                spawnAt = Time.fixedTime + HealNovaDelaySeconds;
                transform.position = position;
            }

            private void FixedUpdate() {
                // Destroy takes effect only at the end of the frame, so the spawned flag keeps
                // extra FixedUpdate calls in that same frame from healing again.
                if (spawned || Time.fixedTime < spawnAt) {
                    return;
                }
                spawned = true;
                HealAlliesOnce(teamIndex, origin, barrierFraction);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Tag added to nova pulse instances spawned here. It carries the team that the OnEnter
        /// hook restricts the pulse to.
        /// </summary>
        private sealed class RelicHealNovaMarker : MonoBehaviour {
            internal TeamIndex TeamIndex;
        }
    }
}
