using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Periodically syncs the items copied from the owner onto the relic minion
    /// and reapplies the minion's elite equipment.
    /// </summary>
    internal sealed class RelicMinionInventorySync : MonoBehaviour
    {
        internal CharacterBody Owner;
        internal RelicMinionDef Spec;

        private Inventory dest;
        private float syncTimer;

        private void Awake()
        {
            CharacterMaster master = GetComponent<CharacterMaster>();
            dest = master ? master.inventory : null;
        }

        private void FixedUpdate()
        {
            // Server only, and only while both inventories exist.
            if (!NetworkServer.active || !Owner || !Owner.inventory || !dest) return;
            syncTimer -= Time.fixedDeltaTime;
            if (syncTimer > 0f) return;
            // Syncs every 0.5 s; the first sync runs on the first step because the timer starts at
            // zero.
            syncTimer = 0.5f;

            // Do not sync immunity while plant-on-ground drop owns the body (re-add later).
            CharacterBody body = GetComponent<CharacterMaster>() ? GetComponent<CharacterMaster>().GetBody() : null;
            // The last argument to SyncCopiedItems is false only while a RelicMinionDropToGround
            // is on the body.
            bool dropping = body && body.GetComponent<RelicMinionDropToGround>();
            RelicMinionHooks.SyncCopiedItems(dest, Owner.inventory, Spec, !dropping);
            // Elite equipment is reapplied on every sync, after the items.
            RelicMinionHooks.ApplyEliteEquipment(dest, Spec);
        }
    }
}
