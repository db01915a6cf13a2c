// Stand-in for the game's LayerIndex: the named physics layers and masks.
using UnityEngine;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => (LayerMask)(1 << intVal);

        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex noCollision = new LayerIndex { intVal = 12 };

        public static class CommonMasks
        {
            public static readonly LayerMask bullet = world.mask;
        }
    }
}
