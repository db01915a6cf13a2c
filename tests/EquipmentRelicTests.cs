/*
 * Checks that damage produced while an equipment action runs, whether by a blast, a bullet, an
 * orb, a projectile or a summoned ally, counts as equipment damage and is scaled by the equipment
 * relic. It also checks that an activation by the holder of the buff relic grants a timed damage
 * buff. WithEquipmentAction plants a test action in EquipmentSlot.PerformEquipmentAction by
 * reordering the On hooks so the mod's hook wraps it, and it restores the original order
 * afterwards. Sturdy spawns monsters with 100000 health and no regen, and Lost reads how much
 * health they have lost. Damage fired after the action has returned is expected to stay plain.
 */
using System;
using System.Linq;
using System.Reflection;
using HostStandIn;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using RoR2FirstMod.Relics;
using UnityEngine;
using Xunit;
using static RoR2FirstMod.Tests.Scene;
using Object = UnityEngine.Object;

namespace RoR2FirstMod.Tests
{
    /// <summary>Equipment damage: what EquipmentSlot.PerformEquipmentAction fires counts as equipment damage.</summary>
    [Collection("Mod")]
    public class EquipmentRelicTests
    {
        /// <summary>
        /// Runs the test with the equipment's action doing what the given action does. The game's
        /// action runs inside the mod's hook, so the mod's hook is put back around it.
        /// </summary>
        private static void WithEquipmentAction(Action<EquipmentSlot> action, Action test)
        {
            // A delegate to the same static method compares equal to the one the mod subscribed,
            // so it can remove the mod's subscription and add it back.
            var modHook = (On.RoR2.EquipmentSlot.hook_PerformEquipmentAction)Delegate.CreateDelegate(typeof(On.RoR2.EquipmentSlot.hook_PerformEquipmentAction),
                typeof(RelicEquipmentDamage).GetMethod("EquipmentSlot_PerformEquipmentAction", BindingFlags.NonPublic | BindingFlags.Static));
            // The game's action runs first and its result is passed through, so the activation
            // still reports whether the equipment was used.
            On.RoR2.EquipmentSlot.hook_PerformEquipmentAction fire = (orig, self, def) => { bool used = orig(self, def); action(self); return used; };
            // Re-adding the mod's hook after fire makes it the last subscriber, so it runs
            // outermost and the action's attacks happen inside the mod's hook.
            On.RoR2.EquipmentSlot.PerformEquipmentAction -= modHook;
            On.RoR2.EquipmentSlot.PerformEquipmentAction += fire;
            On.RoR2.EquipmentSlot.PerformEquipmentAction += modHook;
            try { test(); }
            finally
            {
                // Restored in finally so the mod's hook is again the only one, even when an
                // assertion inside test fails.
                On.RoR2.EquipmentSlot.PerformEquipmentAction -= modHook;
                On.RoR2.EquipmentSlot.PerformEquipmentAction -= fire;
                On.RoR2.EquipmentSlot.PerformEquipmentAction += modHook;
            }
        }

        private static CharacterBody Sturdy(Vector3 at)
        {
            CharacterBody body = SpawnMonster(at);
            body.baseMaxHealth = 100000f;
            body.baseRegen = 0f;
            body.RecalculateStats();
            return body;
        }

        /// <summary>
        /// Valid only for bodies from Sturdy, whose health starts at 100000.
        /// </summary>
        private static float Lost(CharacterBody body) => 100000f - body.healthComponent.health;

