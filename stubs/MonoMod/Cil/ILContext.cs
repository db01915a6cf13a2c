// Stand-in for MonoMod's IL manipulation API: the stand-in has no game IL, so a context holds no instructions and a cursor finds nothing.
using System;
using System.Collections.Generic;
using System.Reflection;
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    /// <summary>The body of one hooked method as IL. The stand-in's contexts start empty.</summary>
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        internal ILContext() { }

        internal List<Instruction> Instrs { get; } = new List<Instruction>();
    }

    public enum MoveType { After = 1 }

    /// <summary>A position in an ILContext's instruction list.</summary>
    public class ILCursor
    {
        private readonly ILContext context;
        private int index;

        public ILCursor(ILContext context) { this.context = context; }

        /// <summary>Moves to the next run of instructions matching the predicates in order; false if there is none.</summary>
        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            List<Instruction> instrs = context.Instrs;
            for (int start = index; start + predicates.Length <= instrs.Count; start++)
            {
                bool all = true;
                for (int j = 0; j < predicates.Length && all; j++) all = predicates[j](instrs[start + j]);
                if (!all) continue;
                index = moveType == MoveType.After ? start + predicates.Length : start;
                return true;
            }
            return false;
        }

        public ILCursor Emit(OpCode opcode)
        {
            context.Instrs.Insert(index++, new Instruction(opcode, null));
            return this;
        }

        /// <summary>Emits a call to the delegate, which takes its arguments from the stack.</summary>
        public int EmitDelegate<TDelegate>(TDelegate cb) where TDelegate : Delegate
        {
            context.Instrs.Insert(index++, new Instruction(OpCodes.Call, cb));
            return index - 1;
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdfld(this Instruction instr, FieldInfo field) =>
            instr.OpCode.Equals(OpCodes.Ldfld) && instr.Operand is FieldInfo f && f == field;
    }
}
