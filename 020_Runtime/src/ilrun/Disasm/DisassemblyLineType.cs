namespace Ilrun
{
   /// <summary>
   /// Determines the type of a Disassembly Line.
   /// </summary>
   internal enum DisassemblyLineType
   {
      /// <summary>
      /// The line is not a disassembly operation.
      /// </summary>
      NonCode = 0,

      /// <summary>
      /// The line is a valid disassembly operation.
      /// </summary>
      Code = 1,

      /// <summary>
      /// The line is a continuation of a valid disassembly code.
      /// </summary>
      CodeAdditionalLine = 2
   }
}
