/*
 * Fills Visual Studio completion items from Roslyn symbols and ranks them.
 * UpdateCompletionWithSymbolData sets the display and insertion text, then stores a kind-based
 * priority and the symbol itself in the item's property bag under two private keys. GetSymbol,
 * GetSymbolName, GetIsExplicitImplementation and CompareTo read those entries back, so an item has
 * to go through UpdateCompletionWithSymbolData before they are used on it.
 */
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using static DebuggerShared.Extension_Methods.DotNet_Extensions.MatchExtensions;
using Microsoft.VisualStudio.Shell;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Windows;
using DebuggerShared.Extension_Methods.DotNet;
using DebuggerShared.Extension_Methods.WPF;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Shared.Extensions;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    public static class CompletionUtils
    {
        private const string ItemPriorityKeyName = "##ItemPriority##";
        private const string SymbolKeyName = "##ItemSymbol##";

        /// <summary>
        /// Higher numbers rank higher, from locals at 10 down to namespaces at 3;
        /// DecideOnItemPriority gives any kind not listed here 0.
        /// </summary>
        private static readonly Dictionary<SymbolKind, int> SymbolPriorities = new Dictionary<SymbolKind, int>
        {
            { SymbolKind.Local, 10},
            { SymbolKind.Parameter, 9},
            { SymbolKind.Field, 8},
            { SymbolKind.Property, 7},
            { SymbolKind.Method, 6},
            { SymbolKind.Event, 5},
            { SymbolKind.NamedType, 4},
            { SymbolKind.Namespace, 3}        
        };

        public static void UpdateCompletionWithSymbolData(Completion item, ISymbol symbol)
        {
            item.DisplayText = ConvertSymbolToDisplayText(symbol);
            item.InsertionText = ConvertSymbolToCode(symbol);
            // PropertyCollection.AddProperty rejects a key that is already present, so calling
            // this method twice on one item fails at this line.
            item.Properties.AddProperty(ItemPriorityKeyName, DecideOnItemPriority(symbol));
            item.Properties.AddProperty(SymbolKeyName, symbol);
        }

        public static bool GetIsExplicitImplementation(Completion completion) => GetSymbol(completion).IsExplicitImplementation();

        /// <summary>
        /// Explicit implementations carry the interface prefix in their name, so only the text
        /// after the last dot is kept: "System.IDisposable.Dispose" gives "Dispose". Names without
        /// a dot come back whole, because LastIndexOf returns -1 and -1 + 1 = 0.
        /// </summary>
        public static string  GetSymbolName(Completion completion)
            => GetSymbol(completion).Match()
                .For<string>()
                .Case<ISymbol>(Symbol.Is<IMethodSymbol>(ms => ms.IsExplicitImplementation()).Or<IPropertySymbol>(ps => ps.IsExplicitImplementation()))
                .Then(s => s.Name.Substring(s.Name.LastIndexOf('.') +1))
                .Default(s => s.Name)
                .ValueOrDefault();

        private static ISymbol GetSymbol(Completion completion) => (ISymbol) completion.Properties[SymbolKeyName];

        /// <summary>
        /// Generic types and methods (arity above 0) show an empty type-argument list, so "List"
        /// becomes "List&lt;&gt;"; other symbols show their plain name.
        /// </summary>
        public static string ConvertSymbolToDisplayText(this ISymbol symbol)
        {
            return symbol.Match()
                .For<string>()
                .Case<ISymbol>(Symbol.Is<ITypeSymbol>(ts => ts.GetArity() > 0).Or<IMethodSymbol>(ms => ms.GetArity() > 0))
                .Then(symbol.Name + "<>")
                .ValueOrDefault(() => symbol.Name);
        }

        /// <summary>
        /// No cases are registered on the match, so the fallback supplies the symbol's name as the
        /// inserted text.
        /// </summary>
        public static string ConvertSymbolToCode(this ISymbol symbol)
        {
            return symbol.Match()
                .For<string>()
                .ValueOrDefault(() => symbol.Name);
        }

     
        private static int DecideOnItemPriority(ISymbol symbol)
        {
            return SymbolPriorities.GetIfAny(symbol.Kind).ValueOrDefault(0);
        }
        /// <summary>
        /// Returns the difference of the two priorities, which is positive when me ranks higher: a
        /// local (10) against a type (4) gives 6. A missing priority on other counts as 0, but me
        /// must carry one for the cast to succeed.
        /// </summary>
        public static int CompareTo(this Completion me, Completion other)
        {
            other.Properties.TryGetProperty(ItemPriorityKeyName, out int otherPriority);
            return (int) me.Properties.GetProperty(ItemPriorityKeyName) - otherPriority;
        }
    }
}
