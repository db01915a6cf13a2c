/*
 * Spawns two area effects around a character body. FireMagmaRain picks one of twelve fixed
 * five-shot patterns. It drops fireball projectiles straight down from 20 units above the body's
 * centre, placing them relative to its horizontal facing. FireSnapfreezeRing places 24 ice pillars
 * at foot height. Each pillar's intended pose is queued just before its projectile is fired. A
 * hook on ProjectileController.Awake, which Register installs, is active only while the ring is
 * firing. It takes the queued poses in order and attaches RelicIcePillarPoseHold to each
 * projectile that wakes.
 */
namespace RoR2FirstMod.Relics;

using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// 君臨する天候レリックのスキル演出。
/// マグマは12パターンのうち1つを選び、発動者の頭上から5発を半径50以内に落とす。
/// 凍結の壁は6方向それぞれに内側1本 + 外周3本 = 24本の氷柱を置く。
/// いずれもカメラではなく発動者の周囲に出る。
/// </summary>
internal static class RelicReignSkyEffects
{
    /// <summary>マグマの開始高度（発動者の中心よりこれだけ上）。</summary>
    private const float MagmaHeight = 20f;

    /// <summary>マグマ落下位置の最大半径（発動者中心）。</summary>
    private const float MagmaMaxRadius = 50f;

    /// <summary>マグマ座標のパターン数と1パターンあたりの発数。</summary>
    private const int MagmaPatternCount = 12;
    private const int MagmaShotsPerPattern = 5;

    // ===== 凍結の壁 =====
    private const float InnerPillarDistance = 3f;
    private const float OuterPillarDistance = 8f;
    /// <summary>
    /// Elevations are measured upward from the horizontal plane; IcePillarRotation uses them to
    /// tilt the pillar's forward axis.
    /// </summary>
    private const float InnerElevationFromHorizontal = 30f;
    private const float OuterElevationFromHorizontal = 15f;
    private const float OuterSideTilt = 45f;
    private const float OuterSideOffset = 2f;

    /// <summary>
    /// Filled on first use by MagmaPrefab or IcePillarPrefab. If Unity's null check reports the
    /// asset missing, it is loaded again.
    /// </summary>
    private static GameObject? magmaPrefab;
    private static GameObject? icePillarPrefab;

    /// <summary>
    /// 凍結の壁の FireProjectile 呼び出し中かどうか（0より大きい間だけ置き直しを行う）。
    /// RelicIcePillarPoseHold には置き直す座標と姿勢を渡す。
    /// </summary>
    private static int icePillarPlaceDepth;
    /// <summary>
    /// Poses in firing order, consumed one per projectile Awake while icePillarPlaceDepth is
    /// positive. The queue is cleared at the start of each ring and on Unregister, so poses left
    /// over from an earlier ring never reach a later projectile.
    /// </summary>
    private static readonly Queue<IcePillarPose> PendingIcePillars = new Queue<IcePillarPose>();

    /// <summary>置き直す姿勢。</summary>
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

    /// <summary>発動者の水平前方を基準にした極座標（角度・半径）。</summary>
    private readonly struct Polar
    {
        /// <summary>
        /// Degrees turned about world up from the body's flat forward; a positive value turns
        /// toward the body's right.
        /// </summary>
        internal readonly float Yaw;
        internal readonly float Radius;

        internal Polar(float yaw, float radius)
        {
            Yaw = yaw;
            Radius = radius;
        }
    }

    /// <summary>極座標を作る。半径は MagmaMaxRadius で頭打ちにする。</summary>
    private static Polar P(float yaw, float radius) => new Polar(yaw, Mathf.Min(radius, MagmaMaxRadius));

    internal static void Register()
    {
        // Unregister must undo this; it also drops any queued poses.
        On.RoR2.Projectile.ProjectileController.Awake += ProjectileController_Awake;
    }

    internal static void Unregister()
    {
        On.RoR2.Projectile.ProjectileController.Awake -= ProjectileController_Awake;
        PendingIcePillars.Clear();
    }

