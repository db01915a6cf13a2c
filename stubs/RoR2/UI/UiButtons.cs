// Stand-in for the game's RoR2.UI.MPButton and HGButton: the game's buttons, plain Buttons here (gamepad and sound handling are not rebuilt).
using UnityEngine.UI;

namespace RoR2.UI
{
    public class MPButton : Button
    {
    }

    public class HGButton : MPButton
    {
    }
}
