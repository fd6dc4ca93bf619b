/*
 * Rewrites a ClrMD type name with angle-bracket generic arguments into reflection form with an
 * arity suffix and square brackets, recursing into nested arguments. ParseTypeName and
 * ParseTypeArguments call each other and each returns the text built plus the count of input
 * characters consumed. Example: Dictionary<String, List<Int32>> becomes Dictionary`2[String,
 * List`1[Int32]].
 */
using System.Collections.Generic;

namespace Ilrun
{
    public static class ClrMDTypeNameTools
    {
        struct NameState
        {
            public string clrMdName;
        }

        public static string ConvertNameClrMDToClr(string clrMdName)
        {
            NameState state = new NameState();
            state.clrMdName = clrMdName;
            return ParseTypeName(0, ref state).Item1;
        }

        private static (string, int) ParseTypeName(int index, ref NameState state)
        {
            string typeName = ReadName(index, ref state);
            int i = typeName.Length;
            // Returns early when the character after the name is the last one or past the end;
            // reading Int32 in List<Int32> lands here because only the final '>' remains.
            if (state.clrMdName.Length <= index + i + 1)
            {
                return (typeName, typeName.Length);
            }

            if (state.clrMdName[index + i] == '<')
            {
                var arguments = ParseTypeArguments(index + i + 1, ref state);
                // Consumed count is the argument text plus the name and its '<': List<Int32> gives
                // 6 + 4 + 1 = 11.
                return (typeName + "`" + arguments.Item1.Count + "[" + string.Join(", ", arguments.Item1) + "]", arguments.Item2 + i + 1);
            }
            else
            {
                return (typeName, typeName.Length);
            }
        }
        private static string ReadName(int index, ref NameState state)
        {
            int i = 0;
            while (true)
            {
                switch (state.clrMdName[index + i])
                {
                    case ',':
                    case '<':
                    case '>':
                        return state.clrMdName.Substring(index, i);
                }
                // On the last character the name is returned including it, so a plain name such as
                // System.String comes back whole.
                if (state.clrMdName.Length <= index + i + 1)
                {
                    {
                        return state.clrMdName.Substring(index, i + 1);
                    }
                }
                i++;
            }
        }

        private static (List<string>, int) ParseTypeArguments(int index, ref NameState state)
        {
            List<string> typeNames = new List<string>(16);
            int i = 0;
            while (true)
            {
                switch (state.clrMdName[index + i])
                {
                    // Separators are skipped one character at a time; '>' ends the list and is
                    // counted in the consumed length.
                    case ' ':
                    case ',':
                        i++;
                        break;
                    case '>':
                        return (typeNames, i + 1);
                    default:
                        var parsed = ParseTypeName(index + i, ref state);
                        typeNames.Add(parsed.Item1);
                        i += parsed.Item2;
                        break;
                }
            }
        }
    }
}
