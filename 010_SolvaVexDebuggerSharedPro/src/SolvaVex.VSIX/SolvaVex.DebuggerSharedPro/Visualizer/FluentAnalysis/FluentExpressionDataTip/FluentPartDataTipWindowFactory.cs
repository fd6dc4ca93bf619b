using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DebuggerShared.Services;
using DebuggerShared.Themes;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.PartDataTip;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionDataTip
{
    /// <summary>
    /// Opens the data tip of a LINQ operator: where the position calculators (in their order) place it, else at the
    /// point given; once it is shown, the calculators may move it off the query's code.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FluentPartDataTipWindowFactory
    {
        private const int AuraMargin = 10;
        private readonly IEnumerable<IDataTipPositionCalculator> _positionCalculators;
        private readonly IThemingManager _themingManager;

        [ImportingConstructor]
        public FluentPartDataTipWindowFactory([ImportMany] IEnumerable<IDataTipPositionCalculator> positionCalculators, IThemingManager themingManager)
        {
            _positionCalculators = positionCalculators.OrderBy(calculator => calculator.Order).ToList();
            _themingManager = themingManager;
        }

        /// <summary>Shows the operator's data tip near <paramref name="lineLeftPositionOnScreen"/> (physical pixels); false when it is not shown.</summary>
        public bool ShowWindow(FluentPart part, FrameworkElement partVisualElement, Point lineLeftPositionOnScreen,
            Func<Key, bool> handleKeyPressed, Func<bool> allowClosing, Action onClosed)
        {
            SyntaxNode node = part.InvocationNameAndParametersVisualizationTarget.SyntaxNodeOrToken.AsNode();
            Point position = lineLeftPositionOnScreen;
            foreach (IDataTipPositionCalculator calculator in _positionCalculators)
            {
                if (calculator.TryCalculateDataTipPositionForNode(node, lineLeftPositionOnScreen, out Point calculated))
                {
                    position = calculated;
                    break;
                }
            }
            var viewModel = VisualStudioServices.ComponentModel.GetService<FluentPartDataTipViewModel>();
            viewModel.Initialize(part);
            // The window stays open while the mouse is nearer than the way from the operator to the window.
            int aura = (int)((partVisualElement.PointToScreen(new Point(0, 0)) - position).Length + partVisualElement.ActualWidth) + AuraMargin;
            if (!PartDataTipService.TryShowDataTip<FluentPartDataTipWindow>(viewModel, aura, position, allowClosing, handleKeyPressed, onClosed, _themingManager))
            {
                return false;
            }
            foreach (IDataTipPositionCalculator calculator in _positionCalculators)
            {
                if (calculator.TryFixWindowPossitionIfNeeded(node, PartDataTipService.Window))
                {
                    break;
                }
            }
            return true;
        }
    }
}
