using System.ComponentModel;
using System.Diagnostics;

namespace DebuggerShared.Helpers
{
    /// <summary>
    /// Opens a web address in the default browser. Where the system cannot shell-execute an address (Mono), it hands
    /// the address to <c>xdg-open</c>, as the uninstall watcher does.
    /// </summary>
    public static class WebAddressOpener
    {
        public static void Open(string address)
        {
            try
            {
                Process.Start(address);
            }
            catch (Win32Exception)
            {
                Process.Start("xdg-open", "\"" + address + "\"");
            }
        }
    }
}
