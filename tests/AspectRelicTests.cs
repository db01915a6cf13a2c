/*
 * Drives elite aspect relics through a started run: a player spawned with an aspect relic gets the
 * elite's buff, elite index and equipment display, relic minions carry their kind's affix and
 * coloured name, and a Stygian holder's kills rise as ghosts on its team. Every test begins with
 * Scene.StartRun and advances time with Host.Tick, so effects that settle within a frame are
 * asserted only after a tick. KillNear is the shared probe: it snapshots the master list, kills a
 * fresh monster with the holder as attacker and reports any extra master that appeared.
 */
using System.Linq;
using HostStandIn;
using RoR2;
using RoR2FirstMod.Relics;
using UnityEngine;
using Xunit;

namespace RoR2FirstMod.Tests
{
    /// <summary>Elite aspect relics: the holder's elite buff and look, minions' aspects, and Stygian ghosts.</summary>
    [Collection("Mod")]
    public class AspectRelicTests
    {
        /// <summary>
        /// Takes the first catalog relic that has an effect of the given kind; First throws if none
        /// has one, so the test fails at setup.
        /// </summary>
        private static RelicInfo Aspect(RelicStatKind kind) => RelicCatalog.All.First(r => r.HasKind(kind));

        /// <summary>
        /// Scans every buff index for a def with this exact name; the bare b in the predicate is
        /// Unity's object test, which skips null or destroyed entries.
        /// </summary>
        private static BuffDef Buff(string name) =>
            Enumerable.Range(0, BuffCatalog.buffCount).Select(i => BuffCatalog.GetBuffDef((BuffIndex)i)).First(b => b && b.name == name);

        /// <summary>Gives the body a model as a survivor body has one, with a display rule for the equipment.</summary>
        private static CharacterModel GiveModel(CharacterBody body, EquipmentDef shown)
        {
            var modelObject = new GameObject("Model");
            modelObject.transform.SetParent(body.transform);
            CharacterModel model = modelObject.AddComponent<CharacterModel>();
            model.itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            // Only the shown equipment gets a rule, and it holds one ParentedPrefab, which is why
            // the first test expects exactly one display object.
            model.itemDisplayRuleSet.equipmentRuleGroups[shown.equipmentIndex] = new DisplayRuleGroup
            {
                rules = new[] { new ItemDisplayRule { ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = GameObject.CreateAsset("AspectDisplay") } }
            };
            // Links the body to the model object through a ModelLocator, the way a survivor body
            // reaches its model.
            body.gameObject.AddComponent<ModelLocator>().modelTransform = modelObject.transform;
            return model;
        }

        [Fact]
        public void AnAspectHolderWearsTheElitesBuffLookAndDisplayUntilTheRelicGoes()
        {
            Scene.StartRun();
            RelicInfo relic = Aspect(RelicStatKind.EliteAffixBlazing);
            CharacterBody player = Scene.SpawnPlayer(Vector3.zero, relic);
            CharacterModel model = GiveModel(player, RoR2Content.Equipment.AffixRed);
            // One 0.1 s tick lets the relic's effects settle before the buff, elite index and
            // display are read.
            Host.Tick(0.1f);

            Assert.Equal(1, player.GetBuffCount(RoR2Content.Buffs.AffixRed));
            // The model's elite index must match the elite that the catalog ties to the AffixRed
            // equipment.
            Assert.Equal(EliteCatalog.GetEliteDefFromEquipmentIndex(RoR2Content.Equipment.AffixRed.equipmentIndex).eliteIndex, model.myEliteIndex);
            Assert.Single(model.GetEquipmentDisplayObjects(RoR2Content.Equipment.AffixRed.equipmentIndex));

            // After the relic is taken away and another frame passes, both the buff and the
            // display object must be gone.
            player.inventory.ResetItemPermanent(relic.ItemDef);
            Host.Tick(0.1f);
            Assert.Equal(0, player.GetBuffCount(RoR2Content.Buffs.AffixRed));
            Assert.Empty(model.GetEquipmentDisplayObjects(RoR2Content.Equipment.AffixRed.equipmentIndex));
        }

