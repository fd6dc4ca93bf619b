using System;
using System.Linq;
using System.Reflection.Adds;
using Ilrun;
using Xunit;
using Assert = Xunit.Assert;
using Lmr = Microsoft.VisualStudio.Debugger.Metadata;

namespace SolvaVex.Tests.Ilrun
{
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

        private static object Run(string name, params object[] args)
        {
            string path = typeof(InterpreterTests).Assembly.Location;
            var host = new InterpreterHost(new[] { path });
            var vm = new VirtualMachine(host);
            Lmr.Type type = host.TypeUniverse.ResolveModule(path).GetType(typeof(InterpreterTests).FullName, true, false);
            Lmr.MethodBase method = type.GetMethod(name);
            Slot[] slots = args.Select(a => Utility.GetSlotForObject(vm.SlotFactory, a)).ToArray();
            Slot result = vm.ExecuteMethod(method, new CallArgs(null, slots));
            return SlotDecoder.GetAsHostObject(result);
        }

        [Theory]
        [InlineData(nameof(Arithmetic), 17, 4)]
        [InlineData(nameof(Loop), 10)]
        [InlineData(nameof(Fibonacci), 10)]
        [InlineData(nameof(Strings), 3)]
        [InlineData(nameof(Arrays), 5)]
        [InlineData(nameof(Structs), 5)]
        [InlineData(nameof(Virtual), 1)]
        [InlineData(nameof(Exceptions), 2)]
        [InlineData(nameof(Exceptions), 0)]
        public void InterpretedMethodsGiveTheDirectResult(string name, params object[] args)
        {
            object expected = typeof(InterpreterTests).GetMethod(name).Invoke(null, args);
            Assert.Equal(expected, Run(name, args));
        }
    }
}
