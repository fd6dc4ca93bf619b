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
    }
}
