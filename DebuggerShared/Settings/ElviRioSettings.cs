using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using DebuggerShared.Settings;
using Newtonsoft.Json;

namespace DebuggerShared
{
    /// <summary>
    /// The extension's user settings (the same settings that some files name <see cref="BugAidSettings"/>):
    /// read through <see cref="Default"/>, changed in place (each change raises <see cref="PropertyChanged"/>)
    /// and kept by <see cref="Save"/> in a file under the user's local application data.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ElviRioSettings : INotifyPropertyChanged
    {
        public static string SettingsFilePath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolvaVex", "Settings.json");

        public static ElviRioSettings Default => BugAidSettings.Default;

        public event PropertyChangedEventHandler PropertyChanged;

        private int _glanceMode = (int)GlanceModeType.Everywhere;
        private bool _isPredictionEnabled = true;
        private bool _isContextActionsEnabled = true;
        private bool _isBugAidDataTipEnabled = true;
        private bool _isBugAidQuickWatchEnabled = true;
        private bool _isBugAidLinqEnabled = true;
        private bool _isForEachVisualizationEnabled = true;
        private bool _isParameterAnnotationVisualizationEnabled = true;
        private bool _isRecursionAnnotationEnabled = true;
        private bool _isExceptionAnnotationEnabled = true;
        private bool _isF12GoToExecutionOverrideEnabled = true;
        private bool _simplifyBoxesShouldBeAboveLine;
        private bool _isTracePointsClearOnEachRunEnabled;
        private bool _isAllowAutomaticUpdates = true;
        private bool _isAllowedToSendErrorReports = true;
        private string _errorReportUserEmail;
        private bool _showingPrivates = true;
        private bool _showingProtected = true;
        private bool _showingInternals = true;
        private bool _showingFullyQualified;
        private int _searchDepth = 3;
        private int _snapshotDepth = 3;
        private string _compareTool;
        private string _exportFormat;
        private DiffToolNameToExePathDictionary _diffToolNameToExePathDictionary = new DiffToolNameToExePathDictionary();
        private Dictionary<string, bool> _discoverabilityWindowShouldNotShowAgainDictionary = new Dictionary<string, bool>();
        private List<SavedValueUniques> _savedValues = new List<SavedValueUniques>();
        private Dictionary<string, List<string>> _starredItems = new Dictionary<string, List<string>>();
        private int _unreachableTextStyle;
        private double _annotationFontSize = 11;
        private int _booleanIndicatorStyle;
        private string _annotationPrimaryColorLight = "#FF1E7B1E";
        private string _annotationPrimaryColorBlue = "#FF1E7B1E";
        private string _annotationPrimaryColorDark = "#FF8FD18F";
        private string _annotationSecondaryColorLight = "#FF6D6D6D";
        private string _annotationSecondaryColorBlue = "#FF6D6D6D";
        private string _annotationSecondaryColorDark = "#FFB4B4B4";
        private int _annotationCornerIndex;
        private double _maxExpressionWidth = 300;
        private string _trueColorBackgroundLight = "#3300C800";
        private string _trueColorBackgroundBlue = "#3300C800";
        private string _trueColorBackgroundDark = "#3300C800";
        private string _falseColorBackgroundLight = "#33C80000";
        private string _falseColorBackgroundBlue = "#33C80000";
        private string _falseColorBackgroundDark = "#33C80000";

        /// <summary>How values are shown in the code: see <see cref="GlanceModeType"/>.</summary>
        public int GlanceMode { get => _glanceMode; set => Set(ref _glanceMode, value); }
        public bool IsPredictionEnabled { get => _isPredictionEnabled; set => Set(ref _isPredictionEnabled, value); }
        public bool IsContextActionsEnabled { get => _isContextActionsEnabled; set => Set(ref _isContextActionsEnabled, value); }
        public bool IsBugAidDataTipEnabled { get => _isBugAidDataTipEnabled; set => Set(ref _isBugAidDataTipEnabled, value); }
        public bool IsBugAidQuickWatchEnabled { get => _isBugAidQuickWatchEnabled; set => Set(ref _isBugAidQuickWatchEnabled, value); }
        public bool IsBugAidLinqEnabled { get => _isBugAidLinqEnabled; set => Set(ref _isBugAidLinqEnabled, value); }
        public bool IsForEachVisualizationEnabled { get => _isForEachVisualizationEnabled; set => Set(ref _isForEachVisualizationEnabled, value); }
        public bool IsParameterAnnotationVisualizationEnabled { get => _isParameterAnnotationVisualizationEnabled; set => Set(ref _isParameterAnnotationVisualizationEnabled, value); }
        public bool IsRecursionAnnotationEnabled { get => _isRecursionAnnotationEnabled; set => Set(ref _isRecursionAnnotationEnabled, value); }
        public bool IsExceptionAnnotationEnabled { get => _isExceptionAnnotationEnabled; set => Set(ref _isExceptionAnnotationEnabled, value); }
        public bool IsF12GoToExecutionOverrideEnabled { get => _isF12GoToExecutionOverrideEnabled; set => Set(ref _isF12GoToExecutionOverrideEnabled, value); }
        public bool SimplifyBoxesShouldBeAboveLine { get => _simplifyBoxesShouldBeAboveLine; set => Set(ref _simplifyBoxesShouldBeAboveLine, value); }
        public bool IsTracePointsClearOnEachRunEnabled { get => _isTracePointsClearOnEachRunEnabled; set => Set(ref _isTracePointsClearOnEachRunEnabled, value); }
        public bool IsAllowAutomaticUpdates { get => _isAllowAutomaticUpdates; set => Set(ref _isAllowAutomaticUpdates, value); }
        public bool IsAllowedToSendErrorReports { get => _isAllowedToSendErrorReports; set => Set(ref _isAllowedToSendErrorReports, value); }
        public string ErrorReportUserEmail { get => _errorReportUserEmail; set => Set(ref _errorReportUserEmail, value); }
        public bool ShowingPrivates { get => _showingPrivates; set => Set(ref _showingPrivates, value); }
        public bool ShowingProtected { get => _showingProtected; set => Set(ref _showingProtected, value); }
        public bool ShowingInternals { get => _showingInternals; set => Set(ref _showingInternals, value); }
        public bool ShowingFullyQualified { get => _showingFullyQualified; set => Set(ref _showingFullyQualified, value); }
        public int SearchDepth { get => _searchDepth; set => Set(ref _searchDepth, value); }
        public int SnapshotDepth { get => _snapshotDepth; set => Set(ref _snapshotDepth, value); }
        public string CompareTool { get => _compareTool; set => Set(ref _compareTool, value); }
        public string ExportFormat { get => _exportFormat; set => Set(ref _exportFormat, value); }
        public DiffToolNameToExePathDictionary DiffToolNameToExePathDictionary { get => _diffToolNameToExePathDictionary; set => Set(ref _diffToolNameToExePathDictionary, value); }
        public Dictionary<string, bool> DiscoverabilityWindowShouldNotShowAgainDictionary { get => _discoverabilityWindowShouldNotShowAgainDictionary; set => Set(ref _discoverabilityWindowShouldNotShowAgainDictionary, value); }
        public List<SavedValueUniques> SavedValues { get => _savedValues; set => Set(ref _savedValues, value); }
        /// <summary>The starred members' unique IDs, by the type that holds them.</summary>
        public Dictionary<string, List<string>> StarredItems { get => _starredItems; set => Set(ref _starredItems, value); }
        public int UnreachableTextStyle { get => _unreachableTextStyle; set => Set(ref _unreachableTextStyle, value); }
        public double AnnotationFontSize { get => _annotationFontSize; set => Set(ref _annotationFontSize, value); }
        public int BooleanIndicatorStyle { get => _booleanIndicatorStyle; set => Set(ref _booleanIndicatorStyle, value); }
        public string AnnotationPrimaryColorLight { get => _annotationPrimaryColorLight; set => Set(ref _annotationPrimaryColorLight, value); }
        public string AnnotationPrimaryColorBlue { get => _annotationPrimaryColorBlue; set => Set(ref _annotationPrimaryColorBlue, value); }
        public string AnnotationPrimaryColorDark { get => _annotationPrimaryColorDark; set => Set(ref _annotationPrimaryColorDark, value); }
        public string AnnotationSecondaryColorLight { get => _annotationSecondaryColorLight; set => Set(ref _annotationSecondaryColorLight, value); }
        public string AnnotationSecondaryColorBlue { get => _annotationSecondaryColorBlue; set => Set(ref _annotationSecondaryColorBlue, value); }
        public string AnnotationSecondaryColorDark { get => _annotationSecondaryColorDark; set => Set(ref _annotationSecondaryColorDark, value); }
        public int AnnotationCornerIndex { get => _annotationCornerIndex; set => Set(ref _annotationCornerIndex, value); }
        public double MaxExpressionWidth { get => _maxExpressionWidth; set => Set(ref _maxExpressionWidth, value); }
        public string TrueColorBackgroundLight { get => _trueColorBackgroundLight; set => Set(ref _trueColorBackgroundLight, value); }
        public string TrueColorBackgroundBlue { get => _trueColorBackgroundBlue; set => Set(ref _trueColorBackgroundBlue, value); }
        public string TrueColorBackgroundDark { get => _trueColorBackgroundDark; set => Set(ref _trueColorBackgroundDark, value); }
        public string FalseColorBackgroundLight { get => _falseColorBackgroundLight; set => Set(ref _falseColorBackgroundLight, value); }
        public string FalseColorBackgroundBlue { get => _falseColorBackgroundBlue; set => Set(ref _falseColorBackgroundBlue, value); }
        public string FalseColorBackgroundDark { get => _falseColorBackgroundDark; set => Set(ref _falseColorBackgroundDark, value); }

        /// <summary>The starred items of a type (a new, empty list is kept for a type not seen yet).</summary>
        public List<string> GetStarredItemsUniqueIDs(string typeName)
        {
            var key = typeName ?? string.Empty;
            if (!StarredItems.TryGetValue(key, out var ids))
            {
                ids = new List<string>();
                StarredItems[key] = ids;
            }
            return ids;
        }

        /// <summary>
        /// Whether SolvaVex is on: true when values are shown and every feature is on, false when all are off,
        /// null when some are.
        /// </summary>
        public bool? IsSolvaVexEnabled(GlanceModeSettings glanceModeSettings)
        {
            var features = new[]
            {
                glanceModeSettings.GlanceAll || glanceModeSettings.GlanceCurrentLine,
                IsBugAidQuickWatchEnabled, IsBugAidDataTipEnabled, IsContextActionsEnabled, IsPredictionEnabled
            };
            if (features.All(f => f))
                return true;
            if (features.All(f => !f))
                return false;
            return null;
        }

        /// <summary>Takes every value of <paramref name="source"/> (a deep copy), raising the change events.</summary>
        public void CopyFrom(ElviRioSettings source)
        {
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(source), this, SerializerSettings);
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
            File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>Reads the saved values into this instance (defaults stay where nothing was saved).</summary>
        protected void Load()
        {
            if (File.Exists(SettingsFilePath))
                JsonConvert.PopulateObject(File.ReadAllText(SettingsFilePath), this, SerializerSettings);
        }

        private static readonly JsonSerializerSettings SerializerSettings =
            new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
