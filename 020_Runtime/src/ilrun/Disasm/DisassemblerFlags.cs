using System;

namespace Ilrun
{
   /// <summary>
   /// Each value is a distinct power of two so flags can be combined with bitwise OR. For example,
   /// ResolveTokens | IncludeHeader is 9, and All is 1 | 2 | 4 | 8 = 15, because None adds no bits.
   /// </summary>
   [Flags()]
   internal enum DisassemblerFlags : int
   {
      /// <summary>Plain disassembly.</summary>
      None = 0,

      /// <summary>
      /// Resolve all metadata tokens. If set, the disassembler will produce symbolic disassembly (method names, field names, etc.).
      /// This causes instances of the Token class to be returned in the DisassemblyLine list returned from Disassemble().
      /// </summary>
      ResolveTokens = 1,

      /// <summary>
      /// Substitute generic type parameter names with their type arguments. This requires that the CallInfo passed into Disassemble contains
      /// a valid IL method. If set, causes type parameter substitution to be performed on disassembly lines of kind Token, where the token is
      /// a field, method, type, member reference, or TypeSpec.
      /// </summary>
      SubstituteGenericArgs = 2,

      /// <summary>
      /// Include the raw code bytes before each disassembled line. This may break the aesthetics of the disassembly, as the disassembly doesn't attempt
      /// to line-break the code bytes.
      /// </summary>
      IncludeCodeBytes = 4,

      /// <summary>
      /// Include the header for the disassembly.
      /// </summary>
      IncludeHeader = 8,

      /// <summary>
      /// A combination of all the bit flags and the default value.
      /// </summary>
      All = None | ResolveTokens | SubstituteGenericArgs | IncludeCodeBytes | IncludeHeader
   }
}
