using System.Collections.Generic;
using System.Windows;
using DebuggerShared.Commands.Menus;
using DebuggerShared.QuickActions;

namespace DebuggerShared.Visualizer.ContextActions
{
    /// <summary>A quick-actions glyph with its menu, and the line that joins it to a window opened from it.</summary>
    public class ContextActionsViewModel : MarginItemViewModel
    {
        private bool _isSubmenuOpen;

        public ContextActionsViewModel(MarginItem marginItem) : base(marginItem)
        {
        }

        public IEnumerable<MenuItemViewModel> MenuItems => MarginItem.MenuItemViewModels;

        public bool IsSubmenuOpen { get => _isSubmenuOpen; set => Set(ref _isSubmenuOpen, value); }

        /// <summary>Where the glyph is on the screen (physical pixels), for the connecting line.</summary>
        public Point MarginItemScreenCoordinates { get; set; }

        public LineConnectorViewModel LineConnectorViewModel { get; } = new LineConnectorViewModel();
    }
}
