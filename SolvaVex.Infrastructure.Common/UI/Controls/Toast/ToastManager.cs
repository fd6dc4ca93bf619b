using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.Infrastructure.Common.UI.Controls.Toast
{
    /// <summary>
    /// Short notices to the user: a small window at the bottom right of the screen that closes by itself after a few
    /// seconds (or on a click). Each notice is logged with what it is about.
    /// </summary>
    public static class ToastManager
    {
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(6);

        /// <summary>Tells the user that a feature failed on <paramref name="subject"/> (the thing the notice is about).</summary>
        public static void ToastError(string message, object subject)
        {
            Logger.SolvaVex.Warn($"{message} ({subject})");
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            dispatcher?.BeginInvoke((Action)(() => Show(message, Brushes.Firebrick)));
        }

        /// <summary>Tells the user something about <paramref name="subject"/> (why a feature does nothing there, for instance).</summary>
        public static void Toast(string message, object subject)
        {
            Logger.SolvaVex.Info($"{message} ({subject})");
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            dispatcher?.BeginInvoke((Action)(() => Show(message, SystemColors.HighlightBrush)));
        }

        private static void Show(string message, Brush accent)
        {
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 420,
                BorderBrush = accent,
                BorderThickness = new Thickness(0, 0, 0, 3),
                Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12) }
            };
            var timer = new DispatcherTimer { Interval = ShowTime };
            timer.Tick += (sender, args) => window.Close();
            window.Closed += (sender, args) => timer.Stop();
            window.MouseLeftButtonUp += (sender, args) => window.Close();
            window.Loaded += (sender, args) =>
            {
                Rect workArea = SystemParameters.WorkArea;
                window.Left = workArea.Right - window.ActualWidth - 16;
                window.Top = workArea.Bottom - window.ActualHeight - 16;
            };
            window.Show();
            timer.Start();
        }
    }
}
