/*
 * Maps each CurrentSessionDocumentLoadingState to a status message; None gives an empty string,
 * and converting back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SolvaVex.DebuggerSharedPro.Visualizer.CompareDiffWindow
{
    public class DocumentLoadingState2StatusTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires the enum itself, so any other value, including null, throws.
            var state = (CurrentSessionDocumentLoadingState) value;
            var statusText = string.Empty;
            switch (state)
            {
                case CurrentSessionDocumentLoadingState.Loading:
                    statusText += "Loading...";
                    break;
                case CurrentSessionDocumentLoadingState.LoadingRest:
                    // Uses the window's limit, producing "Loaded 250000 characters. Loading the
                    // rest...".
                    statusText += $"Loaded {CompareWindow.MaxLineCharactersCountToDetermineColorozingMode} characters. Loading the rest...";
                    break;
                case CurrentSessionDocumentLoadingState.Loaded:
                    statusText = "The document is now fully loaded.";
                    break;
                case CurrentSessionDocumentLoadingState.LoadingFailed:
                    statusText = "Failed to load the document.";
                    break;
                case CurrentSessionDocumentLoadingState.None:
                    statusText = string.Empty;
                    break;
                // A value outside the five named states throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return statusText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way, and any attempt to convert back throws.
            throw new NotSupportedException();
        }
    }
}
