/*
 * Contract for showing and hiding a results view, with a visibility flag and a notification raised
 * on hide.
 */
using System;

namespace SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis
{
    public interface IFluentPartResultsViewerDispatcher
    {
        event EventHandler OnHide;

        void ShowResults();
        void HideResult();

        bool IsVisible { get; }
    }
}
