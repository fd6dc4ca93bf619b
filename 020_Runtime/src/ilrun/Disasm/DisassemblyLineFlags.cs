using System;

namespace Ilrun
{
   /// <summary>
   /// HasToken is the only defined bit, so None (0) means no token.
   /// </summary>
   [Flags()]
   internal enum DisassemblyLineFlags
   {
      None = 0
      ,
      /// <summary>
      /// The method token exists.
      /// <code>.method private hidebysig static int32 Foo(int32 param1) cil managed</code>
      /// </summary> 
      HasToken = 0x00000001
   };
}
