// Stand-in for the game's RoR2.UI.ItemInventoryDisplay: the item grid of a panel, a marker here (showing item icons is not rebuilt).
using UnityEngine;

namespace RoR2.UI
{
    public class ItemInventoryDisplay : MonoBehaviour
    {
    }
}
