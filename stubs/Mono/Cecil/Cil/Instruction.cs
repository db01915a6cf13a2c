// Stand-in for Mono.Cecil's IL instruction and opcode types, as IL manipulators read and emit them.
namespace Mono.Cecil.Cil
{
    public readonly struct OpCode
    {
        internal OpCode(string name) { Name = name; }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public static class OpCodes
    {
        public static readonly OpCode Ldarg_0 = new OpCode("ldarg.0");
        public static readonly OpCode Ldfld = new OpCode("ldfld");
        public static readonly OpCode Call = new OpCode("call");
    }

    public sealed class Instruction
    {
        internal Instruction(OpCode opcode, object operand)
        {
            OpCode = opcode;
            Operand = operand;
        }

        /// <summary>
        /// OpCode and Operand are read-only in this stub, unlike Mono.Cecil, where both can be set.
        /// </summary>
        public OpCode OpCode { get; }
        public object Operand { get; }
    }
}
