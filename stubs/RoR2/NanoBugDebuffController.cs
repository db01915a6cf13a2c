// Stand-in for the game's NanoBugDebuffController: the per-victim controller of the nano bug debuff, which ends (clearing the buff) once its ground timer runs out.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class NanoBugDebuffController : MonoBehaviour
    {
        public CharacterBody victimBody;
        public CharacterBody attackerBody;
        public TeamIndex attackerTeamIndex;
        public DamageInfo initialDamageInfo;
        public float groundTimer;
        public float groundExpireTime;

        /// <summary>The victim's controller, or null.</summary>
        public static NanoBugDebuffController GetController(CharacterBody body) => body ? body.GetComponent<NanoBugDebuffController>() : null;

        /// <summary>Gives the victim a controller (or restarts its existing one).</summary>
        public static void OnDebuffInflicted(CharacterBody body)
        {
            if (!body) return;
            NanoBugDebuffController controller = GetController(body) ?? body.gameObject.AddComponent<NanoBugDebuffController>();
            controller.victimBody = body;
            controller.groundTimer = 0f;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FixedUpdate() => On.RoR2.NanoBugDebuffController.FixedUpdateChain.Invoke(this);

        internal void FixedUpdateBody()
        {
            groundTimer += Time.fixedDeltaTime;
            if (!victimBody || groundTimer >= groundExpireTime) Finish();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Finish() => On.RoR2.NanoBugDebuffController.FinishChain.Invoke(this);

        /// <summary>Clears the debuff from the victim and removes the controller.</summary>
        internal void FinishBody()
        {
            BuffDef buff = DLC3Content.Buffs.NanoBug;
            if (victimBody && buff)
                while (victimBody.HasBuff(buff)) victimBody.RemoveBuff(buff);
            Destroy(this);
        }
    }
}
