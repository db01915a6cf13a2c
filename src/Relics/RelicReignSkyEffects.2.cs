/*
 * Spawns two attack patterns around a character body: a fireball rain dropped from a ring above
 * it, and a ring of ice pillars around its feet. The magma rain picks one of twelve fixed
 * five-slot polar patterns, turns it to the body's flat facing, and fires each shot straight down.
 * The snapfreeze ring builds 24 pillar poses (6 directions, each with 1 inner and 3 outer pillars)
 * and queues each pose before firing its projectile. A hook on ProjectileController.Awake then
 * dequeues one pose per waking projectile and pins the projectile with RelicIcePillarPoseHold.
 * Register installs the hook, and Unregister removes it and drops any queued poses.
 */
using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;



namespace RoR2FirstMod.Relics
{


    internal static class RelicReignSkyEffects
    {

        /// <summary>
        /// Height above corePosition of the plane that the fireballs spawn from.
        /// </summary>
        private const float MagmaHeight = 20f;



        /// <summary>
        /// P clamps every pattern radius to this value; the largest listed radius is 48, so the
        /// clamp leaves all of them unchanged.
        /// </summary>
        private const float MagmaMaxRadius = 50f;



        /// <summary>
        /// Mod wraps pattern indexes by this value, so it has to equal the number of rows in
        /// MagmaPatterns (12).
        /// </summary>
        private const int MagmaPatternCount = 12;



        /// <summary>
        /// Upper bound on shots per volley; each row holds exactly five slots.
        /// </summary>
        private const int MagmaShotsPerPattern = 5;

        /// <summary>
        /// Horizontal distance from the foot position to each inner pillar.
        /// </summary>
        private const float InnerPillarDistance = 3f;

        private const float OuterPillarDistance = 8f;



        /// <summary>
        /// Angle of the pillar's axis above the horizontal, in degrees.
        /// </summary>
        private const float InnerElevationFromHorizontal = 30f;



        private const float OuterElevationFromHorizontal = 15f;



        private const float OuterSideTilt = 45f;



        /// <summary>
        /// Sideways shift for the ±45° outer pillars; its sign follows the sign of the extra yaw.
        /// </summary>
        private const float OuterSideOffset = 2f;



        private static GameObject magmaPrefab;



        private static GameObject icePillarPrefab;



        /// <summary>
        /// Positive only while FireSnapfreezeRing is running, and the Awake hook acts only then, so
        /// projectiles spawned elsewhere are not pinned. Using a counter rather than a flag keeps
        /// it correct if calls nest.
        /// </summary>
        private static int icePillarPlaceDepth;



        /// <summary>
        /// One spawn slot: yaw in degrees relative to the body's facing, and horizontal distance
        /// from the spawn center.
        /// </summary>
        private readonly struct Polar
        {

            internal readonly float Yaw;

            internal readonly float Radius;



            internal Polar(float yaw, float radius)
            {

                Yaw = yaw;

                Radius = radius;

            }

        }







        /// <summary>
        /// Twelve volleys of five slots each. A yaw of 0 points along the body's facing, and
        /// positive yaw turns toward its right.
        /// </summary>
        private static readonly Polar[][] MagmaPatterns = new Polar[][]