    /// <summary>マグマ。発動者頭上20mから、選んだパターンの5発を落とす。</summary>
    internal static void FireMagmaRain(CharacterBody body, int patternIndex, float damageCoefficient)
    {
        GameObject? prefab = MagmaPrefab();
        if (!body || !prefab || !ProjectileManager.instance) return;

        // Mod maps any index into the table, e.g. 13 becomes 1 and -1 becomes 11.
        Polar[] pattern = MagmaPatterns[Mod(patternIndex, MagmaPatternCount)];
        Quaternion horizontalRotation = Quaternion.LookRotation(HorizontalForward(body));
        Vector3 apex = body.corePosition + Vector3.up * MagmaHeight;

        // One crit roll is shared by every fireball in the volley.
        bool crit = Util.CheckRoll(body.crit, body.master);
        float damage = body.damage * damageCoefficient;
        // Every table row has five entries, so five shots fire; a shorter row would fire only as
        // many as it holds.
        int shotCount = Mathf.Min(MagmaShotsPerPattern, pattern.Length);
        for (int i = 0; i < shotCount; i++)
        {
            Polar polar = pattern[i];
            // Example: P(28, 42) gives a point 42 units out, 28° right of the body's facing. Added
            // to the apex, it starts the fireball 20 units above that point's height.
            Vector3 radialOffset = Quaternion.Euler(0f, polar.Yaw, 0f) * Vector3.forward * polar.Radius;
            Vector3 position = apex + horizontalRotation * radialOffset;

            FireProjectileInfo info = new FireProjectileInfo
            {
                projectilePrefab = prefab,
                position = position,
                rotation = Util.QuaternionSafeLookRotation(Vector3.down),
                owner = body.gameObject,
                damage = damage,
                force = 0f,
                crit = crit,
                damageColorIndex = DamageColorIndex.Item,
                procChainMask = RelicProcChain.Mark(null, RelicProcChain.Magma),
            };
            ProjectileManager.instance.FireProjectile(info);
        }
    }

    /// <summary>
    /// 凍結の壁。6方向それぞれに内側1本（距離3m・仰角30°）+ 外周3本（距離8m・仰角15°）。
    /// 外周の左右は ±45° 回し、横へ ±2m ずらす。
    /// </summary>
    internal static void FireSnapfreezeRing(CharacterBody body, float damageCoefficient)
    {
        GameObject? prefab = IcePillarPrefab();
        if (!body || !prefab || !ProjectileManager.instance) return;

        // The counter, rather than a flag, keeps the hook active until the outermost ring call
        // returns. The finally block restores it even if a FireProjectile call throws.
        icePillarPlaceDepth++;
        PendingIcePillars.Clear();
        try
        {
            Vector3 forward = HorizontalForward(body);
            Vector3 foot = body.footPosition;
            bool crit = Util.CheckRoll(body.crit, body.master);
            float damage = body.damage * damageCoefficient;

            // Six directions, each with 1 inner and 3 outer pillars, give 24 shots. The nth pose
            // queued goes to the nth projectile that wakes while the hook is active.
            for (int ri = 0; ri < RingYaws.Length; ri++)
            {
                // Example: for ri = 1 this is the flat forward turned 60° about world up.
                Vector3 radial = Quaternion.AngleAxis(RingYaws[ri], Vector3.up) * forward;

                // 内側: 向きは回さない。
                FireIcePillar(prefab, body, foot, radial,
                    InnerPillarDistance, InnerElevationFromHorizontal,
                    0f, 0f, damage, crit);

                // 外側: extraYaw だけ水平に回し、左右は横へずらす。
                for (int p = 0; p < OuterExtraYaws.Length; p++)
                {
                    // 真中はずらさない。
                    float extraYaw = OuterExtraYaws[p];
                    // Mathf.Sign(0) returns 1, so the centre pillar needs the explicit zero on the
                    // next line. For +45° the shift is +2 units, and for -45° it is -2.
                    float sideOffset = Mathf.Sign(extraYaw) * OuterSideOffset;
                    if (extraYaw == 0f) sideOffset = 0f;
                    FireIcePillar(prefab, body, foot, radial,
                        OuterPillarDistance, OuterElevationFromHorizontal,
                        extraYaw, sideOffset, damage, crit);
                }
            }
        }
        finally
        {
            icePillarPlaceDepth--;
        }
    }

