/*
 * Opens the options dialog through MEF. The container builds one provider and passes in a
 * compare-tools finder when one is exported. Each call opens the modal options window on the
 * requested tab, or on the HUD tab when no tab is given.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Compare;
using DebuggerShared.Dialogs;
using DebuggerShared.Package.Menus.MenuCommands;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Dialogs.Options;
using SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.Options;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.Options
{
    [Export(typeof(IOptionWindowProvider))]
    public class OptionWindowProvider : IOptionWindowProvider
    {

        readonly ICompareToolsFinder _compareToolsFinder;

        [ImportingConstructor]
        public OptionWindowProvider([Import(AllowDefault = true)]ICompareToolsFinder compareToolsFinder)
        {
            // Any failure is logged without showing UI and then swallowed, so the constructor
            // still completes.
            try
            {
                _compareToolsFinder = compareToolsFinder;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public void ShowOptions()
        {
            ShowOptions(OptionsTabEnum.HUD);
        }

        public void ShowOptions(OptionsTabEnum tabToShow)
        {
            OptionsWindow.ShowOptions(tabToShow, _compareToolsFinder);
        }
    }
}
