/*
 * Hosts a Visual Studio editor text view inside a WPF ContentControl and keeps it in step with the
 * TextToEdit dependency property. InitializeEditor builds the view host lazily, when it is reached
 * from Loaded, OnApplyTemplate, the TextView getter or Show, and uses the inherited content type
 * and initial caret state. Buffer edits reach TextToEdit through UpdateTextFromEditor, and
 * property changes go back into the buffer through TextToEdit_PropertyChanged; the shared
 * _isUpdatingText flag stops each direction from echoing into the other. On unload the host is
 * disposed when AutoDisposeEditor is true, and the state is reset so that a later Loaded builds a
 * new one.
 */
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using EditorUtils;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Projection;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WPFExtensions.Helpers;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    public partial class Editor : ContentControl
    {
        public string SomeName { get; set; }

        /// <summary>
        /// Margin names looked up on the view host; a name the host does not have returns null and
        /// is skipped when the margins are collapsed.
        /// </summary>
        static readonly string[] MarginNames = { "Top", "Bottom", "Left", "Right", "FileHealthIndicatorMargin" };

        /// <summary>
        /// Set while one side of the text sync is writing to the other, so the change event that
        /// this write raises is not copied back.
        /// </summary>
        private readonly DisposableBooleanFlag _isUpdatingText = false;
        public static readonly string IsCompletionSessionActivePropertyName = "IsCompletionSessionActive";
        private readonly Action _focusAction;
        private IWpfTextViewHost _editorViewHost;
        private bool _disposed;

        /// <summary>
        /// The attached properties are registered with Inherits, so a container can set the content
        /// type, auto-dispose, dependencies or initial caret state once for every Editor inside it.
        /// </summary>
        static Editor()
        {
            EditorContentTypeProperty =
                DependencyProperty.RegisterAttached(nameof(EditorContentType), typeof(EditorContentType),
                    typeof(Editor),
                    new FrameworkPropertyMetadata(EditorContentType.Default,
                        FrameworkPropertyMetadataOptions.Inherits));

            TextToEditProperty = DependencyProperty.Register(nameof(TextToEdit), typeof(string), typeof(Editor),
                new PropertyMetadata(null, TextToEdit_PropertyChanged));

            AutoDisposeEditorProperty = DependencyProperty.RegisterAttached("AutoDisposeEditor", typeof(bool),
                typeof(Editor),
                new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.Inherits));

            DependenciesProperty = DependencyProperty.RegisterAttached("Dependencies", typeof(EditorDependencies),
                typeof(Editor),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.Inherits));

            InitialEditorTextStateProperty = DependencyProperty.RegisterAttached("InitialEditorTextState", typeof(EditorTextState),
                typeof(Editor),
                new FrameworkPropertyMetadata(EditorTextState.PlaceCaretAtEnd,
                    FrameworkPropertyMetadataOptions.Inherits));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(Editor),
                new FrameworkPropertyMetadata(typeof(Editor)));
        }

        public Editor()
        {
            IsVisibleChanged += Editor_IsVisibleChanged;
            _focusAction = SetFocusOnVisibility;
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_editorViewHost == null)
            {
                InitializeEditor();
            }
        }

        /// <summary>
        /// Dispose suppresses finalization, so after disposing, the host reference and the
        /// _disposed flag are reset and the finalizer is re-registered. This leaves the control
        /// reusable: the next Loaded sees a null host and builds a new one.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (GetAutoDisposeEditor(this))
            {
                Dispose();
                _editorViewHost = null;
                _disposed = false;
                GC.ReRegisterForFinalize(this);
            }
        }
        ~Editor()
        {
            DisposeInternal();
        }

        private void Editor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // BeginInvoke defers focusing until the visibility change has been processed;
            // SetFocusOnVisibility checks the conditions again because they may have changed by
            // the time it runs.
            if ((bool)e.NewValue && SetsFocusOnBecomingVisible)
            {
                Dispatcher.BeginInvoke(_focusAction);
            }
        }

        public void SetFocusOnVisibility()
        {
            try
            {
                if (SetsFocusOnBecomingVisible && IsVisible && !IsFocused)
                {
                    SetFocus();
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("SetFocus", ex);
            }
        }

        /// <summary>
        /// Requires a created view host. The element gets both logical focus and keyboard focus.
        /// </summary>
        public void SetFocus()
        {
            _editorViewHost.TextView.VisualElement.Focus();
            Keyboard.Focus(_editorViewHost.TextView.VisualElement);
        }

        /// <summary>
        /// Reading TextView creates the editor on first access, so callers never get a null host
        /// from here.
        /// </summary>
        public IWpfTextView TextView
        {
            get
            {
                if (_editorViewHost == null)
                {
                    InitializeEditor();
                }

                return _editorViewHost.TextView;
            }
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_editorViewHost == null)
            {
                InitializeEditor();
            }
        }

        private void InitializeEditor()
        {
            // Closes any earlier host before replacing it.
            _editorViewHost?.Close();

            var contentType = GetEditorContentType(this);
            var editorTextViewFactory = VisualStudioServices.ComponentModel.GetService<EditorTextViewFactory>();
            // A null TextToEdit starts the buffer empty.
            _editorViewHost = editorTextViewFactory.CreateEditorTextView(contentType, TextToEdit ?? string.Empty);
            // A local null stops the host control from inheriting this Editor's DataContext.
            _editorViewHost.HostControl.DataContext = null;
            // Every buffer change is passed to UpdateTextFromEditor, and errors in that handler
            // are logged through ErrorNotificationLogger.
            Observable
                .FromEventPattern<TextContentChangedEventArgs>(
                    h => _editorViewHost.TextView.TextBuffer.Changed += h,
                    h => _editorViewHost.TextView.TextBuffer.Changed -= h)

                .Subscribe(UpdateTextFromEditor, ErrorNotificationLogger.LogException);

            RemoveMargins();

            // Applies the inherited initial state: SelectAll selects the whole buffer,
            // PlaceCaretAtEnd moves the caret past the last character, and any other value leaves
            // the view as created.
            switch (GetInitialEditorTextState(this))
            {
                case EditorTextState.SelectAll:
                    var snapshot = _editorViewHost.TextView.TextBuffer.GetExtent();
                    _editorViewHost.TextView.Selection.Select(snapshot, false);
                    break;
                case EditorTextState.PlaceCaretAtEnd:
                    var end = _editorViewHost.TextView.TextBuffer.GetExtent().End;
                    _editorViewHost.TextView.MoveCaretTo(end.Position);
                    break;
            }
            _editorViewHost.TextView.Background = Brushes.Transparent;

            // The host control becomes visible only once it is fully configured.
            Content = _editorViewHost.HostControl;
        }

        /// <summary>
        /// Margins are collapsed right away and again when the host control loads, in case loading
        /// shows them.
        /// </summary>
        private void RemoveMargins()
        {
            _editorViewHost.HostControl.Loaded += (sender, args) => RemoveMarginsInternal(true);
            RemoveMarginsInternal(false);
        }

        private void RemoveMarginsInternal(bool turnToVisibleBefore)
        {
            foreach (var margin in MarginNames.Select(name => _editorViewHost.GetTextViewMargin(name)).Where(m => m != null).Select(m => m.VisualElement))
            {
                // Setting Visible first makes the following Collapsed assignment an actual change,
                // even when the margin was already collapsed.
                if (turnToVisibleBefore)
                {
                    margin.Visibility = Visibility.Visible;
                }
                margin.Visibility = Visibility.Collapsed;
            }
        }

        public void MoveCaretToEnd()
        {
            _editorViewHost.TextView.MoveCaretTo(_editorViewHost.TextView.TextBuffer.GetExtent().End.Position);
        }

        /// <summary>
        /// Only the first change in the event is examined. If that change inserted exactly one tab,
        /// focus moves on; any other edit copies the whole buffer text into TextToEdit.
        /// </summary>
        private void UpdateTextFromEditor(System.Reactive.EventPattern<TextContentChangedEventArgs> pattern)
        {
            var change = pattern.EventArgs.Changes.First();

            if (change.NewText == "\t") // if tab hit, move focus to next element
            {
                NavigateToNextTabTarget(change.NewSpan);
            }
            else if (!_isUpdatingText)
            {
                using (_isUpdatingText.ToggleIfDefault())
                {
                    // SetCurrentValue updates the value without replacing a binding set on
                    // TextToEdit. The raised property change sees the flag and does not write back
                    // into the buffer.
                    SetCurrentValue(TextToEditProperty, ((ITextBuffer)pattern.Sender).CurrentSnapshot.GetText());
                }
            }
        }

        /// <summary>
        /// After focus moves, the inserted tab is removed from the buffer. That deletion raises
        /// another change with empty new text, which then syncs TextToEdit. If the focused element
        /// is not a UIElement, the tab stays in the text.
        /// </summary>
        private void NavigateToNextTabTarget(Span newSpan)
        {
            var focusNavigationDirection = new TraversalRequest(FocusNavigationDirection.Next);
            if (Keyboard.FocusedElement is UIElement currentElement)
            {
                currentElement.MoveFocus(focusNavigationDirection);
                _editorViewHost.TextView.TextBuffer.Delete(newSpan);
            }
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
            // Keyboard focus is cleared only when the host control itself holds it; focus anywhere
            // else is left alone.
            if (Keyboard.FocusedElement == _editorViewHost.HostControl)
            {
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// An existing host is refilled from TextToEdit, and its earlier Loaded handler is
        /// detached, so a repeated Show does not attach the focus handler twice.
        /// </summary>
        public void Show(bool withFocus = true)
        {
            if (_editorViewHost == null)
            {
                InitializeEditor();
            }
            else
            {
                TextView.SetText(TextToEdit);
                TextView.VisualElement.Loaded -= TextView_Loaded;
            }

            if (withFocus)
            {
                TextView.VisualElement.Loaded += TextView_Loaded;
            }
            Visibility = Visibility.Visible;
        }

        private void TextView_Loaded(object sender, RoutedEventArgs e)
        {
            TextView.VisualElement.Focus();
            Keyboard.Focus(TextView.VisualElement);
        }

        /// <summary>
        /// Reads a flag stored in the text view's property bag under
        /// IsCompletionSessionActivePropertyName. The result is false when there is no host or the
        /// flag is absent.
        /// </summary>
        public bool IsCompletionSessionActive => _editorViewHost != null && TextView.Properties.TryGetProperty(IsCompletionSessionActivePropertyName, out bool isActive) && isActive;
    }


    public partial class Editor
    {
        #region EditorContentType

        public static readonly DependencyProperty EditorContentTypeProperty;

        public static EditorContentType GetEditorContentType(DependencyObject obj)
        {
            return (EditorContentType)obj.GetValue(EditorContentTypeProperty);
        }

        public static void SetEditorContentType(DependencyObject obj, EditorContentType value)
        {
            obj.SetValue(EditorContentTypeProperty, value);
        }

        #endregion EditorContentType

        #region Text

        public static readonly DependencyProperty TextToEditProperty;

        public string TextToEdit
        {
            get => (string)GetValue(TextToEditProperty);
            set => SetValue(TextToEditProperty, value);
        }

        /// <summary>
        /// Skipped while the buffer itself is pushing text, and before a host exists, since
        /// InitializeEditor seeds the buffer from TextToEdit.
        /// </summary>
        private static void TextToEdit_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (Editor)d;
            if (!editor._isUpdatingText && editor._editorViewHost != null)
            {
                using (editor._isUpdatingText.ToggleIfDefault())
                {
                    // The flag stays set during this write, so the buffer change it raises is not
                    // copied back into TextToEdit.
                    editor.TextView.SetText((string)e.NewValue);
                   var newSnapshot = editor._editorViewHost.TextView.TextSnapshot;
                    // Scrolling to the start centered and then to the end with minimum scroll
                    // shows as much of the new text as fits.
                    editor.TextView.ViewScroller.EnsureSpanVisible(new SnapshotSpan(newSnapshot.GetStartPoint(), 0), EnsureSpanVisibleOptions.AlwaysCenter);
                    editor.TextView.ViewScroller.EnsureSpanVisible(new SnapshotSpan(newSnapshot.GetEndPoint(), 0), EnsureSpanVisibleOptions.MinimumScroll);

                    // The new text is measured in the editor's font. When it is wider than the
                    // control and an ancestor FrameworkElement exists, the full text is shown as a
                    // tooltip.
                    var typeface = new Typeface(editor.FontFamily, editor.FontStyle, editor.FontWeight, editor.FontStretch);
                    var formattedText = new FormattedText((string)e.NewValue ?? string.Empty,
                            System.Globalization.CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            typeface,
                            editor.FontSize,
                            Brushes.Black);

                    var ancestorOfType = editor.GetAncestorOfType<FrameworkElement>();
                    if (formattedText.Width > editor.ActualWidth && ancestorOfType != null)
                    {
                        editor.ToolTip = e.NewValue;
                    }
                }
            }
        }

        #endregion Text

        #region AutoDisposeEditor

        public static readonly DependencyProperty AutoDisposeEditorProperty;

        public static bool GetAutoDisposeEditor(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoDisposeEditorProperty);
        }

        public static void SetAutoDisposeEditor(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoDisposeEditorProperty, value);
        }

        #endregion AutoDisposeEditor

        #region Dependencies

        public static readonly DependencyProperty DependenciesProperty;

        public static EditorDependencies GetDependencies(DependencyObject obj)
        {
            return (EditorDependencies)obj.GetValue(DependenciesProperty);
        }

        public static void SetDependencies(DependencyObject obj, EditorDependencies value)
        {
            obj.SetValue(DependenciesProperty, value);
        }

        #endregion Dependencies
        
        public static readonly DependencyProperty InitialEditorTextStateProperty;

        public static EditorTextState GetInitialEditorTextState(DependencyObject obj)
        {
            return (EditorTextState)obj.GetValue(InitialEditorTextStateProperty);
        }

        public static void SetInitialEditorTextState(DependencyObject obj, EditorTextState value)
        {
            obj.SetValue(InitialEditorTextStateProperty, value);
        }

        #region SetsFocusOnBecomingVisible

        public static readonly DependencyProperty SetsFocusOnBecomingVisibleProperty = DependencyProperty.Register(
            nameof(SetsFocusOnBecomingVisible), typeof(bool), typeof(Editor), new PropertyMetadata(true));

        public bool SetsFocusOnBecomingVisible
        {
            get => (bool)GetValue(SetsFocusOnBecomingVisibleProperty);
            set => SetValue(SetsFocusOnBecomingVisibleProperty, value);
        }

        #endregion SetsFocusOnBecomingVisible

        /// <summary>
        /// Finalization is suppressed only after DisposeInternal has run.
        /// </summary>
        public void Dispose()
        {
            DisposeInternal();
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs from both Dispose and the finalizer. The _disposed flag makes repeat calls no-ops,
        /// and any failure is logged instead of thrown.
        /// </summary>
        private void DisposeInternal()
        {
            try
            {
                if (this._disposed)
                {
                    return;
                }
                _disposed = true;
                if (this._editorViewHost == null)
                    return;
                // The undo history is unregistered before the host is closed, while the text
                // buffer is still reachable through the view.
                DeregisterUndoManager();
                if (!this._editorViewHost.IsClosed)
                    this._editorViewHost.Close();

            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error while closing TextView", ex);
            }
        }

        private void DeregisterUndoManager()
        {
            var textBuffer = _editorViewHost.TextView.TextBuffer;
            VisualStudioServices.TextBufferUndoManagerProvider.GetTextBufferUndoManager(textBuffer)
                .UnregisterUndoHistory();
        }
    }
}
