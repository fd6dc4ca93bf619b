using DebuggerShared.Services;

namespace DebuggerShared.Helpers
{
    /// <summary>Gives the view model of a window from Visual Studio's component model (view models are MEF parts).</summary>
    public static class ViewModelLocator
    {
        public static T ResolveViewModel<T>() where T : class
        {
            return VisualStudioServices.ComponentModel.GetService<T>();
        }
    }
}
