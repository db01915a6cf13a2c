// Stand-in for the game's SerializableEntityStateType: names an entity state class so that a skill or machine can make a fresh state of it.
using System;

namespace EntityStates
{
    public struct SerializableEntityStateType
    {
        private Type type;

        public SerializableEntityStateType(Type stateType) { type = stateType; }

        public Type stateType
        {
            get => type;
            set => type = value;
        }

        public string typeName => type?.FullName ?? string.Empty;

        /// <summary>A new state of the named class, or null if none is named.</summary>
        internal EntityState Instantiate() => type != null ? (EntityState)Activator.CreateInstance(type) : null;

        public override string ToString() => typeName;
    }
}
