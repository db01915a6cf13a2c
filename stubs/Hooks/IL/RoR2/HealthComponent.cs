// Stand-in for MonoMod's generated IL.RoR2.HealthComponent manipulator events.
using System.Collections.Generic;
using MonoMod.Cil;

namespace IL.RoR2
{
    public static class HealthComponent
    {
        private static readonly List<ILContext.Manipulator> takeDamageProcess = new List<ILContext.Manipulator>();

        /// <summary>Keeps the manipulator and runs it once on an empty context: the stand-in has no game IL to edit.</summary>
        public static event ILContext.Manipulator TakeDamageProcess
        {
            add { takeDamageProcess.Add(value); value?.Invoke(new ILContext()); }
            remove => takeDamageProcess.Remove(value);
        }
    }
}
