/*
 * Lets an interpreting VirtualMachine work with the guest runtime it runs. Most helpers find a
 * method or field on a Type from vm.TypeUniverse, build CallArgs (a null receiver for static calls
 * and constructors), run it with vm.ExecuteMethod, and decode the result slot through SlotDecoder.
 * Guest exception objects are built the same way and then wrapped by vm.GetInterpreterException or
 * vm.GetBuiltInSystemException so host code can throw them. Messages come from mscorlib resources,
 * looked up by culture with a fallback chain. Primitive and struct values are rebuilt from raw
 * bytes one field at a time using each slot's IObjectLayout offsets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// Holds no state except constants and InstanceBindingFlags; every method is given the VM or
    /// slot it works on.
    /// </summary>
    internal static class DefaultHostUtility
    {
        /// <summary>
        /// Names of the field that holds a string's first character, one per runtime layout;
        /// GetFieldAddressOfString accepts either name.
        /// </summary>
        private const string FirstCharFieldName = "m_firstChar";
        private const string FirstCharFieldNameNetCore = "_firstChar";

        /// <summary>
        /// Runs the guest's static Console.SetOut with a TextWriterSlot wrapping the host writer,
        /// so text the guest writes to Console reaches the given host TextWriter.
        /// </summary>
        public static void SetConsoleOutput(VirtualMachine vm, System.IO.TextWriter output)
        {
            Type tConsole = vm.TypeUniverse.GetKnownType(System.Reflection.Adds.KnownType.System_Console);
            Microsoft.VisualStudio.Debugger.Metadata.MethodBase setOut = tConsole.GetMethod("SetOut");
            vm.ExecuteMethod(setOut, new CallArgs(null, new TextWriterSlot(vm.Host, output)));
        }

        // For strings, the field first char doesn't exist, so we have to fake the address of the string.
        internal static Slot GetAddressOfFirstChar(Slot sString)
        {
            // Builds the address from the string object itself: the string slot is reinterpreted
            // as char*, moved forward by the host's offset to the character data, and wrapped as
            // an untyped address.
            Type tChar = sString.TypeUniverse.GetBuiltInType(CorElementType.Char);
            Type tCharPtr = tChar.MakePointerType();
            // Pointer-arithmetic our way to the data
            int offset = ((DefaultHost)sString.Host).GetOffsetToStringData();
            // Because tCharPtr's element type is char, the resulting slot is typed as ref char,
            // the same kind of value a field address of the first-char field would have.
            Slot firstCharAddress = new UntypedAddressSlot(sString.ConvertToPointer(tCharPtr).PointerAdd(offset), tCharPtr.GetElementType().MakeByRefType());

            return firstCharAddress;
        }

        /// <summary>
        /// Maps a guest Encoding object to a host Encoding. Only an exact full-name match hits the
        /// switch, so a class derived from UTF8Encoding falls through to the code page path. Every
        /// other guest encoding is resolved by running the guest's CodePage getter on the object
        /// and passing that number to the host Encoding.GetEncoding.
        /// </summary>
        internal static Encoding GetHostEncodingFromSlot(VirtualMachine vm, Slot slot)
        {
            string typeName = slot.GetTypeX().FullName;
            switch (typeName)
            {
                case "System.Text.UnicodeEncoding":
                    return Encoding.Unicode;
                case "System.Text.UTF8Encoding":
                    return Encoding.UTF8;
                case "System.Text.UTF32Encoding":
                    return Encoding.UTF32;
                case "System.Text.UTF7Encoding":
                    return Encoding.UTF7;
                case "System.Text.ASCIIEncoding":
                    return Encoding.ASCII;
            }

            // Any other encoding is looked up by its code page
            Type tEncoding = vm.TypeUniverse.GetKnownType(KnownType.System_Text_Encoding);
            // If the guest lacks the Encoding type or its CodePage getter, control reaches the
            // throw below and the guest sees a NotSupportedException naming the encoding type.
            if (null != tEncoding)
            {
                MethodInfo miGetCodePage = tEncoding.GetMethod("get_CodePage", InstanceBindingFlags);
                if (null != miGetCodePage)
                {
                    Slot sCodePage = vm.ExecuteMethod(miGetCodePage, new CallArgs(slot));
                    // Encoding.GetEncoding throws a host exception when the host has no encoding
                    // for that code page.
                    return Encoding.GetEncoding(SlotDecoder.GetAsInt32(sCodePage));
                }
            }

            throw vm.GetBuiltInSystemException(KnownType.System_NotSupportedException, typeName + " is not supported.", null);
        }

        /// <summary>
        /// Reads one string resource from "&lt;baseName&gt;.resources" in the given assembly. It
        /// returns null when the resource file is missing, or when ResourceReader.GetResourceData
        /// throws ArgumentException because the name is absent; GetMscorlibResourceValue depends on
        /// that null to try its fallback.
        /// </summary>
        internal static string GetResourceString(Microsoft.VisualStudio.Debugger.Metadata.Assembly assembly, string baseName, string resourceName)
        {
            System.IO.Stream resourceStream = assembly.GetManifestResourceStream(baseName + ".resources");
            if (resourceStream == null)
            {
                return null;
            }

            // Disposing the reader also closes the manifest resource stream.
            using (System.Resources.ResourceReader reader = new System.Resources.ResourceReader(resourceStream))
            {
                string resourceType;
                byte[] data;
                try
                {
                    reader.GetResourceData(resourceName, out resourceType, out data);
                }
                catch (ArgumentException)
                {
                    return null;
                }

                // String resources are stored with a 7-bit encoded length prefix followed by UTF-8 data
                using (System.IO.BinaryReader dataReader = new System.IO.BinaryReader(new System.IO.MemoryStream(data), Encoding.UTF8))
                {
                    // Decoding uses UTF-8 to match the stored format, so a resource holding "abc"
                    // yields the host string "abc".
                    return dataReader.ReadString();
                }
            }
        }

        /// <summary>
        /// Pointers and byrefs take the host pointer size (4 or 8). Primitives are sized by their
        /// raw element type. Enums are sized by their underlying type, so an enum backed by short
        /// reports the size of short. Every other type is sized by the host's complex-type logic.
        /// </summary>
        public static int GetSizeOfType(DefaultHost host, Type type)
        {
            if (type.IsPointer || type.IsByRef)
            {
                return IntPtr.Size;
            }
            if (type.IsPrimitive)
            {
                return Utility.GetPrimitiveTypeSize(Utility.GetRawElementType(type));
            }
            if (type.IsEnum)
            {
                return Utility.GetPrimitiveTypeSize(Utility.GetRawElementType(Utility.GetUnderlyingEnumType(type)));
            }
            return host.GetSizeOfComplexType(type);
        }

        internal static void AssertValidPointerType(DefaultHost host, Type pointerType)
        {
            Utility.IsBuiltInType(pointerType.GetElementType(), CorElementType.Void);
        }

        /// <summary>
        /// Takes the VM's default slot for the type and, when a layout is given, puts that layout
        /// on it. With a null layout the slot keeps whatever layout the VM gave it. The cast throws
        /// InvalidCastException if the factory produced something other than a DefaultSlot.
        /// </summary>
        public static Slot GetDefaultValueForType(Type type, ISlotFactory factory, IObjectLayout layout)
        {

            DefaultSlot slot = (DefaultSlot)VirtualMachine.GetDefaultValueForType(type, factory);
            if (layout != null)
            {
                slot.InternalSetLayout(layout);
            }

            return slot;
        }

        [DebuggerStepThrough]
        internal static T AssertNotNull<T>(T value) where T : class
        {
            return value;
        }

        #region Metadata Utilities

        /// <summary>
        /// Only a pointer whose element type is void itself counts, so void** returns false because
        /// its element type is void*.
        /// </summary>
        internal static bool IsVoidStar(Type type)
        {
            return type.IsPointer && Utility.IsBuiltInType(type.GetElementType(), CorElementType.Void);
        }

        #endregion

        #region Function Evaluation Related


        /// <summary>
        /// Assign the values of all instance fields of the source slot to the destination slot.
        /// </summary>
        /// <param name="src">A slot which contains the field data to copy</param>
        /// <param name="dest">A slot with the same Type, whose fields are overwritten</param>
        public static void DeepCopyFieldsOfValueType(Slot src, Slot dest)
        {
            // Inherited fields are included. Each FieldInfo read from src is written to dest by
            // the same FieldInfo, which is why dest must have src's type.
            IEnumerable<FieldInfo> fields = Utility.GetAllInstanceFields(src.GetTypeX(), /* includeInherited */ true);
            foreach (FieldInfo field in fields)
            {
                Slot fldValue = src.GetField(field);
                dest.SetField(fldValue.MakeValueTypeCopy(), field);
            }
        }

        /// <summary>
        /// The guest exception types take two strings, but ArgumentException takes (message,
        /// paramName) while ArgumentNullException and ArgumentOutOfRangeException take (paramName,
        /// message). fMessageFirst chooses the slots: true puts the message at index 0 and
        /// paramName at 1, and false reverses them. The (string, string) constructor is run with a
        /// null receiver to create the guest object, and the result is wrapped for throwing on the
        /// host side.
        /// </summary>
        private static Exception GetArgumentExceptionHelper(VirtualMachine vm, KnownType type, bool fMessageFirst, string paramName, string message)
        {
            Type tArgumentException = vm.TypeUniverse.GetKnownType(type);
            Type tString = vm.TypeUniverse.GetBuiltInType(CorElementType.String);
            int idxMessage = fMessageFirst ? 0 : 1;
            int idxArgument = fMessageFirst ? 1 : 0;
            ConstructorInfo ctorArgumentException = tArgumentException.GetConstructor(new Type[] { tString, tString });

            Slot messageString = Utility.GetSlotForString(vm.SlotFactory, message);
            Slot paramNameSlot = Utility.GetSlotForString(vm.SlotFactory, paramName);

            // A two-element argument array is filled by index so a single code path covers both
            // parameter orders.
            CallArgs callArgs = new CallArgs(null, new Slot[2]);
            callArgs.Args[idxArgument] = paramNameSlot;
            callArgs.Args[idxMessage] = messageString;

            Slot exceptionSlot = vm.ExecuteMethod(ctorArgumentException, callArgs);
            return vm.GetInterpreterException(exceptionSlot);
        }

        public static Exception GetArgumentException(VirtualMachine vm, string message, string paramName)
        {
            return GetArgumentExceptionHelper(vm, KnownType.System_ArgumentException, /* fMessageFirst */ true, paramName, message);
        }

        /// <summary>
        /// The message comes from GetMscorlibResourceValue, which returns the resource name itself
        /// when no text is found, so this path never passes a null message.
        /// </summary>
        public static Exception GetArgumentExceptionFromResource(VirtualMachine vm, string messageResourceName, string paramName)
        {
            return GetArgumentException(vm, GetMscorlibResourceValue(vm, messageResourceName), paramName);
        }

        public static Exception GetArgumentNullException(VirtualMachine vm, string message, string paramName)
        {
            // fMessageFirst is false because this exception's constructor takes paramName first.
            return GetArgumentExceptionHelper(vm, KnownType.System_ArgumentNullException, false, paramName, message);
        }

        public static Exception GetArgumentNullExceptionFromResource(VirtualMachine vm, string messageResourceName, string paramName)
        {
            return GetArgumentNullException(vm, GetMscorlibResourceValue(vm, messageResourceName), paramName);
        }

        public static Exception GetArgumentOutOfRangeException(VirtualMachine vm, string message, string paramName)
        {
            // Same (paramName, message) order as ArgumentNullException.
            return GetArgumentExceptionHelper(vm, KnownType.System_ArgumentOutOfRangeException, false, paramName, message);
        }

        public static Exception GetArgumentOutOfRangeExceptionFromResource(VirtualMachine vm, string messageResourceName, string paramName)
        {
            return GetArgumentOutOfRangeException(vm, GetMscorlibResourceValue(vm, messageResourceName), paramName);
        }

        /// <summary>
        /// A null resource name gives the exception a null message; otherwise the message text is
        /// looked up in mscorlib resources.
        /// </summary>
        public static Exception GetBuiltInSystemExceptionFromResource(VirtualMachine vm, KnownType builtinExceptionType, string resourceName)
        {
            return vm.GetBuiltInSystemException(builtinExceptionType, resourceName == null ? null : GetMscorlibResourceValue(vm, resourceName), null);
        }

        public static Slot GetSlotForCurrentThread(VirtualMachine vm)
        {
            // Runs the guest's static Thread.CurrentThread getter, so the slot returned is the
            // guest's Thread object, not a host thread.
            MethodInfo miGetCurrentThread = vm.TypeUniverse.GetKnownType(KnownType.System_Threading_Thread).GetMethod("get_CurrentThread", BindingFlags.Static | BindingFlags.Public);
            return vm.ExecuteMethod(miGetCurrentThread, new CallArgs(null, new Slot[0]));
        }

        /// <summary>
        /// Sets the app domain of the current thread
        /// </summary>
        public static void SetSlotForCurrentAppDomain(VirtualMachine vm, Slot appDomainSlot)
        {
            // Resolves the current guest thread first, then delegates to the overload that writes
            // the field.
            Slot sThread = GetSlotForCurrentThread(vm);
            SetSlotForCurrentAppDomain(vm, sThread, appDomainSlot);
        }

        /// <summary>
        /// Walks two private guest fields: the thread's m_Context, then the _appDomain field inside
        /// that context object, which receives appDomainSlot. Both fields must exist on the guest
        /// types, because GetInstanceFieldByName finds them only by name.
        /// </summary>
        public static void SetSlotForCurrentAppDomain(VirtualMachine vm, Slot sThread, Slot appDomainSlot)
        {
            FieldInfo fiManagedThreadStaticBlock = GetInstanceFieldByName(sThread.GetTypeX(), @"m_Context");
            FieldInfo fiAppDomain = GetInstanceFieldByName(fiManagedThreadStaticBlock.FieldType, @"_appDomain");
            sThread.GetField(fiManagedThreadStaticBlock).SetField(appDomainSlot, fiAppDomain);
        }

        public static int GetAppDomainId(VirtualMachine vm, Slot sAppDomain)
        {
            Type tAppDomain = sAppDomain.GetTypeX();
            // get_Id is looked up on the app domain slot's own runtime type, and its Int32 result
            // slot is decoded to a host int.
            MethodInfo miAppDomain_get_Id = tAppDomain.GetMethod("get_Id", BindingFlags.Instance | BindingFlags.Public);
            CallArgs args = new CallArgs(sAppDomain);
            Slot sAppDomainId = vm.ExecuteMethod(miAppDomain_get_Id, args);
            return SlotDecoder.GetAsInt32(sAppDomainId);
        }

        /// <summary>
        /// Lookup order: the guest's current UI culture (through the host's cache) selects
        /// mscorlib's resource assembly and its base name. If the name is missing there, the system
        /// assembly of that assembly's type universe is tried with the same base name, unless it is
        /// the same assembly. If it is still not found, the resource name itself is returned, so
        /// "InvalidCast_DownCastArrayElement" missing everywhere becomes the message text
        /// "InvalidCast_DownCastArrayElement".
        /// </summary>
        internal static string GetMscorlibResourceValue(VirtualMachine vm, string resourceName)
        {
            string bareResourceName = resourceName;
            string baseName;
            string value = null;
            CultureInfo culture = GetCurrentUICultureAsHostObjectWithCache(vm);
            Microsoft.VisualStudio.Debugger.Metadata.Assembly resourceAssembly = ((DefaultHost)vm.Host).GetMscorlibResourceAssembly(culture, out baseName);

            value = GetResourceString(resourceAssembly, baseName, bareResourceName);

            // Try the fallback assembly
            if (value == null)
            {
                Microsoft.VisualStudio.Debugger.Metadata.Assembly fallbackAssembly = LmrPlumbing.GetTypeUniverseForAssembly(resourceAssembly).GetSystemAssembly();
                if (!resourceAssembly.Equals(fallbackAssembly))
                {
                    value = GetResourceString(fallbackAssembly, baseName, bareResourceName);
                }
            }

            if (value == null)
            {
                value = bareResourceName;
            }

            return (value);
        }

        internal static string GetFallbackDefaultCultureName()
        {
            return "fallback";
        }

        internal static int GetDefaultCultureLCID()
        {
            return 1033;
        }

        /// <summary>
        /// Invoke is found on the delegate's own runtime type, including non-public members. The
        /// delegate is the receiver, the arguments are passed as given, and the Invoke result slot
        /// is returned.
        /// </summary>
        internal static Slot InvokeDelegate(VirtualMachine vm, Slot sDelegate, params Slot[] args)
        {
            Type tDelegate = sDelegate.GetTypeX();
            MethodInfo miDelegate_Invoke = tDelegate.GetMethod("Invoke", DefaultHostUtility.InstanceBindingFlags);
            Slot returnSlot = vm.ExecuteMethod(miDelegate_Invoke, new CallArgs(sDelegate, args));
            return returnSlot;
        }

        //-------------------------------------------------------------------------------
        // GetCurrentCulture
        //-------------------------------------------------------------------------------
        // Gets a slot representing the result of a call to CultureInfo.get_CurrentCulture().
        //-------------------------------------------------------------------------------
        private static Slot GetCurrentCulture(VirtualMachine vm)
        {
            MethodInfo miGetCurrentCulture = vm.TypeUniverse.GetKnownType(System.Reflection.Adds.KnownType.System_Globalization_CultureInfo).GetMethod("get_CurrentCulture", BindingFlags.Static | BindingFlags.Public);
            if (null == miGetCurrentCulture)
            {
                // The host exception stops evaluation outright instead of surfacing as a guest
                // exception.
                throw new InvalidOperationException("Cannot find get_CurrentCulture. Are your binaries mismatched?");
            }
            return vm.ExecuteMethod(miGetCurrentCulture, new CallArgs());
        }

        //-------------------------------------------------------------------------------
        // GetCurrentUICulture
        //-------------------------------------------------------------------------------
        // Gets a slot representing the result of a call to CultureInfo.get_CurrentUICulture().
        //-------------------------------------------------------------------------------
        private static Slot GetCurrentUICulture(VirtualMachine vm)
        {
            MethodInfo miGetCurrentUICulture = vm.TypeUniverse.GetKnownType(System.Reflection.Adds.KnownType.System_Globalization_CultureInfo).GetMethod("get_CurrentUICulture", BindingFlags.Static | BindingFlags.Public);
            return vm.ExecuteMethod(miGetCurrentUICulture, new CallArgs());
        }

        //-------------------------------------------------------------------------------
        // GetCurrentCultureAsHostObject
        //-------------------------------------------------------------------------------
        // This calls get_CurrentCulture on the debugee and then converts the result to
        // a CultureInfo object in the debugger's process. The conversion relies on the
        // fact that almost everything in CultureInfo is readonly.
        //-------------------------------------------------------------------------------

        internal static CultureInfo GetCurrentCultureAsHostObject(VirtualMachine vm)
        {
            return GetAsCultureInfo(GetCurrentCulture(vm), vm);
        }

        /// <summary>
        /// Goes through the host's CultureCache instead of executing get_CurrentCulture directly.
        /// </summary>
        internal static CultureInfo GetCurrentCultureAsHostObjectWithCache(VirtualMachine vm)
        {
            return ((DefaultHost)vm.Host).CultureCache.GetCurrentCulture(vm);
        }

        //-------------------------------------------------------------------------------
        // GetCurrentUICultureAsHostObject
        //-------------------------------------------------------------------------------
        // This calls get_CurrentUICulture on the debugee and then converts the result to
        // a CultureInfo object in the debugger's process. The conversion relies on the
        // fact that almost everything in CultureInfo is readonly.
        //-------------------------------------------------------------------------------

        internal static CultureInfo GetCurrentUICultureAsHostObject(VirtualMachine vm)
        {
            return GetAsCultureInfo(GetCurrentUICulture(vm), vm);
        }

        /// <summary>
        /// GetMscorlibResourceValue uses this cached path to pick its resource culture.
        /// </summary>
        internal static CultureInfo GetCurrentUICultureAsHostObjectWithCache(VirtualMachine vm)
        {
            return ((DefaultHost)vm.Host).CultureCache.GetCurrentUICulture(vm);
        }

        /// <summary>
        /// A RealObjectSlot already wraps a host object, so it is cast straight to CultureInfo
        /// (throwing if it holds some other type). Any other slot is rebuilt from the guest
        /// object's data by SlotDecoder.
        /// </summary>
        internal static CultureInfo GetAsCultureInfo(Slot slot, VirtualMachine vm)
        {
            RealObjectSlot riSlot = slot as RealObjectSlot;
            if (null != riSlot)
                return (CultureInfo)riSlot.RealObject;
            return SlotDecoder.GetAsCultureInfo(slot, vm);
        }

        /// <summary>
        /// Equality is two ordinal string comparisons: the assembly full names and the type full
        /// names must both match. Constructed generics with different arguments have different
        /// FullName values and so compare unequal.
        /// </summary>
        public static bool TypesEqual(Type debuggerType, System.Type systemType)
        {
            // It's possible that mscorlib, on which we rely for System.Type is a different version, and therefore not handle equality testing properly.
            return string.Equals(debuggerType.Assembly.FullName, systemType.GetTypeInfo().Assembly.FullName) &&
                                string.Equals(debuggerType.FullName, systemType.FullName);
        }

        #region Assignability

        /// <summary>
        /// Non-primitive pairs are compatible when either type is assignable from the other, so
        /// that path is symmetric. A pair of primitives is compatible only when t2 reaches t1
        /// through the table. Example: t1 long, t2 short gives true via long→int→short, but t1
        /// short, t2 long gives false. A mix of a primitive and a non-primitive type uses the
        /// assignability path.
        /// </summary>
        internal static bool AreTypesCompatible(Type t1, Type t2)
        {
            if (t1.IsPrimitive && t2.IsPrimitive)
            {
                //Compatibility for If(), Switch, and implicit conversions.

                PrimitiveType pt1 = PrimitiveImpl.GetPrimitiveTypeFromTypeX(t1);
                PrimitiveType pt2 = PrimitiveImpl.GetPrimitiveTypeFromTypeX(t2);

                if (pt1 == pt2)
                    return true;

                //Compatibility for implicit conversions. This table was extracted from the file 'VB Language Specification.doc'. For each entry in this table we have a key that
                //represents a type and its value is a list of types that can be implicitly casted to the key type.
                Dictionary<PrimitiveType, PrimitiveType[]> compatibleTypes = new Dictionary<PrimitiveType, PrimitiveType[]>();
                // Each key lists the primitive types that convert implicitly to it; Boolean's
                // empty list means nothing reaches it except Boolean itself. The table is rebuilt
                // on every call.
                compatibleTypes.Add(PrimitiveType.m_dBoolean, new PrimitiveType[0]);
                compatibleTypes.Add(PrimitiveType.m_dChar, new PrimitiveType[] { PrimitiveType.m_dBoolean, PrimitiveType.m_dShort });
                compatibleTypes.Add(PrimitiveType.m_dIntPtr, new PrimitiveType[] { PrimitiveType.m_dInt });
                compatibleTypes.Add(PrimitiveType.m_dSByte, new PrimitiveType[] { PrimitiveType.m_dBoolean });
                compatibleTypes.Add(PrimitiveType.m_dShort, new PrimitiveType[] { PrimitiveType.m_dSByte, PrimitiveType.m_dByte, PrimitiveType.m_dChar });
                compatibleTypes.Add(PrimitiveType.m_dInt, new PrimitiveType[] { PrimitiveType.m_dShort, PrimitiveType.m_dUShort });
                compatibleTypes.Add(PrimitiveType.m_dLong, new PrimitiveType[] { PrimitiveType.m_dInt, PrimitiveType.m_dUInt, PrimitiveType.m_dIntPtr });
                compatibleTypes.Add(PrimitiveType.m_dSingle, new PrimitiveType[] { PrimitiveType.m_dShort, PrimitiveType.m_dUShort });
                compatibleTypes.Add(PrimitiveType.m_dDouble, new PrimitiveType[] { PrimitiveType.m_dSingle, PrimitiveType.m_dInt, PrimitiveType.m_dUInt });
                compatibleTypes.Add(PrimitiveType.m_dUIntPtr, new PrimitiveType[] { PrimitiveType.m_dUInt });
                compatibleTypes.Add(PrimitiveType.m_dByte, new PrimitiveType[] { PrimitiveType.m_dBoolean });
                compatibleTypes.Add(PrimitiveType.m_dUShort, new PrimitiveType[] { PrimitiveType.m_dByte, PrimitiveType.m_dSByte });
                compatibleTypes.Add(PrimitiveType.m_dUInt, new PrimitiveType[] { PrimitiveType.m_dUShort, PrimitiveType.m_dShort });
                compatibleTypes.Add(PrimitiveType.m_dULong, new PrimitiveType[] { PrimitiveType.m_dInt, PrimitiveType.m_dUInt, PrimitiveType.m_dUIntPtr });

                // The searched list lasts for the whole recursion. This stops cycles such as
                // Char↔Short, where each lists the other, from looping forever.
                List<PrimitiveType> searched = new List<PrimitiveType>();
                return ArePrimitiveTypesCompatible(pt1, pt2, compatibleTypes, searched);
            }
            else
            {
                return (t1.IsAssignableFrom(t2) || t2.IsAssignableFrom(t1));
            }
        }

        // This function takes two primitive types and determines whether pt2 can be implicitly converted
        // to pt1, following the conversion table transitively.
        private static bool ArePrimitiveTypesCompatible(PrimitiveType pt1, PrimitiveType pt2, Dictionary<PrimitiveType, PrimitiveType[]> dict, List<PrimitiveType> searched)
        {
            // Depth-first search starting at pt1's list. It succeeds as soon as any type reachable
            // from pt1 equals pt2. A pt1 that is not a key in the table ends the branch with
            // false.
            if (pt1 == pt2)
            {
                return true;
            }
            else
            {
                PrimitiveType[] primitiveList;
                if (!dict.TryGetValue(pt1, out primitiveList))
                    return false;

                foreach (PrimitiveType currentPt1 in primitiveList)
                {
                    // A type is visited only once across all branches. This does not miss matches,
                    // because the first visit already explored everything reachable from that
                    // type.
                    if (!searched.Contains(currentPt1))
                    {
                        searched.Add(currentPt1);
                        if (ArePrimitiveTypesCompatible(currentPt1, pt2, dict, searched))
                            return true;
                    }
                }
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Given an array element type, and a value to analyze for storage, box or unbox the value as needed and
        /// return a value to use.
        /// </summary>
        internal static Slot GetValueToStoreInArray(VirtualMachine vm, Type elementType, Slot sValue, bool boxIn)
        {
            // Unboxed primitives going into a primitive array are converted through TryAutoMarshal
            // (for example an int stored into a long[]), which skips the type check. Any other
            // value must pass the IsInst test or the guest gets an InvalidCastException built from
            // resources.
            if (!boxIn && (sValue.GetTypeX().IsPrimitive && elementType.IsPrimitive))
            {
                sValue = vm.TryAutoMarshal(sValue, elementType);
            }
            else if (!Stuff.IsInst(sValue, elementType, false))
            {
                throw GetBuiltInSystemExceptionFromResource(vm, KnownType.System_InvalidCastException, @"InvalidCast_DownCastArrayElement");
            }

            Slot valueSlotToStore;
            // Four cases choose the slot to store. For a value-type element, a boxed input is
            // unboxed and an unboxed input is used as-is. For a reference element, a value-type
            // input that is not yet boxed is boxed, as when an int goes into object[], and one
            // already boxed is kept. References are stored unchanged.
            if (elementType.IsValueType)
            {
                if (boxIn)
                {
                    valueSlotToStore = sValue.GetUnboxValue();
                }
                else
                {
                    valueSlotToStore = sValue;
                }
            }
            else if (sValue.IsValueType)
            {
                if (boxIn)
                {
                    valueSlotToStore = sValue;
                }
                else
                {
                    valueSlotToStore = Utility.Box(vm, sValue);
                }
            }
            else
            {
                valueSlotToStore = sValue;
            }

            return valueSlotToStore;
        }

        internal static Slot GetSlotForListOfCustomAttributeData(VirtualMachine vm, IList<CustomAttributeData> cad)
        {
            return GetSlotForList<CustomAttributeData>(vm, cad, KnownType.System_Reflection_CustomAttributeData);
        }

        internal static Slot GetSlotForListOfCustomAttributeTypedArgument(VirtualMachine vm, IList<CustomAttributeTypedArgument> cata)
        {
            return GetSlotForList<CustomAttributeTypedArgument>(vm, cata, KnownType.System_Reflection_CustomAttributeTypedArgument);
        }
        #endregion

        #region DotNetToolkit<->Debugger Conversion

        /// <summary>
        /// Builds a guest List&lt;T&gt; over the guest reflection type. It calls the List(int)
        /// constructor with the host count as capacity, then runs the guest Add once per host item
        /// in the host list's order, converting each item with GetSlotForObject. An empty host list
        /// yields an empty guest list with capacity 0.
        /// </summary>
        private static Slot GetSlotForList<T>(VirtualMachine vm, System.Collections.Generic.IList<T> hostList, KnownType reflectionType)
        {
            Type tList = vm.TypeUniverse.GetKnownType(KnownType.System_Collections_Generic_List_);
            Type tReflection = vm.TypeUniverse.GetKnownType(reflectionType);
            Type tAttrList = tList.MakeGenericType(new Type[] { tReflection });
            Type tInt32 = vm.TypeUniverse.GetBuiltInType(CorElementType.I4);
            ConstructorInfo cCADList = tAttrList.GetConstructor(new Type[] { tInt32 });

            Slot sShardListLength = Utility.GetSlotForInteger(vm.SlotFactory, hostList.Count);

            Slot sList = vm.ExecuteMethod(cCADList, new CallArgs(null, sShardListLength));

            // Add is bound by its exact parameter type so the overload that takes the reflection
            // type is chosen.
            MethodInfo miAdd = tAttrList.GetMethod("Add", BindingFlags.Public | BindingFlags.Instance, /* binder */ null, new Type[] { tReflection }, /* modifiers */ null);

            foreach (T item in hostList)
            {
                Slot itemSlot = Utility.GetSlotForObject(vm.SlotFactory, item);
                vm.ExecuteMethod(miAdd, new CallArgs(sList, itemSlot));
            }

            return sList;
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// Message is read from the exception object itself, not from the base-class getter.
        /// </summary>
        internal static string GetExceptionMessage(VirtualMachine vm, Slot sException)
        {
            MethodInfo miException_get_Message = vm.TypeUniverse.GetKnownType(KnownType.System_Exception).GetMethod("get_Message");
            // In NetCore get_Message is virtual
            // if the type has an override, use that instead
            miException_get_Message = vm.ResolveVirtual(sException, miException_get_Message);            
            // The receiver is the exception slot and there are no arguments; the string slot
            // returned is decoded to a host string.
            Slot sException_Message = vm.ExecuteMethod(miException_get_Message, new CallArgs(sException, new Slot[0]));
            return SlotDecoder.GetAsString(sException_Message);
        }

        /// <summary>
        /// Requires a public parameterless constructor. It creates a temporary guest exception and
        /// returns that instance's message, which is the type's default text in the guest.
        /// </summary>
        internal static string GetDefaultStringForException(VirtualMachine vm, Type tException)
        {
            ConstructorInfo ciException = tException.GetConstructor(new Type[0]);
            Slot sException = vm.ExecuteMethod(ciException, new CallArgs(null, new Slot[0]));
            return GetExceptionMessage(vm, sException);
        }

        internal static Exception GetVirtualExceptionForLmrException(VirtualMachine vm, Exception lmrException)
        {
            // The host may supply a replacement message, and null keeps the original one; the
            // conversion itself is shared with GetExceptionFromHostException.
            string messageOverride = ((DefaultHost)vm.Host).GetVirtualExceptionMessageForLmrException(vm, lmrException);
            return GetExceptionFromHostException(vm, lmrException, messageOverride);
        }

        //messageOverride may be null
        internal static Exception GetExceptionFromHostException(VirtualMachine vm, Exception hostException, string messageOverride)
        {
            // The ArgumentException family is rebuilt as the matching guest type, keeping
            // ParamName. ArgumentNullException and ArgumentOutOfRangeException are tested first
            // inside this branch, and any other ArgumentException subclass becomes a plain guest
            // ArgumentException.
            ArgumentException hostArgumentException = hostException as ArgumentException;
            if (null != hostArgumentException)
            {
                // ArgumentException doesn't expose the raw message, so we have to finagle the "getter"
                string message = messageOverride != null ? messageOverride : GetRawMessage(hostArgumentException);
                string paramName = (hostArgumentException).ParamName;
                if (hostArgumentException is ArgumentNullException)
                {
                    return GetArgumentNullException(vm, message, paramName);
                }
                else if (hostArgumentException is ArgumentOutOfRangeException)
                {
                    return GetArgumentOutOfRangeException(vm, message, paramName);
                }
                else
                {
                    return GetArgumentException(vm, message, paramName);
                }
            }

            KnownType knownType;
            // Every other host exception is matched to a guest known type by its host full name. A
            // name with no mapping stops evaluation with an AssertedInterpreterExecutionException
            // rather than a guest exception.
            if (!KnownTypeMap.TryGetByName(hostException.GetType().GetTypeInfo().FullName, out knownType))
            {
                throw new AssertedInterpreterExecutionException("Unknown host exception type");
            }
            return vm.GetBuiltInSystemException(knownType, (messageOverride != null) ? messageOverride : hostException.Message, null);
        }

        internal static string GetRawMessage(ArgumentException argumentException)
        {
            // Reads the private _message field through host reflection, giving the message without
            // the parameter-name suffix that Message adds.
            return (string)typeof(Exception).GetField("_message", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(argumentException);
        }

        /// <summary>
        /// Creates a guest TypeLoadException with its default constructor, then writes the type
        /// name straight into its ClassName field, since that constructor takes no name.
        /// </summary>
        internal static Exception GetTypeLoadException(VirtualMachine vm, string name)
        {
            Type systemTypeLoadException = vm.TypeUniverse.GetKnownType(KnownType.System_TypeLoadException);
            ConstructorInfo ciTypeLoadException = Utility.GetDefaultConstructor(systemTypeLoadException);
            Slot sTypeLoadException = vm.ExecuteMethod(ciTypeLoadException, new CallArgs(null, new Slot[0]));
            FieldInfo fiClassName = GetInstanceFieldByName(systemTypeLoadException, @"ClassName");
            sTypeLoadException.SetField(Utility.GetSlotForString(vm.SlotFactory, name), fiClassName);
            return vm.GetInterpreterException(sTypeLoadException);
        }

        #endregion

        #region Misc

        internal static FieldInfo GetInstanceFieldByName(Type type, string fieldName)
        {
            // Matches public and non-public instance fields by exact name.
            return type.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// For primitives, when the region is not the whole array it is copied out first; for
        /// example, arrayOffset 4 and length 4 in a 16-byte buffer become a 4-byte array. A struct
        /// starts as its default value and is filled field by field from the bytes.
        /// </summary>
        internal static Slot GetValueTypeSlotFromBytes(ISlotFactory factory, Type type, byte[] bytes, int arrayOffset, int length)
        {
            if (type.IsPrimitive)
            {
                if (arrayOffset != 0 || length != bytes.Length)
                {
                    byte[] trimmedBytes = new byte[length];
                    Array.Copy(bytes, arrayOffset, trimmedBytes, 0, length);
                    bytes = trimmedBytes;
                }
                return Utility.GetPrimitiveSlotFromBytes(factory, type, bytes);
            }
            else
            {
                Slot defaultSlot = VirtualMachine.GetDefaultValueForType(type, factory);
                AssignBytesToValueType(defaultSlot, bytes, arrayOffset, length);
                return defaultSlot;
            }
        }
        /// <summary>
        /// Fills an existing struct slot in place from raw bytes. Each instance field, inherited
        /// ones included, is read at arrayOffset plus that field's offset in the slot's layout; a
        /// field at offset 8 with arrayOffset 16 is read from byte 24.
        /// </summary>
        internal static void AssignBytesToValueType(Slot sValueType, byte[] bytes, int arrayOffset, int length)
        {
            IObjectLayout layout = sValueType.GetObjectLayout();

            // Clear out the _firstChar field for strings.
            if (Utility.IsKnownType(sValueType.GetTypeX(), KnownType.System_String))
            {
                // This writes into the caller's array, so the bytes at arrayOffset and arrayOffset
                // + 1 are zero after the call.
                bytes[arrayOffset] = 0;
                bytes[arrayOffset + 1] = 0;
            }

            foreach (FieldInfo field in Utility.GetAllInstanceFields(sValueType.GetTypeX(), true))
            {
                int offset = layout.GetFieldOffset(field);
                if (field.FieldType.IsPrimitive || field.FieldType.IsEnum)
                {
                    // Primitive type or enum -> assign (enum bytes have the same size as their underlying type)
                    byte[] fieldBytes = new byte[SlotMarshal.GetObjectSize(field.FieldType)];
                    Array.Copy(bytes, offset + arrayOffset, fieldBytes, 0, fieldBytes.Length);

                    Type fieldType = field.FieldType;
                    if (fieldType.IsEnum)
                    {
                        fieldType = Utility.GetUnderlyingEnumType(fieldType);
                    }

                    // The primitive is decoded from the underlying type's bytes and then wrapped
                    // as the enum type, so the stored slot keeps the enum type.
                    Slot fieldSlot = Utility.GetPrimitiveSlotFromBytes(sValueType.SlotFactory, fieldType, fieldBytes);
                    if (field.FieldType.IsEnum)
                    {
                        fieldSlot = Utility.GetSlotForEnum(sValueType.SlotFactory, field.FieldType, fieldSlot);
                    }

                    sValueType.SetField(fieldSlot, field);
                }
                else if (field.FieldType.IsValueType)
                {
                    // Nested value type:
                    Slot nestedValueTypeSlot = sValueType.GetField(field);
                    // Recursion moves the base offset to the nested struct's start, and the length
                    // becomes that struct's own size.
                    AssignBytesToValueType(nestedValueTypeSlot, bytes, arrayOffset + offset, SlotDecoder.GetSize(nestedValueTypeSlot));
                }
                else
                {
                    // reference type
                    IntPtr referenceValue = (IntPtr.Size == 4)
                        ? new IntPtr(BitConverter.ToInt32(bytes, offset + arrayOffset))
                        : new IntPtr(BitConverter.ToInt64(bytes, offset + arrayOffset));
                    Slot referenceSlot;
                    // Zero becomes a null slot for any reference field. A non-zero value is
                    // accepted only for pointer fields; any other type throws.
                    if (referenceValue == IntPtr.Zero)
                    {
                        referenceSlot = Utility.GetSlotForNull(sValueType.SlotFactory);
                    }
                    else
                    {
                        // Only pointers can be created from a non-null address:
                        if (field.FieldType.IsPointer)
                        {
                            referenceSlot = ((DefaultSlotFactory)sValueType.SlotFactory).CreatePointerSlotFromAddress(field.FieldType, (ulong)referenceValue.ToInt64());
                        }
                        else
                        {
                            throw new AssertedInterpreterExecutionException("Don't know how to convert non-null reference from bytes to a slot");
                        }
                    }
                    sValueType.SetField(referenceSlot, field);
                }
            }
        }

        internal static bool IsTrue(Slot s)
        {
            Type tValue = s.GetTypeX();

            // Branches in order: a box is always true; slots with pointer semantics are true when
            // not null; primitives and enums are true when they differ from their type's default,
            // so 0 is false and 5 is true; other structs are reported through Illegal and yield
            // false; references are true when not null.
            if (s.IsBox)
            {
                return true; // All boxes are atleast == to 1.
            }
            else if (s.UsesPointerArithmeticSemantics)
            {
                // Really we just want the pointer slot to be null.
                return !s.IsNull();
            }
            else if (tValue.IsPrimitive || tValue.IsEnum)
            {
                // Scalar value type: true when it differs from the default value
                Slot defaultValue = VirtualMachine.GetDefaultValueForType(s.GetTypeX(), s.SlotFactory);
                return !Slot.IsEqual(s, defaultValue);
            }
            else if (tValue.IsValueType)
            {
                s.Illegal(); // Struct types shouldn't be directly Trues
                return false;
            }
            else
            {
                // Reference type - anything not null is True.
                return !s.IsNull();
            }
        }

        internal static Slot GetFieldAddressOfString(DefaultSlot slot, FieldInfo field)
        {
            // Only the first-char field, under either runtime's name, has an address; it is
            // computed from the string's data offset. Asking for any other string field throws.
            if (field.Name == FirstCharFieldName || field.Name == FirstCharFieldNameNetCore)
            {
                return GetAddressOfFirstChar(slot);
            }
            else
            {
                throw new InterpreterExecutionException("Interpreter does not getting fields on string objects");
            }
        }

        /// <summary>
        /// Returns null both when there is no body and when GetMethodBody throws
        /// InvalidOperationException. Any other exception propagates to the caller.
        /// </summary>
        internal static MethodBody GetMethodBodyNoThrow(MethodBase method)
        {
            MethodBody methodBody = null;
            try
            {
                methodBody = method.GetMethodBody();
            }
            catch (InvalidOperationException) //invalid op exception is thrown when the method is implemented in the runtime, so its not the end of the world.
            {
            }
            return methodBody;
        }

        #endregion

        /// <summary>
        /// Instance members of any visibility; used to find CodePage on encodings and Invoke on
        /// delegates.
        /// </summary>
        internal static BindingFlags InstanceBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    }

    /// <summary>
    /// Layout for a value that is a single primitive: the size is fixed at construction, and since
    /// the value has no separate fields every offset is 0.
    /// </summary>
    internal class PrimitiveValueLayout : IObjectLayout
    {
        private int m_size;
        internal PrimitiveValueLayout(int size)
        {
            m_size = size;
        }

        #region ObjectLayout
        public int ObjectSize
        {
            get { return m_size; }
        }

        public int GetFieldOffset(FieldInfo field)
        {
            // Returns 0 for any field, so byte readers such as AssignBytesToValueType read the
            // value from the start of the buffer.
            return 0;
        }
        #endregion
    }
}
