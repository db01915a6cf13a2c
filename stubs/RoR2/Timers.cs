// Stand-in for the game's DestroyOnTimer, MasterSuicideOnTimer, GivePickupsOnStart and MeteorStormController components.
using UnityEngine;

namespace RoR2
{
    /// <summary>Destroys its object after duration seconds.</summary>
    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    /// <summary>Kills its master for good after lifeTimer seconds.</summary>
    public class MasterSuicideOnTimer : MonoBehaviour
    {
        public float lifeTimer;
        private float timer;
        private bool done;

        private void FixedUpdate()
        {
            timer += Time.fixedDeltaTime;
            if (done || timer < lifeTimer) return;
            done = true;
            CharacterMaster master = GetComponent<CharacterMaster>();
            if (master) master.TrueKill();
        }
    }

    /// <summary>Gives a master prefab's starting items on Start; the stand-in's prefabs list none.</summary>
    public class GivePickupsOnStart : MonoBehaviour { }

    /// <summary>An equipment's meteor storm (its meteors are not rebuilt); the mod only looks for it on an inflictor.</summary>
    public class MeteorStormController : MonoBehaviour { }
}
