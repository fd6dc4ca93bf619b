/*
 * Adds the selected expression to the Visual Studio Watch window by running the Debug.AddWatch
 * command through DTE. The action is offered whenever an expression text exists and the context is
 * not WatchInOut. ExecuteImpl shortens the text with ShortenStringByRemovingDebuggerTypeProxy and
 * hands it to the public static AddWatch, which flattens line breaks before running the command.
 */
#region

using System;
using System.ComponentModel.Composition;
// using DebuggerShared.AddIn_Services; (no source holds this namespace, and the file uses nothing of it)
using DebuggerShared.Commands.Context;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.Infrastructure.Strings;
using SafeDebuggerShared.Services.Telemetries;

#endregion

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddToWatchContextCommand : ContextCommand
    {
        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.AddWatch_Self;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            // ExecuteImpl dereferences ExpressionText, so a null text must disable the action.
            return context.ExpressionText != null &&
                   !(context.SolvaVexContext == SolvaVexContext.WatchInOut);
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            AddWatch(context.ExpressionText.ShortenStringByRemovingDebuggerTypeProxy());
        }

        public static void AddWatch(string watchText)
        {
            // Only Environment.NewLine sequences are replaced: on Windows "a\r\n+ b" becomes "a +
            // b", while a lone line feed stays.
            watchText = watchText.Replace(Environment.NewLine, " ");

            VisualStudioServices.Dte.ExecuteCommand("Debug.AddWatch", watchText);
        }
    }
}
