/*
 * Backs the options dialog. It edits a temporary settings object and copies it onto the default
 * settings, then saves them, only on OK or Apply. Each option property reads and writes the
 * temporary copy. Setters that affect a group call CalculateCodeAnnotationsEnabled or
 * CalculateSolvaVexEnabled to recompute the three-state master toggles IsHudEnabled and
 * IsSolvaVexEnabled. The master toggles cascade down by assigning the individual properties, and
 * those in turn recompute the masters, so changes flow both ways. Glance mode is held twice: as an
 * int in the settings and as the selected option view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DebuggerShared;
using DebuggerShared.Commands.Compare;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Settings;
using DebuggerShared.Visualizer.Dialogs;
using DebuggerShared.Visualizer.Dialogs.Options;
using DebuggerShared.Visualizer.StatementsVisualization;
using SolvaVex.DebuggerSharedPro.Commands.Compare;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.Options
{
    internal class OptionsViewModel : ObservableObject
    {
        /// <summary>
        /// The live defaults. CopySettings writes to them only from OK and Apply.
        /// </summary>
        private readonly BugAidSettings _realSettings;
        /// <summary>
        /// The working copy behind every binding. Cancel copies nothing back from it.
        /// </summary>
        private readonly BugAidSettings _tempSettings;
        /// <summary>
        /// Wraps the temporary settings to read the glance flags, both for the first selection and
        /// for the SolvaVex master calculation.
        /// </summary>
        private readonly GlanceModeSettings _tempGlanceModeSettings;
        private readonly HudOptionsViewModel _hudViewModel;
        public OptionsViewModel(OptionsTabEnum initialTab, ICompareToolsFinder compareToolsFinder)
        {
            _realSettings = BugAidSettings.Default;
            _tempSettings = BugAidSettings.CreateNewSettings(VisualStudioServices.Package);
            CompareReporter.FillOptionalCompareToolsInSettings(_realSettings);
            CompareReporter.FillOptionalCompareToolsInSettings(_tempSettings);
            _tempGlanceModeSettings = new GlanceModeSettings(_tempSettings);
            InitialTab = initialTab;
            // These two calls write straight into the backing fields, so no cascading setter runs
            // during construction.
            CalculateCodeAnnotationsEnabled();
            CalculateSolvaVexEnabled();

            // The selection below indexes this list by position: 0 is Everywhere, 1 is
            // OnCurrentLine and 2 is DontGlance.
            GlanceModeOptions = new ObservableCollection<GlanceModeOptionViewModel>(new[]
            {
                new GlanceModeOptionViewModel(GlanceModeType.Everywhere,"Show values everywhere"), 
                new GlanceModeOptionViewModel(GlanceModeType.OnCurrentLine,"Show values only on yellow line"), 
                new GlanceModeOptionViewModel(GlanceModeType.DontGlance,"Don't show values")
            });
            // GlanceAll takes priority over GlanceCurrentLine, and neither flag means DontGlance.
            // The assignment goes through the setter, which writes the mode back into the
            // temporary settings and recalculates IsSolvaVexEnabled.
            if (_tempGlanceModeSettings.GlanceAll)
            {
                SelectedGlanceMode = GlanceModeOptions[0];
            }
            else if (_tempGlanceModeSettings.GlanceCurrentLine)
            {
                SelectedGlanceMode = GlanceModeOptions[1];
            } 
            else
            {
                SelectedGlanceMode = GlanceModeOptions[2];
            }
            _hudViewModel = new HudOptionsViewModel(_tempSettings);
            OkCommand = new RelayCommand(OnOkCommand);
            BrowseCommand = new RelayCommand(Browse);
            CancelCommand = new RelayCommand(OnCancelCommand);
            ApplyCommand = new RelayCommand(OnApplyCommand);
            // The finder is dereferenced here, so the constructor needs a non-null finder.
            _diffTools = new ObservableCollection<string>(compareToolsFinder.GetCompareTools());
            // This goes through the setter, so the selected tool is stored in the temporary
            // settings and DiffToolExePath is announced for it.
            CompareTool = compareToolsFinder.GetSelectedCompareTool();
        }

        private void Browse(object o)
        {
            // Announces CompareTool before the file dialog opens. If the dialog is cancelled, the
            // stored path stays as it was.
            RaisePropertyChanged(nameof(CompareTool)); 
            var dialog = new System.Windows.Forms.OpenFileDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Stored under the name of the currently selected compare tool.
                DiffToolExePath = dialog.FileName;
            }
        }

        public ICommand CancelCommand { get; private set; }
        public ICommand OkCommand { get; private set; }
        public ICommand ApplyCommand { get; private set; }

        /// <summary>
        /// Null until OK or Cancel sets it. Apply never changes it, and neither does an OK whose
        /// save throws.
        /// </summary>
        bool? _optionsFinishedSuccessfully;
        public bool? OptionsFinishedSuccessfully
        {
            get { return _optionsFinishedSuccessfully; }
            private set
            {
                _optionsFinishedSuccessfully = value;
                RaisePropertyChanged(nameof(OptionsFinishedSuccessfully));
            }
        }

        /// <summary>
        /// Three-state master: true or false when its features agree, null when they are mixed.
        /// </summary>
        bool? _isSolvaVexEnabled;
        public bool? IsSolvaVexEnabled
        {
            get { return _isSolvaVexEnabled; }
            set
            {
                if (_isSolvaVexEnabled == value)
                    return;
                RaisePropertyChanged(nameof(IsSolvaVexEnabled));
                // An equal value returns early above, so a null only gets here while the current
                // value is definite. In that case it flips the value, so true becomes false and
                // false becomes true.
                if (value == null)                    
                {
                    _isSolvaVexEnabled = _isSolvaVexEnabled == null ? null : (bool?) !_isSolvaVexEnabled;
                }
                else
                {
                    _isSolvaVexEnabled = value;
                }

                // Enabling forces glance mode Everywhere and disabling forces DontGlance. The
                // field is set directly to skip the SelectedGlanceMode setter's recalculation, and
                // the change is announced at the end.
                if (_isSolvaVexEnabled == true)
                {
                    _tempSettings.GlanceMode = (int)GlanceModeType.Everywhere;
                    _selectedGlanceMode = GlanceModeOptions.First((vm) => vm.GlanceMode == GlanceModeType.Everywhere);
                }
                else
                {
                    _tempSettings.GlanceMode = (int)GlanceModeType.DontGlance;
                    _selectedGlanceMode = GlanceModeOptions.First((vm) => vm.GlanceMode == GlanceModeType.DontGlance);
                }
                // The chained assignment pushes one value to the HUD master and to each feature
                // toggle. Each of those setters calls CalculateSolvaVexEnabled, so the field may
                // be recomputed from the settings before this setter finishes.
                IsHudEnabled = IsBugAidQuickWatchEnabled = IsBugAidDataTipEnabled = IsContextActionsEnabled = IsPredictEnabled = _isSolvaVexEnabled.Value;
                RaisePropertyChanged(nameof(SelectedGlanceMode));
            }
        }

        /// <summary>
        /// Derives the master from the temporary settings and glance settings and writes the field
        /// directly, so nothing cascades from here.
        /// </summary>
        void CalculateSolvaVexEnabled()
        {
            _isSolvaVexEnabled = _tempSettings.IsSolvaVexEnabled(_tempGlanceModeSettings);
            RaisePropertyChanged(nameof(IsSolvaVexEnabled));
        }

        public ICommand BrowseCommand { get; set; }

        /// <summary>
        /// Each real change feeds the SolvaVex master. Assigning the current value does nothing.
        /// </summary>
        public bool IsBugAidDataTipEnabled
        {
            get { return _tempSettings.IsBugAidDataTipEnabled; }
            set
            {
                if (value == _tempSettings.IsBugAidDataTipEnabled)
                    return;
                _tempSettings.IsBugAidDataTipEnabled = value;
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(nameof(IsBugAidDataTipEnabled));
            }
        }
        public bool IsBugAidQuickWatchEnabled
        {
            get { return _tempSettings.IsBugAidQuickWatchEnabled; }
            set
            {
                if (value == _tempSettings.IsBugAidQuickWatchEnabled)
                    return;
                _tempSettings.IsBugAidQuickWatchEnabled = value;
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(nameof(IsBugAidQuickWatchEnabled));
            }
        }

        /// <summary>
        /// Linq counts toward both the HUD master and the SolvaVex master, so both are recomputed.
        /// </summary>
        public bool IsBugAidLinqEnabled
        {
            get { return _tempSettings.IsBugAidLinqEnabled; }
            set
            {
                if (value == _tempSettings.IsBugAidLinqEnabled)
                    return;
                _tempSettings.IsBugAidLinqEnabled = value;
                CalculateCodeAnnotationsEnabled();
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(nameof(IsBugAidLinqEnabled));
            }
        }

        /// <summary>
        /// ForEach visualization also counts toward both masters.
        /// </summary>
        public bool IsForEachVisualizationEnabled
        {
            get { return _tempSettings.IsForEachVisualizationEnabled; }
            set
            {
                if (_tempSettings.IsForEachVisualizationEnabled == value)
                    return;
                _tempSettings.IsForEachVisualizationEnabled = value;
                CalculateCodeAnnotationsEnabled();
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(nameof(IsForEachVisualizationEnabled));
            }
        }

        public bool IsContextActionsEnabled
        {
            get { return _tempSettings.IsContextActionsEnabled; }
            set
            {
                if (_tempSettings.IsContextActionsEnabled == value)
                    return;
                _tempSettings.IsContextActionsEnabled = value;
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(nameof(IsContextActionsEnabled));
            }
        }

        public bool IsPredictEnabled
        {
            get { return _tempSettings.IsPredictionEnabled; }
            set
            {
                if (_tempSettings.IsPredictionEnabled == value)
                    return;
                _tempSettings.IsPredictionEnabled = value;
                // Turning prediction on or off does the same to the F12 override. The override can
                // still be set on its own afterwards.
                IsF12GoToExecutionOverrideEnabled = value;
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(nameof(IsPredictEnabled));
            }
        }

        /// <summary>
        /// Not part of either master calculation.
        /// </summary>
        public bool IsF12GoToExecutionOverrideEnabled
        {
            get { return _tempSettings.IsF12GoToExecutionOverrideEnabled; }
            set
            {
                if (_tempSettings.IsF12GoToExecutionOverrideEnabled == value)
                    return;
                _tempSettings.IsF12GoToExecutionOverrideEnabled = value;
                RaisePropertyChanged(nameof(IsF12GoToExecutionOverrideEnabled));
            }
        }

        /// <summary>
        /// There is no equality check here, so every assignment notifies. That includes
        /// DiffToolExePath, whose value depends on the selected tool.
        /// </summary>
        public string CompareTool
        {
            get { return _tempSettings.CompareTool; }
            set
            {
                _tempSettings.CompareTool = value;
                RaisePropertyChanged(nameof(CompareTool));
                RaisePropertyChanged(nameof(DiffToolExePath));
            }
        }

        public string DiffToolExePath
        {
            // Looked up by the selected tool name, so it changes whenever CompareTool changes.
            get { return _tempSettings.DiffToolNameToExePathDictionary[CompareTool]; }
            set
            {
                _tempSettings.DiffToolNameToExePathDictionary[CompareTool] = value;
                RaisePropertyChanged(nameof(DiffToolExePath));
            }
        }
        
        /// <summary>
        /// Stored as given, with no range check in this class.
        /// </summary>
        public int SearchDepth
        {
            get { return _tempSettings.SearchDepth; }
            set
            {
                _tempSettings.SearchDepth = value;
                RaisePropertyChanged(nameof(SearchDepth));
            }
        }

        public int SnapshotDepth
        {
            get { return _tempSettings.SnapshotDepth; }
            set
            {
                _tempSettings.SnapshotDepth = value;
                RaisePropertyChanged(nameof(SnapshotDepth));
            }
        }

        public bool IsAllowAutomaticUpdates
        {
            get { return _tempSettings.IsAllowAutomaticUpdates; }
            set
            {
                _tempSettings.IsAllowAutomaticUpdates = value;
                RaisePropertyChanged(nameof(IsAllowAutomaticUpdates));
            }
        }

        public bool IsAllowedToSendErrorReports
        {
            get { return _tempSettings.IsAllowedToSendErrorReports; }
            set
            {
                _tempSettings.IsAllowedToSendErrorReports = value;
                RaisePropertyChanged(nameof(IsAllowedToSendErrorReports));
            }
        }
        
        public string ErrorReportUserEmail
        {
            get { return _tempSettings.ErrorReportUserEmail; }
            set
            {
                _tempSettings.ErrorReportUserEmail = value;
                RaisePropertyChanged(nameof(ErrorReportUserEmail));
            }
        }

        /// <summary>
        /// Set only in the constructor from the tab requested by the caller.
        /// </summary>
        public OptionsTabEnum InitialTab { get; private set; }

        bool? _isHudEnabled;
        /// <summary>
        /// Three-state master for code annotations, recomputed by CalculateCodeAnnotationsEnabled.
        /// </summary>
        public bool? IsHudEnabled
        {
            get { return _isHudEnabled; }
            set
            {
                if (_isHudEnabled == value)
                    return;
                // Equal values return early, so a null here means the current value is definite,
                // and it is flipped.
                if(value==null)
                {
                    _isHudEnabled = !_isHudEnabled.Value;
                } else
                {
                    _isHudEnabled = value;
                }
                // The ForEach, parameter and Linq setters recompute this field to the same value.
                // Recursion and exception annotations follow the master but do not count toward
                // it.
                IsParameterAnnotationEnabled = IsRecursionAnnotationEnabled = IsExceptionAnnotationEnabled = IsForEachVisualizationEnabled = IsExceptionAnnotationEnabled = IsBugAidLinqEnabled = _isHudEnabled.Value;
                RaisePropertyChanged(nameof(IsHudEnabled));
            }
        }

        /// <summary>
        /// True only when ForEach, parameter annotation and Linq are all on, and false only when
        /// all three are off. For example, on, on and off gives null, which shows as indeterminate.
        /// </summary>
        private void CalculateCodeAnnotationsEnabled()
        {
            if (_tempSettings.IsForEachVisualizationEnabled && _tempSettings.IsParameterAnnotationVisualizationEnabled && _tempSettings.IsBugAidLinqEnabled)
            {
                _isHudEnabled = true;
            }
            else if (!_tempSettings.IsForEachVisualizationEnabled && !_tempSettings.IsParameterAnnotationVisualizationEnabled && !_tempSettings.IsBugAidLinqEnabled)
            {
                _isHudEnabled = false;
            }
            else
            {
                _isHudEnabled = null;
            }
            RaisePropertyChanged(nameof(IsHudEnabled));
        }

        /// <summary>
        /// Counts toward both masters.
        /// </summary>
        public bool IsParameterAnnotationEnabled
        {
            get { return _tempSettings.IsParameterAnnotationVisualizationEnabled; }
            set
            {
                if (this.IsParameterAnnotationEnabled == value)
                    return;
                _tempSettings.IsParameterAnnotationVisualizationEnabled = value;
                CalculateCodeAnnotationsEnabled();
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(nameof(IsParameterAnnotationEnabled));
            }
        }

        /// <summary>
        /// Follows the HUD master but is not read by either calculation.
        /// </summary>
        public bool IsRecursionAnnotationEnabled
        {
            get { return _tempSettings.IsRecursionAnnotationEnabled; }
            set
            {
                if (this.IsRecursionAnnotationEnabled == value)
                    return;
                _tempSettings.IsRecursionAnnotationEnabled = value;
                RaisePropertyChanged(nameof(IsRecursionAnnotationEnabled));
            }
        }

        public bool IsExceptionAnnotationEnabled
        {
            get { return _tempSettings.IsExceptionAnnotationEnabled; }
            set
            {
                if (this.IsExceptionAnnotationEnabled == value)
                    return;
                _tempSettings.IsExceptionAnnotationEnabled = value;
                RaisePropertyChanged(nameof(IsExceptionAnnotationEnabled));
            }
        }

        public bool SimplifyBoxesShouldBeAboveLine
        {
            get { return _tempSettings.SimplifyBoxesShouldBeAboveLine; }
            set
            {
                if (this.SimplifyBoxesShouldBeAboveLine == value)
                    return;
                _tempSettings.SimplifyBoxesShouldBeAboveLine = value;
                RaisePropertyChanged(nameof(SimplifyBoxesShouldBeAboveLine));
            }
        }

        /// <summary>
        /// Filled once from the compare-tools finder in the constructor. The setter can replace the
        /// whole list.
        /// </summary>
        ObservableCollection<string> _diffTools;

        public ObservableCollection<string> DiffTools
        {
            get { return _diffTools; }
            set
            {
                _diffTools = value;
                RaisePropertyChanged(nameof(DiffTools));
            }
        }

        public ObservableCollection<GlanceModeOptionViewModel> GlanceModeOptions { get; }

        GlanceModeOptionViewModel _selectedGlanceMode;

        /// <summary>
        /// Set returns true only on a real change, so selecting the same option again writes
        /// nothing to the settings.
        /// </summary>
        public GlanceModeOptionViewModel SelectedGlanceMode
        {
            get { return _selectedGlanceMode; }
            set
            {
                if (Set(ref _selectedGlanceMode, value))
                {
                    _tempSettings.GlanceMode = (int)_selectedGlanceMode.GlanceMode;
                    CalculateSolvaVexEnabled();
                }
            }
        }

        public HudOptionsViewModel HudViewModel { get { return _hudViewModel; } }

        /// <summary>
        /// The direction is from source to target. OK and Apply both pass the temporary copy as the
        /// source.
        /// </summary>
        private static void CopySettings(BugAidSettings sourceSettings, BugAidSettings targetSettings)
        {
            targetSettings.CopyFrom(sourceSettings);
        }

        private void OnCancelCommand(object obj)
        {
            // Only records the outcome. Nothing is copied, so the edits stay in the temporary
            // copy.
            OptionsFinishedSuccessfully = false;
        }

        /// <summary>
        /// Copy first and then save. If either step throws, the exception is logged and
        /// OptionsFinishedSuccessfully keeps its old value.
        /// </summary>
        private void OnOkCommand(object obj)
        {
            try
            {
                CopySettings(_tempSettings, _realSettings);
                _realSettings.Save();
                OptionsFinishedSuccessfully = true;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Same as OK but leaves OptionsFinishedSuccessfully alone. Later edits continue on the
        /// same temporary copy.
        /// </summary>
        private void OnApplyCommand(object obj)
        {
            try
            {
                CopySettings(_tempSettings, _realSettings);
                _realSettings.Save();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// OptionsWindow calls this after the modal call returns. It is forwarded to the HUD
        /// options view model.
        /// </summary>
        public void OnWindowClosed()
        { 
            _hudViewModel?.OnWindowClosed();
        }
    }
}
