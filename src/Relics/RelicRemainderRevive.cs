/*
 * Performs the delayed revive. Begin stores the master and position, then schedules Revive through
 * Unity's Invoke. Revive calls CharacterMaster.RespawnExtraLife by reflection when it exists, or
 * Respawn at the stored position otherwise.
 */
using System.Reflection;
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    /// <summary>復活の再来による復活。指定の遅延の後に予備の命と同じ手順で復帰させる。</summary>
    internal sealed class RelicRemainderRevive : MonoBehaviour
    {
        private CharacterMaster master;
        private Vector3 origin;

        internal void Begin(CharacterMaster owner, Vector3 position, float delay)
        {
            master = owner;
            origin = position;
            Invoke(nameof(Revive), delay);
        }

        private void Revive()
        {
            // A master destroyed during the delay gets no respawn.
            if (master)
            {
                MethodInfo respawn = typeof(CharacterMaster).GetMethod("RespawnExtraLife", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (respawn != null) respawn.Invoke(master, null);
                else master.Respawn(origin, Quaternion.identity);
            }
            // Runs in every case, so each revive object removes itself once its single use is
            // done.
            Destroy(gameObject);
        }
    }
}
