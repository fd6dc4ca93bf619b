/*
 * Implements INavigationEngine by choosing a navigation path from the host version. Pre-VS14 hosts
 * go through LegacyGoToDefinitionEngine by name, and later hosts resolve a symbol with the
 * injected SymbolFinder and open it via VisualStudioNavigation.GoToSymbolLocation. The NonShared
 * policy gives each importer its own instance.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace SolvaVex.DebuggerSharedPro.Package
{
    [Export(typeof(INavigationEngine))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class SymbolNavigationEngine : INavigationEngine
    {
        private readonly SymbolFinder _symbolFinder;

        [ImportingConstructor]
        public SymbolNavigationEngine(SymbolFinder symbolFinder)
        {
            try
            {
                _symbolFinder = symbolFinder;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, WarnOrErrorLevel.High);
            }
        }
        /// <summary>
        /// On pre-VS14 hosts, the type name goes to the legacy engine with its default search
        /// options, and the method returns before SymbolFinder is used.
        /// </summary>
        public void GoToClassDefinition(string typeName)
        {
            if (VisualStudioServices.PreVS14)
            {
                LegacyGoToDefinitionEngine.GoToClassDefinition( typeName);
                return;
            }

            var symbol = _symbolFinder.FindTypeSymbol(typeName);
            ContextActions.QuickActions.Breakpoints.VisualStudioNavigation.GoToSymbolLocation(symbol);
        }
        /// <summary>
        /// The legacy path joins the class and member names with a dot, so "Ns.Foo" and "Bar"
        /// become "Ns.Foo.Bar". The newer path passes them separately to FindMemberSymbol.
        /// </summary>
        public void GoToMemberDefinition(string fullClassName, string memeberNmae)
        {
            if (VisualStudioServices.PreVS14)
            {
                LegacyGoToDefinitionEngine.GoToMemberDefinition(fullClassName + "." + memeberNmae);
                return;
            }

            var symbol = _symbolFinder.FindMemberSymbol(fullClassName, memeberNmae);
            ContextActions.QuickActions.Breakpoints.VisualStudioNavigation.GoToSymbolLocation(symbol);
        }
    }
}
