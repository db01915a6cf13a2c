// Stand-in for the game's own entity states that the mod reads tunables from (their vanilla behaviour is not rebuilt; the tunables start unset).
using UnityEngine;

namespace EntityStates.VagrantMonster
{
    public class ChargeMegaNova : BaseState
    {
        public static float baseDuration;
        public static GameObject chargingEffectPrefab;
        public static GameObject areaIndicatorPrefab;
        public static float novaRadius;
        public static string chargingSoundString;
    }

    public class FireMegaNova : BaseState
    {
        public static GameObject novaEffectPrefab;
        public static string novaSoundString;
    }
}

namespace EntityStates.VagrantNovaItem
{
    public class ChargeState : BaseState
    {
        public static float baseDuration;
        public static string chargeSound;
    }

    public class DetonateState : BaseState
    {
        public static float blastRadius;
        public static float blastDamageCoefficient;
        public static float blastForce;
        public static string explosionSound;
    }
}

namespace EntityStates.GolemMonster
{
    public class FireLaser : BaseState
    {
        public static GameObject hitEffectPrefab;
    }
}

namespace EntityStates.Drone.DroneCopycat
{
    /// <summary>The mod reads these tunables by reflection, by name.</summary>
    public class FireLaserDisc : BaseState
    {
        public static float discBounceRange;
        public static float discTravelSpeed;
        public static float discProcCoefficient;
        public static float damageCoefficientPerBounce;
    }
}
