using System;
using System.Runtime.InteropServices;
using Ilrun;
using Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug;
using Xunit;
using Assert = Xunit.Assert;
using Lmr = Microsoft.VisualStudio.Debugger.Metadata;

namespace SolvaVex.Tests.FakeICorDebug
{
    /// <summary>Values the interpreter produced, read back by the debugger through the fake ICorDebug values.</summary>
    [Collection("Ilrun")]
    public class FakeValueTests
    {
        public struct Pair { public int A; public int B; }

        public class Node { public int Count; public string Name; public Node Next; }

        public static string Text() { return "fake ICorDebug"; }

        public static int[] Squares(int n)
        {
            var values = new int[n];
            for (int i = 0; i < n; i++) { values[i] = i * i; }
            return values;
        }

        public static object BoxedPair(int a) { return new Pair { A = a, B = a * 2 }; }

        public static Node Nodes(int count) { return new Node { Count = count, Name = "outer", Next = new Node { Count = count + 1 } }; }

        private static readonly string s_path = typeof(FakeValueTests).Assembly.Location;

        private static FakeProcess CreateProcess(out VirtualMachine vm)
        {
            var universe = new CachedTypeUniverse(new[] { s_path }, new CachedReflectionFactory(), new CorAppDomain(1, null));
            universe.LoadAssemblyFromFile(s_path);
            var host = new InterpreterHost(universe);
            vm = new VirtualMachine(host);
            return new FakeProcess(new GlobalContext(host));
        }

        private static Slot Run(VirtualMachine vm, string name, params object[] args)
        {
            Lmr.Type type = vm.TypeUniverse.ResolveModule(s_path).GetType(typeof(FakeValueTests).FullName, true, false);
            var slots = Array.ConvertAll(args, a => Utility.GetSlotForObject(vm.SlotFactory, a));
            return vm.ExecuteMethod(type.GetMethod(name), new CallArgs(null, slots));
        }

