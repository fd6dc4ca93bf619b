/*
 * Dialog view model with an empty constructor; any behaviour comes from
 * SolvaVexDialogViewModelBase.
 */
using DebuggerShared.Extension_Methods.Linq_Extensions;
using DebuggerShared.Services;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints
{
    public class DisableJustMyCodeDebuggingViewModel : SolvaVexDialogViewModelBase
    {
        public DisableJustMyCodeDebuggingViewModel()
        {
        }
    }
}