    /// <summary>
    /// 1本撃つ。足元から radial 方向へ distance、横へ sideOffset ずらした足元の高さに置き、
    /// 速度0で発射する（speedOverride=0で置きっぱなし）。
    /// </summary>
    private static void FireIcePillar(
        GameObject prefab, CharacterBody body, Vector3 foot, Vector3 radial,
        float distance, float elevationFromHorizontal, float extraYaw, float sideOffset,
        float damage, bool crit)
    {
        // up × radial points to the right of radial, so a positive sideOffset shifts the pillar
        // the same way a positive extraYaw turns it.
        Vector3 side = Vector3.Cross(Vector3.up, radial);
        if (side.sqrMagnitude < 0.0001f) side = Vector3.right;
        side.Normalize();

        // Example: the centre outer pillar of the forward direction lands 8 units ahead of the
        // feet. The y reset keeps every pillar level with the feet.
        Vector3 floorPosition = foot + radial * distance + side * sideOffset;
        floorPosition.y = foot.y;
        Quaternion floorRotation = IcePillarRotation(radial, elevationFromHorizontal, extraYaw);

        // Queued before FireProjectile so the Awake hook finds the pose when this projectile
        // spawns.
        PendingIcePillars.Enqueue(new IcePillarPose(floorPosition, floorRotation));

        FireProjectileInfo info = new FireProjectileInfo
        {
            projectilePrefab = prefab,
            position = floorPosition,
            rotation = floorRotation,
            owner = body.gameObject,
            damage = damage,
            force = 0f,
            crit = crit,
            damageColorIndex = DamageColorIndex.Default,
            procChainMask = RelicProcChain.Mark(null, RelicProcChain.IcePillar),
            // 速度0で置いた位置から押し出さない。
            useSpeedOverride = true,
            speedOverride = 0f,
        };
        ProjectileManager.instance.FireProjectile(info);
    }

    /// <summary>
    /// 氷柱の姿勢: radial の水平成分を extraYaw だけ回し、水平から elevationFromHorizontal 度起こした向き。
    /// </summary>
    private static Quaternion IcePillarRotation(Vector3 radial, float elevationFromHorizontal, float extraYaw)
    {
        Vector3 horizontal = radial;
        horizontal.y = 0f;
        if (horizontal.sqrMagnitude < 0.0001f) horizontal = Vector3.forward;
        horizontal.Normalize();

        // 水平面内で extraYaw だけ回す。
        Vector3 tiltedHorizontal = Quaternion.AngleAxis(extraYaw, Vector3.up) * horizontal;
        tiltedHorizontal.y = 0f;
        if (tiltedHorizontal.sqrMagnitude < 0.0001f) tiltedHorizontal = horizontal;
        tiltedHorizontal.Normalize();

        // 水平から仰角分だけ上へ起こす。
        float inwardTiltRad = elevationFromHorizontal * Mathf.Deg2Rad;
        // Example: at 30° the axis is 0.866 × horizontal + 0.5 × up, pointing 30° above the
        // horizon. LookRotation with world up keeps the pillar from rolling.
        Vector3 axis = tiltedHorizontal * Mathf.Cos(inwardTiltRad)
                     + Vector3.up * Mathf.Sin(inwardTiltRad);
        axis.Normalize();
        return Quaternion.LookRotation(axis, Vector3.up);
    }

    /// <summary>
    /// 凍結の壁の発射中に起動したプロジェクタイルへ、待ち行列の姿勢を順に渡して固定させる。
    /// </summary>
    private static void ProjectileController_Awake(
        On.RoR2.Projectile.ProjectileController.orig_Awake orig, ProjectileController self)
    {
        // orig runs first so the projectile's own Awake finishes before the holder is attached.
        orig(self);
        // The prefab is not checked, so any projectile waking while the depth is positive takes
        // the next pose.
        if (icePillarPlaceDepth <= 0 || PendingIcePillars.Count == 0 || !self) return;
        IcePillarPose pose = PendingIcePillars.Dequeue();
        RelicIcePillarPoseHold hold = self.GetComponent<RelicIcePillarPoseHold>();
        // An existing holder is reused; Begin applies the pose immediately, then LateUpdate keeps
        // it there.
        if (!hold) hold = self.gameObject.AddComponent<RelicIcePillarPoseHold>();
        hold.Begin(pose.Position, pose.Rotation);
    }

