using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues
{
    /// <summary>
    /// Shortens the expressions the debugger builds for the items of a collection shown through its debugger type proxy,
    /// <c>(new System.Collections.Generic.Mscorlib_CollectionDebugView&lt;int&gt;(list)).Items[0]</c>, to what the user
    /// writes: <c>list[0]</c>.
    /// </summary>
    public static class DebugCollectionProxyNameConverter
    {
        // "(new <proxy type>(" and the balanced collection expression, then ")).Items".
        private static readonly Regex ProxyItems = new Regex(
            @"\(new [\w.`]+(?:<[^()]*>)?\((?<collection>(?>[^()]+|\((?<depth>)|\)(?<-depth>))*(?(depth)(?!)))\)\)\.Items",
            RegexOptions.Compiled);

        public static string ShortenStringByRemovingDebuggerTypeProxy(this string expression)
        {
            if (expression == null)
            {
                return null;
            }
            string shortened = expression;
            string previous;
            do
            {
                previous = shortened;
                shortened = ProxyItems.Replace(shortened, match => match.Groups["collection"].Value);
            }
            while (shortened != previous);
            return shortened;
        }

        /// <summary>The value and the values above it, from the root down: each one's name, expression and type.</summary>
        public static List<(string DisplayName, string InternalName, string Type)> GetHirarchyOfNameAndTypeInValue(this DebugValue value)
        {
            var hierarchy = new List<(string DisplayName, string InternalName, string Type)>();
            for (var current = value; current != null; current = current.Parent)
            {
                hierarchy.Insert(0, (current.DisplayName, current.InternalName, current.ConcreteTypeReference));
            }
            return hierarchy;
        }

        /// <summary>
        /// An expression that the debugged program itself can evaluate for the last value of the hierarchy: an item the
        /// debugger reached through a collection's type proxy (an internal class of the collection's library) is taken
        /// from the collection by its index instead, and cast to the item's type.
        /// </summary>
        public static string GetProxtWithCastedCollection(this List<(string DisplayName, string InternalName, string Type)> hierarchy)
        {
            if (hierarchy.Count == 0)
            {
                return string.Empty;
            }
            var expression = hierarchy[0].InternalName;
            for (var i = 1; i < hierarchy.Count; i++)
            {
                var parent = hierarchy[i - 1];
                var step = hierarchy[i];
                var index = step.DisplayName.Trim('[', ']');
                if (step.InternalName != null && step.InternalName != step.InternalName.ShortenStringByRemovingDebuggerTypeProxy() &&
                    DebuggerNameAndValueStringParser.IsCollectionIndex(step.DisplayName) && index.All(char.IsDigit))
                {
                    expression = $"(({step.Type})System.Linq.Enumerable.ElementAt(System.Linq.Enumerable.Cast<object>((System.Collections.IEnumerable)({expression})), {index}))";
                }
                else if (step.InternalName != null && parent.InternalName != null && step.InternalName.StartsWith(parent.InternalName))
                {
                    expression += step.InternalName.Substring(parent.InternalName.Length);
                }
                else
                {
                    expression = step.InternalName;
                }
            }
            return expression;
        }
    }
}