        private static int ReadInt(ICorDebugValue value)
        {
            IntPtr buffer = Marshal.AllocHGlobal(4);
            try
            {
                ((ICorDebugGenericValue)value).GetValue(buffer);
                return Marshal.ReadInt32(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private static ICorDebugValue Field(ICorDebugValue value, Type type, string name)
        {
            var obj = (ICorDebugObjectValue)value;
            ICorDebugClass cls;
            obj.GetClass(out cls);
            ICorDebugValue field;
            Assert.Equal(0, obj.GetFieldValue(cls, (uint)type.GetField(name).MetadataToken, out field));
            return field;
        }

        private static ICorDebugValue Dereference(ICorDebugValue reference)
        {
            ICorDebugValue target;
            Assert.Equal(0, ((ICorDebugReferenceValue)reference).Dereference(out target));
            return target;
        }

        private static string ReadString(ICorDebugValue value)
        {
            var str = (ICorDebugStringValue)value;
            uint length, fetched;
            str.GetLength(out length);
            var chars = new char[length];
            str.GetString(length, out fetched, chars);
            return new string(chars, 0, (int)fetched);
        }

        private static void AssertSquares(ICorDebugArrayValue array, int n)
        {
            uint count, rank;
            array.GetCount(out count);
            array.GetRank(out rank);
            var dims = new uint[1];
            array.GetDimensions(1, dims);
            Assert.Equal(new[] { (uint)n, 1u, (uint)n }, new[] { count, rank, dims[0] });
            for (int i = 0; i < n; i++)
            {
                ICorDebugValue element;
                array.GetElement(1, new[] { i }, out element);
                Assert.Equal(i * i, ReadInt(element));
            }
            ICorDebugValue last;
            array.GetElementAtPosition((uint)n - 1, out last);
            Assert.Equal((n - 1) * (n - 1), ReadInt(last));
        }

        [Fact]
        public void InterpreterValuesReadBackThroughICorDebug()
        {
            VirtualMachine vm;
            FakeProcess process = CreateProcess(out vm);

            Assert.Equal("fake ICorDebug", ReadString(CorValueWrapperFactory.GetFakeValue(CorValue.ForSlot(Run(vm, nameof(Text))), process)));

            Slot squares = Run(vm, nameof(Squares), 5);
            ICorValue squaresValue = CorValue.ForSlot(squares);
            AssertSquares((ICorDebugArrayValue)CorValueWrapperFactory.GetFakeValue(squaresValue, process), 5);
            AssertSquares((ICorDebugArrayValue)process.FakeValueFactory.CreateFakeValueForSlot(squares), 5);
            AssertSquares(new FakeArrayValue(process, process.GlobalContext.GetSlotForCorValue(squaresValue), squaresValue.Address), 5);

            var box = (ICorDebugBoxValue)CorValueWrapperFactory.GetFakeValue(CorValue.ForSlot(Run(vm, nameof(BoxedPair), 21)), process);
            ICorDebugObjectValue pair;
            box.GetObject(out pair);
            Assert.Equal(21, ReadInt(Field(pair, typeof(Pair), nameof(Pair.A))));
            Assert.Equal(42, ReadInt(Field(pair, typeof(Pair), nameof(Pair.B))));

            ICorDebugValue outer = CorValueWrapperFactory.GetFakeValue(CorValue.ForSlot(Run(vm, nameof(Nodes), 3)), process);
            Assert.Equal(3, ReadInt(Field(outer, typeof(Node), nameof(Node.Count))));
            Assert.Equal("outer", ReadString(Dereference(Field(outer, typeof(Node), nameof(Node.Name)))));
            ICorDebugValue inner = Dereference(Field(outer, typeof(Node), nameof(Node.Next)));
            Assert.Equal(4, ReadInt(Field(inner, typeof(Node), nameof(Node.Count))));
        }

        [Fact]
        public void APositionOutsideTheArrayIsAnInvalidArgument()
        {
            VirtualMachine vm;
            FakeProcess process = CreateProcess(out vm);
            var array = (ICorDebugArrayValue)process.FakeValueFactory.CreateFakeValueForSlot(Run(vm, nameof(Squares), 6));
            ICorDebugValue element;

            var e = Assert.Throws<CorDebugFailureException>(() => array.GetElementAtPosition(99, out element));
            Assert.Equal(HResult.E_INVALIDARG, e.HResult);
        }

        [Fact]
        public void DereferencingNullReferenceReportsBadReference()
        {
            VirtualMachine vm;
            FakeProcess process = CreateProcess(out vm);
            ICorDebugValue outer = CorValueWrapperFactory.GetFakeValue(CorValue.ForSlot(Run(vm, nameof(Nodes), 3)), process);
            ICorDebugValue inner = Dereference(Field(outer, typeof(Node), nameof(Node.Next)));
            var nullNext = (ICorDebugReferenceValue)Field(inner, typeof(Node), nameof(Node.Next));

            int isNull;
            nullNext.IsNull(out isNull);
            ICorDebugValue target;
            int hr = nullNext.Dereference(out target);

            Assert.Equal(1, isNull);
            Assert.Equal(unchecked((int)0x80131305), hr);
            Assert.Null(target);
        }
        [Fact]
        public void ReferenceSetToAnObjectsAddressRefersToIt()
        {
            VirtualMachine vm;
            FakeProcess process = CreateProcess(out vm);
            ICorDebugValue outer = CorValueWrapperFactory.GetFakeValue(CorValue.ForSlot(Run(vm, nameof(Nodes), 3)), process);
            var next = (ICorDebugReferenceValue)Field(outer, typeof(Node), nameof(Node.Next));
            ulong innerAddress;
            next.GetValue(out innerAddress);
            var innerNext = (ICorDebugReferenceValue)Field(Dereference(next), typeof(Node), nameof(Node.Next));

            innerNext.SetValue(innerAddress);

            ulong address;
            innerNext.GetValue(out address);
            Assert.Equal(innerAddress, address);
            Assert.Equal(4, ReadInt(Field(Dereference(innerNext), typeof(Node), nameof(Node.Count))));
        }

        [Fact]
        public void TypeEnumCloneGoesOnFromTheSamePosition()
        {
            var types = new ICorDebugType[] { new FakeType(null, null), new FakeType(null, null), new FakeType(null, null) };
            ICorDebugTypeEnum types1 = new FakeTypeEnum(types);
            uint fetched;
            types1.Next(1, new ICorDebugType[1], out fetched);

            ICorDebugEnum clone;
            types1.Clone(out clone);
            var rest = new ICorDebugType[3];

            Assert.Equal(0, ((ICorDebugTypeEnum)clone).Next(3, rest, out fetched));
            Assert.Equal(2u, fetched);
            Assert.Same(types[1], rest[0]);
        }
    }
}