    /// <summary>発動者の水平前方（characterDirection基準）。</summary>
    private static Vector3 HorizontalForward(CharacterBody body)
    {
        // Falls back to the transform when the body has no CharacterDirection. A facing whose flat
        // length squared is below 0.001 becomes world forward.
        Vector3 fwd = body.characterDirection ? body.characterDirection.forward : body.transform.forward;
        fwd.y = 0f;
        if (fwd.sqrMagnitude < 0.001f) fwd = Vector3.forward;
        return fwd.normalized;
    }

    private static int Mod(int value, int modulus)
    {
        // C# % keeps the dividend's sign (-1 % 12 is -1), so negatives get the modulus added.
        int r = value % modulus;
        return r < 0 ? r + modulus : r;
    }

    /// <summary>マグマのプロジェクタイル（FireMeatBall）。</summary>
    private static GameObject MagmaPrefab()
    {
        if (!magmaPrefab)
        {
            // WaitForCompletion blocks until the asset loads, so only the first call can stall;
            // later calls reuse the cache.
            magmaPrefab = Addressables.LoadAssetAsync<GameObject>(
                "RoR2/Base/FireballsOnHit/FireMeatBall.prefab").WaitForCompletion();
        }
        return magmaPrefab;
    }

    /// <summary>氷柱のプロジェクタイル（MageIcewallPillarProjectile）。</summary>
    private static GameObject IcePillarPrefab()
    {
        if (!icePillarPrefab)
        {
            icePillarPrefab = Addressables.LoadAssetAsync<GameObject>(
                "RoR2/Base/Mage/MageIcewallPillarProjectile.prefab").WaitForCompletion();
        }
        return icePillarPrefab;
    }

    /// <summary>マグマ座標のパターン表（12パターン × 5発）。</summary>
    private static readonly Polar[][] MagmaPatterns =
    {
        new[] { P(28f, 42f), P(76f, 16f), P(148f, 38f), P(214f, 24f), P(292f, 46f) },
        new[] { P(52f, 20f), P(118f, 44f), P(186f, 30f), P(248f, 14f), P(328f, 36f) },
        new[] { P(40f, 32f), P(102f, 22f), P(168f, 48f), P(236f, 18f), P(308f, 40f) },
        new[] { P(64f, 46f), P(132f, 26f), P(198f, 12f), P(270f, 34f), P(338f, 22f) },
        new[] { P(34f, 14f), P(88f, 38f), P(158f, 28f), P(226f, 44f), P(300f, 20f) },
        new[] { P(70f, 28f), P(140f, 16f), P(204f, 42f), P(258f, 32f), P(322f, 48f) },
        new[] { P(46f, 40f), P(110f, 18f), P(176f, 34f), P(242f, 22f), P(314f, 12f) },
        new[] { P(22f, 26f), P(94f, 44f), P(162f, 16f), P(230f, 36f), P(286f, 30f) },
        new[] { P(58f, 18f), P(124f, 32f), P(192f, 46f), P(264f, 24f), P(334f, 38f) },
        new[] { P(80f, 36f), P(146f, 20f), P(210f, 14f), P(276f, 42f), P(344f, 28f) },
        new[] { P(36f, 24f), P(108f, 48f), P(172f, 22f), P(244f, 40f), P(304f, 16f) },
        new[] { P(74f, 44f), P(136f, 12f), P(200f, 28f), P(268f, 18f), P(318f, 34f) },
    };

    /// <summary>壁を置く方向（発動者の前方からの角度）。</summary>
    private static readonly float[] RingYaws = { 0f, 60f, 120f, 180f, 240f, 300f };

    /// <summary>外周3本の水平回転（中央・左右）。</summary>
    private static readonly float[] OuterExtraYaws = { 0f, OuterSideTilt, -OuterSideTilt };

}
