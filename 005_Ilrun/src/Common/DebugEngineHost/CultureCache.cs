using System.Globalization;
using System.Reflection.Adds;
using System.Runtime.CompilerServices;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    // This class queries the target for culture info so that the host can create aynche values for appropriate culture info calls.
    internal class CultureCache
    {
        /// <summary>
        /// With this constructor, both cultures are read from the virtual machine on first use.
        /// </summary>
        internal CultureCache()
        {
        }

        // Use this to create a cache whose culture values are already known on the host.
        internal CultureCache(CultureInfo explicitCurrentCulture, CultureInfo explicitCurrentUICulture)
        {
            // A null argument leaves that culture to be read lazily from the virtual machine.
            m_culture = explicitCurrentCulture;
            m_uiCulture = explicitCurrentUICulture;
        }

        internal CultureInfo GetCurrentCulture(VirtualMachine vm)
        {
            if (m_culture == null)
            {
                // The first virtual machine asked fixes the cached value. Later calls with another
                // machine get the same culture until a flush.
                m_culture = DefaultHostUtility.GetCurrentCultureAsHostObject(vm);
            }
            return m_culture;
        }

        internal CultureInfo GetCurrentUICulture(VirtualMachine vm)
        {
            if (m_uiCulture == null)
            {
                m_uiCulture = DefaultHostUtility.GetCurrentUICultureAsHostObject(vm);
            }
            return m_uiCulture;
        }

        internal void FlushCurrentCultureCache()
        {
            // Clears only the current culture. The next GetCurrentCulture reads it from the
            // virtual machine again.
            m_culture = null;
        }

        internal void FlushCurrentUICultureCache()
        {
            m_uiCulture = null;
        }

        private CultureInfo m_culture;
        private CultureInfo m_uiCulture;
    }
}
