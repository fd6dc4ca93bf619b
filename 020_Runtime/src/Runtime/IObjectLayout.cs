/*
 * Gives the total size of an object and the offset of each field within it.
 */
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    internal interface IObjectLayout
    {
        int ObjectSize { get; }
        int GetFieldOffset(FieldInfo field);
    }
}
