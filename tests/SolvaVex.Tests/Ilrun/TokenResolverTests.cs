using System.Collections.Generic;
using System.Linq;
using System.Reflection.Adds;
using System.Reflection.Emit;
using Ilrun;
using Xunit;
using Assert = Xunit.Assert;
using Lmr = Microsoft.VisualStudio.Debugger.Metadata;

namespace SolvaVex.Tests.Ilrun
{
    public class TokenResolverTests
    {
        internal class Sample<T>
        {
            public T Value;
            public static int Counter;

            public List<T> Tokens(T item)
            {
                var list = new List<T> { item, Value };
                Counter += list.Count;
                System.Type t = typeof(Dictionary<string, T>);
                return list.Concat(Enumerable.Repeat(item, t.Name.Length)).ToList();
            }
        }

        /// <summary>
        /// Every token in the IL of a real generic method resolves, through the interpreter's TokenResolver over the
        /// metadata reader and its caching factory, to the member the CLR resolves it to, in the method's instantiation.
        /// </summary>
        [Fact]
        public void ResolvesEveryTokenOfAGenericMethodInItsInstantiation()
        {
            var hostMethod = typeof(Sample<int>).GetMethod(nameof(Sample<int>.Tokens));
            using (var universe = new DefaultUniverse(new[] { typeof(Sample<>).Assembly.Location }, new CachedReflectionFactory()))
            {
                Lmr.Assembly assembly = universe.LoadAssemblyFromFile(typeof(Sample<>).Assembly.Location);
                Lmr.Type sample = assembly.GetType(typeof(Sample<>).FullName).MakeGenericType(universe.GetBuiltInType(CorElementType.I4));
                Lmr.MethodBase method = sample.GetMethod(nameof(Sample<int>.Tokens));
                var resolver = new TokenResolver(method, null);

                byte[] il = method.GetMethodBody().GetILAsByteArray();
                Assert.Equal(hostMethod.GetMethodBody().GetILAsByteArray(), il);

                var resolved = new List<string>();
                foreach (var (opCode, token) in TokenOperands(il))
                {
                    System.Reflection.MemberInfo expected = hostMethod.Module.ResolveMember(token, typeof(Sample<int>).GetGenericArguments(), null);
                    Lmr.MemberInfo actual;
                    switch (Stuff.GenTables.opCodeTypeInfo[opCode].OperandType)
                    {
                        case OperandType.InlineMethod: actual = resolver.ResolveMethod(token); break;
                        case OperandType.InlineField: actual = resolver.ResolveField(token); break;
                        case OperandType.InlineType: actual = resolver.ResolveType(token); break;
                        default: actual = resolver.ResolveMemberRef(token); break;
                    }
                    Assert.Equal(Describe(expected), Describe(actual));
                    resolved.Add(Describe(actual));
                }

                Assert.Contains("System.Collections.Generic.List`1[System.Int32].Add(System.Int32)", resolved);
                Assert.Contains(typeof(Sample<int>) + ".Value", resolved);
                Assert.Contains("System.Linq.Enumerable.Repeat(System.Int32, System.Int32)", resolved);
                Assert.Contains("System.Collections.Generic.Dictionary`2[System.String,System.Int32]", resolved);
            }
        }

        private static IEnumerable<(int opCode, int token)> TokenOperands(byte[] il)
        {
            for (int ip = 0; ip < il.Length;)
            {
                int code = il[ip] == 0xFE ? 0x100 + il[ip + 1] : il[ip];
                var info = Stuff.GenTables.opCodeTypeInfo[code];
                ip += info.Size;
                switch (info.OperandType)
                {
                    case OperandType.InlineMethod:
                    case OperandType.InlineField:
                    case OperandType.InlineType:
                    case OperandType.InlineTok:
                        yield return (code, System.BitConverter.ToInt32(il, ip));
                        ip += 4;
                        break;
                    case OperandType.InlineNone: break;
                    case OperandType.ShortInlineBrTarget:
                    case OperandType.ShortInlineI:
                    case OperandType.ShortInlineVar: ip += 1; break;
                    case OperandType.InlineVar: ip += 2; break;
                    case OperandType.InlineI8:
                    case OperandType.InlineR: ip += 8; break;
                    case OperandType.InlineSwitch: ip += 4 + 4 * System.BitConverter.ToInt32(il, ip); break;
                    default: ip += 4; break;
                }
            }
        }

        private static string Describe(System.Reflection.MemberInfo member)
        {
            if (member is System.Type type) return type.ToString();
            var method = member as System.Reflection.MethodBase;
            string parameters = method == null ? null : "(" + string.Join(", ", method.GetParameters().Select(p => p.ParameterType.ToString())) + ")";
            return member.DeclaringType + "." + member.Name + parameters;
        }

        private static string Describe(Lmr.MemberInfo member)
        {
            if (member is Lmr.Type type) return type.ToString();
            var method = member as Lmr.MethodBase;
            string parameters = method == null ? null : "(" + string.Join(", ", method.GetParameters().Select(p => p.ParameterType.ToString())) + ")";
            return member.DeclaringType + "." + member.Name + parameters;
        }
    }
}
