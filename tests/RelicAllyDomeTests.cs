/*
 * Checks that a collective-relic holder's own dome never blocks its team's hits, aim casts or
 * projectiles, while enemies still see the dome. HolderWithDome builds the links the way the
 * collective behaviour does: an attachment pointing at the holder, an orb collider on layer 3, and
 * the behaviour's attachment instance. The attack test hooks HealthComponent.TakeDamage to sample
 * the dome at the moment of the hit. This shows the collider is switched off and moved to the
 * no-collision layer during the attack and put back afterwards.
 */
using System.Linq;
using HostStandIn;
using RoR2;
using RoR2.Projectile;
using RoR2FirstMod.Relics;
using UnityEngine;
using Xunit;

namespace RoR2FirstMod.Tests
{
    /// <summary>A collective holder's team shoots, aims and throws through its own domes.</summary>
    [Collection("Mod")]
    public class RelicAllyDomeTests
    {
        /// <summary>A collective holder with its dome (attachment and orb collider), as the game's collective behaviour links them.</summary>
        private static (CharacterBody holder, SphereCollider dome) HolderWithDome()
        {
            Scene.StartRun();
            CharacterBody holder = Scene.SpawnPlayer(Vector3.zero,
                RelicCatalog.All.First(r => r.HasKind(RelicStatKind.EliteAffixCollective)));
            var domeObject = new GameObject("CollectiveDome");
            // Layer 3 is the dome's resting layer; each attack test checks that the dome returns
            // to it.
            domeObject.layer = 3;
            var attachment = domeObject.AddComponent<AffixCollectiveAttachmentBehaviour>();
            attachment.myBodyGO = holder.gameObject;
            attachment.radius = 8f;
            SphereCollider dome = domeObject.AddComponent<SphereCollider>();
            dome.radius = 8f;
            // The orb collider list is what the attack code acts on, so the SphereCollider must be
            // in it.
            attachment.OrbColliders = new Collider[] { dome };
            holder.gameObject.AddComponent<AffixCollectiveBehavior>()._attachmentInstance = domeObject;
            // A short tick lets the attachment and behaviour take effect before any attack.
            Host.Tick(0.2f);
            return (holder, dome);
        }

        [Theory]
        [InlineData("blast")]
        [InlineData("bullet")]
        [InlineData("overlap")]
        public void TheHoldersAttacksPassItsOwnDome(string attack)
        {
            var (holder, dome) = HolderWithDome();
            CharacterBody enemy = Scene.SpawnMonster(new Vector3(0f, 0f, 5f));
            bool? domeOnAtHit = null;
            int layerAtHit = -1;
            // The spy records the dome's state only for damage reaching this enemy, then passes
            // the call on unchanged.
            On.RoR2.HealthComponent.hook_TakeDamage spy = (orig, self, info) =>
            {
                if (self == enemy.healthComponent) { domeOnAtHit = dome.enabled; layerAtHit = dome.gameObject.layer; }
                orig(self, info);
            };
            On.RoR2.HealthComponent.TakeDamage += spy;
            try
            {
                Fire(attack, holder);
            }
            finally
            {
                // The hook comes off in finally, so it cannot leak into later tests even when Fire
                // throws.
                On.RoR2.HealthComponent.TakeDamage -= spy;
            }
            // During the hit the dome was disabled and on the no-collision layer; after Fire both
            // settings are restored.
            Assert.False(domeOnAtHit);
            Assert.Equal(LayerIndex.noCollision.intVal, layerAtHit);
            Assert.True(dome.enabled);
            Assert.Equal(3, dome.gameObject.layer);
        }

