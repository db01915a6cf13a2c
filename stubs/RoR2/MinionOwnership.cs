// Stand-in for the game's RoR2.MinionOwnership: which master a minion belongs to.
using UnityEngine;

namespace RoR2
{
    public class MinionOwnership : MonoBehaviour
    {
        public CharacterMaster ownerMaster { get; private set; }

        public void SetOwner(CharacterMaster newOwnerMaster) => ownerMaster = newOwnerMaster;
    }
}
