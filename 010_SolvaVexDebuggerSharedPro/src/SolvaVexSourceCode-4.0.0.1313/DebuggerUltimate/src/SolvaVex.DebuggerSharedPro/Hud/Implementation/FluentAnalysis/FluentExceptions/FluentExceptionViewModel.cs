/*
 * Supplies the text and command for an interline exception display tied to one fluent part. It
 * derives a short exception type name, copies the message, picks the warning wording from whether
 * the invocation throws, and offers a command that skips the whole query line.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Microsoft.CodeAnalysis;
using DebuggerShared.Helpers;
using DebuggerShared.Hud;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using SolvaVex.StatementVisualization;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.FluentExceptions
{
    internal partial class FluentExceptionViewModel : ObservableObject, IInterlineViewModel
    {
        private readonly FluentPart _fluentPart;

        public FluentExceptionViewModel(FluentPart fluentPart)
        {
            _fluentPart = fluentPart;

            // The field is assigned first, but a null part still stops construction here.
            if (fluentPart == null)
                throw new ArgumentNullException();

            // "System.InvalidOperationException" gives "InvalidOperationException"; blank segments
            // are skipped, so "Foo." gives "Foo", and a name that is entirely blank throws.
            if (fluentPart.ExceptionFullName != null)
                ExceptionType = fluentPart.ExceptionFullName.Trim().Split('.').Last(s => !string.IsNullOrWhiteSpace(s));

            _errorMessage = fluentPart.ExceptionMessage;
            // The leading space is kept because this text follows the exception type in the
            // display.
            _warningMessage = fluentPart.InvocationThrowException ? " will occur" : " may occur";

            // The skip targets EntireLinqQuery, and the command is enabled only when the query
            // lies inside a block.
            SkipCommand = new RelayCommand(_ =>
            {
                ExceptionHudUtils.SkipLine(fluentPart.EntireLinqQuery);
            }, CanExcecuteSkip);

        }

        public string ExceptionType { get => _exceptionType; set => Set(ref _exceptionType, value, () => ExceptionType); }
        public string ErrorMessage { get => _errorMessage; set => Set(ref _errorMessage, value, () => ErrorMessage); }
        public string WarningMessage { get => _warningMessage; set => Set(ref _warningMessage, value, () => WarningMessage); }
        private StatementVisualizationResult _result;

        public bool IsVisible => true;
        public bool ShouldExpandWidthBasedOnItemsBelowIt => false;
        public ExpantionMode ExpantionMode => ExpantionMode.UserPrefrences;
        public ICommand SkipCommand { get; set; }
        string _exceptionType;
        string _errorMessage;
        string _warningMessage;

        #region Skip

        private bool CanExcecuteSkip(object o)
        {
            return IsInsideBlock(_fluentPart.EntireLinqQuery);
        }

        #endregion Skip
    }
}
