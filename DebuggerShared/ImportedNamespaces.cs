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
// (not DebuggerShared.Debugger: declared, it hides EnvDTE's Debugger from code in DebuggerShared.*; MakeObjectIdCommand's using of it is commented out)
