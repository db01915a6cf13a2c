// Stand-in for the hook engine that MonoMod's generated On.* events and RuntimeDetour hooks run on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace HostStandIn
{
    /// <summary>
    /// The hooks around one stand-in method. The last hook added runs first; each gets an orig that
    /// calls the next one, and the innermost orig is the stand-in body.
    /// </summary>
    public sealed class HookChain<TOrig> : IHookChain where TOrig : Delegate
    {
        private readonly TOrig body;
        private readonly List<Delegate> hooks = new List<Delegate>();
        private TOrig composed;

        /// <param name="type">the type that declares the hooked method</param>
        /// <param name="method">the method's name</param>
        /// <param name="body">the stand-in body, with self first for an instance method</param>
        public HookChain(Type type, string method, TOrig body)
        {
            this.body = body;
            Type[] args = typeof(TOrig).GetMethod("Invoke").GetParameters().Select(p => p.ParameterType).ToArray();
            const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            MethodBase target = method == ".ctor"
                ? (MethodBase)type.GetConstructor(Flags, null, args.Skip(1).ToArray(), null)
                : type.GetMethod(method, Flags, null, args, null)
                  ?? type.GetMethod(method, Flags, null, args.Skip(1).ToArray(), null);
            if (target != null)
                HookRegistry.Chains[target] = this;
        }

        /// <summary>The whole chain, ready to call with the method's arguments.</summary>
        public TOrig Invoke => composed ?? (composed = Compose());

        public void Add(Delegate hook)
        {
            if (hook == null) return;
            hooks.Add(hook);
            composed = null;
        }

        public void Remove(Delegate hook)
        {
            if (hook == null) return;
            int i = hooks.LastIndexOf(hook);
            if (i < 0) i = hooks.FindLastIndex(h => h.Method == hook.Method && Equals(h.Target, hook.Target));
            if (i >= 0) hooks.RemoveAt(i);
            composed = null;
        }

        private TOrig Compose()
        {
            Delegate next = body;
            foreach (Delegate hook in hooks)
                next = Wrap(hook, next);
            return (TOrig)next;
        }

        /// <summary>Builds an orig-shaped delegate that calls hook with next as its orig.</summary>
        private static Delegate Wrap(Delegate hook, Delegate next)
        {
            MethodInfo invoke = typeof(TOrig).GetMethod("Invoke");
            ParameterExpression[] ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            ParameterInfo[] hookParams = hook.GetType().GetMethod("Invoke").GetParameters();
            Type origType = hookParams[0].ParameterType;
            Expression orig = Expression.Constant(origType == next.GetType() ? next : Convert(next, origType), origType);
            var args = new List<Expression> { orig };
            for (int i = 0; i < ps.Length; i++)
            {
                Type wanted = hookParams[i + 1].ParameterType;
                args.Add(wanted == ps[i].Type || wanted.IsByRef ? (Expression)ps[i] : Expression.Convert(ps[i], wanted));
            }
            Expression call = Expression.Invoke(Expression.Constant(hook), args);
            if (invoke.ReturnType != call.Type)
                call = invoke.ReturnType == typeof(void) ? (Expression)Expression.Block(typeof(void), call) : Expression.Convert(call, invoke.ReturnType);
            return Expression.Lambda(typeof(TOrig), call, ps).Compile();
        }

        /// <summary>Makes a delegate of another type with the same shape call the given one.</summary>
        internal static Delegate Convert(Delegate source, Type type)
        {
            MethodInfo invoke = type.GetMethod("Invoke");
            ParameterInfo[] sourceParams = source.GetType().GetMethod("Invoke").GetParameters();
            ParameterExpression[] ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var args = ps.Select((p, i) => p.Type == sourceParams[i].ParameterType || p.Type.IsByRef ? (Expression)p : Expression.Convert(p, sourceParams[i].ParameterType));
            Expression call = Expression.Invoke(Expression.Constant(source), args);
            if (invoke.ReturnType != call.Type)
                call = invoke.ReturnType == typeof(void) ? (Expression)Expression.Block(typeof(void), call) : Expression.Convert(call, invoke.ReturnType);
            return Expression.Lambda(type, call, ps).Compile();
        }
    }

    public interface IHookChain
    {
        void Add(Delegate hook);
        void Remove(Delegate hook);
    }

    /// <summary>Finds the chain of a stand-in method, for hooks made from a MethodBase.</summary>
    public static class HookRegistry
    {
        internal static readonly Dictionary<MethodBase, IHookChain> Chains = new Dictionary<MethodBase, IHookChain>();

        public static IHookChain Find(MethodBase method)
        {
            if (method == null) return null;
            if (Chains.TryGetValue(method, out IHookChain chain)) return chain;
            // The chains of a type live in its On.* class; running that class's static
            // initializer registers them.
            Type on = method.DeclaringType.Assembly.GetType("On." + method.DeclaringType.FullName);
            if (on != null)
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(on.TypeHandle);
            return Chains.TryGetValue(method, out chain) ? chain : null;
        }
    }
}
