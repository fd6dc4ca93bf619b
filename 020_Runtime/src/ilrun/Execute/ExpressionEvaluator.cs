using Ilrun.Tracking;

namespace Ilrun
{
   // CustomSlotMarshaler: declared in ilrun/SlotMarshaler.cs

      [System.Flags]
   internal enum ArithmeticFlags
   {
      /// <summary>
      /// Arithmetic operations treat args as signed. This is the default.
      /// </summary>
      Signed = 0,
      /// <summary>
      /// None and Signed are both 0, so a zero value means signed with no overflow check. Test
      /// Unsigned with a bit mask rather than equality.
      /// </summary>
      None = Signed,

      /// <summary>
      /// Arithmetic operations treat args as unsigned.
      /// </summary>
      /// <remarks>
      /// If both args to a binary operator are unsigned, the result is unsigned. If either arg is signed,
      /// the result is signed.
      /// </remarks>
      Unsigned = 0x00000001,

      /// <summary>
      /// Perform overflow checking on the arithmetic operator. This is only valid for Add, Sub, Mul.
      /// </summary>
      OverflowCheck = 0x00000002
   }
}
