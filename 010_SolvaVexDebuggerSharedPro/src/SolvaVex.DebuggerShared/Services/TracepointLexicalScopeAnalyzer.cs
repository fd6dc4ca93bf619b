/*
 * Checks whether an expression typed into the tracepoint editor would bind at the tracepoint's
 * place in the source. When the editor opens, it caches a Roslyn semantic model and a source
 * position for the tracepoint's actual location. Closing the editor resets both, and Dispose
 * removes the two event handlers. Each check parses the text and binds it speculatively at the
 * cached position.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Tracepoints;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class TracepointLexicalScopeAnalyzer : ITracepointLexicalScopeAnalyzer, IDisposable
    {
        private readonly TracepointEditorWindowController _windowController;
        private readonly IRoslynServices _roslynServices;
        private SemanticModel _semanticModel;
        private int _position;

        [ImportingConstructor]
        public TracepointLexicalScopeAnalyzer(TracepointEditorWindowController windowController, IRoslynServices roslynServices)
        {
            try
            {
                _windowController = windowController;
                _roslynServices = roslynServices;
                SubscribeToEvents();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// The text is parsed as one whole expression and bound speculatively as an expression at
        /// position. The result is true only when a type comes back that is not an error type, and
        /// false when there is no semantic model.
        /// </summary>
        public static bool IsExpressionInScope(SemanticModel semanticModel, int position, string expression)
        {
            if (semanticModel == null)
            {
                return false;
            }
            ExpressionSyntax expressionSyntax = SyntaxFactory.ParseExpression(expression, consumeFullText: true);
            TypeInfo typeInfo = semanticModel.GetSpeculativeTypeInfo(position, expressionSyntax, SpeculativeBindingOption.BindAsExpression);
            return typeInfo.Type != null && !typeInfo.Type.IsErrorType();
        }

        /// <summary>
        /// Uses the state cached when the editor opened. After the editor closes the model is null,
        /// so every check returns false until it opens again.
        /// </summary>
        public bool IsExpressionInScope(string expressionText)
        {
            return IsExpressionInScope(_semanticModel, _position, expressionText);
        }

        #region Lifetime management

        public void Dispose()
        {
            _windowController.EditorOpening -= OnWindowOpening;
            _windowController.EditorClosed -= OnWindowClosing;
        }

        private void SubscribeToEvents()
        {
            _windowController.EditorOpening += OnWindowOpening;
            _windowController.EditorClosed += OnWindowClosing;
        }

        #region Event Handling

        /// <summary>
        /// A tracepoint without an actual location leaves the cached state as it was. Otherwise the
        /// position is computed on a fresh parse of the file and then adjusted by
        /// AugmentPositionOfClosedCurlyBrace.
        /// </summary>
        private void OnWindowOpening(object sender, BreakpointEditorOpeningEventArgs<TracepointInfo> e)
        {
            FileLocation location = e.Info.ActualLocation;
            if (location == null)
            {
                return;
            }

            _semanticModel = _roslynServices.GetSemanticModel(location.FilePath);
            SyntaxTree syntaxTree = _roslynServices.ParseCodeFromFile(location.FilePath);
            _position = syntaxTree.GetPosition(location.Location).AugmentPositionOfClosedCurlyBrace(syntaxTree);
        }

        /// <summary>
        /// Resetting here means a later editor without an actual location finds no model and checks
        /// nothing.
        /// </summary>
        private void OnWindowClosing(object sender, BreakpointEditorChangedEventArgs<TracepointInfo> e)
        {
            _semanticModel = null;
            _position = 0;
        }
        #endregion
        #endregion
    }
}
