using System.IO;
using System.Linq;
using HostStandIn;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2FirstMod.RelicLoadout;
using RoR2FirstMod.RelicProgress;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Tests
{
    /// <summary>
    /// Builds the game around a test the way the host would: a run on the server with the orb and
    /// projectile managers, player and monster masters with their bodies. Clear() removes all of it.
    /// </summary>
    internal static class Scene
    {
        /// <summary>Starts a fresh run on the server and lets its first frame pass.</summary>
        internal static Run StartRun(DifficultyIndex difficulty = DifficultyIndex.Normal, ulong seed = 1)
        {
            Clear();
            NetworkServer.active = true;
            new GameObject("Managers").AddComponent<OrbManager>().gameObject.AddComponent<ProjectileManager>();
            var runObject = new GameObject("Run");
            runObject.SetActive(false);
            Run run = runObject.AddComponent<Run>();
            run.seed = seed;
            run.selectedDifficulty = difficulty;
            runObject.SetActive(true);
            Host.Tick();
            return run;
        }

        /// <summary>A player master linked to a network user, holding the given relics, with its body spawned.</summary>
        internal static CharacterBody SpawnPlayer(Vector3 position, params RelicInfo[] relics) => SpawnPlayer(position, false, relics);

        /// <summary>
        /// A player like SpawnPlayer; withSkills gives its body what a survivor's body brings for its
        /// skills: the "Body" and "Weapon" state machines (listed for the network), an input bank, and
        /// the four skill slots, each a fresh one-charge skill on "Weapon".
        /// </summary>
        internal static CharacterBody SpawnPlayer(Vector3 position, bool withSkills, params RelicInfo[] relics)
        {
            var masterObject = new GameObject("PlayerMaster");
            CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Player;
            var user = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            masterObject.AddComponent<PlayerCharacterMasterController>().LinkToNetworkUserServer(user);
            foreach (RelicInfo relic in relics)
                master.inventory.GiveItemPermanent(relic.ItemDef.itemIndex);
            CharacterBody body = master.SpawnBody(position, Quaternion.identity);
            if (withSkills) GiveSkills(body.gameObject);
            Host.Tick();
            return body;
        }

        private static void GiveSkills(GameObject body)
        {
            body.AddComponent<InputBankTest>();
            EntityStateMachine[] machines = { Machine(body, "Body"), Machine(body, "Weapon") };
            body.AddComponent<NetworkStateMachine>().stateMachines = machines;
            SkillLocator locator = body.AddComponent<SkillLocator>();
            locator.primary = Slot(body, 0f);
            locator.secondary = Slot(body, 4f);
            locator.utility = Slot(body, 6f);
            locator.special = Slot(body, 10f);
        }

        private static EntityStateMachine Machine(GameObject body, string name)
        {
            EntityStateMachine machine = body.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.initialStateType = machine.mainStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
            return machine;
        }

        private static GenericSkill Slot(GameObject body, float cooldown)
        {
            SkillDef skill = ScriptableObject.CreateInstance<SkillDef>();
            skill.activationState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
            skill.activationStateMachineName = "Weapon";
            skill.baseRechargeInterval = cooldown;
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = new[] { new SkillFamily.Variant { skillDef = skill } };
            GenericSkill slot = body.AddComponent<GenericSkill>();
            slot._skillFamily = family;
            return slot;
        }

        /// <summary>A monster master of the given team with its body spawned.</summary>
        internal static CharacterBody SpawnMonster(Vector3 position, TeamIndex team = TeamIndex.Monster)
        {
            CharacterMaster master = new GameObject("MonsterMaster").AddComponent<CharacterMaster>();
            master.teamIndex = team;
            CharacterBody body = master.SpawnBody(position, Quaternion.identity);
            Host.Tick();
            return body;
        }

        /// <summary>The first relic of the active table whose effects hold the given kind.</summary>
        internal static RelicInfo Relic(RelicStatKind kind) =>
            RelicCatalog.All.First(r => r.Effects != null && r.Effects.Length == 1 && r.Effects[0].Kind == kind);

        /// <summary>The Production row with the given category and codes, e.g. "A_ad3ae3" (gold +30%, attack speed +30%).</summary>
        internal static RelicInfo Row(string row) => RelicCatalog.Find("TICK_RELIC_" + row) ?? throw new System.ArgumentException("no relic row " + row);

        /// <summary>
        /// Keeps the relic save files (new and legacy) as they are now; disposing writes them back and
        /// reloads the unlock state and the last selection from them.
        /// </summary>
        internal static System.IDisposable KeepRelicSave() => new RelicSaveKeeper();

        private sealed class RelicSaveKeeper : System.IDisposable
        {
            private readonly string[] paths = { RelicUnlockSave.FilePath, RelicUnlockSave.LegacyFilePath };
            private readonly byte[][] saved;

            internal RelicSaveKeeper() => saved = paths.Select(p => File.Exists(p) ? File.ReadAllBytes(p) : null).ToArray();

            public void Dispose()
            {
                for (int i = 0; i < paths.Length; i++)
                    if (saved[i] != null) File.WriteAllBytes(paths[i], saved[i]);
                    else File.Delete(paths[i]);
                RelicUnlockSave.Load();
                RelicCatalog.RebuildUnlockIndex();
                RelicLoadoutState.LoadLastSelection();
            }
        }

        /// <summary>Destroys every scene object but the plugin's, ending the run.</summary>
        internal static void Clear()
        {
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>(true))
                if (go && go.transform.parent == null && !go.GetComponent<Plugin>())
                    Object.Destroy(go);
            Host.Tick();
        }
    }
}
