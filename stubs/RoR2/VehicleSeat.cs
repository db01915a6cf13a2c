// Stand-in for the game's VehicleSeat: a seat on a vehicle object that holds one passenger body.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class VehicleSeat : MonoBehaviour
    {
        public GameObject passengerBodyObject { get; private set; }
        public bool hasPassenger => passengerBodyObject;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AssignPassenger(GameObject bodyObject) => On.RoR2.VehicleSeat.AssignPassengerChain.Invoke(this, bodyObject);

        /// <summary>Seats the body if the seat is free.</summary>
        internal bool AssignPassengerBody(GameObject bodyObject)
        {
            if (!bodyObject || hasPassenger) return false;
            passengerBodyObject = bodyObject;
            return true;
        }
    }
}
