using System;
using System.Linq;
using System.Reflection.Adds;
using Ilrun;
using Xunit;
using Assert = Xunit.Assert;
using Lmr = Microsoft.VisualStudio.Debugger.Metadata;

namespace SolvaVex.Tests.Ilrun
{
    [Collection("Ilrun")]
    public class InterpreterTests
    {
        public static int Arithmetic(int a, int b) { return (a * 3 + b) / 2 - (a % 5); }

        public static long Loop(int n)
        {
            long sum = 0;
            for (int i = 1; i <= n; i++) { sum += i * i; }
            return sum;
        }

        public static int Fibonacci(int n) { return n < 2 ? n : Fibonacci(n - 1) + Fibonacci(n - 2); }

        public static string Strings(int n)
        {
            var chars = new char[n];
            for (int i = 0; i < n; i++) { chars[i] = (char)('a' + i); }
            string s = new string(chars);
            // String.Concat is left out: Mono's mscorlib implements it with internal calls that .NET's has in IL.
            return s.ToUpper().Replace("B", "b!");
        }


        public static int Arrays(int n)
        {
            var values = new int[n];
            for (int i = 0; i < values.Length; i++) { values[i] = i * 2; }
            int total = 0;
            foreach (int v in values) { total += v; }
            return total + values.Length;
        }

        private struct Point { public int X; public int Y; public int Sum() { return X + Y; } }

        public static int Structs(int x)
        {
            var p = new Point { X = x, Y = 7 };
            Point q = p;
            q.X = 100;
            return p.Sum() * 1000 + q.Sum();
        }

        private class Animal { public virtual string Speak() { return "..."; } }
        private class Dog : Animal { public override string Speak() { return "woof"; } }

        public static string Virtual(int which)
        {
            Animal a = which == 0 ? new Animal() : new Dog();
            return a.Speak();
        }

        private static int s_counter = InitialCounter();
        private static int InitialCounter() { return 41; }
        public static int Statics(int n) { s_counter += n; return s_counter; }

        public static int Delegates(int n) { Func<int, int> f = x => x * n; return f(3) + f(4); }

        public static int Switch(int n) { switch (n) { case 0: return 10; case 1: return 20; case 2: return 30; default: return -1; } }

        public static long Bitwise(int n)
        {
            long a = n;
            uint u = (uint)-n;
            double d = n / 3.0;
            return a * 1000000000L + u + (long)d + (n & 6) + (n | 1) + (n ^ 3) + (n << 2) + (n >> 1) + (~n) + (u >> 3);
        }

        private struct Counter { public int X; public override int GetHashCode() { return X * 7; } }
        private static int Hash<T>(T value) { return value.GetHashCode(); }
        public static int Constrained(int n) { return Hash(new Counter { X = n }) + Hash(n); }

        public static int Casts(int n)
        {
            object animal = new Dog();
            object text = "s";
            int result = (animal as Dog) != null && (text as Animal) == null ? n : 0;
            try
            {
                return result + ((Animal)text).Speak().Length;
            }
            catch (InvalidCastException)
            {
                return -result;
            }
        }

        public static int Exceptions(int d)
        {
            int result = 0;
            try
            {
                try { result = 10 / d; }
                finally { result += 1000; }
            }
            catch (DivideByZeroException) { result = -1; }
            finally { result += 1; }
            return result;
        }

        public static int Throws(int n)
        {
            if (n > 0)
            {
                throw new InvalidOperationException("boom");
            }
            return n;
        }

        public static int Endless(int n)
        {
            while (n >= 0) { n = (n + 1) % 7; }
            return n;
        }

        public static int Recurse(int n) { return Recurse(n + 1) + 1; }

        private struct Vec { public int X, Y; public Vec(int x, int y) { X = x; Y = y; } }
        public static int NewStruct(int x) { return new Vec(x, 2).X * 10 + new Vec(x, 2).Y; }

        public static int SameObject(int n)
        {
            object a = new Animal(), b = a, c = new Animal();
            string s = n.ToString();
            return (a == b ? 1 : 0) + (a == c ? 2 : 0) + ((object)s == (object)s.ToString() ? 4 : 0);
        }

        public static double Matrix(int n)
        {
            var m = new double[n, n];
            for (int i = 0; i < n; i++) { m[i, i] = i + 0.5; m[i, 0] += 2; }
            return m[n - 1, n - 1] + m[n - 1, 0] + m.GetLength(1);
        }

        // Mono's mscorlib: List<T> grows through Array.FastCopy, IndexOf reads RuntimeHelpers.OffsetToStringData.
        public static int MonoInternalCalls(int n)
        {
            var list = new System.Collections.Generic.List<int>();
            for (int i = 0; i < n; i++) { list.Add(i); }
            return list[n - 1] * 10 + "abcdef".IndexOf('d');
        }

        public static int Filter(int n)
        {
            try { throw new InvalidOperationException("f"); }
            catch (InvalidOperationException) when (n > 5) { return 1; }
            catch (Exception) { return 2; }
        }

