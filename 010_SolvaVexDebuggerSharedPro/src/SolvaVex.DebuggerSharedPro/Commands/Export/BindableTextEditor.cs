/*
 * Extends the AvalonEdit TextEditor with WPF dependency properties so that Text, Depth and Format
 * can be bound, and reports through IsScrolledToTheEnd whether the view is at its bottom. Text
 * comes in through TextProperty's callback, and edits go out when OnTextChanged raises
 * PropertyChanged("Text"). Changing Depth or Format rebuilds the fold markers through the static
 * UpdateFoldings, which picks the XML or brace folding strategy from the Format. The
 * FoldingManager it uses is a single static field, so each rebuild first uninstalls the manager
 * installed last, whichever editor it was on, and then installs a new one on this editor.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Folding;

using Xceed.Wpf.Toolkit;

namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
    public class BindableTextEditor : TextEditor , INotifyPropertyChanged
    {
        /// <summary>
        /// atBottom is already rounded to a whole percent, so this tolerance only absorbs
        /// floating-point error when comparing it to 100.
        /// </summary>
        private const double scrollTolerance = 0.0001;

        public BindableTextEditor()
        {
            // Every scroll change re-evaluates IsScrolledToTheEnd.
            TextArea.TextView.ScrollOffsetChanged += OnScrollOffsetChanged;
        }

        private void OnScrollOffsetChanged(object sender, EventArgs eventArgs)
        {
            var textView = TextArea.TextView;
            // The visible bottom edge as a rounded percentage of the document height. Offset 900,
            // height 100 and document 1000 give 100, which counts as the end, and 99.4 rounds to
            // 99, which does not. A DocumentHeight of 0 yields Infinity or NaN, and the comparison
            // below is then false.
            var atBottom = Math.Round(100.0 * (textView.ScrollOffset.Y + textView.ActualHeight) / textView.DocumentHeight);
            IsScrolledToTheEnd = Math.Abs(atBottom - 100) < scrollTolerance;
        }

        /// <summary>
        /// Hides TextEditor.Text with a plain CLR wrapper over the base property. Bindings go
        /// through TextProperty, whose callback writes here.
        /// </summary>
        public string Text
        {
            get => base.Text;
            set => base.Text = value;
        }

        /// <summary>
        /// Defaults to false and is recomputed from OnScrollOffsetChanged on each scroll.
        /// </summary>
        public static readonly DependencyProperty IsScrolledToTheEndProperty =
            DependencyProperty.Register("IsScrolledToTheEnd", typeof (bool), typeof (BindableTextEditor), new PropertyMetadata(false));

        public bool IsScrolledToTheEnd
        {
            get => (bool)GetValue(IsScrolledToTheEndProperty);
            set => SetValue(IsScrolledToTheEndProperty, value);
        }

        /// <summary>
        /// A bound value is pushed into the editor through this callback. Edits typed into the
        /// editor are reported through PropertyChanged in OnTextChanged rather than by setting this
        /// property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", 
                                typeof(string), 
                                typeof (BindableTextEditor), 
                                new PropertyMetadata((obj, args) =>
                                    {
                                        var target = (BindableTextEditor)obj;
                                       target.Text= (string)args.NewValue;
                                    }));

        /// <summary>
        /// Notifies INotifyPropertyChanged listeners first, then runs the base editor's own
        /// text-changed handling.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            RaisePropertyChanged("Text");
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Does nothing when no handler is subscribed, and passes the property name through
        /// unchecked.
        /// </summary>
        public void RaisePropertyChanged(string property)
        {
                                                                          if (PropertyChanged != null)
                                                                              PropertyChanged(this,
                                                                                              new
                                                                                                          PropertyChangedEventArgs(
                                                                                                      property));
        }
        /// <summary>
        /// Binds two-way by default, and any change of the value re-runs UpdateFoldings.
        /// </summary>
        public static readonly DependencyProperty DepthProperty =
            DependencyProperty.Register("Depth",
                                typeof(int),
                                typeof(BindableTextEditor), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DepthChangedCallback));

        public int Depth
        {
            get => (int)GetValue(DepthProperty);
            set => SetValue(DepthProperty, value);
        }

        private static void DepthChangedCallback(
           DependencyObject dependencyObject,
           DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            UpdateFoldings(dependencyObject);
        }
        /// <summary>
        /// Format selects the folding strategy. A null Format makes UpdateFoldings return without
        /// touching the folding manager.
        /// </summary>
        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("Format",
                                typeof(FormatViewModel),
                                typeof(BindableTextEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, FormatChangedCallback));

        public FormatViewModel Format
        {
            get => (FormatViewModel)GetValue(FormatProperty);
            set => SetValue(FormatProperty, value);
        }

        private static void FormatChangedCallback(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            UpdateFoldings(dependencyObject);
        }

        /// <summary>
        /// Shared by all BindableTextEditor instances, it holds whichever manager UpdateFoldings
        /// installed last.
        /// </summary>
        public static FoldingManager FoldingManager;
        public static void UpdateFoldings(DependencyObject dependencyObject)
        {
            BindableTextEditor editor = (BindableTextEditor)dependencyObject;
            // A null editor or a null Format exits before any folding change.
            if (editor?.Format == null)
            {
                return;
            }
          
            // Removes the previous manager's fold markers from whatever text area it was installed
            // on, before replacing it.
            if (FoldingManager != null)
            {
                FoldingManager.Uninstall(FoldingManager);
            }
            FoldingManager = FoldingManager.Install(editor.TextArea);
            // Skips the strategy when the freshly installed manager already holds a folding with a
            // negative start offset.
            if (FoldingManager.AllFoldings.Any(f => f.StartOffset < 0))
                return;
            
            // XML exports fold by element, and every other format folds on curly braces.
            if (editor.Format.Format == ExportFormats.Xml)
            {
                var foldingStrategy = new XmlFoldingStrategy();
                foldingStrategy.UpdateFoldings(FoldingManager, editor.Document);
            }
            else
            {
                var foldingStrategy = new BraceFoldingStrategy();
                foldingStrategy.UpdateFoldings(FoldingManager, editor.Document);
            }

            // After the foldings are rebuilt, raises PropertyChanged("Text") and the base
            // text-changed handling, passing null EventArgs.
            editor.OnTextChanged(null);

        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
