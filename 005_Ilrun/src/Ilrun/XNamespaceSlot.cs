/*
 * Stands in for a System.Xml.Linq.XNamespace inside the interpreter, keeping only the namespace
 * name as a host string. TryExecute answers calls on it directly, including GetName, which builds
 * an XNameSlot that points back at this namespace. TryGetAsXNamespaceSlot accepts such a slot or a
 * real XNamespace object read through its private namespaceName field. AsXNamespaceSlot does the
 * same but throws when neither applies, and XNamespaceEquals compares two namespaces by ordinal
 * name.
 */
using System;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    /// <summary>
    /// A fake type slot representing XNamespace
    /// </summary>
    internal class XNamespaceSlot : HookedObjectSlot
    {
        private string m_name;

        public XNamespaceSlot(IHost host, Microsoft.VisualStudio.Debugger.Metadata.Type type, string name)
            : base(host, type)
        {
            m_name = name;
        }

        public string NamespaceName
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Handled calls never fall back to interpreting, so useInterpreter is cleared first;
        /// unknown method names go to ThrowMethodNotHooked.
        /// </summary>
        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            // Hook up methods to a default target.
            useInterpreter = false;
            switch (method.Name)
            {
                case "get_NamespaceName":
                // ToString shares the NamespaceName answer, so the empty namespace prints as an
                // empty string rather than braces.
                case "ToString":
                    {
                        return Utility.GetSlotForString(Host.SlotFactory, m_name);
                    }
                case "Equals":
                    {
                        // Compares the receiver with the argument, converting a real XNamespace
                        // argument through TryGetAsXNamespaceSlot.
                        return Utility.GetSlotForBool(Host.SlotFactory, XNamespaceEquals(Host, callArguments.This, callArguments.Args[0]));
                    }
                case "GetHashCode":
                    {
                        return Utility.GetSlotForInteger(Host.SlotFactory, m_name.GetHashCode());
                    }
                case "GetName":
                    {
                        Slot nameSlot = callArguments.Args[0];
                        // A null local name raises the interpreter's NullReferenceException before
                        // any XName is built.
                        if (nameSlot.IsNull())
                        {
                            throw virtualMachine.GetBuiltInSystemException(System.Reflection.Adds.KnownType.System_NullReferenceException, null, null);
                        }

                        // The new XNameSlot takes its type from the hooked method's declared
                        // return type and uses this slot as its namespace.
                        Microsoft.VisualStudio.Debugger.Metadata.Type xnameType = ((Microsoft.VisualStudio.Debugger.Metadata.MethodInfo)method).ReturnType;
                        return new XNameSlot(Host, xnameType, this, SlotDecoder.GetAsString(nameSlot));
                    }
            }

            return ThrowMethodNotHooked(method);
        }

        internal static XNamespaceSlot AsXNamespaceSlot(IHost host, Slot slot)
        {
            XNamespaceSlot result = TryGetAsXNamespaceSlot(host, slot);

            if (result == null)
            {
                // Used where an XNamespace is required, such as reading the ns field of a real
                // XName.
                throw new InterpreterExecutionException("Expecting an XNamespace value");
            }

            return result;
        }

        internal static XNamespaceSlot TryGetAsXNamespaceSlot(IHost host, Slot slot)
        {
            if (slot is XNamespaceSlot craftedNamespace)
            {
                return craftedNamespace;
            }

            // Since our static if statements don't always work as is (usually around
            // checks with PIAs) we need to do a few checks manually ourselves.
            Microsoft.VisualStudio.Debugger.Metadata.Type type = slot.GetTypeX();

            // Recognised by full type name; a new slot is built on every call from the private
            // instance field namespaceName, and null results if the type name differs or the field
            // is missing.
            if (type.FullName == "System.Xml.Linq.XNamespace")
            {
                FieldInfo namespaceNameField = type.GetField(
                    "namespaceName",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                if (namespaceNameField != null)
                {
                    Slot namespaceNameSlot = slot.GetField(namespaceNameField);
                    return new XNamespaceSlot(host, type, SlotDecoder.GetAsString(namespaceNameSlot));
                }
            }

            return null;
        }

        public static bool XNamespaceEquals(IHost host, Slot slot1, Slot slot2)
        {
            // Two nulls are equal; a side that is not convertible gives false, otherwise the names
            // compare ordinally, so case differences count.
            if (slot1.IsNull() && slot2.IsNull())
            {
                // Definitely the same
                return true;
            }

            XNamespaceSlot ns1 = TryGetAsXNamespaceSlot(host, slot1);
            if (ns1 == null)
            {
                return false;
            }

            XNamespaceSlot ns2 = TryGetAsXNamespaceSlot(host, slot2);
            if (ns2 == null)
            {
                return false;
            }

            return String.Equals(ns1.m_name, ns2.m_name, StringComparison.Ordinal);
        }
    }
}