        [Fact]
        public void RelicMinionsWearTheAspectOfTheirKind()
        {
            Scene.StartRun();
            Scene.SpawnPlayer(Vector3.zero, Scene.Relic(RelicStatKind.BlazingLunarWispMinions));
            // 6.2 s of run time passes before the minion is looked for; it is told apart from
            // other masters by its RelicMinionMarker.
            Host.Tick(6.2f);
            CharacterMaster minion = CharacterMaster.readOnlyInstancesList.First(m => m.GetComponent<RelicMinionMarker>());
            Assert.Equal(RoR2Content.Equipment.AffixRed.equipmentIndex, minion.inventory.currentEquipmentIndex);
            Color32 red = EliteCatalog.GetEliteDefFromEquipmentIndex(RoR2Content.Equipment.AffixRed.equipmentIndex).color;
            // The name is expected as the literal Blazing Lunar Chimera wrapped in the AffixRed
            // elite's colour.
            Assert.Equal(Util.GenerateColoredString("Blazing Lunar Chimera", red), Util.GetBestBodyNameColored(minion.GetBody().gameObject));
        }

        [Fact]
        public void AStygianHoldersKillsRiseAsGhostsOnItsTeam()
        {
            // The start log must not mention CanSpawnGhost; this is checked before the run starts.
            Assert.DoesNotContain("CanSpawnGhost", ModHost.StartLog);
            Scene.StartRun();
            CharacterBody player = Scene.SpawnPlayer(Vector3.zero, Aspect(RelicStatKind.EliteAffixStygian));
            // The bdEliteDeath buff and AffixDeathBehavior are checked at spawn, before any tick.
            Assert.Equal(1, player.GetBuffCount(Buff("bdEliteDeath")));
            Assert.NotNull(player.GetComponent<AffixDeathBehavior>());
            Host.Tick();

            // A monster killed 10 m from the holder must leave a ghost whose master and body are
            // both on the Player team.
            CharacterMaster ghost = KillNear(player, new Vector3(10f, 0f, 0f));
            Assert.NotNull(ghost);
            Assert.Equal(TeamIndex.Player, ghost.teamIndex);
            Assert.Equal(TeamIndex.Player, ghost.GetBody().teamComponent.teamIndex);
        }

        [Theory]
        [InlineData("far")]
        [InlineData("ally")]
        [InlineData("cap")]
        public void NoGhostRisesFromAFarVictimAnAllyOrPastTheCap(string why)
        {
            Scene.StartRun();
            CharacterBody player = Scene.SpawnPlayer(Vector3.zero, Aspect(RelicStatKind.EliteAffixStygian));
            Host.Tick();
            // For the cap case two kills at 5 m and 6 m each raise a ghost first, so the kill
            // below is one past the limit.
            if (why == "cap")
            {
                Assert.NotNull(KillNear(player, new Vector3(5f, 0f, 0f)));
                Assert.NotNull(KillNear(player, new Vector3(6f, 0f, 0f)));
            }
            // The last victim stands 70 m away for far and 7 m otherwise, and only for ally is it
            // on the Player team, so each case changes one condition and no ghost may appear.
            Vector3 at = why == "far" ? new Vector3(70f, 0f, 0f) : new Vector3(7f, 0f, 0f);
            Assert.Null(KillNear(player, at, why == "ally" ? TeamIndex.Player : TeamIndex.Monster));
        }

        /// <summary>The holder kills a monster at the place; returns the ghost it left, if any.</summary>
        private static CharacterMaster KillNear(CharacterBody killer, Vector3 at, TeamIndex team = TeamIndex.Monster)
        {
            // Masters alive before the kill, so new ones can be told apart afterwards.
            var before = CharacterMaster.readOnlyInstancesList.ToList();
            CharacterBody victim = Scene.SpawnMonster(at, team);
            // The 1e6 hit names the holder as attacker, so the kill counts as the holder's.
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = killer.gameObject, damage = 1e6f, position = at });
            Host.Tick();
            // The victim's own master is new too, so it is excluded; anything else new is the
            // ghost, and null means none rose.
            return CharacterMaster.readOnlyInstancesList.Except(before).FirstOrDefault(m => m != victim.master);
        }
    }
}
