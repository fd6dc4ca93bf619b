/*
 * Holds the list of exception entries shown in the details window, the selected entry, a flag for
 * whether any entries exist and the text shown when none do. The delete command removes one entry
 * and moves the selection to a neighbour, keeping the flag in step with the list.
 */
using JetBrains.Annotations;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Extension_Methods.DotNet_Extensions;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions.ViewModels
{
    public class ExceptionsDetailsViewModel : ObservableObject
    {
        private RelayCommand _deleteCommand;
        private ExceptionsToolWindowViewModel _selectedItem;
        private bool _hasValues;
        private string _messageOnEmptyWindow;
        private ObservableCollection<ExceptionsToolWindowViewModel> _exceptionsToolWindowViewModels;

        /// <summary>
        /// When the list starts non-empty, the most recent entry, the last one, is selected.
        /// </summary>
        public ExceptionsDetailsViewModel(ObservableCollection<ExceptionsToolWindowViewModel> exceptions)
        {
            ExceptionsToolWindowViewModels = exceptions;
            MessageOnEmptyWindow =
                "No exceptions were selected. To view an exception, use the 'View Exception Details' Quick Action when there is an exception in scope.";
            if (ExceptionsToolWindowViewModels.Count > 0)
            {
                SelectedItem = ExceptionsToolWindowViewModels.Last();
            }
        }

        /// <summary>
        /// The command is created on first use and has no can-execute check.
        /// </summary>
        public RelayCommand DeleteCommand =>
            _deleteCommand ?? (_deleteCommand = new RelayCommand(Delete, null));

        /// <summary>
        /// Arguments that are not an entry are ignored. With [A, B, C], deleting B at index 1
        /// selects A. Deleting A at index 0 leaves [B, C] and selects B. Deleting the only
        /// remaining entry selects null.
        /// </summary>
        private void Delete(object obj)
        {
            if (!(obj is ExceptionsToolWindowViewModel exceptionsModel))
            {
                return;
            }

            int index = ExceptionsToolWindowViewModels.IndexOf(exceptionsModel);
            ExceptionsToolWindowViewModels.Remove(exceptionsModel);

            // Removing from the collection does not go through the property setter, so the flag is
            // recomputed here.
            HasValues = ExceptionsToolWindowViewModels.Count > 0;

            if (index > 0)
            {
                SelectedItem = ExceptionsToolWindowViewModels[index - 1];
            }
            else
            {
                SelectedItem = HasValues ? ExceptionsToolWindowViewModels[index] : null;
            }
        }

        public ExceptionsToolWindowViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                Set(ref _selectedItem, value);
            }
        }

        public bool HasValues
        {
            get => _hasValues;
            set
            {
                Set(ref _hasValues, value);
            }
        }

        public ObservableCollection<ExceptionsToolWindowViewModel> ExceptionsToolWindowViewModels
        {
            get => _exceptionsToolWindowViewModels;
            // Replacing the collection recomputes HasValues, and a null collection counts as
            // empty.
            private set
            {
                if (_exceptionsToolWindowViewModels != value)
                {
                    _exceptionsToolWindowViewModels = value;
                    HasValues = _exceptionsToolWindowViewModels?.Count > 0;
                    RaisePropertyChanged(() => ExceptionsToolWindowViewModels);
                }
            }
        }

        [UsedImplicitly] public string MessageOnEmptyWindow
        {
            get => _messageOnEmptyWindow;
            set
            {
                Set(ref _messageOnEmptyWindow, value);
            }
        }
    }
}
