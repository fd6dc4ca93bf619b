/*
 * Tracepoint editor controller: it builds tracepoint locations and extra data from Roslyn property
 * symbols or debugger values, hands them to the shared TracepointsManager, and opens the message
 * editor on the result. Each add or update made here goes through the manager, which stamps a
 * fresh revision number. The controller then tracks the returned info as the currently edited
 * breakpoint. Methods that act on the edited tracepoint need an editor session first:
 * UpdateCurrentlyEditedTracepoint throws without one, and CanAddToCurrentlyEditedTracepoint
 * reports false.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using DebuggerShared;
using DebuggerShared.Services;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.Visualizer.Tracepoints;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerShared.UI;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;

namespace SolvaVex.DebuggerSharedPro.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class TracepointEditorWindowController : BreakpointEditorWindowControllerBase<TracepointInfo, TracepointEditorViewModel>
    {
        [ImportingConstructor]
        public TracepointEditorWindowController(TracepointsManager manager, BreakpointOnPropertyHelper helper)
            : base(manager, helper)
        {
        }

        /// <summary>
        /// Re-registers the edited tracepoint under its existing Guid and location with the new
        /// message. When additionalData is null, the current tracepoint's own data is reused, cast
        /// to TracepointAdditionalData. The info the manager returns carries the new revision
        /// number and replaces the edited one.
        /// </summary>
        public void UpdateCurrentlyEditedTracepoint(string msg, TracepointAdditionalData additionalData = null)
        {
            if (CurrentlyEditedBreakpoint == null)
            {
                throw new InvalidOperationException("There is no currently edited tracepoint");
            }

            var info = TracepointsManager.AddOrUpdateTracepoint(CurrentlyEditedBreakpoint.Identifier.Guid, CurrentlyEditedBreakpoint.Location, additionalData ?? (TracepointAdditionalData)CurrentlyEditedBreakpoint.AdditionalData, msg);
            SetCurrentlyEditedBreakpoint(info);
        }

        /// <summary>
        /// Appends text to the editor's expression with one space between, skipping null or empty
        /// parts: expression "a" plus "b" gives "a b", while an empty expression plus "b" gives
        /// just "b".
        /// </summary>
        public void AddTextToCurrentlyEditedTracepoint(string addedText)
        {
            var editedTracepoint = ((FrameworkElement)EditorWindow).DataContext as TracepointEditorViewModel;
            string[] operand = new string[] { editedTracepoint.Expression, addedText };
            editedTracepoint.Expression = string.Join(" ", operand.Where(op => !string.IsNullOrEmpty(op)));
        }

        /// <summary>
        /// Builds a setter tracepoint from a Roslyn property symbol instead of a live debugger
        /// value. The object id is left null with CanHaveObjectId set, and the class name is
        /// rendered in the C# error message display format.
        /// </summary>
        public void AddSetterOnProperty(IPropertySymbol propertySymbol)
        {
            FunctionBreakpointLocation location = new FunctionBreakpointLocation(Helper.ComposePropertySetterMethodName(propertySymbol), 1, 1);
            TracepointAdditionalData functionBreakpointAdditionalData = new TracepointAdditionalData
            {
                ClassName = propertySymbol.ContainingType.Name,
                PropertyName = propertySymbol.Name,
                CanHaveObjectId = true,
                ObjectId = null,
                FullyQualifiedClassName = propertySymbol.ContainingType.ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat),
                BreakpointKind = BreakpointInfoKind.SetterMethod,
                BreakpointTargetType = BreakpointTargetType.Property
            };

            AddTracepoint(location, functionBreakpointAdditionalData, CreateDefaultMessage(functionBreakpointAdditionalData.PropertyName));
        }

        /// <summary>
        /// Doubled braces are literal in an interpolated string, so for property Name this yields
        /// "Name was set to {value} on {this}", with the placeholders kept as text in the
        /// tracepoint message.
        /// </summary>
        private static string CreateDefaultMessage(string propertyName)
        {
            return $"{propertyName} was set to {{value}} on {{this}}";
        }

        /// <summary>
        /// IsNewlyCreated is set before the argument checks, so it holds the new value even when
        /// the call throws. The kind taken from the debugger value gains the
        /// WithinConditionalStatement flag, and useDefaultMessage false yields an empty message.
        /// </summary>
        public void AddSetterTracepoint([NotNull] DebugValue debugValue, bool useDefaultMessage = true, bool isNewlyCreated = true)
        {
            IsNewlyCreated = isNewlyCreated;

            if (debugValue == null)
            {
                throw new ArgumentNullException(nameof(debugValue));
            }

            if (!Helper.IsValidForASetterBreakpoint(debugValue))
            {
                throw new ArgumentException("The specified value cannot be assigned with a setter tracepoint!", nameof(debugValue));
            }

            FunctionBreakpointLocation location = new FunctionBreakpointLocation(Helper.GetPropertySetterMethodName(debugValue), 1, 1);
            TracepointAdditionalData additionalData = Helper.GetAdditionalInfoFromDebugValue<TracepointAdditionalData>(debugValue, true);
            additionalData.BreakpointKind |= BreakpointInfoKind.WithinConditionalStatement;
            var message = useDefaultMessage ? CreateDefaultMessage(additionalData.PropertyName) : String.Empty;
            AddTracepoint(location, additionalData, message, isNewlyCreated);
        }

        /// <summary>
        /// The manager decides whether an alive tracepoint at this location is reused. The editor
        /// is then opened on the result of Clone, not on the instance the manager returned.
        /// </summary>
        public void AddTracepoint([NotNull] BreakpointLocation location, [NotNull] TracepointAdditionalData additionalData,
  string message, bool isNewlyCreated = true)
        {
            IsNewlyCreated = isNewlyCreated;

            TracepointInfo info = TracepointsManager.AddTracepoint(location, additionalData, message, isNewlyCreated);
            TracepointInfo clone = info.Clone();
            OpenEditor(clone, isNewlyCreated);
        }

        public TracepointInfo GetTracepointOnLine(string filePath, int line)
        {
            return TracepointsManager.GetTracepointOnLine(filePath, line);
        }

        public TracepointInfo GetTracepointInfoOnLocation(BreakpointLocation location)
        {
            return TracepointsManager.GetBreakpointOnLocation(location);
        }

        protected override SolvaVexModelessWindow CreateEditorWindow(TracepointInfo info)
        {
            return CreateWindow<TracepointMessageEditorWindow>();
        }

        /// <summary>
        /// The viewed tracepoint is refreshed only when
        /// TracepointAdditionalData.IsSameRevisionNumber matches the incoming info against the
        /// edited one.
        /// </summary>
        protected override bool ShouldUpdateViewedBreakpoint(TracepointInfo info)
        {
            return TracepointAdditionalData.IsSameRevisionNumber(info, CurrentlyEditedBreakpoint);
        }

        /// <summary>
        /// Narrows the base class Manager to TracepointsManager and throws
        /// InvalidOperationException when it is any other type.
        /// </summary>
        private TracepointsManager TracepointsManager
        {
            get
            {
                var manager = Manager as TracepointsManager;
                if (manager == null)
                {
                    throw new InvalidOperationException("Unable to retrieve the tracepoints manager!");
                }
                return manager;
            }
        }

        /// <summary>
        /// Returns false with no edited tracepoint, or when its kind equals exactly
        /// WithinConditionalStatement. The test is plain equality, so a kind combining that flag
        /// with another flag does not match it. Otherwise the result follows IsEditorOpen.
        /// </summary>
        public bool CanAddToCurrentlyEditedTracepoint()
        {
            if (CurrentlyEditedBreakpoint == null)
            {
                return false;
            }

            var tracepointAdditionalData = CurrentlyEditedBreakpoint.AdditionalData as TracepointAdditionalData;
            if (tracepointAdditionalData != null)
            {
                if (tracepointAdditionalData.BreakpointKind.Equals(BreakpointInfoKind.WithinConditionalStatement))
                {
                    return false;
                }
            }

            return IsEditorOpen;
        }
    }
}
