using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared.Hud.Implementation.Precognition.Commands;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using SolvaVex.DebuggerSharedPro.Commands.Menus;

namespace DebuggerShared.Hud.InterLine
{
    /// <summary>
    /// The plainest annotation of an expression's value (an <c>ExpressionViewModel</c>): "expression = value", with the
    /// value's context menu and magic wand; a click on a call left unevaluated evaluates it once.
    /// </summary>
    public partial class ExpressionValueView
    {
        private readonly ISimplifyContextMenuFactory _menuFactory;
        private readonly EvaluateSideEffectOnceContextCommand _evaluateSideEffectOnce;

        internal ExpressionValueView(ISimplifyContextMenuFactory menuFactory, EvaluateSideEffectOnceContextCommand evaluateSideEffectOnce)
        {
            _menuFactory = menuFactory;
            _evaluateSideEffectOnce = evaluateSideEffectOnce;
            InitializeComponent();
        }

        private ExpressionTextAndValue ContextData => (DataContext as ExpressionViewModel)?.GetContextData();

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ExpressionTextAndValue context = ContextData;
            ContextMenu = context == null ? null : new ContextMenu { ItemsSource = _menuFactory.GetContextMenuItems(context).Select(vm => vm.CreateControl(14, 14)).ToList() };
            Wand.ItemsSource = context == null ? null : _menuFactory.GetWandMenuItems(context).Select(vm => vm.CreateControl(14, 14)).ToList();
        }

        private void OnValueClicked(object sender, MouseButtonEventArgs e) => _evaluateSideEffectOnce.Execute(ContextData);
    }
}
