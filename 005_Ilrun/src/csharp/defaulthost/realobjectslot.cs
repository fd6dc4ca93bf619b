/*
 * Wraps a live host-side object, such as a CultureInfo, TextInfo or DateTimeFormatInfo, so the
 * interpreter can treat it as an instance of the matching debuggee type. Create finds that
 * debuggee type from the host object's runtime type and refuses objects that have no match. Method
 * calls go through TryExecute into TryExecuteWorker, which dispatches on the debuggee type's full
 * name and then on the method name. Some calls are answered by reading the host object and
 * converting the result to slots. Others are forwarded to DirectExecuteHook, the proxy marshaller
 * or the reflection subsystem, and nested host objects are wrapped again through Create. GetField
 * serves CultureInfo and DateTime fields by host reflection, and SetField ignores writes to a few
 * CultureInfo fields.
 */
namespace Ilrun
{
    using System;
    using System.Reflection;
    using System.Reflection.Adds;
    using MSR.CCI.RuntimeHelpers;
    using Microsoft.VisualStudio.Debugger.Metadata;
    using System.Diagnostics;
    using System.Globalization;

    [DebuggerDisplay("{DebuggerDisplay()}")]
    internal class RealObjectSlot : HookedObjectSlot
    {
        /// <summary>
        /// The wrapped host object. TryExecuteWorker casts it according to the debuggee type name,
        /// so that type must describe this object's real class or the cast throws.
        /// </summary>
        protected object m_realObject;
        /// <summary>
        /// Null until VirtualAddressOverride is set. While it is null, GetVirtualAddress falls back
        /// to the base slot's address.
        /// </summary>
        VirtualAddress m_vaOverride;

        /// <summary>
        /// Protected, so outside code builds instances through Create, which resolves the debuggee
        /// type first.
        /// </summary>
        protected RealObjectSlot(
            IHost host,
            object realObject,
            Microsoft.VisualStudio.Debugger.Metadata.Type type) :
            base(host, type)
        {
            m_realObject = realObject;
        }

        /// <summary>
        /// Replaces the address that GetVirtualAddress reports. Assigning null restores the base
        /// address.
        /// </summary>
        internal VirtualAddress VirtualAddressOverride
        {
            get { return m_vaOverride; }
            set { m_vaOverride = value; }
        }

        /// <summary>
        /// Maps the host object's runtime type into the host's type universe. For example, a host
        /// CultureInfo becomes a slot typed as the debuggee's System.Globalization.CultureInfo.
        /// realObject must be non-null because GetType is called on it.
        /// </summary>
        public static RealObjectSlot
        Create(IHost host, object realObject)
        {
            var runtimeType = realObject.GetType();
            var type = Utility.GetTypeXFromHostType(host.TypeUniverse, runtimeType);
            // If no debuggee type matches, an interpreter exception is thrown instead of creating
            // a slot with a null type.
            if (type == null)
            {
                throw new InterpreterExecutionException("Cannot find matching debuggee type for host type: " + runtimeType.FullName);
            }

            RealObjectSlot slot = new RealObjectSlot(host, realObject, type);
            return slot;
        }

        public override VirtualAddress
        GetVirtualAddress()
        {
            return m_vaOverride == null ? base.GetVirtualAddress() : m_vaOverride;
        }
        
        /// <summary>
        /// Backs the DebuggerDisplay attribute above the class, producing text such as
        /// "Real:System.Globalization.CultureInfo:en-US".
        /// </summary>
        string DebuggerDisplay()
        {
            var value = "Real:" + GetTypeX().FullName;
            value += ":" + m_realObject.ToString();
            return value;
        }

