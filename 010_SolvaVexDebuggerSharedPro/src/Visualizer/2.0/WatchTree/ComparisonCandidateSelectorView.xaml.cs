/*
 * Code-behind for the modeless comparison picker window. The user can drag it with the left mouse
 * button, and it repositions itself beside the data tip window on every size change. It hands its
 * Close method to the view model so that commands can close it. Escape closes the window, Tab
 * keeps its default handling, and Return from the expression editor's intellisense events is
 * swallowed. Mouse presses and window moves return focus to the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.DataTip_replacement;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerShared.UI;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.DebuggerSharedPro.Commands.Compare;

namespace SolvaVex.DebuggerSharedPro.Commands.Compare
{
    /// <summary>
    /// Interaction logic for ComparisonCandidateSelectorView.xaml
    /// </summary>
    public partial class ComparisonCandidateSelectorView : SolvaVexModelessWindow
    {
        #region DependencyProperties

        /// <summary>
        /// Both properties default to 0. The TopWrap and LeftWrap accessors below read and write
        /// through the window's Top and Left properties.
        /// </summary>
        public static readonly DependencyProperty TopWrapProperty =
            DependencyProperty.Register(nameof(TopWrap), typeof(double), typeof(ComparisonCandidateSelectorView),
                new FrameworkPropertyMetadata(0d));

        public static readonly DependencyProperty LeftWrapProperty =
            DependencyProperty.Register(nameof(LeftWrap), typeof(double), typeof(ComparisonCandidateSelectorView),
                new FrameworkPropertyMetadata(0d));

        #endregion DependencyProperties

        public ComparisonCandidateSelectorView()
        {
            InitializeComponent();
            MouseDown += (sender, args) =>
            {
                // Checking ChangedButton and LeftButton together means DragMove runs only while
                // the left button is actually held down.
                if (args.ChangedButton == MouseButton.Left && args.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
            DataContextChanged += OnDataContextChanged;
            SizeChanged += (sender, args) =>
            {
                // The data tip provider is looked up again on each resize. The window is placed
                // relative to the provider's window, then focused and made topmost.
                var dataTipProviderFactory = VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>();
                var dataTipProvider = dataTipProviderFactory.GetDataTipProvider();
                this.PositionWindowRelativeToOtherWindow(dataTipProvider.Window);
                Focus();
                Topmost = true;
            };
        }

        /// <summary>
        /// Hard cast: the DataContext must be a ComparisonCandidateSelectorViewModel. This
        /// assignment wires CloseAction to Close, which ClearDataAndClose relies on.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((ComparisonCandidateSelectorViewModel)DataContext).CloseAction = Close;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // This runs after the base handler, so marking Tab unhandled lets focus traversal
            // continue even if the base class had consumed it.
            if (e.Key == Key.Tab)
            {
                e.Handled = false;
            }

            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        public double TopWrap
        {
            get { return (double)GetValue(TopProperty); }
            set { SetValue(TopProperty, value); }
        }

        public double LeftWrap
        {
            get { return (double)GetValue(LeftProperty); }
            set
            {
                Left = value;
                SetValue(LeftProperty, value);
            }
        }

        private void TxtVariableToView_KeyDown(IntellisenseSessionEventData eventData)
        {
            // Marking Return handled keeps Enter in the expression box from reaching other
            // handlers.
            if (eventData.Key == Key.Return)
            {
                eventData.Handled = true;
            }
        }

        /// <summary>
        /// Mouse presses and window moves both bring keyboard focus back to the window.
        /// </summary>
        private void ComparisionControl_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Focus();
        }

        private void ComparisionControl_OnLocationChanged(object sender, EventArgs e)
        {
            Focus();
        }

    }

}
