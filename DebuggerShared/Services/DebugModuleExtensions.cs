using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services
{
    public static class DebugModuleExtensions
    {
        /// <summary>The file the module was loaded from, or null.</summary>
        public static string GetModulePath(this IDebugModule2 module) => GetInfo(module, enum_MODULE_INFO_FIELDS.MIF_URL)?.m_bstrUrl;

        /// <summary>The symbol file (PDB) the debugger loaded for the module, or null.</summary>
        public static string GetModulePdb(this IDebugModule2 module) =>
            GetInfo(module, enum_MODULE_INFO_FIELDS.MIF_URLSYMBOLLOCATION)?.m_bstrUrlSymbolLocation;

        private static MODULE_INFO? GetInfo(IDebugModule2 module, enum_MODULE_INFO_FIELDS fields)
        {
            var info = new MODULE_INFO[1];
            return module.GetInfo(fields, info) == VSConstants.S_OK ? info[0] : (MODULE_INFO?)null;
        }
    }
}
