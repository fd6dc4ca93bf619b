/*
 * A templated control that shows a value as highlighted text and switches to an embedded code
 * editor for editing it. The IsEditing property drives the switch: its change callback shows or
 * hides the editor, then raises a tunnelling IsEditingChanged routed event. A double-click on the
 * text starts editing. Enter or loss of focus copies the editor's text into EditText, while Escape
 * resets the editor from EditText and hides it. Template parts exist only after OnApplyTemplate,
 * so ShowEditor and HideEditor do nothing before it has run. Editor key events arrive through a
 * subscription created the first time the editor is shown.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Aga.Controls.Tree;
using DebuggerShared.Services;
using SolvaVex.DebuggerShared.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.Common.UI.Utils;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using System.Runtime.CompilerServices;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI
{
    /// <summary>
    /// OnApplyTemplate dereferences the displayer directly, so the template must supply a
    /// HighlightTextBlock named PART_Displayer, or a NullReferenceException follows.
    /// </summary>
    [TemplatePart(Name = DisplayerPartName, Type = typeof(HighlightTextBlock))]
    [TemplatePart(Name = EditorPartName, Type = typeof(global::SolvaVex.DebuggerSharedPro.UI.CodeEditor.Editor))]
    public class TextBlockWithCodeEditingMode : Control
    {
        private const string DisplayerPartName = "PART_Displayer";
        private const string EditorPartName = "PART_Editor";
        private global::SolvaVex.DebuggerSharedPro.UI.CodeEditor.Editor _codeEditor;
        private HighlightTextBlock _displayer;
        /// <summary>
        /// Created on the first ShowEditor and then reused, so repeated edits never add a second
        /// key handler.
        /// </summary>
        private IDisposable _codeEditorEventsSubscription;
        /// <summary>
        /// Set in OnApplyTemplate. Until then the part fields are null, and ShowEditor and
        /// HideEditor return early.
        /// </summary>
        private bool _isInitialized;

        public static DependencyProperty IsEditingProperty = DependencyProperty.Register(
            "IsEditing", typeof(bool), typeof(TextBlockWithCodeEditingMode), new PropertyMetadata(false, OnIsEditingChanged));

        /// <summary>
        /// With a tunnel strategy, handlers on ancestor elements receive the event before handlers
        /// on this control.
        /// </summary>
        public static readonly RoutedEvent IsEditingChangedEvent = EventManager.RegisterRoutedEvent(
            "IsEditingChanged", RoutingStrategy.Tunnel, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(TextBlockWithCodeEditingMode));

        public static DependencyProperty DisplayTextProperty = DependencyProperty.Register(
            "DisplayText", typeof(string), typeof(TextBlockWithCodeEditingMode), null);

        /// <summary>
        /// AffectsMeasure makes layout re-measure the control whenever the committed text changes.
        /// </summary>
        public static DependencyProperty EditTextProperty = DependencyProperty.Register(
            "EditText", typeof(string), typeof(TextBlockWithCodeEditingMode), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static DependencyProperty HighlightedTextProperty = DependencyProperty.Register(
            "HighlightedText", typeof(string), typeof(TextBlockWithCodeEditingMode), new PropertyMetadata(string.Empty));

        public static DependencyProperty IsEditableProperty = DependencyProperty.Register(
            "IsEditable", typeof(bool), typeof(TextBlockWithCodeEditingMode), new PropertyMetadata(true));

        /// <summary>
        /// When false, the editor stays visible after IsEditing goes false, and Escape is not
        /// handled by this control.
        /// </summary>
        public static DependencyProperty HideWhenNotEditingProperty = DependencyProperty.Register(
            "HideWhenNotEditing", typeof(bool), typeof(TextBlockWithCodeEditingMode), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowIntellisenseProperty = DependencyProperty.Register(
            "ShowIntellisense", typeof(bool), typeof(TextBlockWithCodeEditingMode), new PropertyMetadata(true));

        public static readonly DependencyProperty UseSyntaxHighlightingProperty = DependencyProperty.Register(
            "UseSyntaxHighlighting", typeof(bool), typeof(TextBlockWithCodeEditingMode), new PropertyMetadata(true, OnUseSyntaxHighlightingChanged));

        public static readonly DependencyProperty UseTracepointSyntaxHighlightingProperty = DependencyProperty.Register(
            "UseTracepointSyntaxHighlighting", typeof(bool), typeof(TextBlockWithCodeEditingMode), new PropertyMetadata(false));

        /// <summary>
        /// Points the default style key at this type, so the theme style for this class supplies
        /// the template.
        /// </summary>
        static TextBlockWithCodeEditingMode()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBlockWithCodeEditingMode), new FrameworkPropertyMetadata(typeof(TextBlockWithCodeEditingMode)));
        }

        public TextBlockWithCodeEditingMode()
        {
            Unloaded += (a, b) => DisposeCodeEditor();
            LostFocus += TextBlockWithCodeEditingMode_LostFocus;
        }

        /// <summary>
        /// While a completion list is open, focus can move into its popup, so the commit is skipped
        /// then.
        /// </summary>
        private void TextBlockWithCodeEditingMode_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_codeEditor?.IsCompletionSessionActive != true)
            {
                AcceptChanges();
            }
        }

        private void DisposeCodeEditor()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // In Version 3.0, we made sure that control that is editable will receive the focus once we double
            // clicked on the value. This meant that will be removed from the TreeListItem
            // this behavior is no longer relevant now and control is never focused
            IsTabStop = false; 
            _isInitialized = true;
            _displayer = GetTemplateChild(DisplayerPartName) as HighlightTextBlock;
            _codeEditor = GetTemplateChild(EditorPartName) as global::SolvaVex.DebuggerSharedPro.UI.CodeEditor.Editor;

            _displayer.ToolTipOpening += Displayer_OnToolTipOpening;
            _displayer.MouseDown += txtValue_OnMouseDown;

            // If IsEditing was already true before the template was applied, the change callback's
            // ShowEditor returned early, so it is repeated here.
            if (IsEditing)
            {
                ShowEditor();
            }
        }

        private void OnEditorUnhandledKeydown(IntellisenseSessionEventData eventData)
        {
            // Enter commits the edit and marks the event handled so the editor does not also
            // insert a line break.
            if (eventData.Key == Key.Return || eventData.Key == Key.Return)
            {
                AcceptChanges();
                eventData.Handled = true;
                return;
            }

            // Escape puts the last committed EditText back into the editor and hides it. IsEditing
            // itself is not changed here.
            if (eventData.Key == Key.Escape && IsEditing && HideWhenNotEditing)
            {
                _codeEditor.SetCurrentValue(global::SolvaVex.DebuggerSharedPro.UI.CodeEditor.Editor.TextToEditProperty, EditText);
                HideEditor();
                eventData.Handled = true;
                return;
            }

            // Tab leaves the editor and moves focus to the next element instead of inserting a tab
            // character.
            if (eventData.Key == Key.Tab)
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                eventData.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Does nothing unless editing. Otherwise it returns keyboard focus to the row, may leave
        /// edit mode, and commits the editor text.
        /// </summary>
        private void AcceptChanges()
        {
            if (IsEditing)
            {
                /* Move the focus to the TreeListItem that contains the edited info so the user will be able
                to use the arrow keys for navigation */
                var treeListItem = this.TryFindParent<TreeListItem>();
                var tree = this.TryFindParent<TreeList>();
                if (treeListItem != null && tree != null)
                {
                    // The row index is captured now, and the container is looked up again from
                    // that index when the deferred call runs at Input priority, after the current
                    // event finishes.
                    var itemIndex = tree.ItemContainerGenerator.IndexFromContainer(treeListItem);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => Keyboard.Focus((IInputElement)tree.ItemContainerGenerator.ContainerFromIndex(itemIndex))));
                }

                if (HideWhenNotEditing)
                {
                    // This runs OnIsEditingChanged, and so HideEditor, before EditText is copied
                    // below, so the copy reads the editor after it has been hidden.
                    IsEditing = false;
                }

                EditText = _codeEditor.TextToEdit;
            }
        }

        /// <summary>
        /// Restores the read-only text block; the same guards as ShowEditor apply.
        /// </summary>
        private void HideEditor()
        {
            if (!_isInitialized || !IsEditable)
            {
                return;
            }

            _codeEditor.Hide();
            _displayer.Visibility = Visibility.Visible;
        }

        private void ShowEditor()
        {
            if (!_isInitialized || !IsEditable)
            {
                return;
            }

            _codeEditor.Show();

            if (_codeEditorEventsSubscription == null)
            {
                // Listens only to key-down events from this editor's text view that no other
                // handler has already marked handled.
                _codeEditorEventsSubscription = VisualStudioServices.ComponentModel
                    .GetService<EditorEventAggregator>()
                    .GetEvent<IntellisenseSessionEventData>(_codeEditor.TextView)
                    .AsWeakEventStreamFor(this)
                    .Where(data => data.EventKind == IntellisenseSessionEventData.Kind.KeyDown && !data.Handled)
                    .Subscribe(OnEditorUnhandledKeydown);
            }

            // The displayer is collapsed so only the editor occupies the layout slot while
            // editing.
            _displayer.Visibility = Visibility.Collapsed;
        }

        private void txtValue_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsEditable)
            {
                // A left-button double-click starts editing, and only when IsEditable is true;
                // single clicks and other buttons are ignored.
                if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
                {
                    IsEditing = true;
                }
            }
        }

        /// <summary>
        /// This should be used only for debugging purposes in the XAML
        /// </summary>
        public string FocusedKeyboardElement
            => Keyboard.FocusedElement != null ? Keyboard.FocusedElement.ToString() : "null";

        /// <summary>
        /// This should be used only for debugging purposes in the XAML
        /// </summary>
        public string EditTextRealTime => _codeEditor.TextToEdit;

        /// <summary>
        /// A tooltip showing different text from the display is always allowed. When the two match,
        /// it opens only if trimming is on and the text is actually cut off.
        /// </summary>
        private void Displayer_OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var textBlock = (TextBlock) sender;

            if (DisplayText != EditText)
            {
                return;
            }

            if (textBlock.TextTrimming == TextTrimming.None || !IsTextTrimmed(textBlock))
            {
                // Marking ToolTipOpening handled stops the tooltip from appearing.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Measures the full, untrimmed text with the block's own font settings and compares it
        /// with the rendered width, e.g. 180 against an ActualWidth of 150 returns true.
        /// </summary>
        public static bool IsTextTrimmed(TextBlock textBlock)
        {
            var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
            var formattedText = new FormattedText(textBlock.Text, Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);
            return formattedText.Width > textBlock.ActualWidth;
        }

        private static void OnIsEditingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var control = (TextBlockWithCodeEditingMode) obj;

            var isEditing = (bool) args.NewValue;

            // Setting IsEditing to true on a non-editable control falls through to the else
            // branch, so the control still hides the editor when HideWhenNotEditing is true.
            if (isEditing && control.IsEditable)
            {
                control.ShowEditor();
            }
            else if (control.HideWhenNotEditing)
            {
                control.HideEditor();
            }

            // The event is raised after the editor is shown or hidden, and it carries both the old
            // and the new value.
            var arguments = new RoutedPropertyChangedEventArgs<bool>((bool)args.OldValue, (bool)args.NewValue, IsEditingChangedEvent);
            control.RaiseEvent(arguments);
        }

        /// <summary>
        /// Wraps the routed event so callers can attach handlers with ordinary event syntax.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<bool> IsEditingChanged
        {
            add { AddHandler(IsEditingChangedEvent, value); }
            remove { RemoveHandler(IsEditingChangedEvent, value); }
        }

        public bool IsEditing
        {
            get { return (bool) GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        public string DisplayText
        {
            get { return (string) GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }

        public string EditText
        {
            get { return (string) GetValue(EditTextProperty); }
            set { SetValue(EditTextProperty, value); }
        }

        public string HighlightedText
        {
            get { return (string)GetValue(HighlightedTextProperty); }
            set { SetValue(HighlightedTextProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool HideWhenNotEditing
        {
            get { return (bool)GetValue(HideWhenNotEditingProperty); }
            set { SetValue(HideWhenNotEditingProperty, value); }
        }

        public bool ShowIntellisense
        {
            get { return (bool)GetValue(ShowIntellisenseProperty); }
            set { SetValue(ShowIntellisenseProperty, value); }
        }
        private static void OnUseSyntaxHighlightingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool UseSyntaxHighlighting
        {
            get { return (bool)GetValue(UseSyntaxHighlightingProperty); }
            set { SetValue(UseSyntaxHighlightingProperty, value); }
        }

        public bool UseTracepointSyntaxHighlighting
        {
            get { return (bool)GetValue(UseTracepointSyntaxHighlightingProperty); }
            set { SetValue(UseTracepointSyntaxHighlightingProperty, value); }
        }
    }
}
