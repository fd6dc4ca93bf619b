/*
 * Provides two attached WPF properties that turn hyperlink and e-mail hyperlink detection on or
 * off for an AvalonEdit TextEditor from XAML. Each property defaults to true and has a change
 * callback that copies the new value into the editor's Options. The Get and Set pairs are the
 * accessors WPF needs for attached properties.
 */
using System.Windows;
using ICSharpCode.AvalonEdit;

namespace SolvaVex.DebuggerSharedPro.Visualizer
{
    public class AvalonTexteditorTextFormattingHelper
    {
        /// <summary>
        /// The callback runs only when the value changes, so an editor that never sets this
        /// property keeps whatever its Options already hold.
        /// </summary>
        public static readonly DependencyProperty EnableHyperlinksProperty =
            DependencyProperty.RegisterAttached("EnableHyperlinks", typeof(bool), typeof(AvalonTexteditorTextFormattingHelper), new PropertyMetadata(true, EnableHyperlinksCallback));

        public static readonly DependencyProperty EnableEmailHyperlinksProperty =
           DependencyProperty.RegisterAttached("EnableEmailHyperlinks", typeof(bool), typeof(AvalonTexteditorTextFormattingHelper), new PropertyMetadata(true, EnableEmailHyperlinksCallback));

        private static void EnableHyperlinksCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // On any element other than a TextEditor the value is stored but has no effect,
            // because the callback returns early.
            var editor = dependencyObject as TextEditor;
            if (editor == null)
            {
                return;
            }
            editor.Options.EnableHyperlinks = (bool)args.NewValue;
        }

        public static void SetEnableHyperlinks(DependencyObject element, bool value)
        {
            element.SetValue(EnableHyperlinksProperty, value);
        }

        public static bool GetEnableHyperlinks(DependencyObject element)
        {
            return (bool)element.GetValue(EnableHyperlinksProperty);
        }

        private static void EnableEmailHyperlinksCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var editor = dependencyObject as TextEditor;
            if (editor == null)
            {
                return;
            }
            editor.Options.EnableEmailHyperlinks = (bool)args.NewValue;
        }

        public static void SetEnableEmailHyperlinks(DependencyObject element, bool value)
        {
            element.SetValue(EnableEmailHyperlinksProperty, value);
        }

        public static bool GetEnableEmailHyperlinks(DependencyObject element)
        {
            return (bool)element.GetValue(EnableEmailHyperlinksProperty);
        }
    }
}
