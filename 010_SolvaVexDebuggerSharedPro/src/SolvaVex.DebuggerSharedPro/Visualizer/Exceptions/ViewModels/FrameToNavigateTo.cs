/*
 * Which frame to navigate to: where the exception was thrown or where it was caught.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions.ViewModels
{
    public enum FrameToNavigateTo
    {
        Thrown,
        Caught
    }
}
