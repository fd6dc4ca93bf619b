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
