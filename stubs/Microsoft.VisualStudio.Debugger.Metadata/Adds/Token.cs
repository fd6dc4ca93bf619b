// Stands in for System.Reflection.Adds.Token and TokenType (part of the debugger's metadata reader, LMR):
// a metadata token, its table (high byte) and row (low three bytes).
using System.Globalization;

namespace System.Reflection.Adds
{
    public enum TokenType
    {
        Module = 0x00000000, TypeRef = 0x01000000, TypeDef = 0x02000000, FieldDef = 0x04000000, MethodDef = 0x06000000,
        ParamDef = 0x08000000, InterfaceImpl = 0x09000000, MemberRef = 0x0a000000, CustomAttribute = 0x0c000000,
        Permission = 0x0e000000, Signature = 0x11000000, Event = 0x14000000, Property = 0x17000000, ModuleRef = 0x1a000000,
        TypeSpec = 0x1b000000, Assembly = 0x20000000, AssemblyRef = 0x23000000, File = 0x26000000, ExportedType = 0x27000000,
        ManifestResource = 0x28000000, GenericPar = 0x2a000000, MethodSpec = 0x2b000000, String = 0x70000000,
        Name = 0x71000000, BaseType = 0x72000000
    }

    public struct Token : IEquatable<Token>
    {
        public static readonly Token Nil = new Token(0);

        public Token(int value) { Value = value; }
        public Token(uint value) { Value = unchecked((int)value); }
        public Token(TokenType type, int rid) { Value = (int)type | rid; }

        public int Value { get; }
        public TokenType TokenType { get { return (TokenType)(Value & unchecked((int)0xff000000)); } }
        public int Index { get { return Value & 0x00ffffff; } }
        public bool IsNil { get { return Index == 0; } }
        public bool IsType(TokenType type) { return TokenType == type; }

        public bool Equals(Token other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is Token && Equals((Token)obj); }
        public override int GetHashCode() { return Value; }
        public static bool operator ==(Token a, Token b) { return a.Value == b.Value; }
        public static bool operator !=(Token a, Token b) { return a.Value != b.Value; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0}(0x{1:x8})", TokenType, Value); }
    }
}
