using System;
using System.Collections.Generic;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace DebuggerShared.Services
{
    /// <summary>
    /// Watches Visual Studio's UI contexts (design mode, no solution …) and raises <see cref="OnMatch"/> whenever one of
    /// the given contexts becomes active.
    /// </summary>
    public class VSCmdUiContextObserver : IVsSelectionEvents, IDisposable
    {
        private readonly IVsMonitorSelection _monitorSelection;
        private readonly HashSet<uint> _cookies = new HashSet<uint>();
        private readonly uint _selectionEventsCookie;

        public VSCmdUiContextObserver(params Guid[] uiContexts)
        {
            _monitorSelection = VisualStudioServices.MonitorSelection;
            foreach (var context in uiContexts)
            {
                Guid guid = context;
                ErrorHandler.ThrowOnFailure(_monitorSelection.GetCmdUIContextCookie(ref guid, out uint cookie));
                _cookies.Add(cookie);
            }

            ErrorHandler.ThrowOnFailure(_monitorSelection.AdviseSelectionEvents(this, out _selectionEventsCookie));
        }

        public event EventHandler OnMatch;

        public int OnCmdUIContextChanged(uint dwCmdUICookie, int fActive)
        {
            if (fActive != 0 && _cookies.Contains(dwCmdUICookie))
            {
                OnMatch?.Invoke(this, System.EventArgs.Empty);
            }

            return VSConstants.S_OK;
        }

        public int OnElementValueChanged(uint elementid, object varValueOld, object varValueNew) => VSConstants.S_OK;

        public int OnSelectionChanged(IVsHierarchy pHierOld, uint itemidOld, IVsMultiItemSelect pMISOld, ISelectionContainer pSCOld,
            IVsHierarchy pHierNew, uint itemidNew, IVsMultiItemSelect pMISNew, ISelectionContainer pSCNew) => VSConstants.S_OK;

        public void Dispose()
        {
            _monitorSelection.UnadviseSelectionEvents(_selectionEventsCookie);
        }
    }
}
