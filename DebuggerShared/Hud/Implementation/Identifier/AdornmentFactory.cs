using DebuggerShared.Services;

namespace DebuggerShared.Hud.Implementation.Identifier
{
    /// <summary>What every HUD adornment factory gives: the view model of a target it shows.</summary>
    public abstract class AdornmentFactory
    {
        public abstract ObservableObject CreateViewModel(VisualizationTarget visualizationTarget);
    }
}
