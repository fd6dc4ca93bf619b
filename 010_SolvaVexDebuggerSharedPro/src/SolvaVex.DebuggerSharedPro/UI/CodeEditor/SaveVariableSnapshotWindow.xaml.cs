/*
 * Lets the user name and save a snapshot of a debugger value, shown as a modal dialog. The static
 * Show first asks DebuggerShimLoader whether the shim can be loaded. If it cannot, it turns the
 * reason into a platform label and shows an error box instead of the dialog. Otherwise it builds
 * the window, parents it to the active window and keeps it positioned next to the comparison
 * window. The constructor prefills the name, and the OK click hands the value, depth and name to
 * SavedSnapshotsManager before closing.
 */
using System;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Services;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.WatchTree.Model;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerShared.UI;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.DataValues;
using SafeDebuggerShared.Services.Telemetries;
using Xceed.Wpf.Toolkit;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI
{
    /// <summary>
    /// Interaction logic for SaveVariableSnapshotWindow.xaml
    /// </summary>
    public partial class SaveVariableSnapshotWindow : SolvaVexDialogWindow
    {
        private readonly DebugValue _value;
        private readonly SavedSnapshotsManager _savedSnapshotsManager;

        /// <summary>
        /// Entry point for the dialog: no window is created when the shim check fails.
        /// </summary>
        public static void Show(DebugValue dataValue, SavedSnapshotsManager saveSnapshotsManager, ComparisonOrchestrator comparisonOrchestrator)
        {
            DebuggerShimLoader.CantLoadShimReason cantLoadShimReason;
            var dynamicLoadSupported = DebuggerShimLoader.CanLoadShim(out cantLoadShimReason);
            if (!dynamicLoadSupported)
            {
                var platformName = GetPlatformName(cantLoadShimReason);
                var message = $"'Save Snapshot' is not supported on {platformName} debugging scenarios.";
                SolvaVexMessageBoxWindow.Show("'Save Snapshot' failed", message, System.Windows.MessageBoxButton.OK);
                return;
            }

            var window = new SaveVariableSnapshotWindow(dataValue, saveSnapshotsManager)
            {
                Owner = WindowsExtensions.GetActiveWindow()
            };

            // Runs on every size change, including the first layout, so the dialog is placed next
            // to the comparison window once its real size is known.
            window.SizeChanged += (sender, args) =>
            {
                window.PositionWindowRelativeToOtherWindow(comparisonOrchestrator.ComparisonWindowView);
            };

            window.ShowModal();
        }

        /// <summary>
        /// Any reason outside these four throws ArgumentOutOfRangeException, so Show produces an
        /// exception rather than a message for it.
        /// </summary>
        private static string GetPlatformName(DebuggerShimLoader.CantLoadShimReason reason)
        {
            switch (reason)
            {
                case DebuggerShimLoader.CantLoadShimReason.MINI_DUMP:
                    return "crash dump";
                case DebuggerShimLoader.CantLoadShimReason.WINDOWS_PHONE:
                    return "Windows Phone";
                case DebuggerShimLoader.CantLoadShimReason.WINDOWS_STORE:
                    return "Windows Store";
                case DebuggerShimLoader.CantLoadShimReason.SILVERLIGHT:
                    return "Silverlight";
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason));
            }
        }

        public SaveVariableSnapshotWindow(DebugValue value, SavedSnapshotsManager saveSnapshotsManager)
        {
            _savedSnapshotsManager = saveSnapshotsManager;
            _value = value;
            InitializeComponent();
            // Default name is the value's display name plus the local time, e.g. "items at
            // 14:05:09", with the format depending on culture.
            TxtSnapshotName.Text = $"{value.DisplayName} at {DateTime.Now.ToLongTimeString()}";
            TxtSnapshotName.Focus();
            // Putting the caret at the end lets the user append to the suggested name instead of
            // retyping it.
            TxtSnapshotName.CaretIndex = TxtSnapshotName.Text.Length;
        }

        void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CompositeTelemetryService.Instance.TrackAction(TelemetryAction.SnapshotSaved);

            // Disabled before saving so a second click cannot start another save while this one
            // runs.
            OkButton.IsEnabled = false;
            // Value.Value unwraps the up-down's nullable value, so an empty depth field throws
            // InvalidOperationException here.
            _savedSnapshotsManager.SaveSnapshot(_value, SaveDepthUpDown.Value.Value, TxtSnapshotName.Text);
            Close();
        }

        void OnSavingSnapshot(IDataValue savedValue)
        {
            // Only DebugValue instances get their custom expressions captured.
            if (savedValue is DebugValue)
            {
                SaveCustomExpressions(savedValue);
            }
        }

        /// <summary>
        /// Returns without changes when the declared type cannot be resolved.
        /// </summary>
        static void SaveCustomExpressions(IDataValue dataValue)
        {
            var declaredType = dataValue.GetDeclaredType();
            if (declaredType == null) return;

            var customExpressions = CustomExpressionFinder.GetCustomExpressions(declaredType);

            foreach (var expressionPath in customExpressions)
            {
                // The indexer overwrites any existing entry with the same internal name, so the
                // last evaluation wins.
                dataValue.SavedCustomExpressions[expressionPath.InternalName] = expressionPath.EvaluateFor(dataValue, false);
            }
        }
    }
}
