/*
 * Hooks for XName and XNamespace members that let the interpreter answer these calls in host code
 * and return slots. Every hook takes the VirtualMachine, the called method's metadata and the call
 * arguments. The equality operators hand both operands to the XNameSlot or XNamespaceSlot
 * comparison helper and wrap the resulting bool with Utility.GetSlotForBool. The namespace getters
 * each build a new XNamespaceSlot from a URI string, typed by the hooked method's declaring type.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using System;
using Metadata = Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    static class LinqXmlHooks
    {
        internal static class System_Xml_Linq_XName
        {
            [MethodHook]
            static internal Slot op_Equality(VirtualMachine vm, Metadata.MethodBase method, CallArgs args)
            {
                // Args[0] and Args[1] are the left and right operands of the static operator;
                // op_Inequality negates the same helper, so the two operators always give opposite
                // results.
                return Utility.GetSlotForBool(vm.Host.SlotFactory, XNameSlot.XNamesEqual(vm.Host, args.Args[0], args.Args[1]));
            }

            [MethodHook]
            static internal Slot op_Inequality(VirtualMachine vm, Metadata.MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.Host.SlotFactory, !XNameSlot.XNamesEqual(vm.Host, args.Args[0], args.Args[1]));
            }
        }

        internal static class System_Xml_Linq_XNamespace
        {
            [MethodHook]
            static internal Slot get_None(VirtualMachine vm, Metadata.MethodBase method, CallArgs args)
            {
                // The hooked method's declaring type becomes the slot's type, so interpreted code
                // sees an XNamespace value.
                Type t = method.DeclaringType;
                XNamespaceSlot xns = new XNamespaceSlot(vm.Host, t, string.Empty);
                // Every call builds a new slot, so two reads are distinct objects and must be
                // compared through XNamespaceEquals.
                return xns;
            }

            [MethodHook]
            static internal Slot get_Xml(VirtualMachine vm, Metadata.MethodBase method, CallArgs args)
            {
                Type t = method.DeclaringType;
                XNamespaceSlot xns = new XNamespaceSlot(vm.Host, t, "http://www.w3.org/XML/1998/namespace");
                return xns;
            }

            [MethodHook]
            static internal Slot get_Xmlns(VirtualMachine vm, Metadata.MethodBase method, CallArgs args)
            {
                Type t = method.DeclaringType;
                XNamespaceSlot xns = new XNamespaceSlot(vm.Host, t, "http://www.w3.org/2000/xmlns/");
                return xns;
            }

            [MethodHook]
            static internal Slot Get(VirtualMachine vm, Metadata.MethodBase method, CallArgs args)
            {
                Slot nsUri = args.Args[0];
                // Checked before GetAsString so that a null URI raises an exception inside the
                // virtual machine, where interpreted code can catch it.
                if (nsUri.IsNull())
                    throw vm.GetBuiltInSystemException(System.Reflection.Adds.KnownType.NullReferenceException, null, null);

                Type t = method.DeclaringType;
                XNamespaceSlot xns = new XNamespaceSlot(vm.Host, t, SlotDecoder.GetAsString(nsUri));
                return xns;
            }

            [MethodHook]
            static internal Slot op_Equality(VirtualMachine vm, Metadata.MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.Host.SlotFactory, XNamespaceSlot.XNamespaceEquals(vm.Host, args.Args[0], args.Args[1]));
            }

            [MethodHook]
            static internal Slot op_Inequality(VirtualMachine vm, Metadata.MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.Host.SlotFactory, !XNamespaceSlot.XNamespaceEquals(vm.Host, args.Args[0], args.Args[1]));
            }
        }
    }
}