        {

            new Polar[]

            {

                P(28f, 42f),

                P(76f, 16f),

                P(148f, 38f),

                P(214f, 24f),

                P(292f, 46f)

            },

            new Polar[]

            {

                P(52f, 20f),

                P(118f, 44f),

                P(186f, 30f),

                P(248f, 14f),

                P(328f, 36f)

            },

            new Polar[]

            {

                P(40f, 32f),

                P(102f, 22f),

                P(168f, 48f),

                P(236f, 18f),

                P(308f, 40f)

            },

            new Polar[]

            {

                P(64f, 46f),

                P(132f, 26f),

                P(198f, 12f),

                P(270f, 34f),

                P(338f, 22f)

            },

            new Polar[]

            {

                P(34f, 14f),

                P(88f, 38f),

                P(158f, 28f),

                P(226f, 44f),

                P(300f, 20f)

            },

            new Polar[]

            {

                P(70f, 28f),

                P(140f, 16f),

                P(204f, 42f),

                P(258f, 32f),

                P(322f, 48f)

            },

            new Polar[]

            {

                P(46f, 40f),

                P(110f, 18f),

                P(176f, 34f),

                P(242f, 22f),

                P(314f, 12f)

            },

            new Polar[]

            {

                P(22f, 26f),

                P(94f, 44f),

                P(162f, 16f),

                P(230f, 36f),

                P(286f, 30f)

            },

            new Polar[]

            {

                P(58f, 18f),

                P(124f, 32f),

                P(192f, 46f),

                P(264f, 24f),

                P(334f, 38f)

            },

            new Polar[]

            {

                P(80f, 36f),

                P(146f, 20f),

                P(210f, 14f),

                P(276f, 42f),

                P(344f, 28f)

            },

            new Polar[]

            {

                P(36f, 24f),

                P(108f, 48f),

                P(172f, 22f),

                P(244f, 40f),

                P(304f, 16f)

            },

            new Polar[]

            {

                P(74f, 44f),

                P(136f, 12f),

                P(200f, 28f),

                P(268f, 18f),

                P(318f, 34f)

            }

        };

        /// <summary>
        /// Six directions 60° apart around the body.
        /// </summary>
        private static readonly float[] RingYaws = { 0f, 60f, 120f, 180f, 240f, 300f };



        /// <summary>
        /// Three outer pillars per direction: straight out, then turned +45° and −45°.
        /// </summary>
        private static readonly float[] OuterExtraYaws = { 0f, 45f, -45f };



        /// <summary>
        /// FIFO queue that FireIcePillar fills and the Awake hook drains. Poses and projectiles are
        /// paired purely by order.
        /// </summary>
        private static readonly Queue<IcePillarPose> PendingIcePillars = new Queue<IcePillarPose>();



        private readonly struct IcePillarPose
        {
            internal readonly Vector3 Position;
            internal readonly Quaternion Rotation;

            internal IcePillarPose(Vector3 position, Quaternion rotation)
            {
                Position = position;
                Rotation = rotation;
            }
        }



        /// <summary>
        /// Needs to run before any ring is fired; otherwise the pillars are never pinned by a hold
        /// component.
        /// </summary>
        internal static void Register()
        {

            On.RoR2.Projectile.ProjectileController.Awake += ProjectileController_Awake;

        }



        internal static void Unregister()
        {

            On.RoR2.Projectile.ProjectileController.Awake -= ProjectileController_Awake;

            // Clearing here keeps leftover poses from being applied after a later Register.
            PendingIcePillars.Clear();

        }



        private static Polar P(float yaw, float radius)
        {
            return new Polar(yaw, Mathf.Min(radius, MagmaMaxRadius));
        }



        /// <summary>
        /// Example: patternIndex 13 wraps to row 1, and −1 wraps to row 11 (the last one).
        /// </summary>
        internal static void FireMagmaRain(CharacterBody body, int patternIndex, float damageCoefficient)
        {

            GameObject prefab = MagmaPrefab();

            if (!body || !prefab || !ProjectileManager.instance)
            {

                return;

            }



            Polar[] pattern = MagmaPatterns[Mod(patternIndex, MagmaPatternCount)];



            // Yaw 0 of the pattern follows the body's flat facing; the aim pitch plays no part.
            Vector3 horizontal = HorizontalForward(body);

            Quaternion frame = Quaternion.LookRotation(horizontal);

            Vector3 center = body.corePosition + Vector3.up * MagmaHeight;



            // One crit roll is shared by the whole volley.
            bool crit = Util.CheckRoll(body.crit, body.master);
            float damage = body.damage * damageCoefficient;



            int shots = Mathf.Min(MagmaShotsPerPattern, pattern.Length);
            for (int i = 0; i < shots; i++)
            {

                Polar slot = pattern[i];
                // Example for slot (28, 42): forward turned by 28° and scaled gives about (19.7,
                // 0, 37.1). The frame then turns this into world space, and the result is added to
                // the point 20 units above the core.
                Vector3 localOffset = Quaternion.Euler(0f, slot.Yaw, 0f) * Vector3.forward * slot.Radius;
                Vector3 origin = center + frame * localOffset;

                FireProjectileInfo info = new FireProjectileInfo
                {
                    projectilePrefab = prefab,
                    position = origin,
                    rotation = Util.QuaternionSafeLookRotation(Vector3.down),
                    owner = body.gameObject,
                    damage = damage,
                    force = 0f,
                    crit = crit,
                    damageColorIndex = DamageColorIndex.Bleed
                };
                ProjectileManager.instance.FireProjectile(info);
            }
        }



