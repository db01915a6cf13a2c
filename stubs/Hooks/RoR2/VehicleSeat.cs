// Stand-in for MonoMod's generated On.RoR2.VehicleSeat hook events.
using HostStandIn;
using UnityEngine;

namespace On.RoR2
{
    public static class VehicleSeat
    {
        public delegate bool orig_AssignPassenger(global::RoR2.VehicleSeat self, GameObject bodyObject);
        public delegate bool hook_AssignPassenger(orig_AssignPassenger orig, global::RoR2.VehicleSeat self, GameObject bodyObject);
        internal static readonly HookChain<orig_AssignPassenger> AssignPassengerChain =
            new HookChain<orig_AssignPassenger>(typeof(global::RoR2.VehicleSeat), "AssignPassenger", (self, bodyObject) => self.AssignPassengerBody(bodyObject));
        /// <summary>
        /// Unlike MonoMod, nothing is detoured; hooks run only through AssignPassengerChain.
        /// </summary>
        public static event hook_AssignPassenger AssignPassenger { add => AssignPassengerChain.Add(value); remove => AssignPassengerChain.Remove(value); }
    }
}
