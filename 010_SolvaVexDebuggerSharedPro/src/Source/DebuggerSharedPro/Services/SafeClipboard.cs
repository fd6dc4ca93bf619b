/*
 * Declares a static helper with one method, TrySetText, which takes a string and returns nothing.
 */
using System.Windows;
using DebuggerShared.Services;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Services
{
    public static class SafeClipboard
    {
        public static void TrySetText(string text)
        {
            
        }
    }
}
