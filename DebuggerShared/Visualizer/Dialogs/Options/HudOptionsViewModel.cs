using System.ComponentModel;
using System.Windows.Input;
using DebuggerShared.Helpers;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    /// <summary>The options window's HUD part: "Reset Location" puts the simplify-boxes back below the code line.</summary>
    public class HudOptionsViewModel
    {
        private readonly BugAidSettings _settings;
        private readonly RelayCommand _resetPositionCommand;

        public HudOptionsViewModel(BugAidSettings settings)
        {
            _settings = settings;
            _resetPositionCommand = new RelayCommand(_ => _settings.SimplifyBoxesShouldBeAboveLine = false, _ => _settings.SimplifyBoxesShouldBeAboveLine);
            _settings.PropertyChanged += OnSettingsChanged;
        }

        public ICommand ResetPositionCommand => _resetPositionCommand;

        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BugAidSettings.SimplifyBoxesShouldBeAboveLine))
                _resetPositionCommand.RaiseCanExecuteChanged();
        }

        public void OnWindowClosed()
        {
            _settings.PropertyChanged -= OnSettingsChanged;
        }
    }
}