        public static string[] Reflection(int n)
        {
            object animal = new Animal(), boxed = n, list = new System.Collections.Generic.List<int>();
            return new[] { animal.ToString(), boxed.GetType().FullName, typeof(Dog).ToString(), list.ToString(), typeof(Point).GetField("X").Name, typeof(Animal).GetMethod("Speak").Name };
        }

        public static int BlockCopyAndClear(int n)
        {
            int[] a = { 1, 2, 3, 4 }, b = new int[4];
            Buffer.BlockCopy(a, 4, b, 8, 8);
            Array.Clear(a, 1, n);
            return b[2] * 10 + b[3] + a[0] * 10000 + a[3] * 1000;
        }

        public static int Seven() { return 7; }
        public static int BoxedReflectionResults(int n) { return (int)Activator.CreateInstance(typeof(int)) + (int)typeof(InterpreterTests).GetMethod(nameof(Seven)).Invoke(null, null) * n; }

        public static int MulticastDelegates(int n)
        {
            int calls = 0;
            Action a = () => calls += 1, b = () => calls += 10, c = () => calls += 100;
            Action ab = a + b, cab = c + ab;
            Action rest = cab - ab;
            cab();
            rest();
            return calls * 10 + rest.GetInvocationList().Length * n;
        }

        private struct LongAndByte { public long L; public byte B; }
        public static unsafe int StructSize(int n) { return sizeof(LongAndByte) * n; }

        private static VirtualMachine CreateVirtualMachine(int maxStackDepth = 400)
        {
            return new VirtualMachine(new InterpreterHost(new[] { typeof(InterpreterTests).Assembly.Location }), maxStackDepth);
        }

        private static Slot Run(VirtualMachine vm, string name, params object[] args)
        {
            Lmr.Type type = vm.TypeUniverse.ResolveModule(typeof(InterpreterTests).Assembly.Location).GetType(typeof(InterpreterTests).FullName, true, false);
            Slot[] slots = args.Select(a => Utility.GetSlotForObject(vm.SlotFactory, a)).ToArray();
            return vm.ExecuteMethod(type.GetMethod(name), new CallArgs(null, slots));
        }

        private static object Run(string name, params object[] args)
        {
            return SlotDecoder.GetAsHostObject(Run(CreateVirtualMachine(), name, args));
        }

        [Theory]
        [InlineData(nameof(Arithmetic), 17, 4)]
        [InlineData(nameof(Loop), 10)]
        [InlineData(nameof(Fibonacci), 10)]
        [InlineData(nameof(Strings), 3)]
        [InlineData(nameof(Arrays), 5)]
        [InlineData(nameof(Structs), 5)]
        [InlineData(nameof(Virtual), 1)]
        [InlineData(nameof(Statics), 1)]
        [InlineData(nameof(Delegates), 5)]
        [InlineData(nameof(Switch), 2)]
        [InlineData(nameof(Bitwise), 7)]
        [InlineData(nameof(Constrained), 5)]
        [InlineData(nameof(Casts), 3)]
        [InlineData(nameof(Exceptions), 2)]
        [InlineData(nameof(Exceptions), 0)]
        [InlineData(nameof(NewStruct), 3)]
        [InlineData(nameof(SameObject), 7)]
        [InlineData(nameof(Matrix), 3)]
        [InlineData(nameof(MonoInternalCalls), 5)]
        [InlineData(nameof(Filter), 1)]
        [InlineData(nameof(Reflection), 3)]
        [InlineData(nameof(BlockCopyAndClear), 2)]
        [InlineData(nameof(BoxedReflectionResults), 3)]
        [InlineData(nameof(MulticastDelegates), 2)]
        [InlineData(nameof(StructSize), 2)]
        public void InterpretedMethodsGiveTheDirectResult(string name, params object[] args)
        {
            object expected = typeof(InterpreterTests).GetMethod(name).Invoke(null, args);
            Assert.Equal(expected, Run(name, args));
        }
    
        [Fact]
        public void AnUncaughtInterpretedExceptionComesBackWithItsExceptionSlot()
        {
            var e = Assert.Throws<InterpreterException>(() => Run(CreateVirtualMachine(), nameof(Throws), 1));
            Assert.Equal("System.InvalidOperationException", e.ExceptionSlot.GetTypeX().FullName);
        }

        [Fact]
        public void AnEndlessLoopStopsAtTheInstructionLimit()
        {
            VirtualMachine vm = CreateVirtualMachine();
            vm.MaxInstructionCount = 5000;
            Assert.Throws<MaxInstructionCountExceededException>(() => Run(vm, nameof(Endless), 1));
        }

        [Fact]
        public void DeepRecursionStopsAsTheStackOverflowBehaviorSays()
        {
            VirtualMachine vm = CreateVirtualMachine(maxStackDepth: 50);
            var e = Assert.Throws<InterpreterException>(() => Run(vm, nameof(Recurse), 0));
            Assert.Equal("System.StackOverflowException", e.ExceptionSlot.GetTypeX().FullName);

            vm = CreateVirtualMachine(maxStackDepth: 50);
            vm.StackOverflowBehavior = StackOverflowBehavior.FailImmediately;
            Assert.Throws<StackOverflowAbortException>(() => Run(vm, nameof(Recurse), 0));
        }
    }
}
