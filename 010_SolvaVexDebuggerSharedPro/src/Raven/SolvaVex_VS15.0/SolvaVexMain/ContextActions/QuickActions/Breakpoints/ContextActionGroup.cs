/*
 * Holds a group's rich-text header, icon resource file name and priority. All three are fixed by
 * the constructor, because the setters are private and nothing in the class changes them.
 */
using DebuggerShared.Visualizer.ContextActions;

namespace SolvaVex.DebuggerSharedPro.ContextActions.QuickActions.Breakpoints
{
    public class ContextActionGroup
    {
        public ContextActionGroup(RichText header, string iconResourceFileName, int priority)
        {
            Header = header;
            IconResourceFileName = iconResourceFileName;
            Priority = priority;
        }
        
        public RichText Header { get; private set; }
        public string IconResourceFileName { get; private set; }
        public int Priority { get; private set; }
    }
}
