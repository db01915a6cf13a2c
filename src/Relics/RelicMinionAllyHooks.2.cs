/*
 * Applies relic effects owned by a player to that player's directly owned minions, plus a damage
 * bonus that scales with the living size of the player's squad. The stat hook reads the owner's
 * inventory through RelicCatalog.ForEachOwned and adds damage and health multipliers. Body start
 * and death events recalculate stats for the owner and every minion it owns, so the squad count
 * stays current. On the server, the physics hook gives each living direct minion a
 * RelicMinionAllyPulse component, whose timers drive periodic healing and tesla volleys.
 * TryMinionStunOnHit is not attached by Register and runs only when called.
 */
using R2API;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// ミニオンに影響する遺物と味方保有数バフ。合算システム（RelicEffect）経由。
    /// </summary>
    internal static class RelicMinionAllyHooks
    {
        /// <summary>
        /// Seconds between regen pulses; RelicMinionAllyPulse compares its own timer against this
        /// value.
        /// </summary>
        internal const float MinionRegenInterval = 1f;
        /// <summary>testgb0 の1秒あたり最大HP回復割合。</summary>
        internal const float MinionRegenFraction = 0.05f;
        /// <summary>ミニオン命中時スタンの硬直秒。</summary>
        private const float MinionStunDuration = 4f;
        /// <summary>
        /// Tesla volleys fire every half second, and each volley spends up to TeslaMaxTargets orbs,
        /// one per distinct target found within TeslaRange.
        /// </summary>
        internal const float TeslaInterval = 0.5f;
        private const float TeslaRange = 50f;
        private const int TeslaMaxTargets = 100;
        /// <summary>
        /// Proc coefficient given to every tesla orb, so their procs are weaker than a
        /// full-coefficient hit.
        /// </summary>
        private const float TeslaProcCoefficient = 0.3f;

        /// <summary>
        /// The RecalculateStatsAPI handler adds the multipliers; the other three hooks keep squad
        /// stats and minion pulses current. Unregister detaches the same four.
        /// </summary>
        internal static void Register()
        {
            R2API.RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
            On.RoR2.CharacterBody.FixedUpdate += CharacterBody_FixedUpdate;
            RoR2.GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            On.RoR2.CharacterMaster.OnBodyStart += CharacterMaster_OnBodyStart;
        }

        internal static void Unregister()
        {
            R2API.RecalculateStatsAPI.GetStatCoefficients -= OnGetStatCoefficients;
            On.RoR2.CharacterBody.FixedUpdate -= CharacterBody_FixedUpdate;
            RoR2.GlobalEventManager.onCharacterDeathGlobal -= OnCharacterDeath;
            On.RoR2.CharacterMaster.OnBodyStart -= CharacterMaster_OnBodyStart;
        }

        internal static bool IsPlayerMaster(CharacterMaster master)
        {
            // A master counts as a player only when it has a player controller, so AI masters,
            // minions included, give false.
            return master && master.playerCharacterMasterController;
        }

        internal static bool IsDirectPlayerMinion(CharacterBody body)
        {
            // Player masters and masters without minion ownership are rejected first. Only minions
            // whose owner is itself a player pass, so a minion owned by another player-owned
            // minion gives false.
            if (!body || !body.master || IsPlayerMaster(body.master) || !body.master.minionOwnership)
            {
                return false;
            }

            return IsPlayerMaster(body.master.minionOwnership.ownerMaster);
        }

        internal static CharacterMaster DirectPlayerOwner(CharacterBody body)
        {
            if (!IsDirectPlayerMinion(body))
            {
                return null;
            }

            return body.master.minionOwnership.ownerMaster;
        }

        /// <summary>プレイヤー＋直接雇用ミニオン数（生存しているもの）。</summary>
        internal static int CountSelfAndDirectMinions(CharacterMaster player)
        {
            if (!IsPlayerMaster(player))
            {
                return 0;
            }

            // The player's own body counts as one only while alive. Example: a living player with
            // two living direct minions and one dead one gives 3; a dead player with the same
            // minions gives 2.
            int count = player.GetBody()
                        && player.GetBody().healthComponent
                        && player.GetBody().healthComponent.alive
                ? 1
                : 0;

            // Scans every master on each call, so the cost grows with the number of masters
            // present.
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                if (!master || master == player || IsPlayerMaster(master) || !master.minionOwnership)
                {
                    continue;
                }

                if (master.minionOwnership.ownerMaster != player)
                {
                    continue;
                }

                CharacterBody minionBody = master.GetBody();

                if (minionBody && minionBody.healthComponent && minionBody.healthComponent.alive)
                {
                    count++;
                }
            }

            return count;
        }

        private static Inventory OwnerInventory(CharacterBody minion)
        {
            CharacterMaster owner = DirectPlayerOwner(minion);
            return owner ? owner.inventory : null;
        }

        /// <summary>
        /// The owner is the player itself or, for a direct minion, its owning player; bodies that
        /// are neither, or whose owner has no inventory, get no bonus.
        /// </summary>
        private static void OnGetStatCoefficients(
            CharacterBody sender,
            R2API.RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (!sender)
            {
                return;
            }

            CharacterMaster owner = null;

            if (IsPlayerMaster(sender.master))
            {
                owner = sender.master;
            }
            else if (IsDirectPlayerMinion(sender))
            {
                owner = DirectPlayerOwner(sender);
            }

            if (!owner || !owner.inventory)
            {
                return;
            }

            if (IsDirectPlayerMinion(sender))
            {
                // Minion-only bonuses, each multiplied by the stack count; MinionHealthAndRegen
                // raises health here and also drives healing in RelicMinionAllyPulse.
                RelicCatalog.ForEachOwned(owner.inventory, (relic, count) =>
                {
                    if (relic.Effects == null)
                    {
                        return;
                    }

                    foreach (RelicEffect effect in relic.Effects)
                    {
                        if (effect.Kind == RelicStatKind.MinionDamagePct)
                        {
                            args.damageMultAdd += effect.Value * count;
                        }
                        else if (effect.Kind == RelicStatKind.MinionHealthAndRegen)
                        {
                            args.healthMultAdd += effect.Value * count;
                        }
                    }
                });
            }

            // The squad bonus goes to the player and each direct minion alike, all reading the
            // same owner's count. Example: effect value 0.05, squad 3 and two stacks add 0.05 × 3
            // × 2 = 0.30 to damageMultAdd.
            if (IsPlayerMaster(sender.master) || IsDirectPlayerMinion(sender))
            {
                int squad = CountSelfAndDirectMinions(owner);

                RelicCatalog.ForEachOwned(owner.inventory, (relic, count) =>
                {
                    if (relic.Effects == null)
                    {
                        return;
                    }

                    foreach (RelicEffect effect in relic.Effects)
                    {
                        if (effect.Kind == RelicStatKind.AllyCountDamagePct)
                        {
                            args.damageMultAdd += effect.Value * squad * count;
                        }
                    }
                });
            }
        }

        private static void CharacterMaster_OnBodyStart(
            On.RoR2.CharacterMaster.orig_OnBodyStart orig,
            CharacterMaster self,
            CharacterBody body)
        {
            // orig runs first, so the new body is attached before ownership and the squad count
            // are read.
            orig(self, body);

            // A body start of the player or of one of its direct minions changes the squad count,
            // so the whole squad is recalculated; any other body gives null, which
            // RefreshSquadStats ignores.
            CharacterMaster refreshOwner = IsPlayerMaster(self)
                ? self
                : body && IsDirectPlayerMinion(body)
                    ? DirectPlayerOwner(body)
                    : null;

            RefreshSquadStats(refreshOwner);
        }

        private static void OnCharacterDeath(DamageReport report)
        {
            if (report == null || !report.victimMaster)
            {
                return;
            }

            CharacterMaster deadMaster = report.victimMaster;
            // The squad owner is the dead master itself if it is a player, else its owner master;
            // a minion of a minion resolves to a non-player owner and triggers no refresh.
            CharacterMaster squadOwner = IsPlayerMaster(deadMaster)
                ? deadMaster
                : deadMaster.minionOwnership
                    ? deadMaster.minionOwnership.ownerMaster
                    : null;

            if (IsPlayerMaster(squadOwner))
            {
                RefreshSquadStats(squadOwner);
            }
        }

        /// <summary>
        /// Each member's squad bonus depends on a count of the others, so a change to one member
        /// needs every member recalculated, not only the body that changed.
        /// </summary>
        private static void RefreshSquadStats(CharacterMaster player)
        {
            if (!IsPlayerMaster(player))
            {
                return;
            }

            CharacterBody ownerBody = player.GetBody();

            if (ownerBody)
            {
                ownerBody.RecalculateStats();
            }

            // Every master owned by this player is recalculated if it has a body, whether that
            // body is alive or not.
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                if (!master || !master.minionOwnership || master.minionOwnership.ownerMaster != player)
                {
                    continue;
                }

                CharacterBody minionBody = master.GetBody();

                if (minionBody)
                {
                    minionBody.RecalculateStats();
                }
            }
        }

        private static void CharacterBody_FixedUpdate(
            On.RoR2.CharacterBody.orig_FixedUpdate orig,
            CharacterBody self)
        {
            orig(self);

            // Pulses run only on the server and only for living direct minions; clients and other
            // bodies get just the original update.
            if (!NetworkServer.active || !self || !self.healthComponent || !self.healthComponent.alive
                || !IsDirectPlayerMinion(self))
            {
                return;
            }

            Inventory ownerInventory = OwnerInventory(self);

            if (!ownerInventory)
            {
                return;
            }

            RelicMinionAllyPulse pulse = self.GetComponent<RelicMinionAllyPulse>();

            // The pulse component is added once per minion body and then reused, so its timers
            // persist across updates.
            if (!pulse)
            {
                pulse = self.gameObject.AddComponent<RelicMinionAllyPulse>();
            }

            pulse.Tick(self, ownerInventory);
        }

        internal static void TryMinionStunOnHit(
            DamageInfo damageInfo,
            CharacterBody attackerBody,
            CharacterBody victimBody)
        {
            // Hits with a zero or negative proc coefficient never stun, and only a player's direct
            // minions can stun.
            if (damageInfo == null || damageInfo.procCoefficient <= 0f || !IsDirectPlayerMinion(attackerBody))
            {
                return;
            }

            Inventory ownerInv = OwnerInventory(attackerBody);

            if (!ownerInv)
            {
                return;
            }

            CharacterMaster attackerMaster = attackerBody.master;

            RelicCatalog.ForEachOwned(ownerInv, (relic, count) =>
            {
                if (relic.Effects == null)
                {
                    return;
                }

                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.MinionStunOnHit)
                    {
                        continue;
                    }

                    // Each stack rolls separately, with the attacker master passed to CheckRoll.
                    // Example: effect value 0.1 and proc coefficient 1 give a 10% roll per stack;
                    // with two stacks, either success applies the 4-second stun.
                    for (int i = 0; i < count; i++)
                    {
                        float chance = effect.Value * 100f * damageInfo.procCoefficient;

                        if (!Util.CheckRoll(chance, attackerMaster))
                        {
                            continue;
                        }

                        if (!victimBody)
                        {
                            continue;
                        }

                        // Only victims with a SetStateOnHurt that can be stunned are affected;
                        // others take the hit without a stun.
                        SetStateOnHurt sso = victimBody.GetComponent<SetStateOnHurt>();

                        if (sso && sso.canBeStunned)
                        {
                            sso.SetStun(MinionStunDuration);
                        }
                    }
                }
            });
        }

        internal static void FireTeslaVolley(CharacterBody attacker, float damageCoefficient)
        {
            if (!attacker || !OrbManager.instance || damageCoefficient <= 0f)
            {
                return;
            }

            // Without a team component, the volley is sent as the player team.
            TeamIndex team = attacker.teamComponent
                ? attacker.teamComponent.teamIndex
                : TeamIndex.Player;

            // Crit is rolled once per volley, so every orb in it shares the result.
            bool isCrit = Util.CheckRoll(attacker.crit, attacker.master);
            Vector3 origin = attacker.corePosition;
            // This list is shared as bouncedObjects by every orb, so each PickNextTarget call
            // skips health components already targeted and the volley spreads over distinct
            // enemies.
            var hitList = new System.Collections.Generic.List<HealthComponent>();

            // The loop ends early when no new target remains, so TeslaMaxTargets only caps a
            // crowded volley. Example: attacker damage 20 and coefficient 5 give 100 damage per
            // orb before crit.
            for (int i = 0; i < TeslaMaxTargets; i++)
            {
                var orb = new LightningOrb
                {
                    origin = origin,
                    damageValue = attacker.damage * damageCoefficient,
                    isCrit = isCrit,
                    teamIndex = team,
                    attacker = attacker.gameObject,
                    inflictor = attacker.gameObject,
                    procCoefficient = TeslaProcCoefficient,
                    range = TeslaRange,
                    lightningType = LightningOrb.LightningType.Tesla,
                    damageColorIndex = DamageColorIndex.Bleed,
                    bouncesRemaining = 0,
                    targetsToFindPerBounce = 1,
                    bouncedObjects = hitList
                };

                // The search starts from the attacker's core position, and the result is this
                // orb's only target because it has no bounces left.
                HurtBox hurt = orb.PickNextTarget(origin);

                if (!hurt)
                {
                    break;
                }

                orb.target = hurt;

                if (hurt.healthComponent)
                {
                    hitList.Add(hurt.healthComponent);
                }

                OrbManager.instance.AddOrb(orb);
            }
        }
    }

    /// <summary>
    /// Holds per-body timer state for one minion; CharacterBody_FixedUpdate calls Tick on each
    /// physics step with the owner's inventory.
    /// </summary>
    internal sealed class RelicMinionAllyPulse : MonoBehaviour
    {
        private float regenTimer;
        private float teslaTimer;

        internal void Tick(CharacterBody body, Inventory ownerInventory)
        {
            // Both timers advance by the fixed step and reset to zero when they fire, so any time
            // past the interval is dropped rather than carried over.
            float dt = Time.fixedDeltaTime;
            regenTimer += dt;
            teslaTimer += dt;

            if (regenTimer >= RelicMinionAllyHooks.MinionRegenInterval)
            {
                regenTimer = 0f;

                RelicCatalog.ForEachOwned(ownerInventory, (relic, count) =>
                {
                    if (relic.Effects == null)
                    {
                        return;
                    }

                    foreach (RelicEffect effect in relic.Effects)
                    {
                        if (effect.Kind != RelicStatKind.MinionHealthAndRegen)
                        {
                            continue;
                        }

                        // Heals once per stack. Example: with max health 200, one stack of an
                        // effect with value 0.4 heals 200 × 0.4 / 8 = 10 each pulse, and testgb0
                        // heals 200 × 0.05 = 10 whatever its value.
                        for (int i = 0; i < count; i++)
                        {
                            if (body.healthComponent)
                            {
                                // testgb0 は1秒あたり最大HPの5%。それ以外は効果値の1/8。
                                float frac = effect.Code == "testgb0"
                                    ? RelicMinionAllyHooks.MinionRegenFraction
                                    : effect.Value / 8f;
                                body.healthComponent.Heal(body.maxHealth * frac, default, true);
                            }
                        }
                    }
                });
            }

            if (teslaTimer >= RelicMinionAllyHooks.TeslaInterval)
            {
                teslaTimer = 0f;

                RelicCatalog.ForEachOwned(ownerInventory, (relic, count) =>
                {
                    if (relic.Effects == null)
                    {
                        return;
                    }

                    foreach (RelicEffect effect in relic.Effects)
                    {
                        if (effect.Kind != RelicStatKind.MinionTeslaField)
                        {
                            continue;
                        }

                        // A non-positive effect value falls back to a coefficient of 5; each stack
                        // fires its own full volley, so two stacks send two volleys per tick.
                        float coef = effect.Value > 0f ? effect.Value : 5f;

                        for (int i = 0; i < count; i++)
                        {
                            RelicMinionAllyHooks.FireTeslaVolley(body, coef);
                        }
                    }
                });
            }
        }
    }
}
