// Stand-in for the game's elite aspect behaviours that the mod finds by name (AffixAurelioniteBehavior, AffixDeathBehavior, NetworkedAffixDeathBehaviour): their timers and the Stygian elite's ghosts (the elites' attacks are not rebuilt).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>The gilded elite's behaviour: its attack cooldown runs down each frame (the attack itself is not rebuilt).</summary>
    public class AffixAurelioniteBehavior : CharacterBody.ItemBehavior
    {
        public float cooldownTimer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update()
        {
            if (cooldownTimer > 0f) cooldownTimer -= Time.deltaTime;
        }
    }

    /// <summary>The Stygian elite's item behaviour: it gives the body the attachment that raises ghosts.</summary>
    public class AffixDeathBehavior : CharacterBody.ItemBehavior
    {
        private GameObject attachment;

        private void Start()
        {
            if (!NetworkServer.active || !body) return;
            attachment = new GameObject("AffixDeathAttachment");
            attachment.AddComponent<NetworkedBodyAttachment>().attachedBody = body;
            attachment.AddComponent<NetworkedAffixDeathBehaviour>().attachedBody = body;
        }

        private void OnDestroy()
        {
            if (attachment) Destroy(attachment);
        }
    }

    /// <summary>
    /// Rides along with a Stygian elite: on each death it asks CanSpawnGhost and, when allowed, raises
    /// the victim as a ghost through CreateGhost.
    /// </summary>
    public class NetworkedAffixDeathBehaviour : MonoBehaviour
    {
        public int maxAllowedGhosts = 2;
        public float maxDistanceFromElite = 60f;
        private float _cooldownTimer;
        private readonly List<CharacterMaster> ghosts = new List<CharacterMaster>();

        public CharacterBody attachedBody { get; set; }

        private void OnEnable() => GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
        private void OnDisable() => GlobalEventManager.onCharacterDeathGlobal -= OnCharacterDeath;

        private void FixedUpdate()
        {
            if (_cooldownTimer > 0f) _cooldownTimer -= Time.fixedDeltaTime;
        }

        private void OnCharacterDeath(DamageReport damageReport)
        {
            if (!NetworkServer.active || !attachedBody || damageReport == null || !damageReport.victimBody) return;
            if (CanSpawnGhost(damageReport)) CreateGhost(damageReport.victimBody);
        }

        /// <summary>The game's own rule for which deaths leave a ghost is not rebuilt: the stand-in lets none rise by itself.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanSpawnGhost(DamageReport damageReport) => false;

        /// <summary>Summons the victim again as a ghost on the monsters' side, marked with the ghost item; returns its body.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CharacterBody CreateGhost(CharacterBody victimBody)
        {
            if (!victimBody || !victimBody.master || !attachedBody) return null;
            CharacterMaster master = new MasterSummon
            {
                masterPrefab = HostStandIn.BlankAssets.Get(typeof(GameObject), victimBody.master.name + "Ghost") as GameObject,
                position = victimBody.footPosition,
                rotation = victimBody.transform.rotation,
                summonerBodyObject = attachedBody.gameObject,
                teamIndexOverride = TeamIndex.Monster,
                preSpawnSetupCallback = MarkGhost,
            }.Perform();
            if (!master) return null;
            ghosts.Add(master);
            return master.GetBody();
        }

        private void MarkGhost(CharacterMaster master)
        {
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                ItemDef item = ItemCatalog.GetItemDef((ItemIndex)i);
                if (item && item.name == "EliteDeathGhost") master.inventory.GiveItem(item, 1);
            }
        }

        private int GetGhostlyMinionCount()
        {
            ghosts.RemoveAll(g => !g);
            return ghosts.Count;
        }
    }
}
