using System;
using DebuggerShared.Services;

namespace SolvaVex.DebuggerSharedPro.UI
{
    /// <summary>The view model of a SolvaVex dialog: it says when the dialog is done, with its result (true: OK, false: cancelled).</summary>
    public abstract class SolvaVexDialogViewModelBase : ObservableObject
    {
        /// <summary>The dialog is done; its window closes with this result.</summary>
        public event Action<bool?> Closed;

        protected virtual void OnClosed(bool? dialogResult)
        {
            Closed?.Invoke(dialogResult);
        }
    }
}
