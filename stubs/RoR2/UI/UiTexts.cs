// Stand-in for the game's RoR2.UI.HGTextMeshProUGUI and LanguageTextMeshController: the game's UI text and the component that names its language token.
using TMPro;
using UnityEngine;

namespace RoR2.UI
{
    public class HGTextMeshProUGUI : TextMeshProUGUI
    {
    }

    public class LanguageTextMeshController : MonoBehaviour
    {
        /// <summary>The language token of the text beside it.</summary>
        public string token { get; set; }
    }
}
