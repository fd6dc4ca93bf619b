using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;

namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SimplifyJoystickAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public SimplifyJoystickAdornmentFactory(CompleteExpressionViewModelRepository repository)
        {
            _repository = repository;
        }

        protected override FrameworkElement CreateView() => new SimplifyJoystickView();

        public override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget) => new SimplifyJoystickViewModel(_repository);
    }
}
