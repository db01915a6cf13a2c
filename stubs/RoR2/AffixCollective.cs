// Stand-in for the game's collective elite behaviours (AffixCollectiveBehavior, AffixCollectiveAttachmentBehaviour, AffixCollectiveDisplayBehaviour): the links between a collective elite, its shield attachment and its horn visuals (the elite's shield rules are not rebuilt).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class AffixCollectiveBehavior : MonoBehaviour
    {
        public GameObject _attachmentInstance;
        public GameObject attachmentInstance;
    }

    public class AffixCollectiveAttachmentBehaviour : MonoBehaviour
    {
        public NetworkedBodyAttachment attachment;
        public GameObject myBodyGO;
        public float radius;
        public Collider[] OrbColliders = new Collider[0];
        public List<CharacterBody> _collectiveMembersIncludingSelf = new List<CharacterBody>();
    }

    public class AffixCollectiveDisplayBehaviour : MonoBehaviour
    {
        public struct HornPair
        {
            public GameObject myVFXInstance;
        }

        public List<HornPair> _hornPairs = new List<HornPair>();
    }
}
