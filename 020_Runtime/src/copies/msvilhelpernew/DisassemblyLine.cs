/*
 * Represents one line of IL disassembly as an immutable record that is built only through static
 * factory methods. Each factory fixes the line type, the flags and which text fields are filled.
 * Code lines take their mnemonic from a table indexed by the opcode's integer value, and branch
 * targets or metadata tokens are turned into operand text before the line is constructed. Length,
 * code bytes and the resolved operand are left unset by every factory and can only be assigned
 * later from inside the assembly.
 */
namespace Ilrun
{
    using System;
    using System.Diagnostics.Contracts;
    using System.Globalization;
    using System.Reflection.Adds;
    using Microsoft.MetadataReader;

    internal class DisassemblyLine
    {
        public readonly DisassemblyLineType Type;
        public readonly DisassemblyLineFlags Flags;
        public readonly int Offset;
        public readonly string Opcode;
        public readonly string Operand;
        public readonly string Annotation;
        public readonly Token MetadataToken;

        private DisassemblyLine(
            DisassemblyLineType type,
            DisassemblyLineFlags flags,
            int offset,
            string opcode,
            string operand,
            string annotation,
            Token metadataToken)
        {
            this.Type = type;
            this.Flags = flags;
            this.Offset = offset;
            this.Opcode = opcode;
            this.Operand = operand;
            this.Annotation = annotation;
            this.MetadataToken = metadataToken;
        }

        public string ResolvedOperand { get; internal set; }

        public int Length { get; internal set; }

        /// <summary>
        /// Raw bytes of the instruction; ILDasmUtil.FormatCodeBytes renders a null array as an
        /// empty string.
        /// </summary>
        public byte[] CodeBytes { get; internal set; }

        /// <summary>
        /// The operand must be non-null: a string is used as is, anything else goes through
        /// ToString, so a null operand throws before the line is built.
        /// </summary>
        public static DisassemblyLine Create(int offset, ILOpCode ilOpCode, object operand)
        {
            var mnemonic = Stuff.GenTables.opCodeTypeInfo[(int)ilOpCode].Name;

            return new DisassemblyLine(
                DisassemblyLineType.Code,
                DisassemblyLineFlags.None,
                offset,
                mnemonic,
                operand as string ?? operand.ToString(),
                string.Empty,
                Token.Nil);
        }

        /// <summary>
        /// Marks bytes that do not decode to a valid opcode with the placeholder mnemonic ??? and
        /// no operand or token.
        /// </summary>
        public static DisassemblyLine CreateInvalidOpcodeFormat(int offset)
        {
            return new DisassemblyLine(
                DisassemblyLineType.Code,
                DisassemblyLineFlags.None,
                offset,
                "???",
                string.Empty,
                string.Empty,
                Token.Nil);
        }

        /// <summary>
        /// Renders the target as an IL label, so offset 0x1f becomes IL_001f, then builds an
        /// ordinary code line with no token.
        /// </summary>
        public static DisassemblyLine CreateWithOffsetOperand(int offset, ILOpCode ilOpCode, int offsetOperand)
        {
            return DisassemblyLine.Create(offset, ilOpCode, ILDasmUtil.GetILOffsetString(offsetOperand));
        }

        public static DisassemblyLine CreateWithTokenOperand(int offset, ILOpCode ilOpCode, Token token)
        {
            string mnemonic = Stuff.GenTables.opCodeTypeInfo[(int)ilOpCode].Name;
            string operand;
            // An Index of 0 drops the #index part: Index 3 with Value 0x1a2b prints as [T #3
            // (00001a2b)], and Index 0 prints as [T (00001a2b)], where T is the token type's name.
            operand = token.Index == 0
                ? string.Format(CultureInfo.InvariantCulture, "[{0} ({1:x8})]", token.TokenType.ToString(), token.Value)
                : string.Format(CultureInfo.InvariantCulture, "[{0} #{1} ({2:x8})]", token.TokenType.ToString(), token.Index, token.Value);

            // Only this factory sets HasToken and keeps the token; every other factory stores
            // Token.Nil.
            return new DisassemblyLine(
                DisassemblyLineType.Code,
                DisassemblyLineFlags.HasToken,
                offset,
                mnemonic,
                operand,
                string.Empty,
                token);
        }

        /// <summary>
        /// Continuation line tied to an instruction's offset, carrying operand text but no
        /// mnemonic.
        /// </summary>
        public static DisassemblyLine CreateExtraLine(int offset, string operand)
        {
            return new DisassemblyLine(
                DisassemblyLineType.CodeAdditionalLine,
                DisassemblyLineFlags.None,
                offset,
                string.Empty,
                operand,
                string.Empty,
                Token.Nil);
        }

        public static DisassemblyLine CreateAnnotationOnly(int offset, string text)
        {
            return new DisassemblyLine(
                DisassemblyLineType.NonCode,
                DisassemblyLineFlags.None,
                offset,
                string.Empty,
                string.Empty,
                text,
                Token.Nil);
        }
    }
}
