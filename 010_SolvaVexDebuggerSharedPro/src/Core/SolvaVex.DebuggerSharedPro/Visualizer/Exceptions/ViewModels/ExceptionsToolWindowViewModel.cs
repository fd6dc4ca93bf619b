/*
 * Represents one entry in the exceptions tool window: a top-level exception and the chain reached
 * through its InnerException links, with one ExceptionViewModel per level. When no exception is
 * given, the entry is marked as an error and the list stays empty. Two commands navigate to where
 * the innermost exception was thrown and to where the outermost one was caught. The catch command
 * is enabled only when those two locations differ as text.
 */
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.Extension_Methods;

using JetBrains.Annotations;
using SolvaVex.DebuggerSharedPro.Commands.Menus;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions.ViewModels
{
    public class ExceptionsToolWindowViewModel : ObservableObject
    {
        private readonly SearchMenuFactory _searchMenuFactory;
        private ExceptionViewModel _selectedException;
        private ExceptionRelevanceState _relevanceState;
        private string _exceptionId;

        public ExceptionsToolWindowViewModel(ISolvaVexExceptionDetails exception, IRoslynServices roslynServices, IThemingManager themingManager, SearchMenuFactory searchMenuFactory)
        {
            _searchMenuFactory = searchMenuFactory;
            InnerExceptions = new ObservableCollection<ExceptionViewModel>();
            if (exception != null)
            {
                TopMostExceptionName = exception.ExceptionShortName;
                // Index 0 is the top-level exception, and later entries follow InnerException.
                // Last() is therefore the innermost exception and First() the outermost.
                var innerExceptions = exception.Generate(e => e.InnerException)
                    .Select(TryToGetExceptionViewModel).ToList();
                InnerExceptions.AddRange(innerExceptions);
            }
            else
            {
                // In this state InnerExceptions is empty and SelectedException becomes null.
                HasError = true;
                ErrorText = "Exception information is not available";
            }

            SelectedException = InnerExceptions.FirstOrDefault();

            // Each command's can-execute check guards its action.
            NavigateToExceptionOrigin = new RelayCommand(OnNavigateToExceptionOrigin, CanNavigateToExceptionOrigin);
            NavigateToExceptionHandled = new RelayCommand(OnNavigateToExceptionHandled, CanNavigateToExceptionHandled);

            ExceptionViewModel TryToGetExceptionViewModel(ISolvaVexExceptionDetails model)
            {
                return ExceptionViewModel.CreateExceptionViewModel(model, roslynServices, themingManager,
                    _searchMenuFactory);
            }
        }

        public string ExceptionId { get; set; }

        [UsedImplicitly] public ICommand NavigateToExceptionOrigin { get; private set; }
        [UsedImplicitly] public ICommand NavigateToExceptionHandled { get; private set; }

        /// <summary>
        /// HasError is tested first because Last() throws on the empty list that an error leaves.
        /// </summary>
        private bool CanNavigateToExceptionOrigin(object obj)
        {
            return !HasError && InnerExceptions.Last().GetPathToNavigateTo(FrameToNavigateTo.Thrown) != null;
        }

        private bool CanNavigateToExceptionHandled(object obj)
        {
            return !HasError && IsSecondChanceException();
        }

        internal bool IsSecondChanceException()
        {
            // weak hueristic to tell second chance exceptions -- will work fail if there are two invocations of
            // the same code file, one that throws and the other that catches; still better than nothing.
            var thrown = InnerExceptions.First().GetPathToNavigateTo(FrameToNavigateTo.Thrown);
            var caught = InnerExceptions.Last().GetPathToNavigateTo(FrameToNavigateTo.Caught);
            // The two frames are compared through their string forms. Equal text disables the
            // handled command.
            return thrown != null && caught != null && thrown.ToString() != caught.ToString();
        }

        private void OnNavigateToExceptionOrigin(object obj)
        {
            // The innermost exception is selected, which shows its stack trace, before navigating
            // to its throw site.
            SelectedException = InnerExceptions.Last();
            SelectedException.NavigateToFrame(FrameToNavigateTo.Thrown);
        }

        private void OnNavigateToExceptionHandled(object obj)
        {
            // The outermost exception is selected before navigating to the place where it was
            // caught.
            SelectedException = InnerExceptions.First();
            SelectedException.NavigateToFrame(FrameToNavigateTo.Caught);
        }

        public ObservableCollection<ExceptionViewModel> InnerExceptions { get; set; }

        public bool HasError { get; private set; }
        public string ErrorText { get; private set; }

        public ExceptionViewModel SelectedException
        {
            get => _selectedException;
            set
            {
                _selectedException = value;
                RaisePropertyChanged(() => SelectedException);
            }
        }

        /// <summary>
        /// The change notification is raised only when the value actually changes.
        /// </summary>
        public ExceptionRelevanceState RelevanceState
        {
            get { return _relevanceState; }
            set
            {
                if (_relevanceState == value)
                {
                    return;
                }

                _relevanceState = value;
                RaisePropertyChanged(() => RelevanceState);
            }
        }


        [UsedImplicitly] public string TopMostExceptionName { get; set; }
    }
}
