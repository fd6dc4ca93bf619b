/*
 * Lists symbols for a popup and navigates the editor whenever the selected symbol is set. This
 * includes once in the constructor for the first symbol, so the list must hold at least one entry.
 */
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.ContextActions.QuickActions.Breakpoints;
using System.Collections.Generic;
using System.Windows.Input;

namespace SolvaVex.DebuggerSharedPro.ContextActions
{
    public class StackFramePopupViewModel : ObservableObject
    {
        private ISymbol _selectedSymbol;

        public StackFramePopupViewModel(IList<ISymbol> symbols)
        {
            Symbols = symbols;
            SelectedSymbol = symbols[0];

            ClickCommand = new RelayCommand(Execute);
        }

        private void Execute(object o)
        {
        }

        public ISymbol SelectedSymbol
        {
            get => _selectedSymbol;
            set
            {
                // Navigation runs before the value is stored, and its result is ignored, so the
                // selection changes even when the location is in metadata.
                VisualStudioNavigation.GoToSymbolLocation(value);
                _selectedSymbol = value;
                RaisePropertyChanged(nameof(SelectedSymbol));
            }
        }

        public IList<ISymbol> Symbols { get; }

        public ICommand ClickCommand { get; set; }
    }
}