        /// <summary>
        /// Only wrapped CultureInfo objects are checked here. For any other wrapped object the
        /// method returns without storing the value.
        /// </summary>
        public override void
        SetField(
            Slot value,
            Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
        {
            if (m_realObject is CultureInfo)
            {
                switch (field.Name)
                {
                    case "m_isReadOnly":
                    case "_isReadOnly":         // 4.0 
                    case "m_InvariantCultureInfo":
                    case "m_userDefaultCulture":
                        // Writes to these four field names are accepted and discarded, so the host
                        // culture object is left unchanged.
                        return;
                    default:
                        // Any other CultureInfo field write is rejected with an interpreter
                        // exception.
                        throw new InterpreterExecutionException("Field access not supported on real object slot");
                }
            }
        }

        /// <summary>
        /// Exposes the host object, for example to get_FormatFlags, which reads it from a slot
        /// returned by a hook.
        /// </summary>
        internal object RealObject
        {
            get { return m_realObject; }
        }

        /// <summary>
        /// Returns null if the method was not invoked (caller should use the regular method body)
        /// </summary>
        internal override Slot TryExecute(VirtualMachine virtualMachine, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            // The worker signals "run the IL body instead" by setting useInterpreter to true and
            // returning null.
            Slot slot = TryExecuteWorker(virtualMachine, method, callArguments, out useInterpreter);

            // A null result with useInterpreter false means the hooked method produced a null
            // value. It is turned into a real null slot, so callers never receive a bare null in
            // that case. For example, get_FormatFlags with no match returns null from the worker
            // and a null slot from here.
            if (useInterpreter == false && slot == null)
            {
                slot = Utility.GetSlotForNull(virtualMachine.SlotFactory);
            }

            return slot;
        }

        Slot TryExecuteWorker(VirtualMachine virtualMachine, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            // Defaults to handled. Only the get_HasInvariantCultureName case turns it on.
            useInterpreter = false;
            string typeFullName = GetTypeX().FullName;
            string methodName = method.Name;

            // A fresh DefaultMarshaller bound to this virtual machine is built on each call and
            // handed to every DirectExecuteHook created below.
            IObjectMarshaller proxyMarshaller = new DefaultMarshaller(virtualMachine);

            // Dispatch uses the debuggee type's full name rather than the host type, so a subclass
            // instance whose debuggee type has a different name falls through to
            // ThrowMethodNotHooked.
            switch (typeFullName)
            {
                // No method of this type is handled here, so the break sends every call to
                // ThrowMethodNotHooked at the end.
                case "Microsoft.VisualStudio.Debugger.Metadata.AssemblyName":
                    break;

                // TextInfo getters read the host value directly, while ToLower and ToUpper are
                // forwarded through DirectExecuteHook with the shared marshaller.
                case "System.Globalization.TextInfo":
                    TextInfo textInfo = (TextInfo)m_realObject;
                    switch (methodName)
                    {
                        case "ToLower":
                        case "ToUpper":
                            {
                                DirectExecuteHook hook = new DirectExecuteHook(proxyMarshaller, firstArgIsString: true);
                                return hook.Execute(virtualMachine, method, callArguments);
                            }
                        case "get_ANSICodePage":
                            return Utility.GetSlotForInteger(SlotFactory, textInfo.ANSICodePage);
                        case "get_EBCDICCodePage":
                            return Utility.GetSlotForInteger(SlotFactory, textInfo.EBCDICCodePage);
                        case "get_ListSeparator":
                            return Utility.GetSlotForString(SlotFactory, textInfo.ListSeparator);
                        case "get_MacCodePage":
                            return Utility.GetSlotForInteger(SlotFactory, textInfo.MacCodePage);
                        case "get_OEMCodePage":
                            return Utility.GetSlotForInteger(SlotFactory, textInfo.OEMCodePage);
                        case "get_LCID":
                            return Utility.GetSlotForInteger(SlotFactory, textInfo.LCID);
                        case "get_IsReadOnly":
                            return Utility.GetSlotForBool(SlotFactory, textInfo.IsReadOnly);
                        case "get_IsRightToLeft":
                            return Utility.GetSlotForBool(SlotFactory, textInfo.IsRightToLeft);
                        case "get_CultureName":
                            return virtualMachine.SlotFactory.GetSlotForString(textInfo.CultureName);
                        case "ToString":
                            return virtualMachine.SlotFactory.GetSlotForString(textInfo.ToString());
                    }
                    break;

                // For writers, only public methods are forwarded to the proxy marshaller.
                // Non-public ones break out and reach ThrowMethodNotHooked.
                case "System.IO.TextWriter":
                case "System.IO.StringWriter":
                    if (method.IsPublic == false)
                    {
                        // A method we didn't hand-write, but that the debuggee implements
                        break;
                    }

                    return ProxyMarshaller.Execute(virtualMachine, method, callArguments);

                // On a plain object wrapper, only ToString is hooked. It runs through
                // DirectExecuteHook without the string-argument flag.
                case "System.Object":
                    switch (methodName)
                    {
                        case "ToString":
                            {
                                var hook = new DirectExecuteHook(proxyMarshaller);
                                return hook.Execute(virtualMachine, method, callArguments);
                            }
                    }
                    break;

                // Most CultureInfo getters are answered from the host culture. Getters that return
                // other globalization objects wrap them with Create, so later calls on them come
                // back through this same dispatcher.
                case "System.Globalization.CultureInfo":
                    CultureInfo culture = (CultureInfo)m_realObject;
                    switch (methodName)
                    {
                        case "get_CurrentCulture":
                            // Wraps this same culture object again rather than asking the host for
                            // its current culture.
                            return Create(this.Host, culture);
                        case "get_Calendar":
                            return Create(this.Host, culture.Calendar);
                        case "get_CultureTypes":
                            {
                                // The host CultureTypes value is boxed into a slot and then
                                // retyped as the debuggee's CultureTypes enum found in the system
                                // assembly.
                                Microsoft.VisualStudio.Debugger.Metadata.Type cultureTypes = virtualMachine.TypeUniverse.GetSystemAssembly().GetType("System.Globalization.CultureTypes");
                                return Utility.GetSlotForEnum(SlotFactory, cultureTypes, Utility.GetSlotForObject(SlotFactory, culture.CultureTypes));
                            }
                        case "get_EnglishName":
                            return Utility.GetSlotForString(SlotFactory, culture.EnglishName);
                        case "get_IetfLanguageTag":
                            return Utility.GetSlotForString(SlotFactory, culture.IetfLanguageTag);
                        case "get_IsReadOnly":
                            return Utility.GetSlotForBool(SlotFactory, culture.IsReadOnly);
                        case "get_KeyboardLayoutId":
                            return Utility.GetSlotForInteger(SlotFactory, culture.KeyboardLayoutId);
                        case "get_NativeName":
                            return Utility.GetSlotForString(SlotFactory, culture.NativeName);
                        case "get_OptionalCalendars":
                            {
                                // Builds a debuggee array of Calendar with the host array's
                                // length, then stores each host calendar converted by
                                // GetSlotForObject at the same index. A culture with two optional
                                // calendars yields a two-element array.
                                var realArrayOfCalendar = culture.OptionalCalendars;
                                var type = virtualMachine.TypeUniverse.GetSystemAssembly().GetType("System.Globalization.Calendar");
                                Slot arrayOfCalendar = Utility.GetSlotForArray(SlotFactory, type, realArrayOfCalendar.Length);
                                for (int i = 0; i < realArrayOfCalendar.Length; i++)
                                {
                                    arrayOfCalendar.StoreElement(i, Utility.GetSlotForObject(SlotFactory, realArrayOfCalendar[i]));
                                }
                                return arrayOfCalendar;
                            }
                        case "get_ThreeLetterISOLanguageName":
                            return Utility.GetSlotForString(SlotFactory, culture.ThreeLetterISOLanguageName);
                        case "get_ThreeLetterWindowsLanguageName":
                            return virtualMachine.SlotFactory.GetSlotForString(culture.ThreeLetterWindowsLanguageName);
                        case "get_TwoLetterISOLanguageName":
                            return Utility.GetSlotForString(SlotFactory, culture.TwoLetterISOLanguageName);
                        case "get_UseUserOverride":
                            return Utility.GetSlotForBool(SlotFactory, culture.UseUserOverride);
                        case "get_DateTimeFormat":
                            return Create(this.Host, culture.DateTimeFormat);
                        case "get_CompareInfo":
                            return Create(this.Host, culture.CompareInfo);
                        case "get_NumberFormat":
                            return Create(this.Host, culture.NumberFormat);
                        case "get_TextInfo":
                            return Create(this.Host, culture.TextInfo);
                        case "get_Parent":
                            return Create(this.Host, culture.Parent);
                        case "get_LCID":
                            return Utility.GetSlotForInteger(SlotFactory, culture.LCID);
                        case "get_Name":
                            return Utility.GetSlotForString(SlotFactory, culture.Name);
                        case "get_IsNeutralCulture":
                            return Utility.GetSlotForBool(SlotFactory, culture.IsNeutralCulture);
                        case "get_DisplayName":
                            return Utility.GetSlotForString(SlotFactory, culture.DisplayName);
                        case "get_SortName":
                            return Utility.GetSlotForString(SlotFactory, culture.Name);
                        case "ToString":
                            return virtualMachine.SlotFactory.GetSlotForString(culture.ToString());
                        case "StartCrossDomainTracking":
                            // Answered with a null slot and nothing else happens.
                            return Utility.GetSlotForNull(SlotFactory);
                        case "GetFormat":
                        case "Clone":
                            {
                                var hook = new DirectExecuteHook(proxyMarshaller, firstArgIsString: true);
                                return hook.Execute(virtualMachine, method, callArguments);
                            }
                        case "GetHashCode":
                            return Utility.GetSlotForInteger(SlotFactory, culture.GetHashCode());
                        case "Equals":
                            {
                                // The argument is compared only if its debuggee type is the known
                                // CultureInfo type. It is first converted to a host CultureInfo so
                                // that host equality can decide. Any other argument type gives
                                // false without a conversion.
                                if (callArguments.Args[0].GetTypeX().IsKnownType(KnownType.System_Globalization_CultureInfo))
                                {
                                    var thatCultureInfo = DefaultHostUtility.GetAsCultureInfo(callArguments.Args[0], virtualMachine);
                                    return Utility.GetSlotForBool(SlotFactory, culture.Equals(thatCultureInfo));
                                }
                                else
                                {
                                    return Utility.GetSlotForBool(SlotFactory, false);
                                }
                            }
                        // This is the only place the worker asks the caller to interpret the
                        // method's own IL body instead of hooking it.
                        case "get_HasInvariantCultureName":
                            useInterpreter = true;
                            return null;
                    }
                    break;

                // Every CompareInfo call except ToString is forwarded through DirectExecuteHook.
                // ToString is answered from the host object.
                case "System.Globalization.CompareInfo":
                    switch (methodName)
                    {
                        case "Equals":
                        case "GetHashCode":
                        case "Compare":
                        case "IndexOf":
                        case "IsPrefix":
                            {
                                var hook = new DirectExecuteHook(proxyMarshaller, firstArgIsString: true);
                                return hook.Execute(virtualMachine, method, callArguments);
                            }
                        case "ToString":
                            return virtualMachine.SlotFactory.GetSlotForString(((CompareInfo)m_realObject).ToString());
                    }
                    break;

                // String getters are copied from the host format object. Array getters are rebuilt
                // element by element, and calls that need debuggee objects are forwarded through
                // DirectExecuteHook.
                case "System.Globalization.DateTimeFormatInfo":
                    DateTimeFormatInfo dateTimeFormat = (DateTimeFormatInfo)m_realObject;
                    switch (methodName)
                    {
                        case "get_CompareInfo":
                        case "Tokenize":
                            {
                                var hook = new DirectExecuteHook(proxyMarshaller, firstArgIsString: true);
                                return hook.Execute(virtualMachine, method, callArguments);
                            }
                        case "get_AMDesignator":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.AMDesignator);
                        // Each array getter allocates a debuggee string array of the host array's
                        // length and copies every name in as a string slot. For example, DayNames
                        // with its seven entries becomes a seven-element string array.
                        case "get_AbbreviatedDayNames":
                            {
                                var values = dateTimeFormat.AbbreviatedDayNames;
                                var dateTimeFormatString = virtualMachine.TypeUniverse.GetBuiltInType(CorElementType.String);
                                Slot strings = Utility.GetSlotForArray(SlotFactory, dateTimeFormatString, values.Length);
                                for (int i = 0; i < values.Length; i++)
                                {
                                    strings.StoreElement(i, Utility.GetSlotForString(SlotFactory, values[i]));
                                }

                                return strings;
                            }
                        case "get_AbbreviatedMonthGenitiveNames":
                            {
                                var values = dateTimeFormat.AbbreviatedMonthGenitiveNames;
                                var dateTimeFormatString = virtualMachine.TypeUniverse.GetBuiltInType(CorElementType.String);
                                Slot strings = Utility.GetSlotForArray(SlotFactory, dateTimeFormatString, values.Length);
                                for (int i = 0; i < values.Length; i++)
                                {
                                    strings.StoreElement(i, Utility.GetSlotForString(SlotFactory, values[i]));
                                }
                                return strings;
                            }
                        case "get_AbbreviatedMonthNames":
                            {
                                var values = dateTimeFormat.AbbreviatedMonthNames;
                                var dateTimeFormatString = virtualMachine.TypeUniverse.GetBuiltInType(CorElementType.String);
                                Slot strings = Utility.GetSlotForArray(SlotFactory, dateTimeFormatString, values.Length);
                                for (int i = 0; i < values.Length; i++)
                                {
                                    strings.StoreElement(i, Utility.GetSlotForString(SlotFactory, values[i]));
                                }
                                return strings;
                            }
                        case "get_Calendar":
                            {
                                var hook = new DirectExecuteHook(proxyMarshaller, firstArgIsString: true);
                                return hook.Execute(virtualMachine, method, callArguments);
                            }
                        case "get_CalendarWeekRule":
                            // Enum-valued getters such as this one go through GetSlotForObject
                            // with the boxed host enum, not through GetSlotForEnum.
                            return Utility.GetSlotForObject(SlotFactory, dateTimeFormat.CalendarWeekRule);
                        case "get_DateSeparator":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.DateSeparator);
                        case "get_DayNames":
                            {
                                var values = dateTimeFormat.DayNames;
                                var dateTimeFormatString = virtualMachine.TypeUniverse.GetBuiltInType(CorElementType.String);
                                Slot strings = Utility.GetSlotForArray(SlotFactory, dateTimeFormatString, values.Length);
                                for (int i = 0; i < values.Length; i++)
                                {
                                    strings.StoreElement(i, Utility.GetSlotForString(SlotFactory, values[i]));
                                }
                                return strings;
                            }
                        case "get_FirstDayOfWeek":
                            return Utility.GetSlotForObject(SlotFactory, dateTimeFormat.FirstDayOfWeek);
                        // Runs the getter through DirectExecuteHook and reads the enum type from
                        // that result. It then asks the Enum helper to fill the two single-element
                        // arrays with that type's enum arrays. The code assumes the hook returns a
                        // RealObjectSlot and that the elements it compares are StringSlots;
                        // otherwise the casts below throw.
                        case "get_FormatFlags":
                            {
                                var hook = new DirectExecuteHook(proxyMarshaller, firstArgIsString: true);
                                Slot dtfi = hook.Execute(virtualMachine, method, callArguments);
                                Microsoft.VisualStudio.Debugger.Metadata.Type dtfiType = dtfi.GetTypeX();

                                Slot[] names = new Slot[1];
                                Slot[] valuesX = new Slot[1];
                                MscorlibHooks.System_Enum.GetEnumNamesAndValuesHelper(virtualMachine, dtfiType, valuesX, names);
                                Slot valueNames = names[0];
                                Slot values = valuesX[0];
                                int valueCount = values.GetArrayLength();

                                // Finds the index whose string equals the host result's text and
                                // returns the element at that same index from the other array,
                                // retyped as the enum. For example, a match at index 2 returns the
                                // element at names index 2.
                                for (int i = 0; i < valueCount; i++)
                                {
                                    // See if it looks like we have a matching string
                                    if (((RealObjectSlot)dtfi).RealObject.ToString() == ((StringSlot)values.GetElement(i)).GetStringWorker())
                                    {
                                        return Utility.GetSlotForEnum(SlotFactory, dtfiType, valueNames.GetElement(i));
                                    }
                                }
                                // No matching entry leaves a null result, which TryExecute
                                // converts into a null slot.
                                return null;
                            }
                        case "get_FullDateTimePattern":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.FullDateTimePattern);
                        case "get_IsReadOnly":
                            return Utility.GetSlotForBool(SlotFactory, dateTimeFormat.IsReadOnly);
                        case "get_LongDatePattern":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.LongDatePattern);
                        case "get_LongTimePattern":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.LongTimePattern);
                        case "get_MonthDayPattern":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.MonthDayPattern);
                        case "get_MonthGenitiveNames":
                            {
                                var values = dateTimeFormat.MonthGenitiveNames;
                                var dateTimeFormatString = virtualMachine.TypeUniverse.GetBuiltInType(CorElementType.String);
                                Slot strings = Utility.GetSlotForArray(SlotFactory, dateTimeFormatString, values.Length);
                                for (int i = 0; i < values.Length; i++)
                                {
                                    strings.StoreElement(i, Utility.GetSlotForString(SlotFactory, values[i]));
                                }
                                return strings;
                            }
                        case "get_MonthNames":
                            {
                                var values = dateTimeFormat.MonthNames;
                                var dateTimeFormatString = virtualMachine.TypeUniverse.GetBuiltInType(CorElementType.String);
                                Slot strings = Utility.GetSlotForArray(SlotFactory, dateTimeFormatString, values.Length);
                                for (int i = 0; i < values.Length; i++)
                                {
                                    strings.StoreElement(i, Utility.GetSlotForString(SlotFactory, values[i]));
                                }
                                return strings;
                            }
                        case "get_NativeCalendarName":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.NativeCalendarName);
                        case "get_PMDesignator":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.PMDesignator);
                        case "get_RFC1123Pattern":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.RFC1123Pattern);
                        case "get_ShortDatePattern":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.ShortDatePattern);
                        case "get_ShortTimePattern":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.ShortTimePattern);
                        case "get_ShortestDayNames":
                            {
                                var values = dateTimeFormat.ShortestDayNames;
                                var dateTimeFormatString = virtualMachine.TypeUniverse.GetBuiltInType(CorElementType.String);
                                Slot strings = Utility.GetSlotForArray(SlotFactory, dateTimeFormatString, values.Length);
                                for (int i = 0; i < values.Length; i++)
                                {
                                    strings.StoreElement(i, Utility.GetSlotForString(SlotFactory, values[i]));
                                }
                                return strings;
                            }
                        case "get_SortableDateTimePattern":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.SortableDateTimePattern);
                        case "get_TimeSeparator":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.TimeSeparator);
                        case "get_UniversalSortableDateTimePattern":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.UniversalSortableDateTimePattern);
                        case "get_YearMonthPattern":
                            return Utility.GetSlotForString(SlotFactory, dateTimeFormat.YearMonthPattern);
                    }

                    break;

                // Only three NumberFormatInfo getters are hooked. Any other member falls through
                // to ThrowMethodNotHooked.
                case "System.Globalization.NumberFormatInfo":
                    NumberFormatInfo numberFormat = (NumberFormatInfo)m_realObject;
                    switch (methodName)
                    {
                        case "get_NumberDecimalSeparator":
                            return Utility.GetSlotForString(SlotFactory, numberFormat.NumberDecimalSeparator);
                        case "get_NumberDecimalDigits":
                            return Utility.GetSlotForInteger(SlotFactory, numberFormat.NumberDecimalDigits);
                        case "get_NumberGroupSeparator":
                            return Utility.GetSlotForString(SlotFactory, numberFormat.NumberGroupSeparator);
                    }
                    break;

                // Each listed member is sent to the reflection subsystem with the wrapped object
                // cast to the debuggee metadata AssemblyName type, not the host System.Reflection
                // type.
                case "System.Reflection.AssemblyName":
                    switch (methodName)
                    {
                        case "get_KeyPair":
                        case "Clone":
                        case "get_CodeBase":
                        case "get_CultureName":
                        case "get_CultureInfo":
                        case "get_FullName":
                        case "get_Flags":
                        case "get_HashAlgorithm":
                        case "get_Name":
                        case "ToString":
                        case "GetPublicKeyToken":
                        case "SetPublicKey":
                        case "get_Version":
                        case "set_Version":
                        case "set_CultureInfo":
                        case "set_Name":
                        case "set_Flags":
                            return ReflectionSubsystem.InvokeReflection(virtualMachine, (Microsoft.VisualStudio.Debugger.Metadata.AssemblyName)m_realObject, method, callArguments);
                    }
                    break;
            }

            // This is reached by every type or method not matched above, including the cases that
            // break.
            return ThrowMethodNotHooked(method);
        }

        /// <summary>
        /// Reflection is used only when both the wrapped object and the field's declaring type are
        /// CultureInfo or DateTime. Every other combination, and any lookup that finds nothing,
        /// falls through to the base implementation.
        /// </summary>
        public override Slot
        GetField(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
        {
            if ((m_realObject is CultureInfo) || (m_realObject is DateTime))
            {
                if (field.DeclaringType.IsKnownType(KnownType.System_Globalization_CultureInfo) || field.DeclaringType.IsKnownType(KnownType.System_DateTime))
                {
                    // Looks up the host type with the debuggee declaring type's full name in the
                    // assembly that defines object, so the name must exist there. Otherwise
                    // hostType is null and the base path is used.
                    System.Type hostType = Microsoft.VisualStudio.Debugger.Metadata.TypeExtensions.GetTypeInfo(typeof(object)).Assembly.GetType(field.DeclaringType.FullName);
                    if (hostType != null)
                    {
                        System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;
                        var hostField = hostType.GetField(field.Name, flags);
                        // For a field such as _isReadOnly that is not found, the fallback name
                        // tried is m_isReadOnly.
                        if (hostField == null && field.Name.StartsWith("_"))     // In V4.0, strange stuff like private field named "_fieldName" where "m_fieldName" is what really should be there.
                        {
                            hostField = hostType.GetField("m" + field.Name, flags);
                        }

                        if (hostField != null)
                        {
                            object hostFieldValue = hostField.GetValue(m_realObject);
                            // Null, primitive and string values convert directly into slots. For a
                            // DateTime, for example, a primitive field comes back through
                            // GetSlotForObject.
                            if (hostFieldValue == null || hostFieldValue.GetType().IsPrimitive || hostFieldValue is string)
                            {
                                return Utility.GetSlotForObject(SlotFactory, hostFieldValue);
                            }

                            // We may need to wrap returned 'object's into a nested RealObjectSlot
                            // to capture their runtime type. (E.g. GetNumberFormat() returns a
                            // real NumberFormatInfo instance)
                            else if (hostFieldValue is NumberFormatInfo)
                            {
                                // The nested NumberFormatInfo is wrapped as its own
                                // RealObjectSlot. Other reference-typed values are not handled
                                // here and fall through to base.GetField.
                                return Create(this.Host, hostFieldValue);
                            }
                        }
                    }
                }
            }

            return base.GetField(field);
        }
    }
}
