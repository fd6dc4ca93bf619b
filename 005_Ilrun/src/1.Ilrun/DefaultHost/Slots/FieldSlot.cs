/*
 * Stands in for a reflection field object inside the interpreter. TryExecute intercepts calls made
 * on it, such as GetValue, SetValue, CheckConsistency, GetCustomAttributes and IsDefined. For
 * instance fields it reads or writes through the target slot's GetField or SetField. For static
 * fields it goes through the host's static-field storage. Any non-public method other than
 * UnsafeGetValue, UnsafeSetValue and CheckConsistency is rejected with MethodNotHookedException.
 */
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.Symbols;

namespace Ilrun
{
    internal class FieldSlot : HookedObjectSlot
    {
        FieldInfo m_field;

        internal FieldSlot(IHost host, FieldInfo field, Type typeOfField)
            : base(host, typeOfField)
        {
            m_field = field;
        }

        public override FieldInfo GetFieldWorker()
        {
            return m_field;
        }
        public override VirtualAddress GetVirtualAddress()
        {
            return new VirtualAddress(m_field);
        }

        public override string ToString()
        {
            return m_field.ToString();
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;

            // The field is decoded from this slot once, up front, and its IsStatic and FieldType
            // drive both the read and the write paths below.
            var sFieldInfo = SlotDecoder.GetAsField(this);

            // Public methods pass this gate under any name. Non-public ones pass only if they are
            // one of the three named internals.
            if (method.IsPublic || method.Name.Equals("UnsafeSetValue") || method.Name.Equals("UnsafeGetValue") || method.Name.Equals("CheckConsistency"))
            {
                switch (method.Name)
                {
                    case "GetValue":
                    case "UnsafeGetValue":
                        // Args[0] is the target object. It is only used for instance fields, and a
                        // static read ignores it and asks the host instead.
                        Slot sInstance = callArguments.Args[0];
                        if (!sFieldInfo.IsStatic)
                        {
                            Slot value = sInstance.GetField(m_field);
                            return value;
                        }
                        else
                        {
                            return virtualMachine.Host.ReadStaticField(sFieldInfo, virtualMachine);							
                        }
                    case "SetValue":
                    case "UnsafeSetValue":
                        {
                            var sInstance1 = callArguments.Args[0];
                            var sValue = callArguments.Args[1];
                            var typeOfField = sFieldInfo.FieldType;

                            // The value is made to match the field's representation. A boxed value
                            // going into a value-type field is unboxed. An unboxed value type
                            // going into a reference-typed field, such as an int stored into an
                            // object field, is boxed first.
                            if (typeOfField.IsValueType && sValue.IsBox)
                            {
                                sValue = sValue.GetUnboxValue();
                            }
                            else if (!typeOfField.IsValueType && sValue.IsValueType && !sValue.IsBox)
                            {
                                sValue = virtualMachine.SlotFactory.CreateBox(sValue);
                            }

                            // After boxing is settled, the value is converted toward the field's
                            // type. The converted slot, not the original, is what gets stored.
                            var newValue = virtualMachine.TryAutoMarshal(sValue, typeOfField);

                            if (sFieldInfo.IsStatic)
                            {
                                virtualMachine.Host.WriteStaticField(sFieldInfo, newValue, virtualMachine);
                            }
                            else
                            {
                                sInstance1.SetField(newValue, sFieldInfo);
                            }
                            // SetValue has no result, so a null slot is handed back as the call's
                            // return value.
                            return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                        }
                    case "CheckConsistency":
                        {
                            // Only the one-argument, void-returning form is handled. Any other
                            // signature with this name is treated as not hooked.
                            if (callArguments.Args.Length != 1 ||
                                !Utility.IsBuiltInType(((MethodInfo)method).ReturnType, CorElementType.ELEMENT_TYPE_VOID))
                            {
                                return ThrowMethodNotHooked(method);
                            }
                            Slot target = callArguments.Args[0];
                            // Should throw FieldAccessExceptions
                            if ((!m_field.IsStatic && !Stuff.IsInst(target, m_field.DeclaringType, true)))
                            {
                                string messageFormat;
                                if (target.IsNull())
                                {
                                    messageFormat = DefaultHostUtility.GetMscorlibResourceValue(virtualMachine, "RFLCT.Targ_StatFldReqTarg");
                                    throw virtualMachine.GetBuiltInSystemException(KnownType.FieldAccessException, messageFormat);
                                }
                                else
                                {
                                    messageFormat = DefaultHostUtility.GetMscorlibResourceValue(virtualMachine, "Arg_FieldDeclTarget");
                                    string message = string.Format(DefaultHostUtility.GetCurrentUICultureAsHostObject(virtualMachine),
                                        messageFormat,
                                        m_field.Name,
                                        m_field.DeclaringType,
                                        target.GetTypeX());

                                    throw virtualMachine.GetBuiltInSystemException(KnownType.ArgumentException, message);
                                }
                            }

                            return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                        }



                    case "GetCustomAttributes":
                        {
                            // Args[0] is the attribute type and Args[1] is the inherit flag. The
                            // answer is computed from the field's metadata and wrapped as a bool
                            // slot.
                            return Utility.GetCustomAttributesAsArraySlot(virtualMachine, m_field, callArguments);
                        }
                    case "IsDefined":
                        {
                            bool b = Utility.IsCustomAttributeDefined(
                                m_field,
                                SlotDecoder.GetAsType(callArguments.Args[0]),
                                SlotDecoder.GetAsBoolean(callArguments.Args[1]));
                            return Utility.GetSlotForBool(virtualMachine.SlotFactory, b);
                        }
                }
            }
            else
            {
                return ThrowMethodNotHooked(method);
            }
            return null;
        }
    }
}
