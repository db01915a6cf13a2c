// Stand-in for the game's PurchaseInteraction, CostTypeIndex and Interactor: paying for an interactable and what that opens.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public enum CostTypeIndex { None, Money }

    /// <summary>The part of a body that uses interactables (the game's aiming and range checks are not rebuilt).</summary>
    public class Interactor : MonoBehaviour { }

    public class PurchaseInteraction : MonoBehaviour
    {
        public int cost;
        public CostTypeIndex costType = CostTypeIndex.Money;
        public bool saleStarCompatible;
        public Interactor lastActivator;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnInteractionBegin(Interactor activator) => On.RoR2.PurchaseInteraction.OnInteractionBeginChain.Invoke(this, activator);

        /// <summary>
        /// Takes the money from the activator's master (nothing happens when it cannot pay) and
        /// opens the chest on this object, which drops at once (the game plays an opening first).
        /// </summary>
        internal void OnInteractionBeginBody(Interactor activator)
        {
            if (costType == CostTypeIndex.Money && cost > 0)
            {
                CharacterBody body = activator ? activator.GetComponent<CharacterBody>() : null;
                CharacterMaster master = body ? body.master : null;
                if (!master || master.money < (uint)cost) return;
                master.money -= (uint)cost;
            }
            lastActivator = activator;
            ChestBehavior chest = GetComponent<ChestBehavior>();
            if (chest) chest.ItemDrop();
        }
    }
}