        /// <summary>
        /// Fires 6 × 4 = 24 ice pillars, all sharing one crit roll and one damage value.
        /// </summary>
        internal static void FireSnapfreezeRing(CharacterBody body, float damageCoefficient)
        {

            GameObject prefab = IcePillarPrefab();

            if (!body || !prefab || !ProjectileManager.instance)
            {

                return;

            }



            // The depth is raised before the queue is cleared and the shots are fired. The finally
            // block always lowers it again, even if a FireProjectile call throws, so the hook
            // stops consuming poses afterwards.
            icePillarPlaceDepth++;
            // Clearing discards poses left over from an earlier ring, so stale ones are never
            // applied to these pillars.
            PendingIcePillars.Clear();
            try
            {
                Vector3 forward = HorizontalForward(body);

                Vector3 foot = body.footPosition;

                bool crit = Util.CheckRoll(body.crit, body.master);

                float damage = body.damage * damageCoefficient;



                for (int ring = 0; ring < RingYaws.Length; ring++)

                {

                    Vector3 radial = Quaternion.AngleAxis(RingYaws[ring], Vector3.up) * forward;

                    FireIcePillar(prefab, body, foot, radial, InnerPillarDistance, InnerElevationFromHorizontal, 0f, 0f, damage, crit);
                    for (int side = 0; side < OuterExtraYaws.Length; side++)
                    {
                        float extraYaw = OuterExtraYaws[side];
                        float sideOffset = Mathf.Sign(extraYaw) * OuterSideOffset;
                        // Unity's Mathf.Sign returns 1 for 0, so without this reset the straight
                        // outer pillar would also be shifted right.
                        if (extraYaw == 0f)
                        {
                            sideOffset = 0f;
                        }
                        FireIcePillar(prefab, body, foot, radial, OuterPillarDistance, OuterElevationFromHorizontal, extraYaw, sideOffset, damage, crit);
                    }
                }
            }
            finally
            {
                icePillarPlaceDepth--;
            }
        }



        /// <summary>
        /// Computes one pillar's pose, queues it and fires the projectile; each call queues exactly
        /// one pose.
        /// </summary>
        private static void FireIcePillar(
            GameObject prefab,
            CharacterBody body,
            Vector3 foot,
            Vector3 radial,
            float distance,
            float elevationFromHorizontal,
            float extraYaw,
            float sideOffset,
            float damage,
            bool crit)
        {

            // Up × radial gives the radial's right-hand side in Unity's coordinates. The fallback
            // only matters if radial were vertical.
            Vector3 side = Vector3.Cross(Vector3.up, radial);
            if (side.sqrMagnitude < 0.0001f)
            {
                side = Vector3.right;
            }

            side.Normalize();



            Vector3 position = foot + radial * distance + side * sideOffset;

            // The height is reset so every pillar base sits at foot level, whatever the radial's
            // y.
            position.y = foot.y;



            Quaternion rotation = IcePillarRotation(radial, elevationFromHorizontal, extraYaw);

            // The pose is queued before firing so that it is already waiting when this
            // projectile's Awake hook runs.
            PendingIcePillars.Enqueue(new IcePillarPose(position, rotation));



            FireProjectileInfo info = new FireProjectileInfo
            {
                projectilePrefab = prefab,
                position = position,
                rotation = rotation,
                owner = body.gameObject,
                damage = damage,
                force = 0f,
                crit = crit,
                damageColorIndex = DamageColorIndex.Default,
                useSpeedOverride = true,
                speedOverride = 0f
            };
            ProjectileManager.instance.FireProjectile(info);
        }





