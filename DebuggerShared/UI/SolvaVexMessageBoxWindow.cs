using System.Net;
using System.Text.RegularExpressions;
using System.Windows;

namespace DebuggerShared.UI
{
    /// <summary>
    /// SolvaVex's message box: a caption, a text (plain or HTML) and the buttons asked for; with
    /// <c>addCancelButton</c> the user can also cancel.
    /// </summary>
    public static class SolvaVexMessageBoxWindow
    {
        public static MessageBoxResult Show(string caption, string messageBoxText, MessageBoxButton buttons = MessageBoxButton.OK, bool addCancelButton = false)
        {
            return MessageBox.Show(messageBoxText, caption, WithCancel(buttons, addCancelButton));
        }

        /// <summary>Shows an HTML text as its plain text: paragraphs on lines of their own, the tags taken out.</summary>
        public static MessageBoxResult ShowHtml(string caption, string htmlText, MessageBoxButton buttons = MessageBoxButton.OK, bool addCancelButton = false)
        {
            var text = Regex.Replace(htmlText ?? string.Empty, @"</p>\s*", "\n");
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", string.Empty)).Trim();
            return Show(caption, text, buttons, addCancelButton);
        }

        private static MessageBoxButton WithCancel(MessageBoxButton buttons, bool addCancelButton)
        {
            if (!addCancelButton)
            {
                return buttons;
            }
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    return MessageBoxButton.OKCancel;
                case MessageBoxButton.YesNo:
                    return MessageBoxButton.YesNoCancel;
                default:
                    return buttons;
            }
        }
    }
}
