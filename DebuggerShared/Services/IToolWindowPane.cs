using System;
using Microsoft.VisualStudio.Shell.Interop;

// In the namespace its users import; it lives in DebuggerShared because its frame is a Visual Studio shell type.
namespace SolvaVex.Infrastructure.Common.Services
{
    /// <summary>A SolvaVex tool window: its content control and the Visual Studio window frame that shows it.</summary>
    public interface IToolWindowPane<out T>
    {
        T ContentControl { get; }

        IVsWindowFrame WindowFrame { get; }

        /// <summary>Raised when the window is hidden or closed.</summary>
        event EventHandler OnHide;
    }
}
