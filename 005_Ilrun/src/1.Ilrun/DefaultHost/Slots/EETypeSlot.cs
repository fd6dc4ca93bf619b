/*
 * Represents a value whose interpreter type is the given type and remembers the type it came from.
 * The container type is only kept for GetContainerType and ToString and is never used to compute
 * the slot's type.
 */
using System;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.Symbols;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class EETypeSlot : DefaultSlot
    {
        Type m_type;
        Type m_containerType;

        public EETypeSlot(Type type, Type containerType, IHost host)
            : base(host)
        {
            m_type = type;
            m_containerType = containerType;
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override string ToString()
        {
            // Doubled braces are escapes for literal braces, so a container type T prints as
            // "EETypeSlot: from {T}".
            return String.Format(System.Globalization.CultureInfo.InvariantCulture,
                "EETypeSlot: from {{{0}}}", m_containerType);
        }

        public Type GetContainerType()
        {
            return m_containerType;
        }
    }
}
