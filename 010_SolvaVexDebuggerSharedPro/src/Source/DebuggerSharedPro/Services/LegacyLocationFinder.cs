using System;
using DebuggerShared.Services;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common.Interop;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;

namespace SolvaVex.DebuggerSharedPro.Package
{
    /// <summary>
    /// Finds a type or member by name in Visual Studio's object manager (the symbol search of the object browser),
    /// as Visual Studio before 2015 offers it.
    /// </summary>
    internal static class LegacyLocationFinder
    {
        /// <summary>The list of the symbols named so, of the first of the object manager's libraries that holds any.</summary>
        public static bool TryFindSymbol(string name, out IVsSimpleObjectList2 objectList, _LIB_LISTTYPE listType, uint searchOptions)
        {
            objectList = null;
            var objectManager = VisualStudioServices.GetService(typeof(SVsObjectManager)) as IVsObjectManager2;
            if (objectManager == null || !objectManager.EnumLibraries(out IVsEnumLibraries2 libraries).Succeeded() || libraries == null)
            {
                return false;
            }

            var criteria = GetCriteria(name, searchOptions);
            var library = new IVsLibrary2[1];
            while (libraries.Next(1, library, out uint fetched) == VSConstants.S_OK && fetched == 1)
            {
                var simpleLibrary = library[0] as IVsSimpleLibrary2;
                if (simpleLibrary == null ||
                    !simpleLibrary.GetList2((uint)listType, (uint)_LIB_LISTFLAGS.LLF_USESEARCHFILTER, criteria, out IVsSimpleObjectList2 list).Succeeded() ||
                    list == null)
                {
                    continue;
                }

                if (list.GetItemCount(out uint count).Succeeded() && count > 0)
                {
                    objectList = list;
                    return true;
                }
            }

            return false;
        }

        /// <summary>Runs Visual Studio's "Find Symbol" for the name (its results window lists what it finds).</summary>
        public static bool CanFindSymbols(string name, uint searchOptions)
        {
            var findSymbol = VisualStudioServices.GetService(typeof(SVsObjectSearch)) as IVsFindSymbol;
            if (findSymbol == null)
            {
                return false;
            }

            Guid scope = new Guid("A5A527EA-CF0A-4ABF-B501-EAFE6B3BA5C6"); // GUID_VsSymbolScope_All
            return findSymbol.DoSearch(ref scope, GetCriteria(name, searchOptions)).Succeeded();
        }

        private static VSOBSEARCHCRITERIA2[] GetCriteria(string name, uint searchOptions)
        {
            return new[]
            {
                new VSOBSEARCHCRITERIA2
                {
                    szName = name,
                    eSrchType = VSOBSEARCHTYPE.SO_ENTIREWORD,
                    grfOptions = searchOptions
                }
            };
        }
    }
}
