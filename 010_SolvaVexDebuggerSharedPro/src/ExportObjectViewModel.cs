/*
 * Drives a window that exports one debugger value as C#, JSON or XML text. Each refresh first
 * serializes the value to a JSON file at the requested depth. It then exports the selected format
 * while a progress window shows, and starts the other formats in the background; each export is
 * tracked by an ExportProgressReport keyed by format. Changing the depth or a visibility setting
 * runs the refresh again, and if serialization fails or the user cancels, the previous file,
 * depth, report and settings come back. Closing cancels unfinished exports and deletes the
 * temporary files once their tasks end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DebuggerShared;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Themes;
using Microsoft.Win32;
using SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
    public class ExportObjectViewModel : ObservableObject
    {
        /// <summary>
        /// Quiet period before a NewDepth change starts re-serialization, so several quick changes
        /// produce a single refresh.
        /// </summary>
        private static readonly TimeSpan DepthUpdateDelay = TimeSpan.FromMilliseconds(250);
        private readonly IDataValue _value;
        private readonly IThemingManager _themingManager;
        /// <summary>
        /// The _old* flags hold the visibility settings of the last successful export;
        /// HandleFailure writes them back when a refresh fails or is cancelled.
        /// </summary>
        private bool _oldShouldShowPrivates;
        private bool _oldShouldShowFullyQualified;
        private FormatViewModel _format;
        /// <summary>
        /// _depth is the depth of the file currently shown and changes only in UpdateWindowState,
        /// while _newDepth is the requested depth passed to the serializer.
        /// </summary>
        private int _depth;
        /// <summary>
        /// Path of the serialized JSON file that every format exports from; it stays null until the
        /// first serialization, and HandleFailure closes the window when it is still null.
        /// </summary>
        private String _jsonFile;
        private JsonSerializationEngine _jsonSerializationEngine;
        private bool _isFetching;
        private int _newDepth;
        private readonly ObjectExporter _objectExporter;
        private readonly Action _closeAction;
        private readonly SemanticPosition _semanticPosition;
        private bool _oldShouldShowInternals;
        private bool _oldShouldShowProtected;

        /// <summary>
        /// One report per format, replaced each time that format is exported again; it holds the
        /// export task and its cancellation source.
        /// </summary>
        private readonly Dictionary<ExportFormats, ExportProgressReport> _formatToExportProgressReports = new Dictionary<ExportFormats, ExportProgressReport>();
        /// <summary>
        /// Progress window captions, looked up by the currently selected format.
        /// </summary>
        private readonly Dictionary<ExportFormats, string> _formatToProgressMessages = new Dictionary<ExportFormats, string>
        {
            {ExportFormats.Xml, "Fetching XML"},
            {ExportFormats.CSharp, "Fetching C# Code"},
            {ExportFormats.Json, "Fetching JSON"}
        };

        public ExportObjectViewModel(IDataValue value, IThemingManager themingManager, Action closeAction, SemanticPosition semanticPosition)
        {
            _closeAction = closeAction;
            _semanticPosition = semanticPosition;
            _oldShouldShowFullyQualified = ElviRioSettings.Default.ShowingFullyQualified;
            _oldShouldShowPrivates = ElviRioSettings.Default.ShowingPrivates;
            _oldShouldShowInternals = ElviRioSettings.Default.ShowingInternals;
            _oldShouldShowProtected = ElviRioSettings.Default.ShowingProtected;

            _objectExporter = new ObjectExporter(semanticPosition);
            _depth = 3;
            _value = value;
            _newDepth = _depth;
            _themingManager = themingManager;
            Formats = new ObservableCollection<FormatViewModel>(new[]
            {
                new FormatViewModel(ExportFormats.CSharp, themingManager, _objectExporter),
                new FormatViewModel(ExportFormats.Json, themingManager, _objectExporter),
                new FormatViewModel(ExportFormats.Xml, themingManager, _objectExporter)
            });
            RaisePropertyChanged("Formats");
            // These handlers are detached again in Closing.
            Formats.ForEach(f => _themingManager.ThemeChanged += f.OnThemeChanged);

            // Restores the format chosen last time, which settings store by display name;
            // otherwise the first entry, C#, is used.
            _format = Formats.FirstOrDefault(f => f.DisplayName == ElviRioSettings.Default.ExportFormat) ??
                      Formats.First();

            SaveCommand = new RelayCommand(Save);
            // Depth++ reads _depth, which only moves after an export succeeds, so with Depth at 3
            // two quick clicks both request 4 rather than 5.
            IncreaseDepthCommand = new RelayCommand(o => Depth++);
            DecreaseDepthCommand = new RelayCommand(o => Depth--, o => Depth > 1);
            ClosingCommand = new RelayCommand(Closing);
            // Starts the first serialization; if it fails the window closes, since there is no
            // earlier file to fall back to.
            UpdateValueAndFile();

            // Depth requests arrive as NewDepth notifications; after 250 ms without another one, a
            // refresh runs on the dispatcher thread unless the request already matches the shown
            // depth, as it does after UpdateWindowState resets NewDepth.
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => PropertyChanged += h,
                    h => PropertyChanged -= h)
                .Where(pattern => pattern.EventArgs.PropertyName == nameof(NewDepth))
                .Throttle(DepthUpdateDelay)
                .ObserveOnDispatcher().Subscribe(p =>
                {
                    if (_newDepth != _depth)
                    {
                        UpdateValueAndFile();
                    }
                });
        }

        /// <summary>
        /// Requested depth; setting it only raises the notification that the throttled subscription
        /// reacts to.
        /// </summary>
        public int NewDepth
        {
            get => _newDepth;
            set
            {
                if (_newDepth == value)
                {
                    return;
                }

                _newDepth = value;
                RaisePropertyChanged(nameof(NewDepth));
            }
        }

        public bool IsEnabled => !IsFetching;

        /// <summary>
        /// Runs when the window closes: it unhooks the theme handlers, cancels unfinished exports,
        /// then queues deletion of the temporary files behind them.
        /// </summary>
        private void Closing(object o)
        {
            Formats.ForEach(f => _themingManager.ThemeChanged -= f.OnThemeChanged);
            CancelFormerExports();
            DeleteTempFiles();
        }

        private void DeleteTempFiles()
        {
            // Deletion waits for the XML export task, then for the C# one, so no file is removed
            // while its export may still be running; the JSON file goes last because every export
            // is given its path.
            ExportTaskOf(ExportFormats.Xml).ContinueWith(t1 =>
            {
                ObjectExporter.TryDeleteFile(_objectExporter.TempXmlFilePath);
                ExportTaskOf(ExportFormats.CSharp).ContinueWith(t2 =>
                {
                    ObjectExporter.TryDeleteFile(_objectExporter.TempTxtFilePath);
                    ObjectExporter.TryDeleteFile(_jsonFile);
                });
            });
        }

        /// <summary>
        /// Returns the format's running or finished export task, or an already completed task when
        /// none was started, so callers can always chain on it.
        /// </summary>
        private Task ExportTaskOf(ExportFormats format)
        {
            return _formatToExportProgressReports.TryGetValue(format, out var report) && report?.ExportTask != null
                ? report.ExportTask
                : Task.FromResult(true);
        }

        /// <summary>
        /// Starts exporting one format from the current JSON file on the thread pool; the new
        /// report replaces the earlier one for that format, and its token goes both to Task.Run
        /// and, through the report, to the exporter.
        /// </summary>
        private void ExportAfterSerializing(ExportFormats format)
        {
            var report = new ExportProgressReport();
            _formatToExportProgressReports[format] = report;
            report.ExportTask = Task.Run(() =>
            {
                _objectExporter.Export(format, _jsonFile, _value, report);
            }, report.CancellationToken.Token);
        }

        /// <summary>
        /// Returns at once when the format's export already succeeded; otherwise shows a progress
        /// window whose cancel button cancels the report's token, and waits for the task. A faulted
        /// or cancelled task rethrows here, so the callers decide how to recover.
        /// </summary>
        private async Task ShowProgressWindowIfNecessary(ExportFormats format)
        {
            var report = _formatToExportProgressReports[format];
            if (report.IsCompletedSuccessfully())
            {
                return;
            }
            IsFetching = true;
            // The caption follows the selected format; both callers select the awaited format
            // before calling.
            _formatToProgressMessages.TryGetValue(Format.Format, out var progressMessage);

            report.ProgressView = new ExportProgressView()
            {
                DataContext = new ExportProgressViewModel(progressMessage, report.CancellationToken)
            };
            report.ProgressView.Show();
            try
            {
                await report.ExportTask;
            }
            finally
            {
                // Closed in finally so the window goes away even when the export throws or is
                // cancelled.
                report.ProgressView.Close();
            }
        }

        /// <summary>
        /// A new engine is made for each refresh, and the work is queued at background priority
        /// after IsFetching is set. The current file path is captured now so PerformExport can
        /// delete it on success or go back to it on failure.
        /// </summary>
        private void UpdateValueAndFile()
        {
            _jsonSerializationEngine = new JsonSerializationEngine(_semanticPosition);
            var oldFile = _jsonFile;
            IsFetching = true;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(async () => await PerformExport(oldFile)));
        }

        /// <summary>
        /// Exports the selected format first and, if that throws, tries each other format in list
        /// order, keeping the first that succeeds as _format. Exceptions are swallowed here;
        /// PerformExport checks the selected format's token afterwards.
        /// </summary>
        private async Task<List<ExportFormats>> TryExportLastActiveOrOther()
        {
            var usedFormats = new List<ExportFormats> {Format.Format};

            var formatsByPriority = Format.Format.Yield().Concat(
                Formats.Select(format => format.Format).Except(Format.Format.Yield()));


            // Earlier exports may still be reading the previous JSON file; they are cancelled
            // before new reports replace theirs.
            CancelFormerExports();

            // Every format view is pointed at the new JSON file before any export starts.
            Formats.ForEach(f => f.ValuePath = _jsonFile);
            
            foreach (var format in formatsByPriority)
            {
                try
                {
                    _format = Formats.First(f => f.Format == format);
                    await ReExportLastActiveFormat();
                    break;
                }
                catch
                {
                    // ignored
                }
            }
            return usedFormats;
        }

        /// <summary>
        /// Serializes the value at the requested depth into a new JSON file, then exports it. On
        /// success the window adopts the new file and depth, the remaining formats export in the
        /// background and the old file is deleted; on failure or cancellation HandleFailure rolls
        /// back.
        /// </summary>
        private async Task PerformExport(string oldFile)
        {
            // Kept so HandleFailure can put back the report that belongs to the previous file.
            _formatToExportProgressReports.TryGetValue(Format.Format, out var oldReport);
            var proxtWithCastedCollection = DebugCollectionProxyNameConverter.GetProxtWithCastedCollection(DebugCollectionProxyNameConverter.GetHirarchyOfNameAndTypeInValue(_value as global::DebuggerShared.DebugValue));
            // The out parameter replaces _jsonFile whatever the outcome, so the new path is passed
            // on for deletion when serialization fails.
            if (!_jsonSerializationEngine.Serialize(proxtWithCastedCollection, _newDepth, out _jsonFile, true))
            {
                HandleFailure(oldFile, oldReport, _jsonFile);
                return;
            }
            var usedFormats = await TryExportLastActiveOrOther();
            // Cancelling the progress window sets this token, and that counts as a failure even
            // though TryExportLastActiveOrOther swallowed the exception.
            if (!_formatToExportProgressReports[Format.Format].CancellationToken.IsCancellationRequested)
            {
                UpdateWindowState(_jsonFile, _newDepth, _format.Format);
                ExportOtherFormatsInBackground(Formats.Select(format => format.Format).Except(usedFormats));

                ObjectExporter.TryDeleteFile(oldFile);

            }
            else
            {
                HandleFailure(oldFile, oldReport, _jsonFile);
            }
        }

        /// <summary>
        /// During the first serialization there is no previous file to return to, so the window
        /// closes. Otherwise the last good visibility settings, JSON file, depth and report are
        /// restored and the new JSON file is deleted.
        /// </summary>
        private void HandleFailure(string oldFile, ExportProgressReport oldReport, string newJsonFile)
        {
            if (oldFile == null)
            {
                _closeAction();
                return;
            }
            var settings = ElviRioSettings.Default;
            settings.ShowingPrivates = _oldShouldShowPrivates;
            settings.ShowingInternals = _oldShouldShowInternals;
            settings.ShowingProtected = _oldShouldShowProtected;
            settings.ShowingFullyQualified = _oldShouldShowFullyQualified;
            settings.Save();
            ObjectExporter.TryDeleteFile(newJsonFile);
            UpdateWindowState(oldFile, _depth, _format.Format);
            _formatToExportProgressReports[Format.Format] = oldReport;
        }

        private async Task ReExportLastActiveFormat()
        {
            ExportAfterSerializing(Format.Format);
            await ShowProgressWindowIfNecessary(Format.Format);
        }

        private void ExportOtherFormatsInBackground(IEnumerable<ExportFormats> formats)
        {
            foreach (var format in formats)
            {
                ExportAfterSerializing(format);
            }
        }

        /// <summary>
        /// Only reports whose task is still running and not yet cancelled get a Cancel call.
        /// </summary>
        private void CancelFormerExports()
        {
            foreach (var report in _formatToExportProgressReports.Values.WhereNotNull())
            {
                if (!(report.CancellationToken.IsCancellationRequested || report.ExportTask.IsCompleted))
                {
                    report.CancellationToken.Cancel();
                }
            }
        }

        /// <summary>
        /// Commits a state as shown: it clears IsFetching and syncs NewDepth to depth, so the
        /// throttled handler sees nothing pending. With a file and a format, it also records the
        /// current settings as the new rollback point and raises change notifications for the bound
        /// properties.
        /// </summary>
        private void UpdateWindowState(string jsonPath, int depth, ExportFormats? format)
        {
            IsFetching = false;
            _jsonFile = jsonPath;
            NewDepth = depth;
            if (_jsonFile == null || !format.HasValue)
            {
                return;
            }
            var settings = ElviRioSettings.Default;
            _oldShouldShowPrivates = settings.ShowingPrivates;
            _oldShouldShowFullyQualified = settings.ShowingFullyQualified;
            _oldShouldShowInternals = settings.ShowingInternals;
            _oldShouldShowProtected = settings.ShowingProtected;
            RaisePropertyChanged(nameof(IsCut));

            _format = Formats.FirstOrDefault(f => f.Format == format);
            RaisePropertyChanged(nameof(Format));
            RaisePropertyChanged(nameof(ShowingFullyQualified));
            RaisePropertyChanged(nameof(ShowingPrivates));
            RaisePropertyChanged(nameof(ShowingInternals));
            RaisePropertyChanged(nameof(ShowingProtected));
            // Depth notifies only on a real change; updating _depth here is what the throttled
            // handler and DecreaseDepthCommand later compare against.
            if (depth != _depth)
            {
                _depth = depth;

                RaisePropertyChanged(nameof(Depth));
            }
        }

        /// <summary>
        /// Copies the selected format's temporary export file into the file the user picks; the
        /// filter list depends on the format, and cancelling the dialog writes nothing.
        /// </summary>
        private void Save(object o)
        {
            RaisePropertyChanged(nameof(Formats));
            var saveFileDialog = new SaveFileDialog();
            switch (_format.Format)
            {
                case ExportFormats.CSharp:
                    saveFileDialog.Filter = "Text file (*.txt)|*.txt|All files (*.*)|*.*";
                    break;
                case ExportFormats.Json:
                    saveFileDialog.Filter = "Json (*.json)|*.json|Text file (*.txt)|*.txt|All files (*.*)|*.*";
                    break;
                case ExportFormats.Xml:
                    saveFileDialog.Filter = "xml (*.xml)|*.xml|Text file (*.txt)|*.txt|All files (*.*)|*.*";
                    break;
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                using (var stream = saveFileDialog.OpenFile())
                using (var s = new FileStream(Format.TempFile, FileMode.Open))
                {
                    s.Seek(0, SeekOrigin.Begin);
                    s.CopyTo(stream);
                }
            }
        }

        /// <summary>
        /// A null from the binding is ignored; any other value starts ChangeCurrentFormat without
        /// waiting for it.
        /// </summary>
        public FormatViewModel Format
        {
            get => _format;
            set
            {
                if (value != null)
                {
                    ChangeCurrentFormat(value);
                }
            }
        }

        /// <summary>
        /// Switches format and waits for its export when it is not done yet. If that export failed
        /// or was cancelled, the view stays on the old format and the new format's export restarts
        /// in the background, so picking it again may not need to wait. The choice is saved to
        /// settings either way.
        /// </summary>
        private async void ChangeCurrentFormat(FormatViewModel newFormat)
        {
            var oldFormat = _format?.Format;
            _format = newFormat;
            // Looked up before waiting so that the check after the wait uses the same report that
            // was awaited.
            var report = _formatToExportProgressReports[newFormat.Format];
            ElviRioSettings.Default.ExportFormat = newFormat.DisplayName;
            try
            {
                await ShowProgressWindowIfNecessary(newFormat.Format).ConfigureAwait(false);
            }
            catch
            {
                // ignored
            }
            if (report.IsCompletedSuccessfully())
            {
                UpdateWindowState(_jsonFile, _depth, newFormat.Format);
            }
            else
            {
                UpdateWindowState(_jsonFile, _depth, oldFormat);
                ExportAfterSerializing(newFormat.Format);
            }
        }

        /// <summary>
        /// Setting Depth does not change it directly: it requests NewDepth, and Depth follows only
        /// once re-serialization succeeds.
        /// </summary>
        public int Depth
        {
            get => _depth;
            set
            {
                if (value == _depth)
                {
                    return;
                }
                NewDepth = value;
            }
        }

        public bool IsFetching
        {
            get => _isFetching;
            set
            {
                _isFetching = value;
                RaisePropertyChanged(nameof(IsFetching));
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        public ObservableCollection<FormatViewModel> Formats { get; }
        public ICommand SaveCommand { get; set; }
        public ICommand DecreaseDepthCommand { get; set; }
        public ICommand IncreaseDepthCommand { get; set; }
        public ICommand ClosingCommand { get; set; }
        public ICommand TextChangedCommand { get; set; }

        /// <summary>
        /// True when the selected format's temporary file exists and is larger than 100,000 bytes,
        /// for example 150,000; it is opened with shared read access for the length check.
        /// </summary>
        public bool IsCut
        {
            get
            {
                if (Format.TempFile == null || !File.Exists(Format.TempFile))
                {
                    return false;
                }
                using (var stream = new FileStream(Format.TempFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return stream.Length > 100 * 1000;
                }
            }
        }

        /// <summary>
        /// Each visibility setter saves the previous value for rollback, saves the new setting and
        /// starts a full re-serialization.
        /// </summary>
        public bool ShowingFullyQualified
        {
            get => ElviRioSettings.Default.ShowingFullyQualified;
            set
            {
                var currentSettings = ElviRioSettings.Default;
                _oldShouldShowFullyQualified = currentSettings.ShowingFullyQualified;
                currentSettings.ShowingFullyQualified = value;
                currentSettings.Save();
                UpdateValueAndFile();
            }
        }

        public bool ShowingPrivates
        {
            get => ElviRioSettings.Default.ShowingPrivates;
            set
            {
                // Turning privates on also turns protected and internals on; the old values of all
                // three are saved first so HandleFailure can restore them.
                var currentSettings = ElviRioSettings.Default;
                _oldShouldShowPrivates = currentSettings.ShowingPrivates;
                _oldShouldShowProtected = currentSettings.ShowingProtected;
                _oldShouldShowInternals = currentSettings.ShowingInternals;
                currentSettings.ShowingProtected = currentSettings.ShowingProtected | value;
                currentSettings.ShowingInternals = currentSettings.ShowingProtected | value;
                currentSettings.ShowingPrivates = value;
                currentSettings.Save();
                UpdateValueAndFile();
            }
        }

        public bool ShowingInternals
        {
            get => ElviRioSettings.Default.ShowingInternals;
            set
            {
                var currentSettings = ElviRioSettings.Default;
                _oldShouldShowInternals = currentSettings.ShowingInternals;
                currentSettings.ShowingInternals = value;
                currentSettings.Save();
                UpdateValueAndFile();
            }
        }

        public bool ShowingProtected
        {
            get => ElviRioSettings.Default.ShowingProtected;
            set
            {
                var currentSettings = ElviRioSettings.Default;
                _oldShouldShowProtected = currentSettings.ShowingProtected;
                currentSettings.ShowingProtected = value;
                currentSettings.Save();
                UpdateValueAndFile();
            }
        }
    }

    /// <summary>
    /// Export state for one format: the task, its cancellation source, the progress window and the
    /// last reported fraction.
    /// </summary>
    public class ExportProgressReport
    {
        private readonly IProgress<ExportProgressReport> _progress;

        public ExportProgressReport()
        {
            // Progress<T> runs UpdateProgress on the synchronization context captured when this
            // report is constructed, so the window's view model is updated there.
            _progress = new Progress<ExportProgressReport>(UpdateProgress);
            CancellationToken = new CancellationTokenSource();
        }

        public double CurrentProgressAmount { get; set; }
        public Task ExportTask { get; set; }
        public ExportProgressView ProgressView { get; set; }
        public CancellationTokenSource CancellationToken { get; }

        private static void UpdateProgress(ExportProgressReport exportProgressReport)
        {
            if (exportProgressReport.ProgressView?.DataContext is ExportProgressViewModel model)
            {
                model.Value = exportProgressReport.CurrentProgressAmount;
            }
        }

        /// <summary>
        /// IsCompleted is also true for faulted tasks, so this only excludes unfinished and
        /// cancelled exports.
        /// </summary>
        public bool IsCompletedSuccessfully() => ExportTask.IsCompleted && !CancellationToken.IsCancellationRequested;

        /// <summary>
        /// Called by the exporter while it works. A cancelled token throws
        /// OperationCanceledException, which stops the export; otherwise progress is sent only when
        /// a window exists and the amount grew by more than 0.025, so from 0.10 a value of 0.12 is
        /// skipped and 0.13 is sent.
        /// </summary>
        public void ReportNewPercentageIfNecessary(double newAmount)
        {
            CancellationToken.Token.ThrowIfCancellationRequested();
            if (ProgressView != null && (newAmount - CurrentProgressAmount > 0.025))
            {
                CurrentProgressAmount = newAmount;
                _progress.Report(this);
            }
        }
    }
}
