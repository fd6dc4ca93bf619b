/*
 * Declares slot contracts for clearing array contents and turning a slot into a host object of an
 * expected type.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using System;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    public interface IArraySlot
    {
        void Clear();
    }

    interface IObjectMarshaller
    {
        object GetAsHostObject(Slot s, Type expectedType);
    }
}
