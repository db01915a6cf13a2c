// Stand-in for the game's EntityStateMachine: holds one entity state, swaps in the queued next state and steps it each frame.
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }

        /// <summary>The machine on the object with this custom name, or null.</summary>
        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject) return null;
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
                if (machine.customName == customName) return machine;
            return null;
        }

        /// <summary>Queues a state; it is entered at the machine's next step.</summary>
        public void SetNextState(EntityState newNextState)
        {
            if (newNextState == null) return;
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate());

        /// <summary>Queues the state if the current (or queued) state lets this priority interrupt it.</summary>
        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState current = nextState ?? state;
            return current == null || current.GetMinimumInterruptPriority() <= interruptPriority;
        }

        /// <summary>Leaves the current state and enters the given one at once.</summary>
        public void SetState(EntityState newState)
        {
            if (newState == null) return;
            if (ReferenceEquals(nextState, newState)) nextState = null;
            newState.outer = this;
            EntityState old = state;
            state = newState;
            old?.OnExit();
            newState.OnEnter();
        }

        private void Start()
        {
            if (nextState != null) SetState(nextState);
            else if (state == null) SetState(initialStateType.Instantiate() ?? mainStateType.Instantiate());
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update() => state?.Update();

        private void OnDestroy()
        {
            EntityState old = state;
            state = null;
            old?.OnExit();
        }
    }
}
