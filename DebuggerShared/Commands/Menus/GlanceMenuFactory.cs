using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Settings;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Menus
{
    /// <summary>
    /// The glance menu of the Predict bar: where values are shown in the code (as the options window offers it), the
    /// current choice checked; a choice is saved and the values over the code are worked out again.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GlanceMenuFactory : MenuFactory<ExpressionTextAndValue>
    {
        private static readonly Tuple<GlanceModeType, string>[] Modes =
        {
            Tuple.Create(GlanceModeType.Everywhere, "Show values everywhere"),
            Tuple.Create(GlanceModeType.OnCurrentLine, "Show values only on yellow line"),
            Tuple.Create(GlanceModeType.DontGlance, "Don't show values")
        };

        private readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public GlanceMenuFactory(CompleteExpressionViewModelRepository repository)
        {
            try
            {
                _repository = repository;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public IEnumerable<MenuItemViewModel> GetMenuItems(ExpressionTextAndValue context)
        {
            foreach (Tuple<GlanceModeType, string> mode in Modes)
            {
                GlanceModeType glanceMode = mode.Item1;
                yield return new MenuItemViewModel
                {
                    Header = mode.Item2,
                    IsVisible = true,
                    IsChecked = BugAidSettings.Default.GlanceMode == (int)glanceMode,
                    CommandParameter = context,
                    Command = new RelayCommand(_ => SetGlanceMode(glanceMode))
                };
            }
        }

        private void SetGlanceMode(GlanceModeType glanceMode)
        {
            BugAidSettings.Default.GlanceMode = (int)glanceMode;
            BugAidSettings.Default.Save();
            _repository.RequestUpdate();
        }
    }
}
