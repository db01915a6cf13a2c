// Stand-in for the game's ChildLocator: finds a model's named child transforms.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    /// <summary>Finds children by name anywhere under this object; each child found gets the next index.</summary>
    public class ChildLocator : MonoBehaviour
    {
        private readonly List<Transform> located = new List<Transform>();

        /// <summary>
        /// The game's locator reads a fixed list of names set on the prefab. Here names are
        /// searched in the live hierarchy, and indices follow the order of lookups.
        /// </summary>
        public int FindChildIndex(string childName)
        {
            Transform child = Search(transform, childName);
            if (!child) return -1;
            int index = located.IndexOf(child);
            if (index < 0) { located.Add(child); index = located.Count - 1; }
            return index;
        }

        public Transform FindChild(string childName)
        {
            int index = FindChildIndex(childName);
            return index >= 0 ? located[index] : null;
        }

        public Transform FindChild(int childIndex)
        {
            return childIndex >= 0 && childIndex < located.Count ? located[childIndex] : null;
        }

        private static Transform Search(Transform root, string childName)
        {
            if (string.IsNullOrEmpty(childName)) return null;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                if (child.gameObject.name == childName) return child;
                Transform deeper = Search(child, childName);
                if (deeper) return deeper;
            }
            return null;
        }
    }
}
