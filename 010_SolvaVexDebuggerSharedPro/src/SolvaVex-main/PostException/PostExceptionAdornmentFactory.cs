/*
 * Builds the inter-line annotation shown after an exception: the view is a new PostExceptionView,
 * and the view model comes from ViewModelLocator and is filled from the target's syntax node
 * before the base factory gets it.
 */
using JetBrains.Annotations;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Adornments;
using DebuggerShared.Hud.Identifier;
using DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Services;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Hud.InterLine;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.PostException
{
    [Export]
    class PostExceptionAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        protected override FrameworkElement CreateView() => new PostExceptionView();

        public override ObservableObject CreateViewModel(global::DebuggerShared.Hud.VisualizationTarget target)
        {

            var vm = ViewModelLocator.ResolveViewModel<PostExceptionViewModel>();
            // AsNode gives null when the target wraps a token instead of a node.
            vm.UpdateViewModel(target.SyntaxNodeOrToken.AsNode());
            return vm;
        }
    }
}
