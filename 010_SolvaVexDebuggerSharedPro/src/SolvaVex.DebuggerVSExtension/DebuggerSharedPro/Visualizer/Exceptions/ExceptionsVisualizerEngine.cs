/*
 * Keeps one shared observable list of captured exception view models and shows it in the
 * exceptions tool window. Show builds a view model for the exception and gives it a debugger
 * object id. AddOrUpdateExceptionViewModel then appends it, keeps the list as it is when an equal
 * chain is already listed, or replaces the listed entry with the same id. The window gets a new
 * details context over the same list, with the matching entry selected. Lookups only consider
 * CurrentSession entries, and entering design mode demotes every entry to PreviousSession. Start
 * hooks theme changes and hides the window in design mode or when there is no solution or an empty
 * one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.VisualStudio;
using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions.ViewModels;
using Microsoft.VisualStudio.Shell;
using SolvaVex.DebuggerSharedPro.Commands.Menus;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions
{
    using System.Collections.ObjectModel;
    using global::DebuggerShared.Extension_Methods;
    using global::DebuggerShared.Services;
    using global::DebuggerShared.Services.ErrorNotification;
    using global::DebuggerShared.Services.EventArgs;
    using global::DebuggerShared.Services.Exceptions;
    using global::DebuggerShared.Themes;

    /// <summary>
    /// Exported as one shared MEF part, so every importer works on the same exception list.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), InheritedExport]
    public class ExceptionsVisualizerEngine : IStartable
    {
        /// <summary>
        /// Holds every entry shown by each details view model; entries are appended, removed or
        /// overwritten in place.
        /// </summary>
        private readonly ObservableCollection<ExceptionsToolWindowViewModel> _exceptionsToolWindowViewModels = new ObservableCollection<ExceptionsToolWindowViewModel>();
        private readonly IRoslynServices _roslynServices;
        private readonly IThemingManager _themingManager;
        private readonly SearchMenuFactory _searchMenuFactory;
        /// <summary>
        /// Kept in a field so the observer and its OnMatch subscription stay referenced after Start
        /// returns.
        /// </summary>
        private VSCmdUiContextObserver _cmdUiContextObserver;

        [ImportingConstructor]
        public ExceptionsVisualizerEngine(IRoslynServices roslynServices, IThemingManager themingManager, SearchMenuFactory searchMenuFactory)
        {
            // Failures here are logged without showing the error UI, and construction still
            // completes.
            try
            {
                _roslynServices = roslynServices;
                _themingManager = themingManager;
                _searchMenuFactory = searchMenuFactory;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Settings);
            }
        }

        public void Start()
        {
            // A theme change restyles every inner exception of every listed entry,
            // previous-session ones included.
            _themingManager.ThemeChanged += (sender, args) =>
            {
                _exceptionsToolWindowViewModels.SelectMany(w => w.InnerExceptions).ForEach(ie => ie.UpdateExceptionWindowToMatchCurrentTheme());
            };

            // Set up context to hide tool window if design mode, no solution or empty solution
            _cmdUiContextObserver = new VSCmdUiContextObserver(VSConstants.UICONTEXT_DesignMode, VSConstants.UICONTEXT_EmptySolution, VSConstants.UICONTEXT_NoSolution);
            _cmdUiContextObserver.OnMatch += OnVisualStudioEventMatchToCriteria;
        }

        private void OnVisualStudioEventMatchToCriteria(object sender, EventArgs eventArgs)
        {
            HideToolWindowIfVisible();
        }

        public bool CanWaitForIdle => true;

        public void Show(ISolvaVexExceptionDetails exception)
        {
            // Subscribes on every call, so the demotion handler may run once per earlier Show;
            // repeated runs set the same state.
            VisualStudioEvents.DebuggerEnterDesignMode += OnEnterDesignMode;
            GetToolWindowPaneWithDataContext(exception).WindowFrame.Show();
        }

        private IToolWindowPane<ExceptionsControl> GetToolWindowPaneWithDataContext(ISolvaVexExceptionDetails exception)
        {
            var exceptionsToolWindow = VisualStudioServices.ToolWindowFactory.GetToolWindow<ExceptionsControl>();
            var exceptionsToolWindowViewModel = AddOrUpdateExceptionViewModel(exception);
            // The context is rebuilt on each call but wraps the same shared list, so earlier
            // exceptions stay listed.
            exceptionsToolWindow.ContentControl.DataContext = new ExceptionsDetailsViewModel(_exceptionsToolWindowViewModels);

            var exceptionsDetailsDataContext = (ExceptionsDetailsViewModel)exceptionsToolWindow.ContentControl.DataContext;
            // Selects the stored entry with an equal chain, which may be an older instance rather
            // than the model just built.
            exceptionsDetailsDataContext.SelectedItem = GetPresentedException(exceptionsToolWindowViewModel);
            return exceptionsToolWindow;
        }

        /// <summary>
        /// There are three outcomes. If the id is not yet listed for this session, the model is
        /// appended. If the id is listed and some current entry has an equal chain, the list is
        /// left alone. If the id is listed but the chain changed, that entry is overwritten. The
        /// newly built model is returned in every case, even when it was not stored.
        /// </summary>
        public ExceptionsToolWindowViewModel AddOrUpdateExceptionViewModel(ISolvaVexExceptionDetails exception)
        {
            var vm = CreateVM(exception);

            // Passing true creates an object id when the value has none and can take one.
            vm.ExceptionId = GetExceptionObjectId(exception.ExceptionValue, toGenerateIfHasNotObjectId: true);

            foreach (var exceptionViewModel in vm.InnerExceptions)
            {
                // Each inner exception caches its details before the model is compared or stored.
                exceptionViewModel.CacheExceptionDetails();
            }

            if (!IsObjectIdIsAlreadyPresented(vm.ExceptionId))
            {
                var innerExceptionsId = GetInnerExceptionsObjectIds(exception);
                // A new wrapper removes current-session entries whose id belongs to one of its
                // inner exceptions, so those exceptions are not also listed on their own.
                _exceptionsToolWindowViewModels.RemoveWhere(model => model.RelevanceState == ExceptionRelevanceState.CurrentSession && innerExceptionsId.Contains(model.ExceptionId));
                AddToCollectionOfExceptions(vm);
                return vm;
            }

            // An equal chain anywhere in the current session counts as already shown, even if that
            // entry has a different id.
            if (BelongsToCurrentSessionAndHasIdenticalInnerExceptions(vm))
            {
                return vm;
            }

            // An index always exists here, because IsObjectIdIsAlreadyPresented just found an
            // entry meeting the same two conditions.
            int indexOfExceptionWometoChange = _exceptionsToolWindowViewModels.FirstIndexWhere((presentedException, i) => presentedException.RelevanceState == ExceptionRelevanceState.CurrentSession &&
                                                                                                                          presentedException.ExceptionId == vm.ExceptionId);
            _exceptionsToolWindowViewModels[indexOfExceptionWometoChange] = vm;
            return vm;
        }

        public ExceptionsToolWindowViewModel CreateVM(ISolvaVexExceptionDetails exception)
        {
            return new ExceptionsToolWindowViewModel(exception, _roslynServices, _themingManager, _searchMenuFactory)
            {
                RelevanceState = ExceptionRelevanceState.CurrentSession
            };
        }

        private bool IsObjectIdIsAlreadyPresented(string exceptionId)
        {
            return _exceptionsToolWindowViewModels.Any(item =>
              item.RelevanceState == ExceptionRelevanceState.CurrentSession &&  item.ExceptionId == exceptionId);
        }

        private ExceptionsToolWindowViewModel GetPresentedException(ExceptionsToolWindowViewModel exceptionsToolWindowViewModel)
        {
            // First throws when no current-session entry has an equal chain; it relies on
            // AddOrUpdateExceptionViewModel having just stored or found one.
            return _exceptionsToolWindowViewModels.First(item =>
                TrailedExceptionAreEqual(item, exceptionsToolWindowViewModel) && item.RelevanceState == ExceptionRelevanceState.CurrentSession);
        }

        private bool BelongsToCurrentSessionAndHasIdenticalInnerExceptions([NotNull] ExceptionsToolWindowViewModel exceptionToolWindow)
        {
            return _exceptionsToolWindowViewModels.Any(item =>
                TrailedExceptionAreEqual(item, exceptionToolWindow)
                    && item.RelevanceState == ExceptionRelevanceState.CurrentSession);
        }

        private bool TrailedExceptionAreEqual(ExceptionsToolWindowViewModel item, ExceptionsToolWindowViewModel exceptionToolWindow)
        {
            var comparer = new ExceptionViewModelEqualityCompare();
            // Chains match only when they have the same length and each pair agrees on type name,
            // message and call stack.
            return item.InnerExceptions.SequenceEqual(exceptionToolWindow.InnerExceptions, comparer);
        }

        /// <summary>
        /// Returns empty text when the value is not a DebugValue, or when the re-evaluated result
        /// lacks object-id support. It also returns empty text when the result has no id and
        /// generation is off or not possible.
        /// </summary>
        private static string GetExceptionObjectId(IDataValue exception, bool toGenerateIfHasNotObjectId)
        {
            var exceptionAsDebugValue = exception as global::DebuggerShared.DebugValue;
            if (exceptionAsDebugValue == null)
            {
                return string.Empty;
            }

            var exceptionWithId = VisualStudioServices.DteDebugger.EvaluateWithSideEffects(exceptionAsDebugValue.InternalName, 10000) as global::DebuggerShared.Helpers.ISupportsObjectId;
            if (exceptionWithId == null)
            {
                return string.Empty;
            }

            string exceptionObjectId;

            if (exceptionWithId.HasObjectId())
            {
                exceptionObjectId = exceptionWithId.GetObjectIdAsText();
            }
            else
            {
                exceptionObjectId = toGenerateIfHasNotObjectId && exceptionWithId.CanHaveObjectId() ? exceptionWithId.MakeObjectId() : string.Empty;
            }

            return exceptionObjectId;
        }

        private void AddToCollectionOfExceptions(ExceptionsToolWindowViewModel exceptionsToolWindowViewModel)
        {
            _exceptionsToolWindowViewModels.Add(exceptionsToolWindowViewModel);
        }

        private void OnEnterDesignMode(object sender, DebugModeChangedEventArgs e)
        {
            foreach (ExceptionsToolWindowViewModel relevanceState in _exceptionsToolWindowViewModels)
            {
                // Demoted entries stay listed but drop out of every lookup, since all of them
                // filter on CurrentSession.
                relevanceState.RelevanceState = ExceptionRelevanceState.PreviousSession;
            }
        }

        public void Show()
        {
            VisualStudioServices.ToolWindowFactory.GetToolWindow<ExceptionsControl>().WindowFrame.Show();
        }

        private IEnumerable<string> GetInnerExceptionsObjectIds(ISolvaVexExceptionDetails exception)
        {
            var innerExceptionsId = new List<string>();
            // The walk is capped at 500 values, and false only reads existing ids without creating
            // new ones.
            GetFlattenInnerExceptions(exception.ExceptionValue).Take(500).ToList().ForEach(dv => innerExceptionsId.Add(GetExceptionObjectId(dv, false)));
            // Values without an id give empty text, which is dropped so it matches nothing in the
            // removal step.
            innerExceptionsId.RemoveAll(string.IsNullOrEmpty);
            return innerExceptionsId;
        }

        private IEnumerable<IDataValue> GetFlattenInnerExceptions(IDataValue dataValue)
        {
            return dataValue.Generate(GetInnerException);
        }

        private static IDataValue GetInnerException(IDataValue dv)
        {
            // Gives null instead of the member when InnerException is not a DebugValue or holds
            // null; this is the step passed to Generate.
            var memberAsException = dv.GetMemberForComparison("InnerException");
            return !(memberAsException is global::DebuggerShared.DebugValue) || memberAsException.IsNull
                ? null
                : memberAsException;
        }

        private void HideToolWindowIfVisible()
        {
            const string mySupermassiveLoveGuid = "B67AB8FF-B494-4592-BF21-EA42BC3E5F43";
            // The window is only fetched when the factory reports one registered under this GUID.
            if (VisualStudioServices.ToolWindowFactory.ToolWindowExists(Guid.Parse(mySupermassiveLoveGuid)))
            {
                var window = VisualStudioServices.ToolWindowFactory.GetToolWindow<ExceptionsControl>();
                // IsVisible returns S_OK when the frame is visible. A null window or frame makes
                // the comparison false, so nothing is hidden.
                if (window?.WindowFrame?.IsVisible() == VSConstants.S_OK)
                {
                    window.WindowFrame.Hide();
                }
            }
        }
    }
}