        private static void Fire(string attack, CharacterBody holder)
        {
            switch (attack)
            {
                case "blast":
                    // A 20-unit blast at the origin covers the enemy 5 units ahead.
                    new BlastAttack { attacker = holder.gameObject, teamIndex = TeamIndex.Player, position = Vector3.zero, radius = 20f, baseDamage = 1f }.Fire();
                    break;
                case "bullet":
                    new BulletAttack { owner = holder.gameObject, origin = Vector3.zero, aimVector = Vector3.forward, damage = 1f, radius = 1f }.Fire();
                    break;
                default:
                    // The box is centred on the enemy, which stands inside the holder's 8-unit
                    // dome.
                    var box = new GameObject("HitBox").AddComponent<HitBox>();
                    box.transform.position = new Vector3(0f, 0f, 5f);
                    box.transform.localScale = new Vector3(4f, 4f, 4f);
                    var group = holder.gameObject.AddComponent<HitBoxGroup>();
                    group.hitBoxes = new[] { box };
                    new OverlapAttack { attacker = holder.gameObject, teamIndex = TeamIndex.Player, hitBoxGroup = group, damage = 1f }.Fire();
                    break;
            }
        }

        [Fact]
        public void AimCastsSkipTheOwnDomeButNotAnEnemysView()
        {
            var (holder, dome) = HolderWithDome();
            CharacterBody monster = Scene.SpawnMonster(new Vector3(0f, 0f, 20f));
            Collider wall = new GameObject("Wall").AddComponent<BoxCollider>();
            // Builds a fresh array per call with the dome hit at distance 2 ahead of the wall at
            // 6.
            RaycastHit[] Hits() => new[]
            {
                new RaycastHit { collider = dome, distance = 2f },
                new RaycastHit { collider = wall, distance = 6f },
            };
            var ray = new Ray(Vector3.zero, Vector3.forward);

            // For the holder the dome hit is skipped and the wall becomes the result; for a
            // monster the nearer dome hit stands.
            Assert.True(Util.HandleCharacterPhysicsCastResults(holder.gameObject, ray, 2, Hits(), out RaycastHit seen));
            Assert.Same(wall, seen.collider);
            Assert.True(Util.HandleCharacterPhysicsCastResults(monster.gameObject, ray, 2, Hits(), out seen));
            Assert.Same(dome, seen.collider);

            var hit = new BulletAttack.BulletHit { collider = dome };
            // The bullet filter rejects the dome for the holder's bullets and accepts it for a
            // monster's.
            Assert.False(new BulletAttack { owner = holder.gameObject }.DefaultFilterCallbackImplementation(ref hit));
            Assert.True(new BulletAttack { owner = monster.gameObject }.DefaultFilterCallbackImplementation(ref hit));
        }

        [Fact]
        public void TheHoldersProjectilesGetAFlightHoldAndPassItsDomeOnContact()
        {
            var (holder, dome) = HolderWithDome();
            GameObject prefab = GameObject.CreateAsset("DomeTestProjectile");
            prefab.AddComponent<SphereCollider>();
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<TeamFilter>();
            prefab.AddComponent<ProjectileController>();
            // The bare prefab has a collider, rigidbody, team filter and controller, and no other
            // components.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo { projectilePrefab = prefab, owner = holder.gameObject, rotation = Quaternion.identity });
            Host.Tick(0.12f);
            ProjectileController projectile = Object.FindObjectsOfType<ProjectileController>().Single();
            Collider own = projectile.GetComponent<Collider>();
            // About a tenth of a second after firing, the holder's projectile carries a flight
            // hold.
            Assert.NotNull(projectile.GetComponent<RelicProjectileFlightHold>());

            Rigidbody body = projectile.GetComponent<Rigidbody>();
            // The velocity held over a tick is the one restored later: after a reversal and a dome
            // collision it must be 30 forward again, the pair must ignore collisions, and the
            // projectile must survive.
            body.velocity = new Vector3(0f, 0f, 30f);
            Host.Tick();
            body.velocity = new Vector3(0f, 0f, -30f);
            projectile.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = dome });
            Assert.Equal(new Vector3(0f, 0f, 30f), body.velocity);
            Assert.True(Physics.GetIgnoreCollision(own, dome));
            Assert.True(projectile);
        }
    }
}
