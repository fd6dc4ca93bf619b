using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Misc;
using DebuggerShared.QuickActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.Factory;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.ExtensionMethods;
using Span = Microsoft.VisualStudio.Text.Span;

namespace SolvaVex.DebuggerSharedPro.ContextActions.DeclarationActions
{
    /// <summary>
    /// Offers the declaration quick actions on the quick-actions margin while the caret stands on the name of a type,
    /// method, constructor, property or field declaration.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DeclarationMarginItemsProvider : ContextActionsProvider<DeclarationContextData>, IMarginItemsProvider
    {
        private const int Priority = 2000;
        private MarginItem _marginItem;

        public event EventHandler<MarginItemsChangedEventArgs> MarginItemsChanged = (a, b) => { };

        [ImportingConstructor]
        public DeclarationMarginItemsProvider([ImportMany] IEnumerable<IMenuItemBuilder<DeclarationContextData>> menuItemBuilders,
            CaretContextFinder contextFinder)
            : base(menuItemBuilders)
        {
            contextFinder.ContextCreated += (sender, e) =>
            {
                DeclarationContextData declaration = FindDeclaration(e.Context);
                SetMarginItem(declaration == null ? null : CreateMarginItem(declaration, Priority, e.Context.CaretLocation.Line,
                    e.Context.CurrentFileFullPath, "QuickActions"));
            };
            contextFinder.ContextDestroyed += (sender, e) => SetMarginItem(null);
        }

        public IEnumerable<MarginItem> GetMarginItems(string documentFullPath, Span lines)
        {
            if (_marginItem != null && _marginItem.DocumentFullPath.IsSameFileName(documentFullPath) && lines.Contains(_marginItem.LineNumber)
                && _marginItem.MenuItemViewModels.Any())
                yield return _marginItem;
        }

        public void NotifyBufferChanged(string documentFullPath, NormalizedLineSpanCollection lineCollection)
        {
            // the margin item goes with the caret context, which the caret context finder renews after the text changes
        }

        /// <returns>The declaration whose name the caret stands on, or null.</returns>
        internal static DeclarationContextData FindDeclaration(CaretContextData caret)
        {
            SyntaxToken name = caret.CurrentFileSyntaxTree.GetRoot().FindToken(caret.CurrentFileSyntaxTree.GetPosition(caret.CaretLocation));
            SyntaxNode declaration = name.Parent;
            bool isDeclaration = declaration is BaseTypeDeclarationSyntax || declaration is BaseMethodDeclarationSyntax
                || declaration is PropertyDeclarationSyntax || declaration is VariableDeclaratorSyntax && declaration.Parent.Parent is FieldDeclarationSyntax;
            if (!isDeclaration || !name.IsKind(SyntaxKind.IdentifierToken))
                return null;
            ISymbol symbol = caret.SemanticModel?.GetDeclaredSymbol(declaration);
            return new DeclarationContextData(SolvaVexContext.None, declaration, name.Text, caret.CurrentFileFullPath,
                symbol as INamedTypeSymbol ?? symbol?.ContainingType);
        }

        private void SetMarginItem(MarginItem marginItem)
        {
            MarginItem previous = _marginItem;
            _marginItem = marginItem;
            foreach (MarginItem item in new[] { previous, marginItem }.Where(item => item != null))
                MarginItemsChanged(this, new MarginItemsChangedEventArgs(item.DocumentFullPath,
                    new NormalizedLineSpanCollection(new[] { new Span(item.LineNumber, 1) })));
        }
    }
}
