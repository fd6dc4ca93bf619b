/*
 * Shows two CompareData values as a side-by-side diff in two AvalonEdit editors and keeps their
 * scroll positions in step. On load a first model is built on the thread pool. If both texts are
 * under 250000 characters, it is a character-level diff coloured in Deep mode. Otherwise the first
 * 250000 characters of each text are diffed line by line in Shallow mode, and a background task
 * then diffs the full texts and replaces the view. Two dependency properties report progress, and
 * closing the window cancels the shared token so that pending continuations do not run.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared.Services;
using ICSharpCode.AvalonEdit.Rendering;
using DiffPlex;
using DiffPlex.DiffBuilder;
using DiffPlex.DiffBuilder.Model;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerShared.UI;
using SolvaVex.DebuggerSharedPro.Commands.Watch;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.UI.Utils;

namespace SolvaVex.DebuggerSharedPro.Visualizer.CompareDiffWindow
{
    /// <summary>
    /// Interaction logic for CompareWindow.xaml
    /// </summary>
    public partial class CompareWindow
    {
        /// <summary>
        /// Per-side length limit: a text at or above it is cut to this many characters for the
        /// first pass, and the full model is built afterwards.
        /// </summary>
        public const int MaxLineCharactersCountToDetermineColorozingMode = 250000;

        /// <summary>
        /// Dependency property whose default is Hidden; BuildDiffViewModels sets it to Visible, and
        /// it is set back to Hidden only when loading reaches Loaded or LoadingFailed.
        /// </summary>
        public Visibility ProgressBarVisibility
        {
            get => (Visibility) base.GetValue(ProgressBarVisibilityProperty);
            set => base.SetValue(ProgressBarVisibilityProperty, value);
        }

        /// <summary>
        /// Dependency property defaulting to None; set to Loading on load, then to Loaded, to
        /// LoadingRest while the full model is built, or to LoadingFailed on any failure.
        /// </summary>
        public CurrentSessionDocumentLoadingState DocumentLoadingState
        {
            get => (CurrentSessionDocumentLoadingState) base.GetValue(DocumentLoadingStateProperty);

            set => base.SetValue(DocumentLoadingStateProperty, value);
        }

        private readonly CompareData _leftContentDataToCompare;
        private readonly CompareData _rightContentDataToCompare;
        /// <summary>
        /// Written by the background task in BuildCompleteDiffModel and read by
        /// OnCompleteDiffModelConstructed only after that task has succeeded.
        /// </summary>
        private SideBySideDiffModel _completeDiffModel;
        /// <summary>
        /// Token of _cancellationTokenSource, shared by the first pass, the background build and
        /// both of its continuations; it is cancelled only in OnClosing.
        /// </summary>
        private readonly CancellationToken _cancelationToken;
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Null unless the first pass was truncated; OnClosing cancels only while this task is
        /// still running.
        /// </summary>
        private Task _buildCompleteDiffModelTask;

        public CompareWindow()
        {
            InitializeComponent();
        }

        public CompareWindow(CompareData leftSideData, CompareData rightSideData)
        {
            InitializeComponent();
            _cancellationTokenSource = new CancellationTokenSource();
            _cancelationToken = _cancellationTokenSource.Token;
            _leftContentDataToCompare = leftSideData;
            _rightContentDataToCompare = rightSideData;
            Loaded += WindowLoaded;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            try
            {
                // Cancel build complete diff model task if window is closed before it's finished. This can happen if the source we show in the compare is huge 
                // (I cut of the complete model build at 250000 characters for both, left side and right side content, but still: If the user manually clears the cache
                // and clicks on the compare menu item and closes the window before the content of the text editor is updated, we have a windows that's open but has no
                // content at all! This method properly cancelles the background task in those situations.
                if (_buildCompleteDiffModelTask != null && !_buildCompleteDiffModelTask.IsCompleted)
                {
                    // The continuations registered with this token are then cancelled instead of
                    // updating the closing window.
                    _cancellationTokenSource.Cancel();
                }
            }
            catch (Exception logEx)
            {
                Logger.SolvaVex.Info(logEx);
            }
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            var scrollViewerlhs = TxtDiffLeft.FindFirstChild<ScrollViewer>();
            scrollViewerlhs.ScrollChanged += ScrollChanged;
            // Capturing the mouse on press and releasing it on release keeps mouse input going to
            // the pressed element while the button is held, even if the pointer leaves it.
            scrollViewerlhs.MouseDown += ScrollViewOnMouseDown;
            scrollViewerlhs.MouseUp += ScrollViewOnMouseUp;
            var scrollViewerRhs = TxtDiffRight.FindFirstChild<ScrollViewer>();
            scrollViewerRhs.ScrollChanged += ScrollChanged;
            scrollViewerRhs.MouseDown += ScrollViewOnMouseDown;
            scrollViewerRhs.MouseUp += ScrollViewOnMouseUp;
            BuildDiffViewModels();
        }

        /// <summary>
        /// Nothing awaits this async void method, so failures are handled inside it: a null result
        /// or any exception from the first pass sets LoadingFailed and hides the progress bar, and
        /// otherwise the result goes to TryUpdateTextEditorWithResult.
        /// </summary>
        private async void BuildDiffViewModels()
        {
            DocumentLoadingState = CurrentSessionDocumentLoadingState.Loading;
            ProgressBarVisibility = Visibility.Visible;
            try
            {
                var result = await BuildDiffViewAsync(_leftContentDataToCompare.Data.ToString(), _rightContentDataToCompare.Data.ToString());
                if (result == null)
                {
                    DocumentLoadingState = CurrentSessionDocumentLoadingState.LoadingFailed;
                    ProgressBarVisibility = Visibility.Hidden;
                    return;
                }

                TryUpdateTextEditorWithResult(result);
            }
            catch
            {
                DocumentLoadingState = CurrentSessionDocumentLoadingState.LoadingFailed;
                ProgressBarVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The first-pass model is always displayed. When it covers only a prefix, the state
        /// becomes LoadingRest and the progress bar stays visible while the full model is built in
        /// the background. If starting that build throws, the state becomes LoadingFailed but the
        /// partial model is still shown.
        /// </summary>
        private void TryUpdateTextEditorWithResult(DiffModel result)
        {
            if (result.IsDocumentFullyLoaded)
            {
                DocumentLoadingState = CurrentSessionDocumentLoadingState.Loaded;
                ProgressBarVisibility = Visibility.Hidden;
            }
            else
            {
                try
                {
                    DocumentLoadingState = CurrentSessionDocumentLoadingState.LoadingRest;
                    StartBackgroundworkerToBuildCompleteModel();
                }
                catch
                {
                    DocumentLoadingState = CurrentSessionDocumentLoadingState.LoadingFailed;
                    ProgressBarVisibility = Visibility.Hidden;
                }
            }

            UpdateTextEditor(result.Model, result.ColorizingMode);
        }

        private void ScrollViewOnMouseUp(object sender, MouseButtonEventArgs args)
        {
            ((UIElement)args.Source).ReleaseMouseCapture();
        }

        private void ScrollViewOnMouseDown(object sender, MouseButtonEventArgs args)
        {
            ((UIElement)args.Source).CaptureMouse();
        }

        /// <summary>
        /// Copies both offsets of the scrolled side onto the other editor; the side is identified
        /// by comparing the scroll viewer's Content with each editor's TextArea, and a viewer that
        /// matches neither is ignored.
        /// </summary>
        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var sourceScrollViewer = (ScrollViewer)sender;

            if (Equals(sourceScrollViewer.Content, TxtDiffLeft.TextArea))
            {
                TxtDiffRight.ScrollToVerticalOffset(e.VerticalOffset);
                TxtDiffRight.ScrollToHorizontalOffset(e.HorizontalOffset);
            }
            else if (Equals(sourceScrollViewer.Content, TxtDiffRight.TextArea))
            {
                TxtDiffLeft.ScrollToVerticalOffset(e.VerticalOffset);
                TxtDiffLeft.ScrollToHorizontalOffset(e.HorizontalOffset);
            }
        }

        private async Task<DiffModel> BuildDiffViewAsync(string leftContentToCompare, string rightContentToCompare)
        {
            return await Task.Run(()=> GetShortDiffModelAsync(leftContentToCompare, rightContentToCompare), _cancelationToken);
        }

        /// <summary>
        /// Picks the first-pass strategy with a strict less-than on each length. For example,
        /// lengths 100000 and 249999 give a character-level model that is Deep and fully loaded.
        /// Lengths 300000 and 1000 diff the first 250000 left characters and the whole right text
        /// line by line, as Shallow and not fully loaded. A length of exactly 250000 also takes
        /// that second path.
        /// </summary>
        private DiffModel GetShortDiffModelAsync(string leftContentToCompare, string rightContentToCompare)
        {
            var lengthLeftContent = leftContentToCompare.Length;
            var lengthRightContent = rightContentToCompare.Length;
            var differ = new Differ();
            SideBySideDiffBuilder diffBuilder;
            if (lengthLeftContent < MaxLineCharactersCountToDetermineColorozingMode && lengthRightContent < MaxLineCharactersCountToDetermineColorozingMode)
            {
                var differenceBuilder = new CharacterBasedSideBySideBuilder(differ);
                return new DiffModel
                {
                    Model = differenceBuilder.BuildDiffModel(leftContentToCompare, rightContentToCompare), ColorizingMode = ColorizingMode.Deep, IsDocumentFullyLoaded = true
                };

            }

            diffBuilder = new SideBySideDiffBuilder(differ);
            // Math.Min keeps Substring in range for a side that is shorter than the limit.
            return new DiffModel
            {
                Model = diffBuilder.BuildDiffModel(leftContentToCompare.Substring(0, Math.Min(lengthLeftContent, MaxLineCharactersCountToDetermineColorozingMode)),
                rightContentToCompare.Substring(0, Math.Min(lengthRightContent, MaxLineCharactersCountToDetermineColorozingMode))), ColorizingMode = ColorizingMode.Shallow, IsDocumentFullyLoaded = false
            };
        }

        private string GetNumberOfLines(int lineCountToDetermineColorozingMode, string completeString)
        {
            return string.Join(Environment.NewLine,
                completeString.Split(new[] {Environment.NewLine}, StringSplitOptions.None)
                    .Take(lineCountToDetermineColorozingMode));
        }

        private int GetLinesCount(string line)
        {
            return line.Split(new[] {Environment.NewLine.ToString(CultureInfo.InvariantCulture)},
                StringSplitOptions.None).Length;
        }

        /// <summary>
        /// Edits must be assigned before both UpdateSideDiff calls, because each new DiffColorizing
        /// is created from Edits; the left editor always gets OldText and the right NewText, which
        /// matches the side flag DiffColorizing uses.
        /// </summary>
        private void UpdateTextEditor(SideBySideDiffModel model, ColorizingMode mode)
        {
            TxtDiffLeftTitle.Text = _leftContentDataToCompare.Name;
            TxtDiffRightTitle.Text = _rightContentDataToCompare.Name;
            Edits = model;    
            UpdateSideDiff(model.OldText, mode, TxtDiffLeft, true);
            UpdateSideDiff(model.NewText, mode, TxtDiffRight, false);
        }

        /// <summary>
        /// Clearing first means that a second call with the complete model replaces the first
        /// pass's colorizer rather than adding to it. Each DiffPiece becomes one line joined by
        /// Environment.NewLine, so document line N corresponds to Lines[N - 1], the mapping
        /// DiffColorizing relies on.
        /// </summary>
        private void UpdateSideDiff(DiffPaneModel text, ColorizingMode mode, ICSharpCode.AvalonEdit.TextEditor diffSide, bool isLeftSide)
        {
            diffSide.TextArea.TextView.LineTransformers.Clear();
            diffSide.TextArea.TextView.BackgroundRenderers.Clear();
            diffSide.Text = string.Join(Environment.NewLine, text.Lines.Select(d => d.Text));
            diffSide.TextArea.TextView.LineTransformers.Add(new DiffColorizing(Edits, isLeftSide, mode));
        }

        private SideBySideDiffModel Edits { get; set;}

        /// <summary>
        /// Replaces the partial view with the complete model, always in Shallow mode, in which
        /// DiffColorizing adds no word colouring.
        /// </summary>
        private void OnCompleteDiffModelConstructed(Task task)
        {
            if (task.IsCompleted && task.Status == TaskStatus.RanToCompletion)
            {
                UpdateTextEditor(_completeDiffModel, ColorizingMode.Shallow);
            }
        }

        /// <summary>
        /// Registers two continuations on the scheduler from
        /// VisualStudioServices.GetSynchronizationContext: the first, only after success, displays
        /// the full model, and the second, unless cancelled, sets Loaded or LoadingFailed. Both
        /// take the shared token, so closing the window before they run cancels them.
        /// </summary>
        private void StartBackgroundworkerToBuildCompleteModel()
        {
            _buildCompleteDiffModelTask =
                Task.Factory.StartNew(BuildCompleteDiffModelFromCompareData, _cancelationToken);

            _buildCompleteDiffModelTask.ContinueWith(new Action<Task>(OnCompleteDiffModelConstructed), _cancelationToken, TaskContinuationOptions.OnlyOnRanToCompletion, VisualStudioServices.GetSynchronizationContext());
            _buildCompleteDiffModelTask.ContinueWith(new Action<Task>(OnFinishingAsyncDocumentLoading), _cancelationToken, TaskContinuationOptions.NotOnCanceled, VisualStudioServices.GetSynchronizationContext());
        }

        private void BuildCompleteDiffModelFromCompareData()
        {
            BuildCompleteDiffModel(new string[]{_leftContentDataToCompare.Data.ToString(), _rightContentDataToCompare.Data.ToString() });
        }
        private void BuildCompleteDiffModel(string[] stringsToCompare)
        {
            var diffBuilder = new SideBySideDiffBuilder(new Differ());
            var leftSideContent = stringsToCompare[0];
            var rightSideContent = stringsToCompare[1];
            _completeDiffModel = diffBuilder.BuildDiffModel(leftSideContent, rightSideContent);
        }

        /// <summary>
        /// Cancelled tasks never reach here because of NotOnCanceled; success sets Loaded and a
        /// fault sets LoadingFailed, both hiding the progress bar.
        /// </summary>
        private void OnFinishingAsyncDocumentLoading(Task obj)
        {
            if (!obj.IsCompleted)
            {
                return;
            }

            if (obj.Status == TaskStatus.RanToCompletion)
            {
                DocumentLoadingState = CurrentSessionDocumentLoadingState.Loaded;
                ProgressBarVisibility = Visibility.Hidden;
            }
            else if (obj.Status == TaskStatus.Faulted)
            {
                DocumentLoadingState = CurrentSessionDocumentLoadingState.LoadingFailed;
                ProgressBarVisibility = Visibility.Hidden;
            }
        }

        /// <summary>ProgressBarVisibility Dependency Property</summary>
        public static readonly DependencyProperty ProgressBarVisibilityProperty =
            DependencyProperty.Register("ProgressBarVisibility", typeof(Visibility), typeof(CompareWindow),
                new PropertyMetadata(Visibility.Hidden));

        /// <summary>DocumentLoadingState Dependency Property</summary>
        public static readonly DependencyProperty DocumentLoadingStateProperty =
            DependencyProperty.Register("DocumentLoadingState", typeof(CurrentSessionDocumentLoadingState), typeof(CompareWindow),
                new PropertyMetadata(CurrentSessionDocumentLoadingState.None));
    }
}
