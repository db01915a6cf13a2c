// Stand-in for the game's NetworkStateMachine: the list of a body's state machines that the game replicates (replication itself is not rebuilt).
using UnityEngine;

namespace RoR2
{
    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }
}
