// Stand-in for the game's ProjectileSimple: gives a projectile its forward speed and removes it when its lifetime is over.
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileSimple : MonoBehaviour
    {
        public float lifetime = 5f;
        public float desiredForwardSpeed;
        public bool updateAfterFiring;
        public bool enableVelocityOverLifetime;
        public bool oscillate;

        private float stopwatch;

        private void Start() => SetForwardSpeed(desiredForwardSpeed);

        private void FixedUpdate()
        {
            if (updateAfterFiring) SetForwardSpeed(desiredForwardSpeed);
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch > lifetime) Destroy(gameObject);
        }

        /// <summary>Sets the rigidbody's velocity along the projectile's forward (moving it is physics, not rebuilt).</summary>
        public void SetForwardSpeed(float speed)
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body) body.velocity = transform.forward * speed;
        }
    }
}
