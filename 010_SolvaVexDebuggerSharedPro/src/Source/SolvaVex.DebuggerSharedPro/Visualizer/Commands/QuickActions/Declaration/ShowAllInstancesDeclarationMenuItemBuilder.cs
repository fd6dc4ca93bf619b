/*
 * Builds the quick-action menu entry that shows all instances of the selected type. The header
 * wording changes for structs, and the type name is rendered in the theme's emphasis brush. The
 * entry sits in the Debug priority group. What it does when chosen comes from the injected
 * command.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Themes;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Declaration
{


    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ShowAllInstancesDeclarationMenuItemBuilder : OzCommandMenuItemBuilder<DeclarationContextData>
    {
        [ImportingConstructor]
        public ShowAllInstancesDeclarationMenuItemBuilder(ShowAllInstancesDeclarationCommand command) : base(command)
        {
        }

        protected override string GetIcon(DeclarationContextData context)
        {
            return "ShowAllInstances";
        }

        protected override RichText GetHeader(DeclarationContextData context)
        {
            // Struct values reach the heap only when boxed, so for structs the header speaks of
            // boxed instances.
            var prefix = context.Declaration is StructDeclarationSyntax ? "Show all boxed _instances of " : "Show all _instances of ";
            // The type name is a separate fragment, coloured with the brush that
            // Application.Current.Resources holds under the quick-action emphasis key.
            return new RichText(
                new RichTextFragment(prefix),
                new RichTextFragment(context.Name, (System.Windows.Media.Brush)Application.Current.Resources[ThemeResourcesText.QuickActionEmphasisColorBrushKey]));
        }

        protected override MenuItemPriority GetPriority(DeclarationContextData context)
        {
            return MenuItemPriority.Debug;
        }
    }
}
