using DebuggerShared.Services;

namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    /// <summary>Whether SolvaVex highlights the current statement (else Visual Studio's marker stays, with the values shown).</summary>
    public class SimplifyJoystickViewModel : ObservableObject
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        public SimplifyJoystickViewModel(CompleteExpressionViewModelRepository repository)
        {
            _repository = repository;
        }

        public bool IsHighlighted
        {
            get => _repository.CurrentDisplayType == StatementDisplayType.Highlight;
            set
            {
                _repository.SwitchDisplayType(value ? StatementDisplayType.Highlight : StatementDisplayType.Evaluation);
                RaisePropertyChanged();
            }
        }
    }
}
