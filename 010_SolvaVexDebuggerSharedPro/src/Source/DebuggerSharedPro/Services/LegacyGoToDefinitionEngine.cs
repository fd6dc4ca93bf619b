/*
 * Navigates to a class or member definition through the object-browser style symbol list from
 * LegacyLocationFinder. The first match is opened with GoToSource, and any open data tip is closed
 * just before. If navigation does not succeed, it checks again whether the symbol can be found at
 * all and logs an error only when it cannot.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.DataTip_replacement;
using Microsoft.VisualStudio.Text;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Package
{
    [Obsolete("Not supported on vs 2015, Use INavigationEngine implementation instead")]
    internal static class LegacyGoToDefinitionEngine
    {
        /// <summary>
        /// Searches member lists; the search options value is passed through unchanged.
        /// </summary>
        public static void GoToMemberDefinition(string memberName, uint sreachOptions = 2u)
        {
            GoToDefinition(memberName, _LIB_LISTTYPE.LLT_MEMBERS, sreachOptions);
        }

        public static void GoToClassDefinition(string typeName, uint sreachOptions = 2u)
        {
            GoToDefinition(typeName, _LIB_LISTTYPE.LLT_CLASSES, sreachOptions);
        }

        /// <summary>
        /// Failure to navigate alone is not logged; the error is written only when CanFindSymbols
        /// also reports no match.
        /// </summary>
        private static void GoToDefinition(string memberName, _LIB_LISTTYPE libListtype, uint sreachOptions)
        {
            if (!GoToDefinitionInternal(memberName, libListtype, sreachOptions))
            {
                if (!LegacyLocationFinder.CanFindSymbols(memberName, sreachOptions))
                    Logger.SolvaVex.Error("Failed to FindSymbol for symbol " + memberName);
            }
        }

        /// <summary>
        /// Returns true only when a symbol list was found and all three checks pass in order: the
        /// CanGoToSource call succeeds, the result it reports passes Succeeded(), and GoToSource on
        /// the first item succeeds. The &amp;&amp; operators stop at the first failure, so
        /// GoToSource is never tried when CanGoToSource says no.
        /// </summary>
        private static bool GoToDefinitionInternal(string typeOrMemberName, _LIB_LISTTYPE symbolType, uint sreachOptions)
        {
            IVsSimpleObjectList2 objectList;
            if (LegacyLocationFinder.TryFindSymbol(typeOrMemberName, out objectList, symbolType, sreachOptions))
            {
                var tipProvider = VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>().GetDataTipProvider();
                // Closes the data tip before navigating, and only after a symbol was found.
                tipProvider.CloseDataTipIfOpen();


                int result;
                return objectList.CanGoToSource(0u, VSOBJGOTOSRCTYPE.GS_DEFINITION, out result).Succeeded()
                    && result.Succeeded()
                    && objectList.GoToSource(0u, VSOBJGOTOSRCTYPE.GS_DEFINITION).Succeeded();
            }

            return false;
        }
    }
}