        /// <summary>
        /// Example: radial forward, elevation 30°, extraYaw 0 gives outward ≈ (0, 0.5, 0.866). The
        /// pillar faces out from the body, tilted 30° upward.
        /// </summary>
        private static Quaternion IcePillarRotation(Vector3 radial, float elevationFromHorizontal, float extraYaw)

        {

            Vector3 baseHorizontal = radial;

            baseHorizontal.y = 0f;



            if (baseHorizontal.sqrMagnitude < 0.0001f)
            {

                baseHorizontal = Vector3.forward;

            }

            baseHorizontal.Normalize();



            Vector3 tiltedHorizontal = Quaternion.AngleAxis(extraYaw, Vector3.up) * baseHorizontal;

            tiltedHorizontal.y = 0f;

            if (tiltedHorizontal.sqrMagnitude < 0.0001f)
            {

                tiltedHorizontal = baseHorizontal;

            }

            tiltedHorizontal.Normalize();



            float radians = elevationFromHorizontal * Mathf.Deg2Rad;

            Vector3 horizontalFlat = tiltedHorizontal * Mathf.Cos(radians);

            Vector3 vertical = Vector3.up * Mathf.Sin(radians);



            Vector3 outward = horizontalFlat + vertical;

            outward.Normalize();



            return Quaternion.LookRotation(outward, Vector3.up);
        }



        /// <summary>
        /// orig runs first so the projectile finishes its own setup before the pose is imposed.
        /// </summary>
        private static void ProjectileController_Awake(On.RoR2.Projectile.ProjectileController.orig_Awake orig, ProjectileController self)
        {

            orig(self);

            // Outside a ring, or once the queue is empty, projectiles are left untouched.
            if (icePillarPlaceDepth <= 0 || PendingIcePillars.Count == 0 || !self)
            {

                return;

            }



            IcePillarPose pose = PendingIcePillars.Dequeue();

            RelicIcePillarPoseHold hold = self.GetComponent<RelicIcePillarPoseHold>();

            // An existing hold component is reused rather than duplicated.
            if (!hold)
            {

                hold = self.gameObject.AddComponent<RelicIcePillarPoseHold>();

            }

            hold.Begin(pose.Position, pose.Rotation);

        }



        /// <summary>
        /// Prefers characterDirection, the facing of the model, over the transform. When the
        /// flattened vector is near zero, world forward is used instead.
        /// </summary>
        private static Vector3 HorizontalForward(CharacterBody body)
        {

            Vector3 v = body.characterDirection ? body.characterDirection.forward : body.transform.forward;

            v.y = 0f;

            if (v.sqrMagnitude < 0.001f)
            {

                v = Vector3.forward;

            }

            return v.normalized;
        }



        private static int Mod(int value, int modulus)
        {

            // C#'s % keeps the dividend's sign: −1 % 12 is −1, which is then corrected to 11.
            int r = value % modulus;

            return r < 0 ? r + modulus : r;
        }



        private static GameObject MagmaPrefab()
        {

            // Loaded lazily and cached. WaitForCompletion blocks on the first call, and the asset
            // is reloaded if the cached object has been destroyed.
            if (!magmaPrefab)
            {

                magmaPrefab = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>("RoR2/Base/FireballsOnHit/FireMeatBall.prefab").WaitForCompletion();

            }

            return magmaPrefab;
        }



        private static GameObject IcePillarPrefab()
        {

            if (!icePillarPrefab)
            {

                icePillarPrefab = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Mage/MageIcewallPillarProjectile.prefab").WaitForCompletion();

            }

            return icePillarPrefab;
        }

    }
}
