using System;
using Ilrun;
using Xunit;
using Assert = Xunit.Assert;

namespace SolvaVex.Tests.Ilrun
{
    public class PrimitiveImplTests
    {
        [Fact]
        public void AdditionWrapsUnlessOverflowIsChecked()
        {
            Assert.Equal(int.MinValue, PrimitiveImpl.Add(new PrimitiveValue(int.MaxValue), new PrimitiveValue(1), ArithmeticFlags.Signed).BoxedValue);
            Assert.Throws<OverflowException>(() => PrimitiveImpl.Add(new PrimitiveValue(int.MaxValue), new PrimitiveValue(1), ArithmeticFlags.OverflowCheck));
            Assert.Throws<OverflowException>(() => PrimitiveImpl.Add(new PrimitiveValue(uint.MaxValue), new PrimitiveValue(1u), ArithmeticFlags.OverflowCheck | ArithmeticFlags.Unsigned));

            // int32 + int64 is computed as int64
            PrimitiveValue mixed = PrimitiveImpl.Add(new PrimitiveValue(int.MaxValue), new PrimitiveValue(1L), ArithmeticFlags.Signed);
            Assert.Equal(PrimitiveType.I8, mixed.PrimType);
            Assert.Equal((long)int.MaxValue + 1, mixed.BoxedValue);
        }

        [Fact]
        public void ConversionsTruncateOrThrowAsConvAndConvOvfDo()
        {
            Assert.Equal((byte)44, PrimitiveImpl.ConvertUnsafe(new PrimitiveValue(300), PrimitiveType.U1).BoxedValue);
            Assert.Equal(-1, PrimitiveImpl.ConvertUnsafe(new PrimitiveValue(uint.MaxValue), PrimitiveType.I4).BoxedValue);
            Assert.Throws<OverflowException>(() => PrimitiveImpl.ConvertSafe(new PrimitiveValue(300), PrimitiveType.U1));
            Assert.Throws<OverflowException>(() => PrimitiveImpl.ConvertSafe(new PrimitiveValue(-1), PrimitiveType.U4));
        }

        [Fact]
        public void ComparisonsFollowTheSignednessFlag()
        {
            Assert.True(PrimitiveImpl.IsLessThan(new PrimitiveValue(-1), new PrimitiveValue(1), ArithmeticFlags.Signed));
            Assert.False(PrimitiveImpl.IsLessThan(new PrimitiveValue(-1), new PrimitiveValue(1), ArithmeticFlags.Unsigned));
            Assert.False(PrimitiveImpl.IsEqual(new PrimitiveValue(double.NaN), new PrimitiveValue(double.NaN), ArithmeticFlags.Signed));
        }
    }
}
