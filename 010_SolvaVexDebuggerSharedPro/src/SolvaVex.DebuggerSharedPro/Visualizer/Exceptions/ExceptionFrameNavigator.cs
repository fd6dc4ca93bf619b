using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Exceptions;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions
{
    /// <summary>
    /// Opens the source of an exception's stack frame at the frame's line. A frame without source, or whose file is
    /// not on this machine, stays where it is (the latter is logged).
    /// </summary>
    [Export]
    public class ExceptionFrameNavigator
    {
        private readonly ICommandHandler<NavigateToFileCommand> _navigateToFileHandler;

        public ExceptionFrameNavigator() : this(new NavigateToFileCommandHandler())
        {
        }

        public ExceptionFrameNavigator(ICommandHandler<NavigateToFileCommand> navigateToFileHandler)
        {
            _navigateToFileHandler = navigateToFileHandler;
        }

        public void NavigateToFrame(StackTraceElement frame)
        {
            if (!frame.HasSourceFile)
            {
                return;
            }

            try
            {
                _navigateToFileHandler.Handle(new NavigateToFileCommand {FileName = frame.SourceFile, LineNumber = frame.LineNumber ?? 1});
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Could not open the source of " + frame, e);
            }
        }
    }
}
