/*
 * Extends a player's relics to the minions that player owns directly, reading every effect from
 * the owner's inventory rather than from items on the minion. Stat hooks add minion damage and
 * health multipliers. They also add an ally-count damage bonus that scales with the owner's living
 * squad. Because that headcount changes, stats for the owner and its minions are recalculated
 * whenever a body starts or a squad member dies. On the server, FixedUpdate attaches a
 * RelicMinionAllyPulse to each direct minion to drive periodic healing and tesla volleys, and the
 * stun and volley helpers are internal so other code can use them. A minion owned by another
 * minion never counts as direct.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    /// <summary>味方ミニオンへの Relic 効果(直接雇用のみ、ミニオン側からの逆算)。</summary>
    internal static class RelicMinionAllyHooks
    {
        /// <summary>
        /// Both regen constants apply per stack: the pulse heals once per interval, and the fixed
        /// fraction is used only for one specific effect code.
        /// </summary>
        internal const float MinionRegenInterval = 1f;
        internal const float MinionRegenFraction = 0.05f;
        private const float MinionStunDuration = 4f;
        /// <summary>
        /// A volley fires every half second per minion and sends at most TeslaMaxTargets
        /// single-target orbs within TeslaRange, each carrying TeslaProcCoefficient.
        /// </summary>
        internal const float TeslaInterval = 0.5f;
        private const float TeslaRange = 50f;
        private const int TeslaMaxTargets = 100;
        private const float TeslaProcCoefficient = 0.3f;

        internal static void Register()
        {
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
            On.RoR2.CharacterBody.FixedUpdate += CharacterBody_FixedUpdate;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            On.RoR2.CharacterMaster.OnBodyStart += CharacterMaster_OnBodyStart;
        }

        internal static void Unregister()
        {
            RecalculateStatsAPI.GetStatCoefficients -= OnGetStatCoefficients;
            On.RoR2.CharacterBody.FixedUpdate -= CharacterBody_FixedUpdate;
            GlobalEventManager.onCharacterDeathGlobal -= OnCharacterDeath;
            On.RoR2.CharacterMaster.OnBodyStart -= CharacterMaster_OnBodyStart;
        }

        /// <summary>
        /// True when the master exists and carries a PlayerCharacterMasterController; destroyed
        /// Unity objects convert to false here.
        /// </summary>
        internal static bool IsPlayerMaster(CharacterMaster master)
        {
            return master && master.playerCharacterMasterController;
        }

        internal static bool IsDirectPlayerMinion(CharacterBody body)
        {
            // Rejects null bodies, bodies without a master, player masters themselves and masters
            // with no MinionOwnership. It then requires the owner to be a player, which excludes a
            // minion of a minion.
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

        /// <summary>飼い主(自分)＋直属ミニオン(生存)の頭数。飼い主死亡時は飼い主自身を数えない。</summary>
        internal static int CountSelfAndDirectMinions(CharacterMaster player)
        {
            if (!IsPlayerMaster(player))
            {
                return 0;
            }
            // Example: a living owner with three minions, one of them dead, gives 1 + 2 = 3; if
            // the owner is dead, the result is 2.
            int count = (player.GetBody() && player.GetBody().healthComponent &&
                         player.GetBody().healthComponent.alive) ? 1 : 0;
            // Scans every master instance on each call, so the cost grows with the total number of
            // masters, and this runs on every stat recalculation of a squad member.
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                if (!master || master == player || IsPlayerMaster(master))
                {
                    continue;
                }
                if (!master.minionOwnership || master.minionOwnership.ownerMaster != player)
                {
                    continue;
                }
                CharacterBody body = master.GetBody();
                if (body && body.healthComponent && body.healthComponent.alive)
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

        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (!sender)
            {
                return;
            }

            // ミニオン強化は直属ミニオンだけに掛け、味方数ボーナスは飼い主と直属ミニオンの両方に掛ける
            CharacterMaster player = null;
            // The owner is the sender's own master for a player, or the direct owner for a minion.
            // Any other body, and any owner without an inventory, gets nothing.
            if (IsPlayerMaster(sender.master))
            {
                player = sender.master;
            }
            else if (IsDirectPlayerMinion(sender))
            {
                player = DirectPlayerOwner(sender);
            }
            if (!player || !player.inventory)
            {
                return;
            }

            if (IsDirectPlayerMinion(sender))
            {
                // Minion boosts sum per stack, e.g. an effect Value of 0.2 with two stacks adds
                // 0.4 to the damage multiplier. MinionHealthAndRegen also drives the pulse's
                // healing, where its value is read differently.
                RelicCatalog.ForEachOwned(player.inventory, delegate (RelicInfo relic, int count)
                {
                    if (relic.Effects == null)
                    {
                        return;
                    }
                    for (int i = 0; i < relic.Effects.Length; i++)
                    {
                        RelicEffect effect = relic.Effects[i];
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

            if (IsPlayerMaster(sender.master) || IsDirectPlayerMinion(sender))
            {
                // The squad count is taken fresh on each recalculation, so the bonus only moves
                // when stats are recalculated, which RefreshSquadStats forces.
                int squad = CountSelfAndDirectMinions(player);
                RelicCatalog.ForEachOwned(player.inventory, delegate (RelicInfo relic, int count)
                {
                    if (relic.Effects == null)
                    {
                        return;
                    }
                    for (int i = 0; i < relic.Effects.Length; i++)
                    {
                        RelicEffect effect = relic.Effects[i];
                        if (effect.Kind == RelicStatKind.AllyCountDamagePct)
                        {
                            // Example: Value 0.05, three living squad members and two stacks add
                            // 0.05 × 3 × 2 = 0.3.
                            args.damageMultAdd += effect.Value * squad * count;
                        }
                    }
                });
            }
        }

        private static void CharacterMaster_OnBodyStart(On.RoR2.CharacterMaster.orig_OnBodyStart orig,
            CharacterMaster self, CharacterBody body)
        {
            // The original runs first so the new body exists before recalculation. Bodies
            // unrelated to a player's squad pass null, and RefreshSquadStats then returns at once.
            orig(self, body);
            RefreshSquadStats(IsPlayerMaster(self) ? self : (body && IsDirectPlayerMinion(body) ? DirectPlayerOwner(body) : null));
        }

        private static void OnCharacterDeath(DamageReport report)
        {
            if (report == null || !report.victimMaster)
            {
                return;
            }
            CharacterMaster victim = report.victimMaster;
            // A dead player refreshes its own squad and a dead minion refreshes its owner; owners
            // that are not players are dropped by the check below.
            CharacterMaster player = IsPlayerMaster(victim)
                ? victim
                : (victim.minionOwnership ? victim.minionOwnership.ownerMaster : null);
            if (IsPlayerMaster(player))
            {
                RefreshSquadStats(player);
            }
        }

        /// <summary>飼い主と配下全員のステータスを再計算する(味方数ボーナスの更新用)。</summary>
        private static void RefreshSquadStats(CharacterMaster player)
        {
            if (!IsPlayerMaster(player))
            {
                return;
            }
            CharacterBody playerBody = player.GetBody();
            if (playerBody)
            {
                playerBody.RecalculateStats();
            }
            // Recalculates every body whose master is owned by the player, dead or alive, so each
            // one re-runs OnGetStatCoefficients with the new headcount.
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                if (!master || !master.minionOwnership || master.minionOwnership.ownerMaster != player)
                {
                    continue;
                }
                CharacterBody body = master.GetBody();
                if (body)
                {
                    body.RecalculateStats();
                }
            }
        }

        private static void CharacterBody_FixedUpdate(On.RoR2.CharacterBody.orig_FixedUpdate orig, CharacterBody self)
        {
            orig(self);
            // The original FixedUpdate always runs first for every body; the relic work happens
            // only on the server and only for living direct minions.
            if (!NetworkServer.active || !self || !self.healthComponent || !self.healthComponent.alive ||
                !IsDirectPlayerMinion(self))
            {
                return;
            }
            Inventory inventory = OwnerInventory(self);
            if (!inventory)
            {
                return;
            }

            // The pulse component is added on the first tick and lives on the body's GameObject,
            // so each minion body keeps its own timers.
            RelicMinionAllyPulse pulse = self.GetComponent<RelicMinionAllyPulse>();
            if (!pulse)
            {
                pulse = self.gameObject.AddComponent<RelicMinionAllyPulse>();
            }
            pulse.Tick(self, inventory);
        }

        /// <summary>直属ミニオンの命中時に、飼い主の MinionStunOnHit を適用する(ミニオンの攻撃側から判定)。</summary>
        internal static void TryMinionStunOnHit(DamageInfo damageInfo, CharacterBody attackerBody,
            CharacterBody victimBody)
        {
            // Hits with a zero or negative proc coefficient never stun, and only direct player
            // minions qualify as attackers.
            if (damageInfo == null || damageInfo.procCoefficient <= 0f || !IsDirectPlayerMinion(attackerBody))
            {
                return;
            }
            Inventory inventory = OwnerInventory(attackerBody);
            if (!inventory)
            {
                return;
            }

            CharacterMaster attackerMaster = attackerBody.master;
            RelicCatalog.ForEachOwned(inventory, delegate (RelicInfo relic, int count)
            {
                if (relic.Effects == null)
                {
                    return;
                }
                for (int e = 0; e < relic.Effects.Length; e++)
                {
                    RelicEffect effect = relic.Effects[e];
                    if (effect.Kind != RelicStatKind.MinionStunOnHit)
                    {
                        continue;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        // Each stack rolls separately with a percent chance of Value × 100 ×
                        // procCoefficient, e.g. Value 0.1 on a hit with coefficient 0.5 gives one
                        // 5% roll per stack. Each success re-applies a stun of MinionStunDuration
                        // if the victim can be stunned.
                        if (!Util.CheckRoll(effect.Value * 100f * damageInfo.procCoefficient, attackerMaster))
                        {
                            continue;
                        }
                        if (!victimBody)
                        {
                            continue;
                        }
                        SetStateOnHurt ssoh = victimBody.GetComponent<SetStateOnHurt>();
                        if (ssoh && ssoh.canBeStunned)
                        {
                            ssoh.SetStun(MinionStunDuration);
                        }
                    }
                }
            });
        }

        internal static void FireTeslaVolley(CharacterBody attacker, float damageCoefficient)
        {
            // Nothing fires without an attacker, an OrbManager instance or a positive coefficient.
            if (!attacker || !OrbManager.instance || damageCoefficient <= 0f)
            {
                return;
            }

            // Bodies without a team component fire as the player team.
            TeamIndex teamIndex = attacker.teamComponent
                ? attacker.teamComponent.teamIndex
                : TeamIndex.Player;
            // Crit is rolled once per volley, so all of its orbs either crit together or not at
            // all.
            bool isCrit = Util.CheckRoll(attacker.crit, attacker.master);
            Vector3 origin = attacker.corePosition;
            // Every orb in the volley shares this list, and each chosen target is added before the
            // next pick, so each orb hits a different health component.
            List<HealthComponent> bouncedObjects = new List<HealthComponent>();

            for (int i = 0; i < TeslaMaxTargets; i++)
            {
                LightningOrb orb = new LightningOrb();
                orb.origin = origin;
                // Example: attacker damage 12 with coefficient 5 gives 60 per orb.
                orb.damageValue = attacker.damage * damageCoefficient;
                orb.isCrit = isCrit;
                orb.teamIndex = teamIndex;
                orb.attacker = attacker.gameObject;
                orb.inflictor = attacker.gameObject;
                orb.procCoefficient = TeslaProcCoefficient;
                orb.procChainMask = RelicProcChain.Mark(null, RelicProcChain.Tesla);
                orb.range = TeslaRange;
                orb.lightningType = LightningOrb.LightningType.Tesla;
                orb.damageColorIndex = DamageColorIndex.Bleed;
                // Zero bounces with one target per bounce make each orb a single hit; the volley
                // reaches several enemies by creating one orb per target instead.
                orb.bouncesRemaining = 0;
                orb.targetsToFindPerBounce = 1;
                orb.bouncedObjects = bouncedObjects;

                // Team, range and the bounced list are set before picking because the search reads
                // them. The loop ends when no new target is found or after TeslaMaxTargets orbs.
                HurtBox target = orb.PickNextTarget(origin);
                if (!target)
                {
                    break;
                }
                orb.target = target;
                if (target.healthComponent)
                {
                    bouncedObjects.Add(target.healthComponent);
                }
                OrbManager.instance.AddOrb(orb);
            }
        }
    }

    /// <summary>味方ミニオンの継続効果(再生／テスラ)。直接雇用中のみ、所有者inventoryから逆算。</summary>
    internal sealed class RelicMinionAllyPulse : MonoBehaviour
    {
        /// <summary>
        /// Timers accumulate fixed-step time and reset to zero when they fire, so any overshoot
        /// past the interval is discarded.
        /// </summary>
        private float regenTimer;
        private float teslaTimer;

        internal void Tick(CharacterBody body, Inventory ownerInventory)
        {
            float step = Time.fixedDeltaTime;
            this.regenTimer += step;
            this.teslaTimer += step;

            if (this.regenTimer >= RelicMinionAllyHooks.MinionRegenInterval)
            {
                this.regenTimer = 0f;
                RelicCatalog.ForEachOwned(ownerInventory, delegate (RelicInfo relic, int count)
                {
                    if (relic.Effects == null)
                    {
                        return;
                    }
                    for (int e = 0; e < relic.Effects.Length; e++)
                    {
                        RelicEffect effect = relic.Effects[e];
                        if (effect.Kind != RelicStatKind.MinionHealthAndRegen)
                        {
                            continue;
                        }
                        for (int i = 0; i < count; i++)
                        {
                            if (body.healthComponent)
                            {
                                // The fixed five percent applies only to that exact effect code.
                                // Any other effect heals Value / 8 of max health, e.g. Value 0.4
                                // heals 5% per stack each interval.
                                float fraction = effect.Code == "testgb0"
                                    ? RelicMinionAllyHooks.MinionRegenFraction
                                    : effect.Value / 8f;
                                // Heals once per stack, so two stacks of a 5% effect heal 10% of
                                // max health per interval.
                                body.healthComponent.Heal(body.maxHealth * fraction, default(ProcChainMask), true);
                            }
                        }
                    }
                });
            }

            if (this.teslaTimer >= RelicMinionAllyHooks.TeslaInterval)
            {
                this.teslaTimer = 0f;
                RelicCatalog.ForEachOwned(ownerInventory, delegate (RelicInfo relic, int count)
                {
                    if (relic.Effects == null)
                    {
                        return;
                    }
                    for (int e = 0; e < relic.Effects.Length; e++)
                    {
                        RelicEffect effect = relic.Effects[e];
                        if (effect.Kind != RelicStatKind.MinionTeslaField)
                        {
                            continue;
                        }
                        // A non-positive Value falls back to a coefficient of 5, and each stack
                        // fires a full volley, so two stacks double the orbs per interval.
                        float coefficient = effect.Value > 0f ? effect.Value : 5f;
                        for (int i = 0; i < count; i++)
                        {
                            RelicMinionAllyHooks.FireTeslaVolley(body, coefficient);
                        }
                    }
                });
            }
        }
    }
}
