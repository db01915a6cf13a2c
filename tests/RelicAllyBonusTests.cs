/*
 * Checks how a player's relics feed its allies: minion damage, minion health, per-ally damage, and
 * a pulse that heals minions and fires tesla volleys. With picks the leanest relic for each kind,
 * so other effects disturb the numbers least. Summon spawns a test ally through MasterSummon so it
 * becomes the summoner's minion. Expected values are rebuilt from the bodies' base stats and the
 * relic values read from the catalog.
 */
using System.Linq;
using HostStandIn;
using RoR2;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace RoR2FirstMod.Tests
{
    /// <summary>A player's relics strengthen its direct minions and its squad.</summary>
    [Collection("Mod")]
    public class RelicAllyBonusTests
    {
        /// <summary>The relic with the fewest effects that holds the kind, and that kind's value on it.</summary>
        private static (RelicInfo relic, float value) With(RelicStatKind kind)
        {
            // Sorting by effect count keeps relics with extra effects from adding to the measured
            // stats.
            RelicInfo relic = RelicCatalog.All.Where(r => r.HasKind(kind)).OrderBy(r => r.Effects.Length).First();
            return (relic, relic.Effects.First(e => e.Kind == kind).Value);
        }

        private static CharacterBody Summon(CharacterBody summoner, Vector3 position)
        {
            GameObject prefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Test/AllyTestMaster.prefab").WaitForCompletion();
            CharacterMaster ally = new MasterSummon { masterPrefab = prefab, position = position, summonerBodyObject = summoner.gameObject }.Perform();
            // One tick lets the ally's body spawn and its stats recalculate before it is read.
            Host.Tick();
            return ally.GetBody();
        }

        [Fact]
        public void DirectMinionsGetDamageAndHealthAndTheSquadSizeFollowsStartsAndDeaths()
        {
            Scene.StartRun();
            var (minionDamage, damageValue) = With(RelicStatKind.MinionDamagePct);
            var (minionHealth, healthValue) = With(RelicStatKind.MinionHealthAndRegen);
            var (allyCount, perAlly) = With(RelicStatKind.AllyCountDamagePct);
            CharacterBody player = Scene.SpawnPlayer(Vector3.zero, minionDamage, minionHealth, allyCount);
            float alone = player.damage;

            CharacterBody ally = Summon(player, new Vector3(3f, 0f, 0f));
            // With one ally the player gains perAlly times its base damage on top of its solo
            // damage.
            Assert.Equal(alone + player.baseDamage * perAlly, player.damage, 3);
            // The ally's multiplier adds the minion damage value and twice perAlly, e.g. 0.2 and
            // 0.1 give 1.4 times base damage.
            Assert.Equal(ally.baseDamage * (1f + damageValue + 2f * perAlly), ally.damage, 3);
            Assert.Equal(ally.baseMaxHealth * (1f + healthValue), ally.maxHealth, 3);

            // A minion's minion is no direct minion: it gets nothing.
            CharacterBody second = Summon(ally, new Vector3(6f, 0f, 0f));
            Assert.Equal(second.baseDamage, second.damage, 3);

            // Killing the ally lowers the squad count, so the player's damage returns to its solo
            // value.
            ally.healthComponent.Suicide();
            Assert.Equal(alone, player.damage, 3);
        }

        [Fact]
        public void MinionsOfAPulseHolderHealEachSecondAndFireTeslaVolleys()
        {
            Scene.StartRun();
            var (minionHealth, healthValue) = With(RelicStatKind.MinionHealthAndRegen);
            var (tesla, coefficient) = With(RelicStatKind.MinionTeslaField);
            CharacterBody player = Scene.SpawnPlayer(Vector3.zero, minionHealth, tesla);
            CharacterBody ally = Summon(player, new Vector3(3f, 0f, 0f));
            CharacterBody enemy = Scene.SpawnMonster(new Vector3(20f, 0f, 0f));
            enemy.baseMaxHealth = 1e6f;
            enemy.RecalculateStats();
            enemy.healthComponent.health = 1e6f;
            // At half health the ally has room for the pulse heal to show.
            ally.healthComponent.health = ally.maxHealth / 2f;

            Host.Tick(1.01f);
            // The pulse's heal, plus the body's own regen over that second.
            float pulsed = ally.maxHealth * (0.5f + healthValue / 8f);
            Assert.InRange(ally.healthComponent.health, pulsed, pulsed + ally.regen * 1.02f);
            // The enemy's huge health keeps one volley of ally.damage times the coefficient from
            // killing it, so the loss can be measured.
            Assert.True(enemy.healthComponent.health <= 1e6f - ally.damage * coefficient);
        }
    }
}
