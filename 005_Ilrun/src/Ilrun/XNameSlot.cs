/*
 * Stands in for a System.Xml.Linq.XName inside the interpreter, keeping the local name as a host
 * string and the namespace as an XNamespaceSlot. TryExecute answers calls on it directly.
 * TryGetAsXNameSlot turns either such a slot or a real XName object, read through its private
 * fields, into this form, so that XNamesEqual can compare two names by local name and namespace.
 */
using System;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    internal class XNameSlot : HookedObjectSlot
    {
        private XNamespaceSlot m_ns;
        private string m_localName;

        public XNameSlot(IHost host, Microsoft.VisualStudio.Debugger.Metadata.Type type, XNamespaceSlot ns, string localName) : base(host, type)
        {
            m_ns = ns;
            m_localName = localName;
        }

        /// <summary>
        /// Every handled call is answered without interpreting, so useInterpreter is set false up
        /// front; any method name not listed is passed to ThrowMethodNotHooked.
        /// </summary>
        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            // Hook up methods to a default target.
            useInterpreter = false;
            switch (method.Name)
            {
                case "get_LocalName":
                    {
                        return Utility.GetSlotForString(Host.SlotFactory, m_localName);
                    }
                case "get_Namespace":
                    {
                        return m_ns;
                    }
                case "get_NamespaceName":
                    {
                        return Utility.GetSlotForString(Host.SlotFactory, m_ns.NamespaceName);
                    }
                case "Equals":
                    {
                        // Compares the receiver with the argument rather than this slot's own
                        // fields, so a real XName argument is converted first.
                        return Utility.GetSlotForBool(Host.SlotFactory, XNamesEqual(Host, callArguments.This, callArguments.Args[0]));
                    }
                case "GetHashCode":
                    {
                        // Combines both string hashes with XOR; names that XNamesEqual finds equal
                        // have the same two strings, so they get the same hash.
                        return Utility.GetSlotForInteger(Host.SlotFactory, m_localName.GetHashCode() ^ m_ns.NamespaceName.GetHashCode());
                    }
                case "ToString":
                    {
                        // An empty namespace gives the bare local name; otherwise, for example,
                        // namespace "urn:a" and local name "b" give "{urn:a}b".
                        string value = (m_ns.NamespaceName.Length > 0) ? "{" + m_ns.NamespaceName + "}" + m_localName : m_localName;
                        return Utility.GetSlotForString(Host.SlotFactory, value);
                    }
            }

            return ThrowMethodNotHooked(method);
        }

        internal static XNameSlot TryGetAsXNameSlot(IHost host, Slot slot)
        {
            if (slot is XNameSlot craftedXName)
            {
                return craftedXName;
            }

            // Since our static if statements don't always work as is (usually around
            // checks with PIAs) we need to do a few checks manually ourselves.
            Microsoft.VisualStudio.Debugger.Metadata.Type type = slot.GetTypeX();

            // A real XName is recognised by full type name and read through the private instance
            // fields localName and ns declared on that type; if either field is not found, null is
            // returned.
            if (type.FullName == "System.Xml.Linq.XName")
            {
                FieldInfo localNameField = type.GetField(
                    "localName",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                FieldInfo nsField = type.GetField(
                    "ns",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                if (localNameField != null && nsField != null)
                {
                    Slot localNameSlot = slot.GetField(localNameField);
                    Slot nsSlot = slot.GetField(nsField);

                    // Throws InterpreterExecutionException when the ns field holds something not
                    // recognised as an XNamespace.
                    XNamespaceSlot ns = XNamespaceSlot.AsXNamespaceSlot(host, nsSlot);

                    return new XNameSlot(host, type, ns, SlotDecoder.GetAsString(localNameSlot));
                }
            }

            return null;
        }

        internal static bool XNamesEqual(IHost host, Slot slot1, Slot slot2)
        {
            // Two nulls are equal; otherwise both sides must convert to XNameSlot, and a side that
            // does not makes the result false.
            if (slot1.IsNull() && slot2.IsNull())
            {
                // Definitely the same
                return true;
            }

            XNameSlot xname1 = TryGetAsXNameSlot(host, slot1);
            if (xname1 == null)
            {
                return false;
            }

            XNameSlot xname2 = TryGetAsXNameSlot(host, slot2);
            if (xname2 == null)
            {
                return false;
            }

            return
                String.Equals(xname1.m_localName, xname2.m_localName, StringComparison.Ordinal) &&
                XNamespaceSlot.XNamespaceEquals(host, xname1.m_ns, xname2.m_ns);
        }
    }
}