        [Fact]
        public void WhatAnEquipmentActionFiresDealsEquipmentDamage()
        {
            StartRun();
            // Every scaled hit of 10 should cost 10 × 3.5 = 35.
            CharacterBody player = SpawnPlayer(Vector3.zero, Row("A_ad3bm3"));   // equipment damage +250%
            EquipmentSlot slot = player.gameObject.AddComponent<EquipmentSlot>();
            // Each target sits where exactly one attack reaches it: the blast's spot, the bullet's
            // path along +x, and the orb's target.
            CharacterBody blasted = Sturdy(new Vector3(0f, 0f, 5f));
            CharacterBody shot = Sturdy(new Vector3(50f, 0f, 0f));
            CharacterBody orbited = Sturdy(new Vector3(-50f, 0f, 0f));
            var masterPrefab = new GameObject("DroneMaster");
            masterPrefab.AddComponent<CharacterMaster>();
            CharacterMaster summoned = null;
            // The prefab already carries CrippleOnHit, which checks that tagging the source keeps
            // the existing flags.
            GameObject crippling = GameObject.CreateAsset("CripplingProjectile");
            crippling.AddComponent<ProjectileController>();
            crippling.AddComponent<ProjectileDamage>().damageType = DamageType.CrippleOnHit;

            WithEquipmentAction(self =>
            {
                GameObject owner = self.gameObject;
                new BlastAttack { attacker = owner, teamIndex = TeamIndex.Player, position = blasted.corePosition, radius = 1f, baseDamage = 10f }.Fire();
                new BulletAttack { owner = owner, origin = owner.transform.position, aimVector = Vector3.right, damage = 10f }.Fire();
                OrbManager.instance.AddOrb(new GenericDamageOrb { attacker = owner, damageValue = 10f, target = orbited.mainHurtBox });
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo { projectilePrefab = GlobalEventManager.CommonAssets.missilePrefab, owner = owner, damage = 10f });
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo { projectilePrefab = crippling, owner = owner, damage = 10f });
                // The summon is made inside the action; its hit is checked after the action has
                // ended.
                summoned = new MasterSummon { masterPrefab = masterPrefab, summonerBodyObject = owner, position = new Vector3(0f, 0f, -50f) }.Perform();
            }, () =>
            {
                // The ticks after the activation let the queued orb and the projectiles deliver
                // their damage before the checks.
                Assert.True(slot.PerformEquipmentAction(ScriptableObject.CreateInstance<EquipmentDef>()));
                Host.Tick();
            });
            Object.Destroy(masterPrefab);

            Assert.Equal(35f, Lost(blasted), 2);
            Assert.Equal(35f, Lost(shot), 2);
            Assert.Equal(35f, Lost(orbited), 2);
            // FindObjectOfType returns whichever projectile it finds first; either one must be
            // tagged.
            Assert.Equal(DamageSource.Equipment, Object.FindObjectOfType<ProjectileDamage>().damageType.damageSource);
            // Clones are named after their prefab, so the name prefix picks out the crippling
            // projectile.
            DamageTypeCombo crippled = Object.FindObjectsOfType<ProjectileDamage>().Single(p => p.name.StartsWith("CripplingProjectile")).damageType;
            Assert.Equal((DamageType.CrippleOnHit, DamageSource.Equipment), (crippled.damageType, crippled.damageSource));   // the prefab's own flags stay
            CharacterBody target = Sturdy(new Vector3(0f, 0f, -55f));
            target.healthComponent.TakeDamage(new DamageInfo { attacker = summoned.GetBody().gameObject, damage = 10f });
            // The summon hits after the action has finished, yet the damage is still scaled.
            Assert.Equal(35f, Lost(target), 2);   // the summon's hits count for its summoner

            new BlastAttack { attacker = player.gameObject, teamIndex = TeamIndex.Player, position = blasted.corePosition, radius = 1f, baseDamage = 10f }.Fire();
            // Fired after the action, the same blast adds only its plain 10.
            Assert.Equal(35f + 10f, Lost(blasted), 2);   // outside the action: plain damage
        }

        [Fact]
        public void AnActivationByTheBuffRelicHolderGrantsTheDamageBuff()
        {
            StartRun();
            CharacterBody holder = SpawnPlayer(Vector3.zero, Row("B_rcaad3"));   // +36% for 30 s
            CharacterBody plain = SpawnPlayer(Vector3.zero);
            EquipmentSlot holderSlot = holder.gameObject.AddComponent<EquipmentSlot>();
            EquipmentSlot plainSlot = plain.gameObject.AddComponent<EquipmentSlot>();

            // A null equipment reports failure and must grant no buff.
            Assert.False(holderSlot.PerformEquipmentAction(null));
            Assert.False(holder.HasBuff(RelicTimedHooks.EquipmentActivateDamageBuff));

            holderSlot.PerformEquipmentAction(ScriptableObject.CreateInstance<EquipmentDef>());
            plainSlot.PerformEquipmentAction(ScriptableObject.CreateInstance<EquipmentDef>());
            Host.Tick();
            // The holder's damage of 12 becomes 12 × 1.36 = 16.32 for as long as the buff lasts.
            Assert.Equal(12f * 1.36f, holder.damage, 3);
            Assert.False(plain.HasBuff(RelicTimedHooks.EquipmentActivateDamageBuff));
            // After 30.1 s the buff has ended and the damage is back to 12.
            Host.Tick(30.1f);
            Assert.Equal(12f, holder.damage, 3);
        }
    }
}
