/*
 * Holds the observable list of context-action items for the margin and an IsActive flag.
 */
using System.Collections.ObjectModel;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextActions;

namespace Visualizer2010.Margin
{
    public class QuickActionsViewModel : ObservableObject
    {
        private readonly ObservableCollection<ContextActionsViewModel> _marginItems = new ObservableCollection<ContextActionsViewModel>();
        public ObservableCollection<ContextActionsViewModel> MarginItems => _marginItems;    
        
        private bool _isActive;

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Returning on an equal value means PropertyChanged is raised only on a real
                // change.
                if (_isActive == value)
                    return;
                
                _isActive = value;
                RaisePropertyChanged(nameof(IsActive));
            }
        }
    }
}
