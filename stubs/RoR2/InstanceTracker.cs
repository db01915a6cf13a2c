// Stand-in for the game's InstanceTracker: lists the live instances of a behaviour type.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class InstanceTracker
    {
        /// <summary>The enabled instances in the scene, in creation order.</summary>
        public static List<T> GetInstancesList<T>() where T : MonoBehaviour => new List<T>(Object.FindObjectsOfType<T>());
    }
}
