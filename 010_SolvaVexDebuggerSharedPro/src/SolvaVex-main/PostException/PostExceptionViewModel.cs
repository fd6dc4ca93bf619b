using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.ExceptionInterceptor;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.PostException
{
    /// <summary>
    /// The exception the debugged process stopped on, shown over the code it was thrown from (or over the catch clause
    /// that caught it): its type, its message, and where it was thrown when that is elsewhere.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PostExceptionViewModel : ObservableObject
    {
        private readonly IExceptionInterceptor _exceptionInterceptor;
        private string _exceptionName;
        private string _message;
        private string _thrownAt;

        [ImportingConstructor]
        public PostExceptionViewModel(ExceptionInterceptorFactory exceptionInterceptorFactory)
        {
            try
            {
                _exceptionInterceptor = exceptionInterceptorFactory.GetOrCreate();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public string ExceptionName
        {
            get => _exceptionName;
            private set => Set(ref _exceptionName, value);
        }

        public string Message
        {
            get => _message;
            private set => Set(ref _message, value);
        }

        /// <summary>Where the exception was thrown ("Order.cs line 12"), when the annotated code is another place; else null.</summary>
        public string ThrownAt
        {
            get => _thrownAt;
            private set => Set(ref _thrownAt, value);
        }

        /// <summary>Shows the current exception over <paramref name="node"/>.</summary>
        public void UpdateViewModel(SyntaxNode node)
        {
            ISolvaVexExceptionDetails exception = _exceptionInterceptor?.GetCurrentException();
            ExceptionName = exception?.ExceptionShortName;
            Message = exception?.ExceptionMessage;
            var frame = exception?.CallStack.FirstOrDefault(c => c.HasSourceFile);
            bool thrownHere = frame == null || node == null ||
                              (frame.SourceFile.IsSameFileName(node.SyntaxTree.FilePath) && frame.LineNumber == node.GetStartLocation().Line);
            ThrownAt = thrownHere ? null : System.IO.Path.GetFileName(frame.SourceFile) + " line " + frame.LineNumber;
        }
    }
}
