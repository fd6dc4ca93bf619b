// Namespaces that files of parts 005, 019 and 020 import but take nothing from (their owners, the debugger's
// engine and other tools, are not part of this build): declared here so that those imports resolve.
namespace Microsoft.VisualStudio.Debugger.Evaluation.ClrCompilation { }
namespace Microsoft.VisualStudio.Debugger.Symbols { }
namespace Microsoft.VisualStudio.Debugger.CallStack { }
namespace Microsoft.VisualStudio.Debugger.ComponentInterfaces { }
namespace Microsoft.VisualStudio.Debugger.Clr { }
namespace Microsoft.VisualStudio.Debugger.Native { }
namespace Microsoft.VisualStudio.Debugger.Exceptions { }
namespace Microsoft.VisualStudio.Debugger.Machine.Plugins.Interpreter { }
namespace Microsoft.VisualStudio.Debugger.Machine.Plugins.TypeSystem { }
namespace System.Reflection.Adds.BaseTypes { }
namespace System.Reflection.Adds.Impl { }
namespace ReflectionAdds { }
namespace MSR.CCI.RuntimeHelpers { }
namespace Ilrun.Common { }
namespace Ilrun.Infrastructure { }
namespace Ilrun.Hooks.MscorlibHooks.System.Reflection { }
// 010's CompletionUtils imports these extension-method namespaces but calls nothing from them.
namespace DebuggerShared.Extension_Methods.DotNet { }
namespace DebuggerShared.Extension_Methods.WPF { }
// 010's exceptions trail (StackTraceFlowDocumentBuilder and the exception view models) imports these but calls nothing from them.
namespace DebuggerShared.Visualizer.Extension_Methods { }
namespace DebuggerShared.Extension_Methods.Visual_Studio { }
namespace DebuggerShared.Visualizer.FamilyIcons { }
// 010's GoToMember imports this but calls nothing from it.
namespace DebuggerShared.Abstractions { }
// 010's breakpoint editor content type and completion source import this but call nothing from it.
namespace SolvaVex.Infrastructure.Roslyn.Utilities { }
// 010's tracepoints window view model imports this but calls nothing from it.
namespace SolvaVex.DebuggerSharedPro.Converters { }
// 010's NewSnapshotWindow imports the Options dialog's namespace, whose view model waits for the HUD options (nothing is used from it).
namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.Options { }
// 010's JittedCodeEvaluator imports these but calls nothing from them.
namespace DebuggerApi { }
namespace SolvaVex.DebuggerContracts.ExpressionParser.LocalsTable { }
namespace DebuggerShared.Hud.Implementation.FluentAnalysis { }
// 010's FlowExecutionCachePerPart imports this but takes nothing from it.
namespace DebuggerShared.Hud.StreamVisualization { }
// 010's FluentExceptionAdornmentFactory imports this (its base class stands in DebuggerShared.Hud.InterLine).
namespace DebuggerShared.Hud.Implementation.Identifier { }
// 010's serialization chain (JsonSerializationEngine, JsonDebugPropertyConverter) imports these but takes nothing from them.
namespace DebuggerShared.Helpers.JsonSerializedDebugValues { }
namespace DebuggerShared.Visualizer.WatchTree.UI { }
// 010's SkipToIterationController imports these (and aliases DebuggerShared.VsDebugger) but takes nothing from them.
namespace DebuggerShared.Extensions.System_Extensions.String_Extensions { }
namespace DebuggerShared.Infrastructure { }
namespace DebuggerShared.VsDebugger { }
namespace SolvaVex.Infrastructure.Common.Extensions.System_Extensions.String_Extensions { }
namespace SolvaVex.InternalInfrastructure.Logging.EventsCaptureTool { }
// 010's ForeachDataView imports this but takes nothing from it.
namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.VirtualizedControls { }
// 010's watch tree (WatchTreeNode, the watch commands) imports these but calls nothing from them.
namespace DebuggerShared.DebugCodeInfo { }
namespace DebuggerShared.Infra { }
namespace DebuggerShared.Texts { }
namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Hovering_Data_Tip { }
namespace SolvaVex.Infrastructure.ExtensionMethods.Strings { }
namespace SolvaVex.DebuggerSharedPro.Visualizer.DataGridProxy { }
namespace DebuggerShared.Visualizer.Session { }
namespace DebuggerShared.Controller { }
// 010's breakpoint and tracepoint margin items providers (Editor/TracepointQuickInfo.cs) import these but call nothing from them.
namespace DebuggerShared.Controls.MethodParameterEdit { }
namespace DebuggerShared.Snapshots { }
namespace SolvaVex.Infrastructure.Misc { }
namespace SolvaVex.Infrastructure.ProfileInfo.Common { }
namespace DebuggerShared.Components.MethodParameterEdit.Tracepoints { }
namespace DebuggerShared.Diagnostics { }
namespace DebuggerShared.Exceptions { }
namespace DebuggerShared.MethodTracing { }
namespace DebuggerShared.PerformanceData { }
namespace DebuggerShared.Points.Picker { }
namespace DebuggerShared.Spies { }
namespace DebuggerShared.TracePoints.Clauses { }
namespace DebuggerShared.Visualizer.BreakPoints { }
// 010's DisableJustMyCodeDebuggingViewModel imports this but calls nothing from it.
namespace DebuggerShared.Extension_Methods.Linq_Extensions { }
// 010's serialization chain (JsonSerializationEngine, JsonDebugPropertyConverter) imports these but takes nothing from them.
// 010's compare reporter and export menu item import these but take nothing from them.
namespace DebuggerShared.Visualizer.CompareDiffWindow.DiffBuilder { }
namespace SolvaVex.DebuggerSharedPro.Visualizer.Compare { }
namespace DebuggerShared.Extensions { }
namespace DebuggerShared.ParseResults { }
namespace DebuggerShared.Visualizer.Watches { }
namespace SolvaVex.DebuggerSharedPro.Fixes { }
// 010's compare window (ComparisonOrchestrator, the candidate selector and its operands, the compare commands) imports these but takes nothing from them.
namespace DebuggerShared.Commands.StatementCommands { }
namespace DebuggerShared.Infrastructure.Commands.Context.EditorContext { }
namespace DebuggerShared.Visualizer.Infrastructure { }
namespace SafeDebuggerShared.BugAidSettings { }
namespace SafeDebuggerShared.ExtensionMethods { }
namespace SafeDebuggerShared.Services.ErrorHandling { }
namespace SafeDebuggerShared.Visualizer.WatchTree.UI { }
namespace SolvaVex.DebuggerSharedPro.Tracepoints { }
namespace SolvaVex.Infrastructure.DataValues.Debugged { }
// 010's breakpoint editors (view models and window controllers) import these but call nothing from them.
namespace SolvaVex.DebuggerSharedPro.UI.BreakpointsPinning { }
namespace SolvaVex.DebuggerSharedPro.UI.Interfaces { }
namespace DebuggerShared.UI.VsAdaptations { }
namespace DebuggerShared.UI.VsImageManagement { }
namespace SolvaVex.DebuggerSharedPro.VisualStudioManagement.TraceMessages { }
// 010's TracepointEditorViewModel imports these but calls nothing from them.
namespace DebuggerShared.Package.DesignMode { }
namespace DebuggerShared.UI.BreakpointsExecptionSettings.Models { }
namespace DebuggerShared.UI.Localization { }
namespace DebuggerShared.Visualizer.Expressions { }
namespace DebuggerShared.Visualizer.StatementPreview { }
namespace SolvaVex.DebuggerSharedPro.Expressions { }
namespace SafeDebuggerShared.UI { }
namespace SafeDebuggerSharedData.Debugging { }
// 010's breakpoint and tracepoint commands import these but call nothing from them.
namespace SafeDebuggerShared.Helpers { }
namespace SafeDebuggerShared.Services.ErrorNotification { }
namespace SolvaVex.Infrastructure.Common.Utils { }
namespace DebuggerShared.Services.Telemetries { }
// 010's line updaters import this but call nothing from it.
namespace SolvaVex.Infrastructure.WeakEventPattern { }
// (not DebuggerShared.Debugger: declared, it hides EnvDTE's Debugger from code in DebuggerShared.*; MakeObjectIdCommand's using of it is commented out)
// 010's HistoricalDataTipMouseHoverHandler imports these but calls nothing from them.
namespace SolvaVex.DebuggerShared.UI.Tooltips { }
namespace SolvaVex.Infrastructure.ExceptionHandling { }
namespace SolvaVex.Infrastructure.ThreadHelpers { }
// RevealManager and PredictEndOfMethodViewModel import it and use nothing from it.
namespace DebuggerShared.SettingsStore { }
// ForEachControl and ForEachVisualizationController import these and use nothing from them.
namespace PresentationTriggers { }
namespace SolvaVex.DebuggerSharedPro.Forms { }
namespace SolvaVex.Infrastructure.Visualizer { }
namespace SolvaVex.DebuggerSharedPro.Visualizer.ForEach.WatchTree { }
namespace SolvaVex.DebuggerSharedPro.Visualizer.ForEach.ToggleButton { }
namespace DebuggerShared.Extension_Methods.Solvavex.Infrastructure.DataValues { }
namespace SolvaVex.DebuggerSharedPro.Commands.ContextMenus { }
namespace DebuggerShared.Services.APIsInterceptor { }
namespace DebuggerShared.Visualizer.Themes { }
namespace SolvaVex.DebuggerSharedPro.Visualizer.Themes { }
namespace DebuggerShared.Hud.Adornments { }
namespace DebuggerShared.Dialogs { }
namespace DebuggerShared.Commands.BugHit { }
namespace DebuggerShared.Transformation.DataToString.Configuration { }
namespace DebuggerShared.Visualizer.DiffViewer { }
namespace SolvaVex.DebuggerSharedPro.Services.CompareWindowService { }
// 010's EditorIntellisenseHintsService imports these but takes nothing from them.
namespace SolvaVex.Infrastructure.Common.Extension_Methods.System.Linq { }
namespace SolvaVex.Debugger.DebuggerApi { }
namespace SolvaVex.Debugger.DebuggerApi.Conversions { }
namespace DebuggerShared.Conversions { }
// 010's PredictDataTipInfoObtainer imports this but takes nothing from it (its syntax helpers stand in DebuggerShared.Roslyn).
namespace DebuggerShared.Roslyn.Extensions { }
// 010's LINQ analysis UI (the part's adornment factory, the breadcrumbs, the results states) imports these but takes nothing from them.
namespace DebuggerShared.Hud.Implementation.Settings { }
namespace DebuggerShared.Hud.Interfaces { }
namespace DebuggerShared.Hud.Parts { }
namespace DebuggerShared.Services.Commands { }
namespace SolvaVex.Infrastructure.DataValues.Extensions { }
namespace SolvaVex.Infrastructure.Common.Extension_Methods { }
// 010's part data tip window and the data tip replacement's provider import these but take nothing from them.
namespace DebuggerShared.Extension_Methods.EventArgs { }
namespace SolvaVex.DebuggerShared.Contracts { }
namespace SolvaVex.DebuggerShared.Services.ErrorNotification { }
namespace SolvaVex.DebuggerSharedPro.Commands.Common { }
namespace SolvaVex.DebuggerSharedPro.Debugging.Diagnostics { }
namespace SolvaVex.DebuggerSharedPro.Debugging.Discovery { }
namespace SolvaVex.DebuggerSharedPro.Visualizer.Predict.ArrayRow { }
namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchList { }
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Live { }
namespace DebuggerShared.Hud.Implementation.PartDataTip { }
namespace DebuggerShared.Services.Debugging.DebugEvents { }
namespace DebuggerShared.Services.Monitoring.MonitoringEvents { }
// 010's Predict branch view model (PredictIteratableExpressionViewModel) and if-statement adornment factory import these but take nothing from them.
namespace DebuggerShared.Hud.Implementation.Common { }
namespace DebuggerShared.Hud.DocumentControlAdorners { }
namespace DebuggerShared.Visualizer.Predict.PredictDataTip { }
namespace DebuggerShared.Visualizer.Predict.PredictDataTip.Explanations { }
namespace DebuggerShared.Vsx { }
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Precognition.PredictEndOfMethod.Parts.Loops { }
// 010's PostExceptionAdornmentFactory imports this but takes nothing from it.
namespace DebuggerShared.Hud.Identifier { }
// The Share files (OzDebuggerStateExtractor, ShareViewModel) import these and take nothing from them.
namespace DebuggerShared.Package.DataValues { }
namespace DebuggerShared.Visualizer.Engine.ExpressionEvaluator { }
namespace DebuggerShared.Visualizer.Engine.Import { }
namespace DebuggerShared.Visualizer.StatementsVisualization.BooleanGraph { }
namespace DebuggerShared.Visualizer.StatementsVisualization.InPlaceVisualization { }
namespace SolvaVex.DebuggerSharedPro.Services.Share.Decoration { }
namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor.Intellisense { }
namespace SafeDebuggerShared.Package { }
namespace SolvaVex.Infrastructure.Common.Converters { }
namespace DebuggerShared.Hud.Implementation.Precognition.PredictDataTip { }
// wip-hud6: 010's PinnedVisualization imports this but takes nothing from it.
namespace DebuggerShared.Services.Interfaces { }
// 010's FluentExpressionOrchestrator imports these but takes nothing from them.
namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExceptions { }
namespace SolvaVex.Infrastructure.Common.Threading { }
namespace SolvaVex.Infrastructure.Common.UI.VSEnvironmentColor { }
namespace DebuggerShared.Services.VsServices { }
