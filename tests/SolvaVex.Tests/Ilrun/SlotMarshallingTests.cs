using System;
using Ilrun;
using Xunit;
using Assert = Xunit.Assert;

namespace SolvaVex.Tests.Ilrun
{
    [Collection("Ilrun")]
    public class SlotMarshallingTests
    {
        /// <summary>Host values go into slots of the interpreted world's types and come back unchanged.</summary>
        [Fact]
        public void StringsArraysAndBoxedEnumsRoundTripThroughSlots()
        {
            var vm = new VirtualMachine(new InterpreterHost(new[] { typeof(SlotMarshallingTests).Assembly.Location }));

            Slot text = Utility.GetSlotForObject(vm.SlotFactory, "héllo");
            Assert.Equal("System.String", text.GetTypeX().FullName);
            Assert.Equal("héllo", SlotDecoder.GetAsString(text));

            Slot numbers = Utility.GetSlotForObject(vm.SlotFactory, new[] { 3, -1, int.MaxValue });
            Assert.Equal("System.Int32[]", numbers.GetTypeX().FullName);
            Assert.Equal(3, numbers.GetArrayLength());
            Assert.Equal(int.MaxValue, SlotDecoder.GetAsInt32(numbers.GetElement(2)));
            Assert.Equal(new object[] { 3, -1, int.MaxValue }, (object[])SlotDecoder.GetAsHostObject(numbers));

            Slot day = Utility.GetSlotForObject(vm.SlotFactory, (object)DayOfWeek.Friday);
            Assert.True(day.GetTypeX().IsEnum);
            Assert.Equal("System.DayOfWeek", day.GetTypeX().FullName);
            Assert.Equal((int)DayOfWeek.Friday, SlotDecoder.GetAsInt32(day));
        }
    }
}
