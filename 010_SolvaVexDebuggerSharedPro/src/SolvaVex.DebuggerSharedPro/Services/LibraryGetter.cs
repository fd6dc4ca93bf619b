using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace SolvaVex.DebuggerSharedPro.Services
{
    /// <summary>Gets Visual Studio's object library of the C# language, which is there once C# projects can be loaded.</summary>
    public static class LibraryGetter
    {
        // The library the C# language service registers with the object manager.
        private static readonly Guid CSharpLibrary = new Guid("58f1bad0-2288-45b9-ac3a-d56398f7781d");

        /// <returns>The C# library, or null when Visual Studio has none (no object manager or no C# language service).</returns>
        public static IVsLibrary2 GetCSharpLibrary()
        {
            if (!(global::DebuggerShared.Services.VisualStudioServices.GetService(typeof(SVsObjectManager)) is IVsObjectManager2 objectManager))
            {
                return null;
            }

            Guid library = CSharpLibrary;
            return objectManager.FindLibrary(ref library, out IVsLibrary2 result) == VSConstants.S_OK ? result : null;
        }
    }
}
