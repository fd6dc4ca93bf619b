using Microsoft.VisualStudio.PlatformUI;

namespace SolvaVex.DebuggerShared.UI
{
    /// <summary>
    /// The base of SolvaVex's modal dialogs. Visual Studio's <see cref="DialogWindow" /> gives it
    /// <c>ShowModal()</c>, which owns the dialog by Visual Studio's main window and keeps the IDE modal while it is open.
    /// </summary>
    public class SolvaVexDialogWindow : DialogWindow
    {
    }
}
