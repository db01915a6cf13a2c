// Stand-in for MonoMod's RuntimeDetour.Hook: a hook made from a MethodBase joins that stand-in method's hook chain.
using System;
using System.Reflection;
using HostStandIn;

namespace MonoMod.RuntimeDetour
{
    public class Hook : IDisposable
    {
        private IHookChain chain;
        private readonly Delegate to;

        /// <summary>Adds to around from; to takes an orig delegate first, then from's arguments (self first).</summary>
        public Hook(MethodBase from, Delegate to)
        {
            chain = HookRegistry.Find(from)
                ?? throw new ArgumentException($"The stand-in has no hook chain for {from?.DeclaringType?.FullName}.{from?.Name}.", nameof(from));
            this.to = to;
            chain.Add(to);
        }

        /// <summary>Leaves the chain; a second call does nothing.</summary>
        public void Dispose()
        {
            chain?.Remove(to);
            chain = null;
        }
    }
}
