// Stand-in for the game's NetworkedBodyAttachment: an object that rides along with a body.
using UnityEngine;

namespace RoR2
{
    public class NetworkedBodyAttachment : MonoBehaviour
    {
        public CharacterBody attachedBody;
    }
}
