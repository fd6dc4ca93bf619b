/*
 * Rebuilds decimal and DateTime values from their raw parts.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SolvaVex.Infrastructure.DataValues
{
    public static class PrimitiveTypeTraceHelper
    {
        public static decimal TurnToDecimal(int lo, int mid, int hi, int flags)
        {
            // The four ints follow the decimal bit layout: low, middle and high 32 bits of the
            // 96-bit integer, then the word holding sign and scale.
            return new decimal(new[] { lo, mid, hi, flags });
        }

        public static DateTime TurnToDateTime(ulong ticks)
        {
            // Finds by reflection the non-public DateTime constructor taking one ulong and invokes
            // it; Single throws unless exactly one such constructor exists.
            return (DateTime) typeof (DateTime).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single(ctor => ctor.GetParameters().Length == 1 && ctor.GetParameters().First().ParameterType == typeof(ulong)).Invoke(new object[] {ticks});
        }
    }
}
