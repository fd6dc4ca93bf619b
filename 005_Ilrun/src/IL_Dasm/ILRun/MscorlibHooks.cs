/*
 * Supplies interpreter-side implementations for core library methods such as internal calls,
 * runtime intrinsics and environment queries, so that calls to them produce a Slot computed here.
 * Every hook has the same shape: it receives the VirtualMachine, the MethodBase being called and a
 * CallArgs holding the receiver (This) and the arguments as Slots. It decodes what it needs
 * through SlotDecoder and answers with a Slot built through Utility, the SlotFactory or
 * RealObjectSlot, or with null. Some hooks compute inside the interpreter's slot model (array
 * copies, enum tables, stack frames), some delegate to the host's real framework objects
 * (cultures, dates, number formatting, assemblies), and some answer with fixed values for
 * security, logging, threading and platform queries. Errors meant for the interpreted program are
 * built through vm.GetBuiltInSystemException or DefaultHostUtility, while interpreter faults use
 * host exception types such as InterpreterExecutionException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection.Adds;
using System.Resources;
using System.Text;
using Ilrun.SlotImpls;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using TypeCode = Microsoft.VisualStudio.Debugger.Metadata.TypeCode;

namespace Ilrun
{
    /// <summary>
    /// Static container of hook groups, arranged by the framework type each nested class is named
    /// after; the members take (VirtualMachine, MethodBase, CallArgs) and return a Slot, or null
    /// when the call yields no value.
    /// </summary>
    internal static class MscorlibHooks
    {
        /// <summary>
        /// Answers AppDomain queries with fixed values: resolve-handler subscriptions are accepted
        /// and dropped, and the unloading and AppX checks report false.
        /// </summary>
        internal static class System_AppDomain
        {
            /// <summary>
            /// Subscribing a resolve handler has no effect: the delegate in args is neither stored
            /// nor invoked, and null is returned.
            /// </summary>
            [MethodHook]
            internal static Slot add_AssemblyResolve(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }
            /// <summary>
            /// Matching removal; add stored nothing, so there is nothing to take out here either.
            /// </summary>
            [MethodHook]
            internal static Slot remove_AssemblyResolve(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }
            /// <summary>
            /// Reports false for every call, with no host or VM state consulted; the two AppX
            /// checks below behave the same way.
            /// </summary>
            [MethodHook]
            internal static Slot IsUnloadingForcedFinalize(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }
            [MethodHook]
            internal static Slot IsAppXDesignMode(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }
            [MethodHook]
            internal static Slot IsAppXModel(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }
        }

        /// <summary>
        /// Array intrinsics implemented over the interpreter's array slots: copying, clearing,
        /// element access by index vectors, construction, bounds queries and cloning. Argument
        /// checks raise interpreted exceptions built from mscorlib resource keys.
        /// </summary>
        internal static class System_Array
        {
            /// <summary>
            /// Only the six-parameter overload ending in a Boolean is executed here, via CopyImpl;
            /// every other Copy overload is handed to Stuff.ExecuteWorker with the frame on top of
            /// the call stack.
            /// </summary>
            [MethodHook]
            public static Slot Copy(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Overloads are told apart by declared signature, comparing each parameter type
                // with the universe's built-in Array, Int32 and Boolean types, not by counting
                // runtime arguments.
                Type[] paramTypes = Utility.GetParameterTypes(method);
                Type arrayType = vm.TypeUniverse.GetBuiltInType(CorElementType.ARRAY);
                Type int32Type = vm.TypeUniverse.GetBuiltInType(CorElementType.I4);
                Type boolType = vm.TypeUniverse.GetBuiltInType(CorElementType.BOOLEAN);

                // Copy(Array, Int32, Array, Int32, Int32, Boolean) returns Void
                if (paramTypes.Length == 6 && paramTypes[0].Equals(arrayType) && paramTypes[1].Equals(int32Type) && paramTypes[2].Equals(arrayType)
                    && paramTypes[3].Equals(int32Type) && paramTypes[4].Equals(int32Type) && paramTypes[5].Equals(boolType))
                {
                    return CopyImpl(vm, method, args);
                }

                return Stuff.ExecuteWorker(vm, vm.CallStack.Peek(), args);
            }
            /// <summary>Mono's FastCopy(Array, Int32, Array, Int32, Int32), an internal call: copies and says it did.</summary>
            [MethodHook]
            public static Slot FastCopy(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Any validation failure in CopyImpl propagates as an interpreted exception, so
                // true is returned only once the whole range has been copied.
                CopyImpl(vm, method, args);
                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }
            /// <summary>
            /// Shared single-dimension copy behind Copy, FastCopy, PNCopy and CopyTo. It expects
            /// args.Args laid out as source, source index, destination, destination index, length,
            /// optionally followed by a flag. It validates them in the order the checks appear
            /// below, then copies element by element, coercing each value to the destination's
            /// element type, and returns null.
            /// </summary>
            private static Slot CopyImpl(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sourceArraySlot = args.Args[0];
                int sourceIndex = SlotDecoder.GetAsInt32(args.Args[1]);
                Slot destinationArraySlot = args.Args[2];
                int destinationIndex = SlotDecoder.GetAsInt32(args.Args[3]);
                int length = SlotDecoder.GetAsInt32(args.Args[4]);

                if (args.Args.Length >= 6)
                {
                    bool reliable = SlotDecoder.GetAsBoolean(args.Args[5]);
                }

                // Check source array
                if (sourceArraySlot.IsNull())
                {
                    // The parameter name is read from the hooked method's own signature, so the
                    // exception names the first parameter of whichever overload was called.
                    throw DefaultHostUtility.GetArgumentNullException(vm, null, method.GetParameters()[0].Name);
                }

                // Check destination array
                if (destinationArraySlot.IsNull())
                {
                    throw DefaultHostUtility.GetArgumentNullException(vm, null, method.GetParameters()[2].Name);
                }

                // Make sure the arrays are the same rank
                if (sourceArraySlot.GetTypeX().GetArrayRank() != destinationArraySlot.GetTypeX().GetArrayRank())
                {
                    // Rank equality is tested before the rank-1 restriction, so a 2-D source with
                    // a 1-D destination reports RankException rather than NotSupportedException.
                    throw DefaultHostUtility.GetBuiltInSystemExceptionFromResource(vm, KnownType.System_RankException, "Rank_MustMatch");
                }

                // Check for Multidimensional
                if (sourceArraySlot.GetTypeX().GetArrayRank() != 1)
                {
                    // Only rank-1 arrays are copied here; equal-rank multi-dimensional copies
                    // raise NotSupportedException.
                    throw vm.GetBuiltInSystemException(KnownType.System_NotSupportedException);
                }

                // Determine the size of both arrays
                int sourceLength = sourceArraySlot.GetArrayLength();
                int destinationLength = destinationArraySlot.GetArrayLength();

                // Indices arrive in the array's own numbering, so each range test subtracts the
                // lower bound: with lower bound 5, index 5 is the first element.
                int sourceLowerBound = sourceArraySlot.GetLowerBounds()[0];
                int destinationLowerBound = destinationArraySlot.GetLowerBounds()[0];

                // Check length
                if (length < 0)
                {
                    // Length is tested only after the null, rank and bound lookups, so a null
                    // array with a negative length reports the null first.
                    throw DefaultHostUtility.GetArgumentOutOfRangeExceptionFromResource(vm, "ArgumentOutOfRange_NeedNonNegNum", "length");
                }

                // Check source bounds
                if (sourceIndex < sourceLowerBound || (sourceIndex - sourceLowerBound) < 0)
                {
                    throw DefaultHostUtility.GetArgumentOutOfRangeExceptionFromResource(vm, "ArgumentOutOfRange_ArrayLB", "srcIndex");
                }

                // Check destination range
                if (destinationIndex < destinationLowerBound || (destinationIndex - destinationLowerBound) < 0)
                {
                    throw DefaultHostUtility.GetArgumentOutOfRangeExceptionFromResource(vm, "ArgumentOutOfRange_ArrayLB", "dstIndex");
                }

                // Check the length of everything
                if (((sourceIndex - sourceLowerBound) + length) > sourceLength)
                {
                    // Worked example: lower bound 0, sourceIndex 2, length 3 and sourceLength 4
                    // give 2 + 3 = 5 > 4, so the copy is refused before any element moves.
                    throw DefaultHostUtility.GetArgumentExceptionFromResource(vm, "Arg_LongerThanSrcArray", "");
                }

                // The same test against the destination; both range tests pass before anything is
                // written, so a refused copy leaves the destination untouched.
                if (((destinationIndex - destinationLowerBound) + length) > destinationLength)
                {
                    throw DefaultHostUtility.GetArgumentExceptionFromResource(vm, "Arg_LongerThanDestArray", "");
                }

                // Element types are compared once for the whole array, destination element type
                // first, before the loop starts; per-element coercion follows later in
                // GetValueToStoreInArray.
                if (!DefaultHostUtility.AreTypesCompatible(destinationArraySlot.GetTypeX().GetElementType(), sourceArraySlot.GetTypeX().GetElementType()))
                {
                    throw DefaultHostUtility.GetBuiltInSystemExceptionFromResource(vm, KnownType.System_ArrayTypeMismatchException, "ArrayTypeMismatch_CantAssignType");
                }

                // Copies forward from the lowest index. Inside the loop the host is polled for
                // cancellation or timeout, and VilTimeoutException stops the copy with the
                // elements already copied left in place.
                for (int i = 0; i < length; i++)
                {
                    if ((i & 1023) != 0)
                    {
                        if (vm.Host.IsEvaluationCanceledOrTimedOut())
                        {
                            throw new VilTimeoutException();
                        }
                    }

                    // Both the source element and the current destination element are read so the
                    // test below can compare them.
                    Slot sSrcElement = sourceArraySlot.GetElement(i + sourceIndex);
                    Slot sDstElement = destinationArraySlot.GetElement(i + destinationIndex);

                    Type srcElementType = sSrcElement.GetTypeX();
                    Type dstElementType = sDstElement.GetTypeX();

                    // Try to avoid actually doing the assignment if we don't have to
                    if (srcElementType.IsValueType || (!srcElementType.Equals(dstElementType) || !Slot.IsEqual(sSrcElement, sDstElement)))
                    {
                        // The destination's element type is the coercion target; the final flag
                        // passes whether the source array's element type is a reference type.
                        Slot valueToStoreInArray = DefaultHostUtility.GetValueToStoreInArray(vm, destinationArraySlot.GetTypeX().GetElementType(), sSrcElement, !sourceArraySlot.GetTypeX().GetElementType().IsValueType);
                        destinationArraySlot.StoreElement(i + destinationIndex, valueToStoreInArray);
                    }
                }

                // Null stands for Copy's void result; FastCopy discards it and returns its own
                // true.
                return null;
            }
            /// <summary>
            /// Runs CopyImpl when at least five arguments are present, the source, index,
            /// destination, index, length layout; shorter overloads go to Stuff.ExecuteWorker.
            /// </summary>
            [MethodHook]
            public static Slot PNCopy(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (args.Args.Length >= 5)
                {
                    return CopyImpl(vm, method, args);
                }

                return Stuff.ExecuteWorker(vm, vm.CallStack.Peek(), args);
            }
            /// <summary>
            /// Rewrites CopyTo(destination, index) as a five-argument copy of the whole receiver:
            /// source This from index 0, destination args[0] at args[1], length
            /// This.GetArrayLength(). Example: a 4-element receiver copied to index 2 of a
            /// 10-element array fills destination elements 2 to 5. The leading null gives the
            /// emulated call no receiver.
            /// </summary>
            [MethodHook]
            public static Slot CopyTo(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                CallArgs emulatedArgs = new CallArgs(null, args.This, Utility.GetSlotForInteger(vm.SlotFactory, 0), args.Args[0], args.Args[1], Utility.GetSlotForInteger(vm.SlotFactory, args.This.GetArrayLength()));
                return CopyImpl(vm, method, emulatedArgs);
            }
            /// <summary>
            /// With three arguments (array, index, length) the range is overwritten element by
            /// element with the element type's default value; with fewer the whole array is cleared
            /// through IArraySlot.Clear. Both paths return a null slot.
            /// </summary>
            [MethodHook]
            public static Slot Clear(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (args.Args.Length >= 3)
                {
                    int index = SlotDecoder.GetAsInt32(args.Args[1]);
                    int length = SlotDecoder.GetAsInt32(args.Args[2]);
                    Type elementType = args.Args[0].GetTypeX().GetElementType();
                    // Example: index 2 with length 3 resets elements 2, 3 and 4.
                    for (int i = 0; i < length; i++)
                    {
                        // A default value is created per element from the element type and the
                        // VM's slot factory.
                        args.Args[0].StoreElement(index + i, VirtualMachine.GetDefaultValueForType(elementType, vm.SlotFactory));
                    }

                    return Utility.GetSlotForNull(vm.SlotFactory);
                }

                ((IArraySlot)args.Args[0]).Clear();
                return Utility.GetSlotForNull(vm.SlotFactory);
            }
            /// <summary>
            /// Multi-dimensional element read: every argument is an index, one per dimension,
            /// validated through ValidateArrayAccessMD before the element is fetched.
            /// </summary>
            [MethodHook]
            public static Slot Get(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                int[] indices = new int[args.Args.Length];
                for (int i = 0; i < indices.Length; ++i)
                {
                    indices[i] = SlotDecoder.GetAsInt32(args.Args[i]);
                }

                Slot sArray = args.This;

                SlotWrappers.ValidateArrayAccessMD(vm, sArray, indices);

                return sArray.GetElement(indices);
            }
            /// <summary>
            /// The last argument is the value and all earlier ones are indices, so a rank-2 Set(i,
            /// j, v) yields indices {i, j}. The value must pass an instance test against the
            /// element type or ArrayTypeMismatchException is raised; it is then stored as given.
            /// </summary>
            [MethodHook]
            public static Slot Set(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                int[] indices = new int[args.Args.Length - 1];

                Slot sValue = args.Args[args.Args.Length - 1];
                for (int i = 0; i < indices.Length; ++i)
                {
                    indices[i] = SlotDecoder.GetAsInt32(args.Args[i]);
                }

                Slot sArray = args.This;
                SlotWrappers.ValidateArrayAccessMD(vm, sArray, indices);

                // The type test runs after index validation, so a bad index is reported before a
                // type mismatch.
                if (!Stuff.IsInst(sValue, sArray.GetTypeX().GetElementType(), false))
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_ArrayTypeMismatchException);
                }

                sArray.StoreElement(indices, sValue);

                return null;
            }
            /// <summary>The address of a multi-dimensional array's element (a compound assignment to it, a ref to it).</summary>
            [MethodHook]
            public static Slot Address(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Every argument is an index, decoded in order; the returned slot addresses the
                // element itself, so writes through the ref reach the array.
                int[] indices = args.Args.Select(SlotDecoder.GetAsInt32).ToArray();
                SlotWrappers.ValidateArrayAccessMD(vm, args.This, indices);
                return args.This.GetElementAddress(indices);
            }
            /// <summary>
            /// Stores a value through a TypedReference: args[0] points at the TypedReference, whose
            /// Value field holds the target address and whose Type field holds the runtime type
            /// handle used to coerce args[1] before StoreIndirect writes it.
            /// </summary>
            public static Slot InternalSetValue(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot targetSlot = args.Args[0].LoadIndirect();

                FieldInfo valueField = System_TypedReference.GetValueField(targetSlot);
                FieldInfo typeField = System_TypedReference.GetTypeField(targetSlot);

                Slot fieldSlot = targetSlot.GetField(valueField);
                Slot typeSlot = targetSlot.GetField(typeField);

                Slot sValue = args.Args[1];

                Type valueType = SlotDecoder.DecodeRuntimeTypeHandle(typeSlot);
                // Coercion reuses the array-store rules of GetValueToStoreInArray, with the
                // decoded handle type as the target type.
                Slot sCoercedValue = DefaultHostUtility.GetValueToStoreInArray(vm, valueType, sValue, true);
                fieldSlot.StoreIndirect(sCoercedValue);

                return null;
            }
            /// <summary>
            /// Fills a TypedReference for a multi-dimensional element: rank indices are read from
            /// the native pointer in args[2] and validated, then the element's address and the
            /// element type's handle are written into the TypedReference that args[0] points at.
            /// </summary>
            public static Slot InternalGetReference(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot that = args.This;
                Slot targetSlot = args.Args[0].LoadIndirect();
                int rank = SlotDecoder.GetAsInt32(args.Args[1]);
                Slot a_pIndices = args.Args[2];

                int[] indices = new int[rank];
                int indexSize;
                if (that.GetTypeX().GetElementType().IsValueType)
                {
                    indexSize = that.GetArrayElementLayout().ObjectSize;
                }
                else
                {
                    indexSize = IntPtr.Size;
                }

                for (int i = 0; i < indices.Length; ++i)
                {
                    indices[i] = SlotDecoder.GetAsInt32(a_pIndices.LoadIndirect());
                    a_pIndices = a_pIndices.PointerAdd(indexSize);
                }

                SlotWrappers.ValidateArrayAccessMD(vm, that, indices);

                // The element address is stored in integer form, CorElementType.I, in the Value
                // field.
                Slot s_address = ((DefaultSlot)that.GetElementAddress(indices)).ConvertToInteger(CorElementType.I);

                FieldInfo pValueField = System_TypedReference.GetValueField(targetSlot);
                targetSlot.SetField(s_address, pValueField);

                FieldInfo pTypeField = System_TypedReference.GetTypeField(targetSlot);

                // The handle slot is wrapped in RuntimeHandleValueSlot carrying the Type field's
                // declared type before it is stored.
                Slot sTypeHandle = new RuntimeHandleValueSlot(vm.SlotFactory.GetSlotForRuntimeTypeHandle(that.GetTypeX().GetElementType(), vm.TypeUniverse.GetKnownType(KnownType.System_RuntimeTypeHandle)), pTypeField.FieldType);
                targetSlot.SetField(sTypeHandle, pTypeField);

                return null;
            }

            /// <summary>
            /// Array constructor called with one length per dimension; the rank comes from the
            /// declaring array type and every lower bound is 0. Example: new int[2,3] passes
            /// lengths {2, 3} and bounds {0, 0}.
            /// </summary>
            [MethodHook]
            public static Slot __ctor(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var rank = method.DeclaringType.GetArrayRank();

                var lengths = new int[rank];
                var bounds = new int[rank];

                for (var i = 0; i < rank; i++)
                {
                    lengths[i] = SlotDecoder.GetAsInt32(args.Args[i]);
                    bounds[i] = 0;
                }

                var result = vm.SlotFactory.CreateArray(method.DeclaringType.GetElementType(), lengths, bounds);

                return result;
            }

            /// <summary>
            /// Reads the requested dimension's lower bound straight from GetLowerBounds().
            /// </summary>
            [MethodHook]
            public static Slot GetLowerBound(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                int index = SlotDecoder.GetAsInt32(args.Args[0]);
                int lowerBound = args.This.GetLowerBounds()[index];
                return Utility.GetSlotForInteger(vm.SlotFactory, lowerBound);
            }

            /// <summary>
            /// Reads the requested dimension's upper bound straight from GetUpperBounds().
            /// </summary>
            [MethodHook]
            public static Slot GetUpperBound(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                int index = SlotDecoder.GetAsInt32(args.Args[0]);
                int upperBound = args.This.GetUpperBounds()[index];
                return Utility.GetSlotForInteger(vm.SlotFactory, upperBound);
            }

            /// <summary>
            /// The rank comes from the array's type rather than from its stored dimensions.
            /// </summary>
            [MethodHook]
            public static Slot get_Rank(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type theType = args.This.GetTypeX();
                return Utility.GetSlotForInteger(vm.SlotFactory, theType.GetArrayRank());
            }

            /// <summary>
            /// ICollection.Count is answered exactly as Length.
            /// </summary>
            [MethodHook]
            public static Slot System__Collections__ICollection__get_Count(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return get_Length(vm, method, args);
            }

            [MethodHook]
            public static Slot get_Length(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForInteger(vm.SlotFactory, args.This.GetArrayLength());
            }

            /// <summary>
            /// The dimension is checked against the rank before GetDimensions() is read. Example: a
            /// [2,3] array gives 3 for dimension 1 and IndexOutOfRangeException for dimension 2.
            /// </summary>
            [MethodHook]
            public static Slot GetLength(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                int dimension = SlotDecoder.GetAsInt32(args.Args[0]);

                if (dimension < 0 || dimension >= args.This.GetTypeX().GetArrayRank())
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_IndexOutOfRangeException);
                }

                return Utility.GetSlotForInteger(vm.SlotFactory, args.This.GetDimensions()[dimension]);
            }

            /// <summary>
            /// Accepts either an index array or a single index. One index is checked against 0 to
            /// length - 1 and read directly; several are checked per dimension against lower bound
            /// and length. Value-type results are boxed because GetValue returns object.
            /// </summary>
            [MethodHook]
            public static Slot GetValue(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var indexes = args.Args[0];
                int[] indices;

                // The argument's runtime type decides the form, so GetValue(int) and
                // GetValue(int[]) share this hook.
                if (indexes.GetTypeX().IsArray)
                {
                    var numIndices = indexes.GetArrayLength();
                    indices = new int[numIndices];

                    for (var i = 0; i < numIndices; i++)
                    {
                        var indexSlot = indexes.GetElement(i);
                        indices[i] = SlotDecoder.GetAsInt32(indexSlot);
                    }
                }
                else
                {
                    indices = new int[1];
                    indices[0] = SlotDecoder.GetAsInt32(indexes);
                }

                Slot result;

                if (indices.Length == 1)
                {
                    int index = indices[0];

                    // The single-index path measures from zero: the index must lie between 0 and
                    // length - 1.
                    if (index < 0 || index >= args.This.GetArrayLength())
                    {
                        throw vm.GetBuiltInSystemException(KnownType.System_IndexOutOfRangeException);
                    }

                    result = args.This.GetElement(index);
                }
                else
                {
                    var dimensions = args.This.GetDimensions();
                    var lowerBounds = args.This.GetLowerBounds();

                    // A wrong number of indices for the rank raises ArgumentException before any
                    // bound is checked.
                    if (indices.Length != dimensions.Length)
                    {
                        throw vm.GetBuiltInSystemException(KnownType.System_ArgumentException);
                    }

                    for (var i = 0; i < indices.Length; i++)
                    {
                        // Example: lower bound 1 and length 3 accept indices 1, 2 and 3; 0 is
                        // below the bound, and 4 gives 4 - 1 = 3, which is not below 3.
                        if (indices[i] < lowerBounds[i] || (indices[i] - lowerBounds[i]) >= dimensions[i])
                        {
                            throw vm.GetBuiltInSystemException(KnownType.System_IndexOutOfRangeException);
                        }
                    }

                    result = args.This.GetElement(indices);
                }

                if (result.IsValueType)
                {
                    result = vm.SlotFactory.CreateBox(result);
                }

                return result;
            }

            /// <summary>
            /// This and the three TrySZ hooks below report false without reading their arguments,
            /// signalling that no native fast path handled the call.
            /// </summary>
            [MethodHook]
            public static Slot TrySZSort(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            [MethodHook]
            public static Slot TrySZIndexOf(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            [MethodHook]
            public static Slot TrySZReverse(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            [MethodHook]
            public static Slot TrySZBinarySearch(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            /// <summary>
            /// Creates a new array with the same element type, dimensions and lower bounds and
            /// bulk-copies the source's elements into it; both slots are cast to DefaultSlot for
            /// the copy.
            /// </summary>
            [MethodHook]
            public static Slot Clone(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var originalSlot = args.This;
                var type = originalSlot.GetTypeX();
                var newSlot = vm.SlotFactory.CreateArray(type.GetElementType(), originalSlot.GetDimensions(), originalSlot.GetLowerBounds());

                ((DefaultSlot)originalSlot).BulkCopyArrayElementsTo((DefaultSlot)newSlot);

                return newSlot;
            }

            /// <summary>
            /// Builds an array from native-style arguments: args[0] is the element type handle,
            /// args[1] the rank, args[2] a pointer to rank 32-bit lengths and args[3] a pointer to
            /// rank lower bounds or null. Example: rank 2 reads 8 bytes giving lengths such as {2,
            /// 3}; a null bounds pointer leaves both bounds 0.
            /// </summary>
            [MethodHook]
            public static Slot InternalCreate(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var elementType = SlotDecoder.DecodeRuntimeTypeHandle(args.Args[0]);
                var item_length = SlotDecoder.GetAsInt32(args.Args[1]);

                var bytes = new byte[item_length * 4];
                args.Args[2].BulkLoadIndirect(0, bytes, 0, bytes.Length);
                var lengths = new int[item_length];
                // Buffer.BlockCopy reinterprets the raw bytes as ints in host byte order.
                Buffer.BlockCopy(bytes, 0, lengths, 0, bytes.Length);

                var lowerBounds = new int[item_length];
                if (!args.Args[3].IsNull())
                {
                    bytes = new byte[item_length * 4];
                    args.Args[3].BulkLoadIndirect(0, bytes, 0, bytes.Length);
                    Buffer.BlockCopy(bytes, 0, lowerBounds, 0, bytes.Length);
                }

                return vm.SlotFactory.CreateArray(elementType, lengths, lowerBounds);
            }
        }

        /// <summary>
        /// Byte-level copies over primitive arrays and raw memory: BlockCopy validates and then
        /// delegates to InternalBlockCopy, and Memmove shares Memcpy, which stages bytes through a
        /// host buffer.
        /// </summary>
        internal static class System_Buffer
        {
            /// <summary>
            /// Validates both arrays before the offsets and count, so a null or non-primitive array
            /// is reported even when an offset is also negative; InternalBlockCopy then performs
            /// the copy.
            /// </summary>
            [MethodHook]
            internal static Slot BlockCopy(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var srcArraySlot = args.Args[0];
                var srcOffset = SlotDecoder.GetAsInt32(args.Args[1]);
                var dstArraySlot = args.Args[2];
                var dstOffset = SlotDecoder.GetAsInt32(args.Args[3]);
                var count = SlotDecoder.GetAsInt32(args.Args[4]);

                // Each array must hold at least offset + count bytes. Example: an int[3] holds 3 *
                // 4 = 12 bytes, so srcOffset 8 with count 8 needs 16 and fails.
                VerifyArray(vm, srcArraySlot, "src", srcOffset + count);
                VerifyArray(vm, dstArraySlot, "dest", dstOffset + count);

                if (srcOffset < 0)
                {
                    throw DefaultHostUtility.GetArgumentOutOfRangeExceptionFromResource(vm, "ArgumentOutOfRange_NeedNonNegNum", "srcOffset");
                }

                if (dstOffset < 0)
                {
                    throw DefaultHostUtility.GetArgumentOutOfRangeExceptionFromResource(vm, "ArgumentOutOfRange_NeedNonNegNum", "destOffset");
                }

                if (count < 0)
                {
                    throw DefaultHostUtility.GetArgumentOutOfRangeExceptionFromResource(vm, "ArgumentOutOfRange_NeedNonNegNum", "count");
                }

                return InternalBlockCopy(vm, method, args);
            }

            /// <summary>
            /// Raises the interpreted exception for a null array, for an array whose element type
            /// is not primitive, or for an array whose byte size, length times primitive size, is
            /// below minLength.
            /// </summary>
            private static void VerifyArray(VirtualMachine vm, Slot arraySlot, string paramName, int minLength)
            {
                if (arraySlot.IsNull())
                {
                    throw DefaultHostUtility.GetArgumentNullException(vm, null, paramName);
                }

                if (!arraySlot.GetTypeX().GetElementType().IsPrimitive)
                {
                    throw DefaultHostUtility.GetArgumentExceptionFromResource(vm, "Arg_MustBePrimArray", paramName);
                }

                if (arraySlot.GetArrayLength() * PrimitiveImpl.GetSize(PrimitiveImpl.GetPrimitiveTypeFromTypeX(arraySlot.GetTypeX().GetElementType())) < minLength)
                {
                    throw DefaultHostUtility.GetArgumentExceptionFromResource(vm, "Argument_InvalidOffLen", paramName);
                }
            }

            /// <summary>
            /// Copies count bytes: it reads from the source starting at byte offset srcOffset past
            /// element 0's address into a host buffer, then writes the buffer at
            /// dstArraySlot.GetElementAddress(dstOffset). A count of zero or less copies nothing
            /// and decodes no offset.
            /// </summary>
            [MethodHook]
            internal static Slot InternalBlockCopy(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot srcArraySlot = args.Args[0];
                Slot srcOffsetSlot = args.Args[1];
                Slot dstArraySlot = args.Args[2];
                Slot dstOffsetSlot = args.Args[3];
                int count = SlotDecoder.GetAsInt32(args.Args[4]);

                if (count > 0)
                {
                    Slot sourceArraySlot = srcArraySlot.GetElementAddress(0);
                    // Staging through one buffer reads every source byte before any write, so
                    // overlapping ranges within one array copy as if from a snapshot.
                    byte[] buffer = new byte[count];

                    try
                    {
                        sourceArraySlot.BulkLoadIndirect(SlotDecoder.GetAsInt32(srcOffsetSlot), buffer, 0, count);
                        Slot destArraySlot = dstArraySlot.GetElementAddress(SlotDecoder.GetAsInt32(dstOffsetSlot));
                        destArraySlot.BulkStoreIndirect(buffer, 0, count);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                return null;
            }

            /// <summary>
            /// Overlap-correct copying is already what Memcpy gives, since it reads the whole
            /// source before writing.
            /// </summary>
            [MethodHook]
            internal static Slot Memmove(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Memcpy(vm, method, args);
            }

            /// <summary>
            /// Argument order is destination, source, count. Both pointers must be non-null; the
            /// count is capped before a host buffer of that size is allocated, then the bytes are
            /// read in full and written.
            /// </summary>
            [MethodHook]
            internal static Slot Memcpy(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var destination = args.Args[0];
                var source = args.Args[1];
                var count = args.Args[2];

                if (source.IsNull() || destination.IsNull())
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_ArgumentNullException);
                }

                var length = SlotDecoder.GetAsInt32(count);
                const int maxSafeByteCount = 10000000;

                // Requests above 10,000,000 bytes raise ArgumentOutOfRangeException instead of
                // allocating a host buffer that large.
                if (length > maxSafeByteCount)
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_ArgumentOutOfRangeException);
                }

                var bytes = new byte[length];

                source.BulkLoadIndirect(0, bytes, 0, bytes.Length);
                destination.BulkStoreIndirect(bytes, 0, length);

                return null;
            }
        }

        /// <summary>
        /// Models ByReference&lt;T&gt; by wrapping a reference slot in PNFromRefSlot; Load and
        /// AddRaw unwrap it to reach the underlying reference.
        /// </summary>
        internal static class System_Runtime_CompilerServices_ByReference
        {
            /// <description>
            /// This method constructs a PNFromRefSlot.
            /// This is a byref-like type replacement
            /// </description>
            [MethodHook]
            internal static Slot FromRef(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot result = new PNFromRefSlot(args.Args[0]);
                return result;
            }
            /// <summary>
            /// Requires args[0] to be a PNFromRefSlot made by FromRef or AddRaw; any other slot is
            /// an interpreter assertion. The value is read through the wrapped reference.
            /// </summary>
            [MethodHook]
            internal static Slot Load(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot arg = args.Args[0];
                PNFromRefSlot self = arg as PNFromRefSlot;

                if (self == null)
                {
                    throw new AssertedInterpreterExecutionException("why don't we have a PNFromRefSlot?");
                }

                Slot internalSlot = self.InternalSlot; // internal implementation slot
                return internalSlot.LoadIndirect();
            }
            /// <summary>
            /// Adds a raw offset to the reference: the wrapper is removed if present, the host's
            /// ArithmeticProvider adds args[1], and the sum is wrapped again so Load can read
            /// through it.
            /// </summary>
            [MethodHook]
            internal static Slot AddRaw(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot slot1 = args.Args[0];

                PNFromRefSlot slot1AsPNFromRef = slot1 as PNFromRefSlot;

                if (slot1AsPNFromRef != null)
                {
                    slot1 = slot1AsPNFromRef.InternalSlot;
                }

                Slot result = new PNFromRefSlot(vm.Host.ArithmeticProvider.Add(vm, slot1, args.Args[1]));
                return result;
            }
            [MethodHook]
            internal static Slot SubRaw(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }
            /// <summary>
            /// Multiplies two Int32 values; with C#'s default overflow setting the product wraps,
            /// for example 65536 * 65536 gives 0.
            /// </summary>
            [MethodHook]
            internal static Slot UncheckedMul(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                int a1 = SlotDecoder.GetAsInt32(args.Args[0]);
                int a2 = SlotDecoder.GetAsInt32(args.Args[1]);

                int iResult = a1 * a2;

                Slot result = Utility.GetSlotForInteger(vm.SlotFactory, iResult);

                return result;
            }
            /// <summary>
            /// Size of the declaring type's generic argument T, measured as the ObjectSize of the
            /// layout of T's default value; the argument comes from the type, not the method.
            /// </summary>
            [MethodHook]
            internal static Slot SizeOfTUnsigned(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type typeArgT = method.DeclaringType.GetGenericArguments()[0];
                int unsignedSize = vm.GetDefaultValueForType2(typeArgT).GetObjectLayout().ObjectSize;
                Slot result = Utility.GetSlotForInteger(vm.SlotFactory, unsignedSize);
                return result;
            }
            [MethodHook]
            internal static Slot PointerEquals(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            /// <summary>
            /// Slot that carries a reference slot and reports itself as ByReference&lt;E&gt;, where
            /// E is the wrapped slot's element type. Example: wrapping a ref int slot yields type
            /// ByReference&lt;int&gt;.
            /// </summary>
            private class PNFromRefSlot : DefaultSlot
            {
                public PNFromRefSlot(Slot slot)
                    : base(slot.Host)
                {
                    this.m_slot = slot;

                    Type pointerType = this.m_slot.TypeUniverse.GetKnownType(KnownType.System_Runtime_CompilerServices_ByReference_1);

                    this.m_type = pointerType.MakeGenericType(new Type[] { this.m_slot.GetTypeX().GetElementType() });
                }

                public override Type GetTypeX()
                {
                    return this.m_type;
                }

                public Slot InternalSlot
                {
                    get
                    {
                        return this.m_slot;
                    }
                }

                /// <summary>
                /// The wrapped reference that Load reads through and AddRaw offsets.
                /// </summary>
                private Slot m_slot;
                /// <summary>
                /// The constructed ByReference&lt;E&gt; type, computed once in the constructor and
                /// returned by GetTypeX.
                /// </summary>
                private Type m_type;
            }
        }

        /// <summary>
        /// Runtime helper intrinsics: stack probing, guaranteed-cleanup execution, the string
        /// layout offset, array initialization from field data, type-shape queries and unchecked
        /// casts.
        /// </summary>
        internal static class System_Runtime_CompilerServices_RuntimeHelpers
        {
            /// <summary>
            /// Returns without checking anything.
            /// </summary>
            [MethodHook]
            internal static Slot ProbeForSufficientStack(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            /// <summary>
            /// Invokes the try delegate with userData, then the cleanup delegate with userData and
            /// a flag saying whether an exception was thrown. On an InterpreterException the
            /// cleanup runs with true before the exception is rethrown; on normal completion it
            /// runs with false.
            /// </summary>
            [MethodHook]
            internal static Slot ExecuteCodeWithGuaranteedCleanup(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var tryCode = args.Args[0];
                var cleanupCode = args.Args[1];
                var userData = args.Args[2];

                // If the try code throws an interpreter exception, the cleanup code still runs and is told an exception was thrown
                var caughtProcessExitException = false;

                try
                {
                    DefaultHostUtility.InvokeDelegate(vm, tryCode, userData);
                }
                catch (InterpreterException)
                {
                    caughtProcessExitException = true;
                    DefaultHostUtility.InvokeDelegate(vm, cleanupCode, userData, Utility.GetSlotForBool(vm.SlotFactory, caughtProcessExitException));
                    // A bare throw keeps the original exception object and its host stack trace.
                    throw;
                }

                DefaultHostUtility.InvokeDelegate(vm, cleanupCode, userData, Utility.GetSlotForBool(vm.SlotFactory, caughtProcessExitException));

                return null;
            }

            /// <summary>Mono's get_OffsetToStringData, an internal call; .NET's says the characters follow the type pointer and the length.</summary>
            [MethodHook]
            internal static Slot get_OffsetToStringData(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Characters begin after the object's type pointer and the 4-byte length: 8 + 4 =
                // 12 on a 64-bit host, 4 + 4 = 8 on a 32-bit host, since IntPtr.Size is the host's
                // pointer size.
                return Utility.GetSlotForInteger(vm.SlotFactory, IntPtr.Size + sizeof(int));
            }

            /// <summary>
            /// Fills a primitive array from a field's RVA data: element i is decoded from bytes i *
            /// size up to i * size + size - 1. Example: an int[3] takes bytes 0-3, 4-7 and 8-11.
            /// Only fields implementing IFieldInfo2 can supply the data.
            /// </summary>
            [MethodHook]
            internal static Slot InitializeArray(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sArray = args.Args[0];
                FieldInfo sourceField = SlotDecoder.DecodeRuntimeFieldHandle(args.Args[1]);

                // Determine the size of the primitives
                PrimitiveType primType = PrimitiveImpl.GetPrimitiveTypeFromTypeX(sArray.GetTypeX().GetElementType());
                int primSize = PrimitiveImpl.GetSize(primType);

                IFieldInfo2 fieldInfo2 = sourceField as IFieldInfo2;
                if (fieldInfo2 == null)
                {
                    throw new InterpreterExecutionException("Can't read RVA data from non field.");
                }

                // The data is read once and the loop runs over the array's length, so the blob
                // must hold at least length * size bytes.
                byte[] pSource = fieldInfo2.GetRvaField();

                int arrayLength = sArray.GetArrayLength();
                for (int i = 0; i < arrayLength; i++)
                {
                    byte[] pDest = new byte[primSize];

                    System.Array.Copy(pSource, i * primSize, pDest, 0, primSize);

                    PrimitiveValue primVal = PrimitiveImpl.GetValueFromBytes(primType, pDest);
                    Slot sPrim = Utility.GetSlotForObject(vm.SlotFactory, primVal.BoxedValue);

                    sArray.StoreElement(i, sPrim);
                }

                return null;
            }

            /// <summary>
            /// Reports false for every type.
            /// </summary>
            [MethodHook]
            internal static Slot IsValueTypeWithNoGcRefs(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            /// <summary>
            /// Checks that the method has exactly one generic argument assignable from the value's
            /// type, then returns the same slot unchanged; a failed check is an interpreter
            /// assertion, not an interpreted InvalidCastException.
            /// </summary>
            [MethodHook]
            internal static Slot UncheckedCast(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                const int ExpectedGenericArgCount = 1;

                Type[] genericTypes = method.GetGenericArguments();
                Slot valueSlot = args.Args[0];

                if (genericTypes.Length != ExpectedGenericArgCount ||
                    !genericTypes[0].IsAssignableFrom(valueSlot.GetTypeX()))
                {
                    throw new AssertedInterpreterExecutionException("Invalid UncheckedCast");
                }

                return valueSlot;
            }

            /// <summary>
            /// Returns without running any static constructor.
            /// </summary>
            [MethodHook]
            internal static Slot RunClassConstructor(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            /// <summary>
            /// Only a closed generic method with exactly one type argument is accepted; the answer
            /// comes from walking that type's shape.
            /// </summary>
            [MethodHook]
            internal static Slot IsReferenceOrContainsReferences(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (!method.IsGenericMethod || method.IsGenericMethodDefinition)
                {
                    throw new InterpreterExecutionException("Expecting IsReferenceOrContainsReferences to be a closed generic method");
                }

                var genericArguments = method.GetGenericArguments();
                if (genericArguments.Length != 1)
                {
                    throw new InterpreterExecutionException("Expecting IsReferenceOrContainsReferences to have a single generic parameter");
                }

                var result = IsReferenceOrContainsReferences_Helper(genericArguments[0]);
                return Utility.GetSlotForBool(vm.SlotFactory, result);
            }

            /// <summary>
            /// Primitives and pointers hold no references, any non-value type is a reference, and
            /// structs are checked field by field, recursively. Example: struct { int a; string s;
            /// } is true through s, while struct { int a; double d; } is false.
            /// </summary>
            private static bool IsReferenceOrContainsReferences_Helper(Type t)
            {
                if (t.IsPrimitive || t.IsPointer)
                {
                    return false;
                }

                if (!t.IsValueType)
                {
                    return true;
                }

                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (IsReferenceOrContainsReferences_Helper(field.FieldType))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Forwards to Object.InternalGetHashCode, which hashes args[0], so the object must
            /// arrive as the first argument.
            /// </summary>
            [MethodHook]
            public static Slot GetHashCode(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return MscorlibHooks.System_Object.InternalGetHashCode(vm, method, args);
            }
        }

        /// <summary>
        /// Casts and handle wrappers for JIT helper intrinsics; the casts return the incoming slot
        /// after a type check.
        /// </summary>
        internal static class System_Runtime_CompilerServices_JitHelpers
        {
            // Reinterprets the argument as the generic argument type after checking it is an instance of it.
            [MethodHook]
            internal static Slot UnsafeCast(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type newType = method.GetGenericArguments()[0];

                Slot oldSlot = args.Args[0];

                // The check throws when oldSlot is not an instance of newType; otherwise the slot
                // is returned as is, with no conversion.
                Stuff.AssertThrowIsInst(oldSlot, newType, true);

                return oldSlot;
            }

            /// <summary>
            /// Wraps the argument as an UntypedAddressSlot whose element type is native int.
            /// </summary>
            [MethodHook]
            internal static Slot UnsafeCastToStackPointer(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot arg1 = args.Args[0];

                Slot result = new UntypedAddressSlot(arg1, CorElementType.I);
                return result;
            }

            /// <summary>
            /// Wraps args[0] in a StringHandleOnStackSlot of the known StringHandleOnStack type;
            /// GetNeutralResourcesLanguageAttribute later writes a string through its BackingSlot.
            /// </summary>
            [MethodHook]
            internal static Slot GetStringHandleOnStack(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type stringHandleOnStackType = vm.TypeUniverse.GetKnownType(KnownType.System_Runtime_CompilerServices_StringHandleOnStack);
                Slot sStringHandle = new StringHandleOnStackSlot(vm.Host, stringHandleOnStackType, args.Args[0]);
                return sStringHandle;
            }

            // Converts an enum back to its underlying primitive value.
            [MethodHook]
            internal static Slot UnsafeEnumCast(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // The result carries the primitive's own type, so an int-based enum comes back as
                // an int.
                PrimitiveValue valuePrimitive = SlotDecoder.GetAsPrimitive(args.Args[0]);
                Slot resultSlot = Utility.GetSlotForPrimitive(vm.SlotFactory, valuePrimitive);
                return resultSlot;
            }

            /// <summary>
            /// Returns the address of element 0, converted to a pointer of the method's declared
            /// return type.
            /// </summary>
            [MethodHook]
            public static Slot GetRawSzArrayData(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                MethodInfo methodInfo = (MethodInfo)method;
                Slot arraySlot = args.Args[0];
                Slot elemRef = arraySlot.GetElementAddress(0);
                Slot result = elemRef.ConvertToPointer(methodInfo.ReturnType);
                return result;
            }
        }

        internal static class System_Runtime_CompilerServices_Unsafe
        {
            /// <summary>
            /// Unsafe.As is answered by UncheckedCast, so it keeps the single-generic-argument and
            /// assignability checks.
            /// </summary>
            [MethodHook]
            public static Slot As(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return System_Runtime_CompilerServices_RuntimeHelpers.UncheckedCast(vm, method, args);
            }
        }

        /// <summary>
        /// Pointer and reference helpers; each recognises specific argument shapes and otherwise
        /// raises NativeMethodException through OnUnhookedMethod.
        /// </summary>
        internal static class Internal_Runtime_CompilerServices_Unsafe
        {
            /// <summary>
            /// As&lt;T&gt;(object) goes to JitHelpers.UnsafeCast; As&lt;TFrom, TTo&gt;(ref TFrom)
            /// with a by-ref argument reinterprets the reference as ref TTo through
            /// ConvertToPointer. Any other shape raises NativeMethodException.
            /// </summary>
            [MethodHook]
            public static Slot As(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type[] genericTypes = method.GetGenericArguments();

                // The single generic argument overload
                if (genericTypes != null && genericTypes.Length == 1 && args.Args.Length == 1)
                {
                    return System_Runtime_CompilerServices_JitHelpers.UnsafeCast(vm, method, args);
                }

                // The As<TFrom, TTo>(ref TFrom) overload returning a reference
                if (genericTypes != null && genericTypes.Length == 2 && args.Args.Length == 1)
                {
                    MethodInfo methodInfo = method as MethodInfo;
                    if (methodInfo != null && methodInfo.ReturnType.IsByRef)
                    {
                        Slot sValue = args.Args[0];

                        if (sValue.GetTypeX().IsByRef)
                        {
                            return sValue.ConvertToPointer(methodInfo.ReturnType);
                        }
                    }
                }

                return OnUnhookedMethod(vm, method, args);
            }

            /// <summary>
            /// Two by-ref arguments are the same when their virtual addresses are equal; other
            /// shapes fall through to OnUnhookedMethod.
            /// </summary>
            [MethodHook]
            public static Slot AreSame(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (args.Args.Length == 2)
                {
                    Slot sRef1 = args.Args[0];
                    Slot sRef2 = args.Args[1];

                    if (sRef1.GetTypeX().IsByRef && sRef2.GetTypeX().IsByRef)
                    {
                        bool result = sRef1.GetVirtualAddress().Equals(sRef2.GetVirtualAddress());
                        return Utility.GetSlotForBool(vm.SlotFactory, result);
                    }
                }

                return OnUnhookedMethod(vm, method, args);
            }

            #region AddByteOffset
            /// <summary>
            /// Moves a reference by a byte count given as IntPtr; the offset is decoded as Int32
            /// before PointerAdd. Example: a ref at address A plus offset 6 points at A + 6.
            /// </summary>
            [MethodHook]
            public static Slot AddByteOffset(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (args.Args.Length == 2)
                {
                    Slot sRef = args.Args[0];
                    Slot sOffset = args.Args[1];

                    if (sRef.GetTypeX().IsByRef && PrimitiveImpl.GetPrimitiveTypeFromTypeX(sOffset.GetTypeX()) == PrimitiveType.IntPtr)
                    {
                        int offset = SlotDecoder.GetAsInt32(sOffset);
                        Slot result = sRef.PointerAdd(offset);
                        return result;
                    }
                }

                return OnUnhookedMethod(vm, method, args);
            }
            #endregion
            #region Add
            /// <summary>
            /// Moves a reference by whole elements: the Int32 count is multiplied by the primitive
            /// element size. Example: a ref int plus 3 advances 3 * 4 = 12 bytes. Non-primitive
            /// element types and non-Int32 counts fall through to OnUnhookedMethod.
            /// </summary>
            [MethodHook]
            public static Slot Add(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (args.Args.Length == 2)
                {
                    Slot sRef = args.Args[0];
                    Slot sOffset = args.Args[1];

                    Type refType = sRef.GetTypeX();

                    if (refType.IsByRef && PrimitiveImpl.GetPrimitiveTypeFromTypeX(sOffset.GetTypeX()) == PrimitiveType.Int32)
                    {
                        PrimitiveType primType = PrimitiveImpl.GetPrimitiveTypeFromTypeX(refType.GetElementType());
                        if (primType != PrimitiveType.None)
                        {
                            int cbSize = PrimitiveImpl.GetSize(primType);

                            int elementOffset = SlotDecoder.GetAsInt32(sOffset);
                            Slot result = sRef.PointerAdd(elementOffset * cbSize);
                            return result;
                        }
                    }
                }

                return OnUnhookedMethod(vm, method, args);
            }
            #endregion

            /// <summary>
            /// Reinterprets args[0] as a pointer to T, the single generic argument, and loads the
            /// value through it; without exactly one generic argument the call is unhandled.
            /// </summary>
            public static Slot ReadUnaligned(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type[] genericTypes = method.GetGenericArguments();

                if (genericTypes != null && genericTypes.Length == 1)
                {
                    return args.Args[0].ConvertToPointer(genericTypes[0].MakePointerType()).LoadIndirect();
                }

                return OnUnhookedMethod(vm, method, args);
            }

            /// <summary>
            /// The byte-ref overload reads the same way, since the argument is reinterpreted
            /// whatever it points to.
            /// </summary>
            public static Slot ReadUnaligned_ByteRef(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return ReadUnaligned(vm, method, args);
            }

            /// <summary>
            /// Signals that no handled shape matched by throwing NativeMethodException for the
            /// method; it never returns a slot.
            /// </summary>
            public static Slot OnUnhookedMethod(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                throw new NativeMethodException(method, false);
            }
        }

        /// <summary>
        /// Console output from interpreted code is dropped: Write returns null without reading its
        /// arguments.
        /// </summary>
        internal static class System_Console
        {
            [MethodHook]
            internal static Slot Write(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }
        }

        internal static class System_Convert
        {
            /// <summary>
            /// Only a StringSlot argument is converted, using the host's Convert.ToDateTime and
            /// therefore the host's current culture; the host DateTime is wrapped as a
            /// RealObjectSlot. Other arguments throw MethodNotHookedException.
            /// </summary>
            public static Slot ToDateTime(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                StringSlot sString = args.Args[0] as StringSlot;
                if (sString != null)
                {
                    DateTime dt = Convert.ToDateTime(sString.GetStringWorker());
                    return RealObjectSlot.Create(vm.Host, dt);
                }

                throw new MethodNotHookedException(method);
            }
        }

        /// <summary>
        /// Culture queries answered with the host's CultureInfo objects wrapped as RealObjectSlot,
        /// or with fixed names; the locale setters only flush the DefaultHost's culture cache.
        /// </summary>
        internal static class System_Globalization_CultureInfo
        {
            [MethodHook]
            internal static Slot nativeGetResourceFallbackArray(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sRet = Utility.GetSlotForArray(vm.SlotFactory, vm.TypeUniverse.GetBuiltInType(CorElementType.STRING), 1);

                // Always return en-US for cultures, since fallback will work.
                Slot sEnUs = Utility.GetSlotForString(vm.SlotFactory, "en-US");
                sRet.StoreElement(0, sEnUs);

                return sRet;
            }
            /// <summary>
            /// Does not change any locale: it flushes the DefaultHost's cached current culture and
            /// reports success.
            /// </summary>
            [MethodHook]
            internal static Slot nativeSetThreadLocale(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var CultureCache = ((DefaultHost)vm.Host).CultureCache;
                CultureCache.FlushCurrentCultureCache();
                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }
            /// <summary>
            /// The UI-culture counterpart: flushes the cached current UI culture and reports
            /// success.
            /// </summary>
            [MethodHook]
            internal static Slot nativeSetThreadUILocale(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var CultureCache = ((DefaultHost)vm.Host).CultureCache;
                CultureCache.FlushCurrentUICultureCache();
                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }

            [MethodHook]
            internal static Slot get_InvariantCulture(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return RealObjectSlot.Create(vm.Host, CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// The interpreted default culture is the host process's current culture at the moment
            /// of the call.
            /// </summary>
            [MethodHook]
            internal static Slot InitUserDefaultCulture(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return RealObjectSlot.Create(vm.Host, CultureInfo.CurrentCulture);
            }

            /// <summary>
            /// Converts the receiver to a host CultureInfo through
            /// DefaultHostUtility.GetAsCultureInfo and returns that culture's DateTimeFormatInfo as
            /// a real object.
            /// </summary>
            [MethodHook]
            internal static Slot get_DateTimeFormat(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var c = DefaultHostUtility.GetAsCultureInfo(args.This, vm);
                var dtf = c.DateTimeFormat;
                return RealObjectSlot.Create(vm.Host, dtf);
            }

            /// <summary>
            /// Same conversion, returning the host culture's CompareInfo.
            /// </summary>
            [MethodHook]
            internal static Slot get_CompareInfo(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var c = DefaultHostUtility.GetAsCultureInfo(args.This, vm);
                var compInfo = c.CompareInfo;
                return RealObjectSlot.Create(vm.Host, compInfo);
            }

            [MethodHook]
            internal static Slot InitUserDefaultUICulture(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return RealObjectSlot.Create(vm.Host, CultureInfo.CurrentUICulture);
            }

            /// <summary>
            /// Writes the default LCID through the pointer in args[0] and returns the fallback
            /// default culture name.
            /// </summary>
            [MethodHook]
            internal static Slot nativeGetUserDefaultLCID(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sRetName = args.Args[0];
                SlotDecoder.GetAsInt32(args.Args[1]);

                string cultureName = DefaultHostUtility.GetFallbackDefaultCultureName();
                int culture = DefaultHostUtility.GetDefaultCultureLCID();
                sRetName.StoreIndirect(Utility.GetSlotForInteger(vm.SlotFactory, culture));
                return Utility.GetSlotForString(vm.SlotFactory, cultureName);
            }

            [MethodHook]
            internal static Slot nativeGetDefaultLocaleName(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                string cultureName = DefaultHostUtility.GetFallbackDefaultCultureName();

                return Utility.GetSlotForString(vm.SlotFactory, cultureName);
            }

            /// <summary>
            /// Same result as nativeGetUserDefaultLCID: LCID written through args[0], name
            /// returned.
            /// </summary>
            [MethodHook]
            internal static Slot nativeGetUserDefaultUILanguage(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sRetName = args.Args[0];

                string cultureName = DefaultHostUtility.GetFallbackDefaultCultureName();
                int culture = DefaultHostUtility.GetDefaultCultureLCID();
                sRetName.StoreIndirect(Utility.GetSlotForInteger(vm.SlotFactory, culture));
                return Utility.GetSlotForString(vm.SlotFactory, cultureName);
            }

            [MethodHook]
            internal static Slot CanSendCrossDomain(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }

            [MethodHook]
            internal static Slot get_CurrentCulture(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return RealObjectSlot.Create(vm.Host, CultureInfo.CurrentCulture);
            }

            [MethodHook]
            internal static Slot get_CurrentUICulture(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return RealObjectSlot.Create(vm.Host, CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Host NumberFormatInfo instances wrapped as real objects; CurrentInfo follows the host
        /// thread's culture.
        /// </summary>
        internal static class System_Globalization_NumberFormatInfo
        {
            [MethodHook]
            internal static Slot get_CurrentInfo(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var info = NumberFormatInfo.CurrentInfo;
                return RealObjectSlot.Create(vm.Host, info);
            }

            [MethodHook]
            internal static Slot get_InvariantInfo(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var info = NumberFormatInfo.InvariantInfo;
                return RealObjectSlot.Create(vm.Host, info);
            }
        }

        internal static class System_Globalization_CultureData
        {
            /// <summary>
            /// Looks the name up with host CultureInfo.GetCultureInfo and returns its LCID; an
            /// unknown name surfaces as the host's CultureNotFoundException.
            /// </summary>
            [MethodHook]
            internal static Slot LocaleNameToLCID(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sString = args.Args[0];

                var cultureName = SlotDecoder.GetAsString(sString);

                var culture = CultureInfo.GetCultureInfo(cultureName);
                if (culture != null)
                {
                    return Utility.GetSlotForInteger(vm.SlotFactory, culture.LCID);
                }

                throw new AssertedInterpreterExecutionException("Can't get culture info for " + cultureName + " culture");
            }

            /// <summary>
            /// Initializes every CultureData the same way: the four name fields receive one fixed
            /// culture name and bNeutral false, whatever culture was requested, and true is
            /// returned.
            /// </summary>
            [MethodHook]
            internal static Slot nativeInitCultureData(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sCultureData = args.Args[0];

                const string windowsName = "en-US";
                const string realName = "en-US";
                const string specificCulture = "en-US";
                const string name = "en-US";
                const bool neutral = false;

                SetStringField(sCultureData, "sWindowsName", windowsName);
                SetStringField(sCultureData, "sRealName", realName);
                SetStringField(sCultureData, "sSpecificCulture", specificCulture);
                SetStringField(sCultureData, "sName", name);
                SetBoolField(sCultureData, "bNeutral", neutral);

                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }

            /// <summary>
            /// Finds the named instance field, public or not, on the slot's runtime type and stores
            /// a new string slot into it.
            /// </summary>
            private static void SetStringField(Slot sCultureData, string fieldName, string value)
            {
                FieldInfo fieldWindowsTextNameStr = sCultureData.GetTypeX().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                sCultureData.SetField(Utility.GetSlotForString(sCultureData.SlotFactory, value), fieldWindowsTextNameStr);
            }

            /// <summary>
            /// Boolean counterpart of SetStringField.
            /// </summary>
            private static void SetBoolField(Slot sCultureData, string fieldName, bool value)
            {
                FieldInfo fieldWindowsTextNameStr = sCultureData.GetTypeX().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                sCultureData.SetField(Utility.GetSlotForBool(sCultureData.SlotFactory, value), fieldWindowsTextNameStr);
            }
        }

        internal static class System_Globalization_TextInfo
        {
            /// <summary>
            /// Host ordinal case-insensitive comparison; only the sign carries meaning, e.g. "abc"
            /// against "ABD" is negative.
            /// </summary>
            [MethodHook]
            internal static Slot CompareOrdinalIgnoreCase(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var sStrA = args.Args[0];
                var sStrB = args.Args[1];

                var strA = SlotDecoder.GetAsString(sStrA);
                var strB = SlotDecoder.GetAsString(sStrB);

                var result = string.Compare(strA, strB, StringComparison.OrdinalIgnoreCase);

                return Utility.GetSlotForInteger(vm.SlotFactory, result);
            }

            /// <summary>
            /// Searches for args[1] inside args[0] from start over count characters, ignoring case
            /// ordinally, returning -1 when absent. Example: "Hello" searched for "LL" from 0 over
            /// 5 gives 2.
            /// </summary>
            [MethodHook]
            internal static Slot IndexOfStringOrdinalIgnoreCase(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var sThis = args.Args[0];
                var sFind = args.Args[1];
                var sStart = args.Args[2];
                var sCount = args.Args[3];

                var thisString = SlotDecoder.GetAsString(sThis);
                var find = SlotDecoder.GetAsString(sFind);
                var start = SlotDecoder.GetAsInt32(sStart);
                var count = SlotDecoder.GetAsInt32(sCount);

                var result = thisString.IndexOf(find, start, count, StringComparison.OrdinalIgnoreCase);

                return Utility.GetSlotForInteger(vm.SlotFactory, result);
            }
        }

        internal static class System_Globalization_GlobalizationAssembly
        {
            [MethodHook]
            internal static Slot nativeCreateGlobalizationAssembly(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Returning a null pointer avoids creating a GlobalizationAssembly, since such assemblies
                // are not loaded as real assemblies here.
                Slot sRetVal = Utility.GetSlotForNull(vm.SlotFactory);
                // The null slot is converted to the method's declared pointer return type, so the
                // caller receives a typed null pointer.
                Slot sRetPtr = sRetVal.ConvertToPointer((method as MethodInfo).ReturnType);
                return sRetPtr;
            }
        }

        internal static class System_Globalization_CompareInfo
        {
            /// <summary>
            /// Likewise returns a null pointer of the declared return type in place of a native
            /// handle.
            /// </summary>
            [MethodHook]
            internal static Slot InitializeNativeCompareInfo(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sRetVal = Utility.GetSlotForNull(vm.SlotFactory);
                return sRetVal.ConvertToPointer(((MethodInfo)method).ReturnType);
            }

            /// <summary>
            /// Resolves the receiver to a host CultureInfo and searches with its CompareInfo,
            /// passing the target, pattern, decoded start and end values and options taken from
            /// args[2] to args[6].
            /// </summary>
            [MethodHook]
            internal static Slot IndexOfString(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var sIciText = args.Args[0];
                var sLcId = args.Args[1];
                var sIcTarget = args.Args[2];
                var sIcPattern = args.Args[3];
                var sStartIndex = args.Args[4];
                var sEndIndex = args.Args[5];
                var sCompareOptions = args.Args[6];

                var lcId = SlotDecoder.GetAsInt32(sLcId);
                var icTarget = SlotDecoder.GetAsString(sIcTarget);
                var icPattern = SlotDecoder.GetAsString(sIcPattern);
                var startIndex = SlotDecoder.GetAsInt32(sStartIndex);
                var endIndex = SlotDecoder.GetAsInt32(sEndIndex);
                var compareOptions = (CompareOptions)SlotDecoder.GetAsInt32(sCompareOptions);

                var culture = DefaultHostUtility.GetAsCultureInfo(args.This, vm);
                var compareInfo = culture.CompareInfo;
                var result = compareInfo.IndexOf(icTarget, icPattern, startIndex, endIndex, compareOptions);
                return Utility.GetSlotForInteger(vm.SlotFactory, result);
            }
        }

        /// <summary>
        /// Host DateTimeFormatInfo instances wrapped as real objects.
        /// </summary>
        internal static class System_Globalization_DateTimeFormatInfo
        {
            [MethodHook]
            internal static Slot get_CurrentInfo(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var info = DateTimeFormatInfo.CurrentInfo;
                return RealObjectSlot.Create(vm.Host, info);
            }

            [MethodHook]
            internal static Slot get_InvariantInfo(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var info = DateTimeFormatInfo.InvariantInfo;
                return RealObjectSlot.Create(vm.Host, info);
            }
        }

        /// <summary>
        /// Formats the receiver by running get_Ticks through the VM, rebuilding a host DateTime
        /// from the ticks and formatting it with the cached current culture. Only the tick count is
        /// carried over, so the rebuilt value has DateTimeKind.Unspecified.
        /// </summary>
        internal static class System_DateTime
        {
            [MethodHook]
            public static Slot ToString(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var that = args.This;
                var runtimeType = that.GetTypeX();

                // Get the ticks by calling the get_Ticks property getter
                MethodBase getTicksMethod = runtimeType.GetElementType().GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public)[0].DeclaringType.GetMethod("get_Ticks");

                // ExecuteMethod runs the interpreted getter with the receiver as this.
                var ticksSlot = vm.ExecuteMethod(getTicksMethod, new CallArgs(that));

                long ticksValue = SlotDecoder.GetAsPrimitive(ticksSlot).ValueAsInt64;
                var currentCulture = DefaultHostUtility.GetCurrentCultureAsHostObjectWithCache(vm);
                var dateTimeString = new DateTime(ticksValue).ToString(currentCulture);

                return Utility.GetSlotForString(vm.SlotFactory, dateTimeString);
            }

            /// <summary>
            /// Returns the host's local time at the moment of the call as a real DateTime object.
            /// </summary>
            public static Slot get_Now(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var host = vm.Host;
                var dateTime = DateTime.Now;
                return RealObjectSlot.Create(host, dateTime);
            }
        }

        internal static class System_Diagnostics_Debugger
        {
            /// <summary>
            /// Reports that a debugger is attached for every call.
            /// </summary>
            [MethodHook]
            public static Slot get_IsAttached(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }

            /// <summary>
            /// Cross-thread notifications and Break return null without effect.
            /// </summary>
            public static Slot NotifyOfCrossThreadDependency(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            public static Slot Break(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }
        }

        internal static class System_Diagnostics_Debug
        {
            public static Slot Write(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Just eat the debug statement
                return Utility.GetSlotForNull(vm.SlotFactory);
            }
        }

        internal static class System_Diagnostics_Trace
        {
            public static Slot Write(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Just eat the trace statement
                return Utility.GetSlotForNull(vm.SlotFactory);
            }
        }

        internal static class System_Environment
        {
            /// <summary>
            /// Looks the key in args[0] up among mscorlib's resources through DefaultHostUtility
            /// and returns the text as a string slot.
            /// </summary>
            [MethodHook]
            public static Slot GetResourceFromDefault(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                string msg = DefaultHostUtility.GetMscorlibResourceValue(vm, SlotDecoder.GetAsString(args.Args[0]));
                return Utility.GetSlotForString(vm.SlotFactory, msg);
            }
            /// <summary>
            /// Same resource lookup on args[0], also writing false through the Boolean pointer in
            /// args[2] to report that no fallback was used.
            /// </summary>
            [MethodHook]
            public static Slot GetResourceFromDefaultUsedFallback(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (args.Args.Length != 3)
                {
                    throw new AssertedInterpreterExecutionException("GetResourceFromDefaultUsedFallback() should take 3 arguments");
                }

                Slot resourceSlot = args.Args[0];
                Slot cultureDataSlot = args.Args[1];
                Slot sUsedFallback = args.Args[2];
                string resourceString = SlotDecoder.GetAsString(resourceSlot);
                string resource = DefaultHostUtility.GetMscorlibResourceValue(vm, resourceString);
                Slot sResult = Utility.GetSlotForString(vm.SlotFactory, resource);

                sUsedFallback.StoreIndirect(Utility.GetSlotForBool(vm.SlotFactory, false));

                return sResult;
            }

            /// <summary>
            /// Returns true only when the flag argument equals 6; every other flag is false.
            /// </summary>
            [MethodHook]
            public static Slot GetCompatibilityFlag(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                bool result = false;

                if (SlotDecoder.GetAsInt32(args.Args[0]) == 6)
                {
                    result = true;
                }

                return Utility.GetSlotForBool(vm.SlotFactory, result);
            }

            [MethodHook]
            public static Slot get_HasShutdownStarted(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            [MethodHook]
            public static Slot nativeIsWin9x(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            /// <summary>
            /// Builds a text with the failure message and one "   at" line per frame of the virtual
            /// call stack, then returns null.
            /// </summary>
            [MethodHook]
            public static Slot TriggerCodeContractFailure(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sMsg = args.Args[0];
                string msg = SlotDecoder.GetAsString(sMsg);

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("A code contract assert failure has occured.  This means that you are interpreting against a debug build of mscorlib and a virtual assert fired from the mscorlib code being interpreted.");
                sb.AppendLine("Message: " + msg);
                sb.AppendLine();
                sb.AppendLine("Dumping virtual callstack: ");

                foreach (IVirtualStackFrame stackFrame in vm.CallStack)
                {
                    sb.AppendLine("   at " + stackFrame);
                }

                return null;
            }

            [MethodHook]
            public static Slot get_ProcessorCount(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Report a single processor for predictable behavior
                return Utility.GetSlotForInteger(vm.SlotFactory, 1);
            }

            /// <summary>
            /// Passes the host's Environment.TickCount through, milliseconds since host start,
            /// which wraps to negative after about 24.9 days.
            /// </summary>
            [MethodHook]
            public static Slot get_TickCount(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                int sysTickCount = Environment.TickCount;

                return Utility.GetSlotForInteger(vm.SlotFactory, sysTickCount);
            }
        }

        internal class System_IO
        {
            /// <summary>
            /// Resolves the path with host Path.GetFullPath, so relative paths are resolved against
            /// the host process's current directory.
            /// </summary>
            [MethodHook]
            internal static Slot GetFullPath(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sSource = args.Args[0];

                string source = SlotDecoder.GetAsString(sSource);

                string resultStr = Path.GetFullPath(source);

                Slot sResult = Utility.GetSlotForString(vm.SlotFactory, resultStr);

                return sResult;
            }
        }

        internal class System_Diagnostics_Tracing_FrameworkEventSource
        {
            /// <summary>
            /// Reports the framework event source as not initialized.
            /// </summary>
            [MethodHook]
            internal static Slot get_IsInitialized(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }
        }

        internal static class System_BCLDebug
        {
            // Logging
            [MethodHook]
            internal static Slot Correctness(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sCondition = args.Args[0];
                Slot sMessage = args.Args[1];

                if (!SlotDecoder.GetAsBoolean(sCondition))
                {
                    string message = SlotDecoder.GetAsString(sMessage);
                }

                return null;
            }

            /// <summary>
            /// Writes false through each of the five Boolean out pointers and 0 through the
            /// logging-level pointer, then returns 0.
            /// </summary>
            [MethodHook]
            internal static Slot GetRegistryLogging(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sEnableMscorlibStartupLogging = args.Args[0];
                Slot sEnableMscorlibRequiredLogging = args.Args[1];
                Slot sLoggingLevel = args.Args[2];
                Slot sEnableMscorlibConsoleLogging = args.Args[3];
                Slot sEnableMscorlibPerfWarnings = args.Args[4];
                Slot sEnableMscorlibMemoryWarnings = args.Args[5];

                Slot sFalse = Utility.GetSlotForBool(vm.SlotFactory, false);
                Slot sZero = Utility.GetSlotForInteger(vm.SlotFactory, 0);

                sEnableMscorlibStartupLogging.StoreIndirect(sFalse);
                sEnableMscorlibRequiredLogging.StoreIndirect(sFalse);
                sLoggingLevel.StoreIndirect(sZero);
                sEnableMscorlibConsoleLogging.StoreIndirect(sFalse);
                sEnableMscorlibPerfWarnings.StoreIndirect(sFalse);
                sEnableMscorlibMemoryWarnings.StoreIndirect(sFalse);

                return sZero;
            }

            [MethodHook]
            internal static Slot Log(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            [MethodHook]
            internal static Slot Trace(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            /// <summary>
            /// Reports every logging check as disabled.
            /// </summary>
            [MethodHook]
            internal static Slot CheckEnabled(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }
        }

        internal static class System_Diagnostics_StackFrameHelper
        {
            /// <summary>
            /// Reads element index from the receiver's non-public rgMethodBase array, the array
            /// that GetStackFramesInternal fills.
            /// </summary>
            [MethodHook]
            public static Slot GetMethodBase(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sThis = args.This;
                Slot sIndex = args.Args[0];

                var index = SlotDecoder.GetAsInt32(sIndex);

                Type stackFrameHelperType = sThis.GetTypeX();
                BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Instance;
                FieldInfo rgMethodBase = stackFrameHelperType.GetField("rgMethodBase", bindingFlags);

                Slot rgMethodBaseSlot = sThis.GetField(rgMethodBase);
                Slot sMethodBase = rgMethodBaseSlot.GetElement(index);
                return sMethodBase;
            }
        }

        internal static class System_Exception
        {
            /// <summary>
            /// The source is the simple name of the assembly declaring the top frame's method;
            /// without a captured trace or top frame the result is a typed null string.
            /// </summary>
            [MethodHook]
            public static Slot get_Source(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                ExceptionStackTrace stackTrace = ((DefaultSlot)args.This).CapturedStackTrace;
                if (stackTrace == null)
                {
                    return vm.SlotFactory.CreateNullReference(vm.TypeUniverse.GetBuiltInType(CorElementType.STRING));
                }

                var top = stackTrace.TopFrame;

                if (top == null)
                {
                    return vm.SlotFactory.CreateNullReference(vm.TypeUniverse.GetBuiltInType(CorElementType.STRING));
                }

                var name = top.Method.Module.Assembly.GetName().Name;

                return Utility.GetSlotForString(vm.SlotFactory, name);
            }

            /// <summary>
            /// The property and the method form both go through GetStackTraceImpl.
            /// </summary>
            [MethodHook]
            public static Slot get_StackTrace(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return GetStackTraceImpl(vm, method, args);
            }

            [MethodHook]
            public static Slot GetStackTrace(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return GetStackTraceImpl(vm, method, args);
            }

            /// <summary>
            /// EnsureStringCalculated prepares CachedStackTraceString from the captured trace with
            /// the DefaultHost, and that string is returned; without a captured trace the result is
            /// a typed null string.
            /// </summary>
            private static Slot GetStackTraceImpl(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                ExceptionStackTrace stackTrace = args.This.AsDefaultSlot().CapturedStackTrace;

                if (stackTrace == null)
                {
                    return vm.SlotFactory.CreateNullReference(vm.TypeUniverse.GetBuiltInType(CorElementType.STRING));
                }

                stackTrace.EnsureStringCalculated((DefaultHost)vm.Host);

                return Utility.GetSlotForString(vm.SlotFactory, stackTrace.CachedStackTraceString);
            }

            /// <summary>
            /// The class name is the receiver's runtime type rendered with ToString.
            /// </summary>
            [MethodHook]
            public static Slot GetClassName(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForString(vm.SlotFactory, args.This.GetTypeX().ToString());
            }

            [MethodHook]
            public static Slot IsImmutableAgileException(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            [MethodHook]
            public static Slot nIsTransient(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            /// <summary>
            /// The target site is the top captured frame's method as a method slot; no trace, or a
            /// top frame without a method, gives null.
            /// </summary>
            [MethodHook]
            public static Slot get_TargetSite(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                ExceptionStackTrace stackTrace = ((DefaultSlot)args.This).CapturedStackTrace;
                if (stackTrace == null)
                {
                    return Utility.GetSlotForNull(vm.SlotFactory);
                }

                var ft = stackTrace.TopFrame;
                if (ft.Method == null)
                {
                    return Utility.GetSlotForNull(vm.SlotFactory);
                }
                return Utility.GetSlotForMethod(vm.SlotFactory, ft.Method);
            }

            /// <summary>
            /// Maps resource id 1, 2 or 3 to the thread-abort, thread-interrupted or out-of-memory
            /// message; any other id throws a host InvalidOperationException.
            /// </summary>
            [MethodHook]
            public static Slot GetMessageFromNativeResources(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sResId = args.Args[0];
                int resId = SlotDecoder.GetAsInt32(sResId);

                string exceptionMessage;

                switch (resId)
                {
                    case 1:
                        exceptionMessage = DefaultHostResources.IDS_EE_THREAD_ABORT;
                        break;
                    case 2:
                        exceptionMessage = DefaultHostResources.IDS_EE_THREAD_INTERRUPTED;
                        break;
                    case 3:
                        exceptionMessage = DefaultHostResources.IDS_EE_OUT_OF_MEMORY;
                        break;
                    default:
                        throw new InvalidOperationException();
                }

                return Utility.GetSlotForString(vm.SlotFactory, exceptionMessage);
            }

        }

        internal static class System_Diagnostics_StackTrace
        {
            /// <summary>
            /// Fills the StackFrameHelper in args[0] with per-frame data. The frame source is the
            /// last parameter, at index 2 or 3 depending on whether the overload has three or four
            /// parameters. When it is null the current virtual stack is captured; otherwise that
            /// exception slot's captured trace is used, and a slot without one returns with nothing
            /// filled.
            /// </summary>
            [MethodHook]
            public static Slot GetStackFramesInternal(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sNeedFileInfo = null;
                if (method.GetParameters().Length == 3)
                {
                    sNeedFileInfo = args.Args[2];
                }
                else if (method.GetParameters().Length == 4)
                {
                    sNeedFileInfo = args.Args[3];
                }

                BindingFlags accessFlags = BindingFlags.NonPublic | BindingFlags.Instance;
                vm.Host.TypeUniverse.GetKnownType(KnownType.System_Diagnostics_StackFrameHelper);

                ExceptionStackTrace ourStackTrace;

                if (sNeedFileInfo.IsNull())
                {
                    ourStackTrace = new ExceptionStackTrace(vm);
                }
                else
                {
                    ourStackTrace = ((DefaultSlot)sNeedFileInfo).CapturedStackTrace;
                }

                if (ourStackTrace == null)
                {
                    return null;
                }

                var frames = ourStackTrace.GetFrames();
                // A frame whose method is null aborts the whole call with
                // UnsupportedInterpreterOperationException, naming the module when
                // MissingModuleName is set; no helper field has been written at that point.
                foreach (var stackFrame in frames)
                {
                    if (stackFrame.Method == null)
                    {
                        string omMissingImageMessage;
                        if (!String.IsNullOrEmpty(stackFrame.MissingModuleName))
                        {
                            omMissingImageMessage = string.Format(
                                CultureInfo.InvariantCulture,
                                DefaultHostResources.UnsupportedOperation_MissingBinary,
                                stackFrame.MissingModuleName);
                        }
                        else
                        {
                            omMissingImageMessage =
                                DefaultHostResources.UnsupportedOperation_MissingUnknownBinary;
                        }

                        throw new UnsupportedInterpreterOperationException(omMissingImageMessage);
                    }
                }

                Slot sDest = args.Args[0];
                Type stackFrameHelperType = sDest.GetTypeX();
                // Helper fields are found by name among non-public instance fields; whether
                // rgiLastFrameFromForeignExceptionStackTrace exists decides whether per-frame
                // foreign-exception flags are computed.
                FieldInfo frameCountField = stackFrameHelperType.GetField("iFrameCount", accessFlags);
                FieldInfo filename = stackFrameHelperType.GetField("rgFilename", accessFlags);
                FieldInfo columnNumber = stackFrameHelperType.GetField("rgiColumnNumber", accessFlags);
                FieldInfo iLOffset = stackFrameHelperType.GetField("rgiILOffset", accessFlags);
                FieldInfo lineNumber = stackFrameHelperType.GetField("rgiLineNumber", accessFlags);
                FieldInfo offset = stackFrameHelperType.GetField("rgiOffset", accessFlags);
                FieldInfo methodBase = stackFrameHelperType.GetField("rgMethodBase", accessFlags);
                FieldInfo methodHandle = stackFrameHelperType.GetField("rgMethodHandle", accessFlags);
                bool doWeExposeLastFrameFromForeignExceptionStackTrace = stackFrameHelperType.GetField("rgiLastFrameFromForeignExceptionStackTrace", accessFlags) != null;

                SlotDecoder.GetAsInt32(args.Args[1]);

                int frameCount = frames.Length;
                // iFrameCount is set first; the arrays below share that frame count and are
                // attached to the helper afterwards.
                sDest.SetField(Utility.GetSlotForInteger(vm.SlotFactory, frameCount), frameCountField);

                var sMethodBase = Utility.GetSlotForArray(vm.SlotFactory, methodBase.FieldType.GetElementType(), frames.Length);
                var sMethodHandle = new ArraySlot(vm.Host, methodHandle.FieldType.GetElementType(), new[] { frames.Length }, new[] { 0 });
                var sOffset = Utility.GetSlotForArray(vm.SlotFactory, vm.TypeUniverse.GetBuiltInType(CorElementType.I4), frames.Length);
                var sILOffset = Utility.GetSlotForArray(vm.SlotFactory, vm.TypeUniverse.GetBuiltInType(CorElementType.I4), frames.Length);
                var sFilename = Utility.GetSlotForArray(vm.SlotFactory, vm.TypeUniverse.GetBuiltInType(CorElementType.STRING), frames.Length);
                var sLineNumber = Utility.GetSlotForArray(vm.SlotFactory, vm.TypeUniverse.GetBuiltInType(CorElementType.I4), frames.Length);
                var sColumnNumber = Utility.GetSlotForArray(vm.SlotFactory, vm.TypeUniverse.GetBuiltInType(CorElementType.I4), frames.Length);
                var sLastFrameFromFE = doWeExposeLastFrameFromForeignExceptionStackTrace ? Utility.GetSlotForArray(vm.SlotFactory, vm.TypeUniverse.GetBuiltInType(CorElementType.BOOLEAN), frames.Length) : null;

                for (int i = 0; i < frameCount; ++i)
                {
                    // A runtime method handle slot that is not already an instance of
                    // rgMethodBase's element type is wrapped in RuntimeHandleValueSlot typed as
                    // the handle array's element type before it is stored.
                    var sm = vm.SlotFactory.GetSlotForRuntimeMethodHandle(frames[i].Method);
                    if (!Stuff.IsInst(sm, sMethodBase.GetTypeX().GetElementType(), true))
                    {
                        sm = new RuntimeHandleValueSlot(sm, methodHandle.FieldType.GetElementType());
                    }

                    sMethodHandle.StoreElement(i, sm);
                    var sMethodBase2 = Utility.GetSlotForMethod(vm.Host.SlotFactory, frames[i].Method);
                    sMethodBase.StoreElement(i, sMethodBase2);
                    // Only IL offsets are recorded; the rgiOffset array keeps the values it was
                    // created with.
                    sILOffset.StoreElement(i, Utility.GetSlotForInteger(vm.SlotFactory, frames[i].ILOffset));

                    if (doWeExposeLastFrameFromForeignExceptionStackTrace)
                    {
                        sLastFrameFromFE.StoreElement(i, Utility.GetSlotForBool(vm.SlotFactory, frames[i].IsLastFrameFromForeignException));
                    }
                }

                // Source locations come from the DefaultHost for all frames in one call; frames
                // without a location keep their initial file, line and column entries.
                var allSourceLocations = ((DefaultHost)vm.Host).GetSourceLocations(frames);
                for (int i = 0; i < frameCount; ++i)
                {
                    var sourceLocation = allSourceLocations[i];
                    if (sourceLocation != null)
                    {
                        sFilename.StoreElement(i, Utility.GetSlotForString(vm.SlotFactory, sourceLocation.FileName));
                        sLineNumber.StoreElement(i, Utility.GetSlotForInteger(vm.SlotFactory, sourceLocation.Line));
                        sColumnNumber.StoreElement(i, Utility.GetSlotForInteger(vm.SlotFactory, sourceLocation.Column));
                    }
                }

                // Every array is attached only after it has been filled.
                sDest.SetField(sMethodBase, methodBase);
                sDest.SetField(sMethodHandle, methodHandle);
                sDest.SetField(sOffset, offset);
                sDest.SetField(sILOffset, iLOffset);
                sDest.SetField(sFilename, filename);
                sDest.SetField(sLineNumber, lineNumber);
                sDest.SetField(sColumnNumber, columnNumber);

                return null;
            }
        }

        internal static class System_GC
        {
            [MethodHook]
            public static Slot DoNothing(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            /// <summary>
            /// TryStartNoGCRegion reports success without any effect on collection.
            /// </summary>
            [MethodHook]
            public static Slot TryStartNoGCRegion(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // TryStartNoGCRegion always succeeds in the interpreter
                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }
        }

        internal static class System_IntPtr
        {
            /// <summary>
            /// The parameterless form returns a default native int. Otherwise the argument is
            /// converted to IntPtr with overflow checking, overflow becoming an interpreted
            /// OverflowException, and the value is stored as an OpaquePointerSlot into the value
            /// field of the receiver, or of a new ValueTypeSlot when there is no receiver, as in
            /// the op_Explicit calls below.
            /// </summary>
            [MethodHook]
            internal static Slot __ctor(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot result;

                if (method.GetParameters().Length == 0)
                {
                    result = VirtualMachine.GetDefaultValueForType(vm.TypeUniverse.GetBuiltInType(CorElementType.I), vm.SlotFactory);
                }
                else
                {
                    PrimitiveValue a1 = SlotDecoder.GetAsPrimitive(args.Args[0]);

                    System.IntPtr intPtrValue;
                    try
                    {
                        intPtrValue = PrimitiveImpl.ConvertSafe(a1, PrimitiveType.IntPtr).ValueAsIntPtr;
                    }
                    catch (OverflowException)
                    {
                        throw vm.GetBuiltInSystemException(KnownType.System_OverflowException);
                    }

                    if (args.This == null)
                    {
                        result = new ValueTypeSlot(method.DeclaringType, vm.Host);
                    }
                    else
                    {
                        result = args.This;
                    }

                    FieldInfo valueField = method.DeclaringType.GetField("_value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    // Because the debuggee could be a random version of the CLR, try the m_value field name
                    if (valueField == null)
                    {
                        valueField = method.DeclaringType.GetField("m_value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    }

                    // The pointer's bits are stored as an unsigned 64-bit address, so -1 becomes
                    // 0xFFFFFFFFFFFFFFFF.
                    Slot sValueField = new OpaquePointerSlot(vm.Host, valueField.FieldType, (ulong)intPtrValue.ToInt64());
                    result.SetField(sValueField, valueField);
                }

                return result;
            }

            /// <summary>
            /// Reads the IntPtr's wrapped value, using the _value field when the declaring type has
            /// it and m_value otherwise, and decodes it as a primitive.
            /// </summary>
            internal static PrimitiveValue GetValueFieldFromSlot(VirtualMachine vm, MethodBase method, Slot slot)
            {
                FieldInfo valueField = method.DeclaringType.GetField("_value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                // Because the debuggee could be a random version of the CLR, try the m_value field name
                if (valueField == null)
                {
                    valueField = method.DeclaringType.GetField("m_value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }

                Slot valueFieldSlot = slot.GetField(valueField);
                PrimitiveValue pvValue = SlotDecoder.GetAsPrimitive(valueFieldSlot);
                return pvValue;
            }

            /// <summary>
            /// Converts the stored value to IntPtr with ConvertSafe, turning host overflow into an
            /// interpreted OverflowException.
            /// </summary>
            internal static Slot ToPointerInternal(VirtualMachine vm, MethodBase method, Slot slot)
            {
                var pvValue = GetValueFieldFromSlot(vm, method, slot);

                PrimitiveValue pvReturnValue;
                try
                {
                    pvReturnValue = PrimitiveImpl.ConvertSafe(pvValue, PrimitiveType.IntPtr);
                }
                catch (OverflowException)
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_OverflowException);
                }

                Slot sRet = Utility.GetSlotForPrimitive(vm.SlotFactory, pvReturnValue);
                return sRet;
            }

            [MethodHook]
            internal static Slot ToPointer(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return ToPointerInternal(vm, method, args.This);
            }

            /// <summary>
            /// Narrows the stored value to Int32; a value outside the Int32 range, such as
            /// 0x80000000, raises an interpreted OverflowException.
            /// </summary>
            internal static Slot ToInt32Internal(VirtualMachine vm, MethodBase method, Slot slot)
            {
                var pvValue = GetValueFieldFromSlot(vm, method, slot);

                PrimitiveValue pvReturnValue;
                try
                {
                    pvReturnValue = PrimitiveImpl.ConvertSafe(pvValue, PrimitiveType.Int32);
                }
                catch (OverflowException)
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_OverflowException);
                }

                Slot sRet = Utility.GetSlotForPrimitive(vm.SlotFactory, pvReturnValue);
                return sRet;
            }

            [MethodHook]
            internal static Slot ToInt32(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return ToInt32Internal(vm, method, args.This);
            }
            /// <summary>
            /// Widens the stored value to Int64.
            /// </summary>
            internal static Slot ToInt64Internal(VirtualMachine vm, MethodBase method, Slot slot)
            {
                var pvValue = GetValueFieldFromSlot(vm, method, slot);

                PrimitiveValue pvReturnValue = PrimitiveImpl.ConvertSafe(pvValue, PrimitiveType.Int64);

                Slot retValue = Utility.GetSlotForPrimitive(vm.SlotFactory, pvReturnValue);
                return retValue;
            }

            [MethodHook]
            internal static Slot ToInt64(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return ToInt64Internal(vm, method, args.This);
            }

            /// <summary>
            /// Dispatches on the declared return type: void* returns the argument's value field
            /// directly, IntPtr builds a new value through __ctor, and int and long go through
            /// ToInt32Internal and ToInt64Internal. Any other return type yields null.
            /// </summary>
            [MethodHook]
            internal static Slot op_Explicit(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type argType = args.Args[0].GetTypeX();
                Type returnType = ((MethodInfo)method).ReturnType;

                Slot resultSlot = null;

                if (returnType.IsPointer && Utility.GetRawElementType(returnType.GetElementType()) == CorElementType.VOID)
                {
                    FieldInfo valueField = method.DeclaringType.GetField("_value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    // Because the debuggee could be a random version of the CLR, try the m_value field name
                    if (valueField == null)
                    {
                        valueField = method.DeclaringType.GetField("m_value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    }

                    resultSlot = args.Args[0].GetField(valueField);
                }
                else if (Utility.IsBuiltInType(returnType, CorElementType.I))
                {
                    resultSlot = __ctor(vm, method, args);
                }
                else if (Utility.IsBuiltInType(returnType, CorElementType.I4))
                {
                    resultSlot = ToInt32Internal(vm, method, args.Args[0]);
                }
                else if (Utility.IsBuiltInType(returnType, CorElementType.I8))
                {
                    resultSlot = ToInt64Internal(vm, method, args.Args[0]);
                }

                return resultSlot;
            }

            /// <summary>
            /// Variant where a pointer result is produced only from a RuntimeHandleValueSlot
            /// argument, which performs the conversion itself through TryExecute; other pointer
            /// arguments and unlisted return types throw InterpreterExecutionException.
            /// </summary>
            [MethodHook]
            internal static Slot op_Explicit_net35(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type argType = args.Args[0].GetTypeX();
                Type returnType = ((MethodInfo)method).ReturnType;

                if (returnType.IsPointer)
                {
                    var rhSlot = args.Args[0] as RuntimeHandleValueSlot;
                    if (rhSlot != null)
                    {
                        bool justExecute;
                        return rhSlot.TryExecute(vm, method, args, out justExecute);
                    }

                    throw new InterpreterExecutionException("Unexpected argument to IntPtr explicit conversion.");
                }
                if (Utility.IsBuiltInType(returnType, CorElementType.I))
                {
                    return __ctor(vm, method, args);
                }
                if (Utility.IsBuiltInType(returnType, CorElementType.I4))
                {
                    return ToInt32Internal(vm, method, args.Args[0]);
                }
                if (Utility.IsBuiltInType(returnType, CorElementType.I8))
                {
                    return ToInt64Internal(vm, method, args.Args[0]);
                }

                throw new InterpreterExecutionException("Haven't encountered this yet.");
            }

            /// <summary>
            /// Compares the two slots with Slot.IsEqual; op_Inequality below returns the negation.
            /// </summary>
            [MethodHook]
            internal static Slot op_Equality(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                bool isEqual = Slot.IsEqual(args.Args[0], args.Args[1]);
                return Utility.GetSlotForBool(vm.SlotFactory, isEqual);
            }

            [MethodHook]
            internal static Slot op_Inequality(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                bool isEqual = Slot.IsEqual(args.Args[0], args.Args[1]);
                return Utility.GetSlotForBool(vm.SlotFactory, !isEqual);
            }
        }

        internal static class System_UIntPtr
        {
            /// <summary>
            /// Converts the argument to UIntPtr with ConvertSafe and returns a slot for the host
            /// value.
            /// </summary>
            [MethodHook]
            internal static Slot __ctor(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (method.GetParameters().Length == 0)
                {
                    return VirtualMachine.GetDefaultValueForType(vm.TypeUniverse.GetBuiltInType(CorElementType.I), vm.SlotFactory);
                }

                var prim = SlotDecoder.GetAsPrimitive(args.Args[0]);
                var uIntPtrValue = PrimitiveImpl.ConvertSafe(prim, PrimitiveType.UIntPtr).ValueAsUIntPtr;
                return Utility.GetSlotForObject(vm.SlotFactory, uIntPtrValue);
            }
        }

        internal static class System_Runtime_InteropServices_Marshal
        {
            /// <summary>
            /// Allocation is backed by a byte array slot of the requested size, and the address of
            /// its element 0 is returned as a native integer. Sizes arrive as IntPtr or Int32; an
            /// IntPtr size above 0x7fffffff, or a host OutOfMemoryException while allocating,
            /// raises the interpreted OutOfMemoryException. Example: AllocHGlobal(16) yields the
            /// address of a 16-byte array.
            /// </summary>
            [MethodHook]
            public static Slot AllocHGlobal(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                method.GetParameters();
                PrimitiveValue p = SlotDecoder.GetAsPrimitive(args.Args[0]);

                long liBytesSize;

                if (p.PrimType == PrimitiveType.IntPtr)
                {
                    long lBytesToAlloc = (long)(IntPtr)p.ValueAsIntPtr;

                    if (lBytesToAlloc > 0x7fffffff)
                    {
                        throw vm.GetBuiltInSystemException(KnownType.System_OutOfMemoryException);
                    }

                    liBytesSize = (int)lBytesToAlloc;
                }
                else if (p.PrimType == PrimitiveType.Int32)
                {
                    liBytesSize = p.ValueAsInt32;
                }
                else
                {
                    throw new InterpreterExecutionException("Unexpected argument type to AllocHGlobal");
                }

                ArraySlot ret;
                try
                {
                    ret = new ArraySlot(vm.Host, vm.TypeUniverse.GetBuiltInType(CorElementType.U1), new[] { (int)liBytesSize }, new[] { 0 });
                }
                catch (OutOfMemoryException)
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_OutOfMemoryException);
                }

                var retVal = ((DefaultSlot)ret.GetElementAddress(0)).ConvertToInteger(CorElementType.I);

                return retVal;
            }

            /// <summary>
            /// Returns without touching the address.
            /// </summary>
            [MethodHook]
            public static Slot FreeHGlobal(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            [MethodHook]
            public static Slot SizeOf(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // There are two overloads:
                //      SizeOf(Type t)
                //      SizeOf(Object obj)

                Type theType;
                ParameterInfo[] paramList = method.GetParameters();
                // A null argument fails first; the Object overload then measures the argument's
                // runtime type, while the Type overload measures the type it names and rejects
                // generic types.
                if (args.Args[0].IsNull())
                {
                    throw DefaultHostUtility.GetArgumentNullExceptionFromResource(vm, "ArgumentNull_Generic", paramList[0].Name);
                }

                if (Utility.IsBuiltInType(paramList[0].ParameterType, CorElementType.OBJECT))
                {
                    theType = args.Args[0].GetTypeX();
                }
                else
                {
                    theType = SlotDecoder.GetAsType(args.Args[0]);

                    if (theType.IsGenericType)
                    {
                        throw DefaultHostUtility.GetArgumentExceptionFromResource(vm, "Argument_NeedNonGenericType", paramList[0].Name);
                    }
                }

                // Both overloads end in DefaultHostUtility.GetSizeOfType for the chosen type.
                var size = DefaultHostUtility.GetSizeOfType((DefaultHost)vm.Host, theType);

                return Utility.GetSlotForInteger(vm.SlotFactory, size);
            }

            /// <summary>
            /// Measures the type in args[0] with the same GetSizeOfType call as SizeOf; the result
            /// depends only on that type.
            /// </summary>
            [MethodHook]
            public static Slot SizeOfHelper(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type theType = SlotDecoder.GetAsType(args.Args[0]);
                bool throwIfNotMarshallable = SlotDecoder.GetAsBoolean(args.Args[1]);
                var size = DefaultHostUtility.GetSizeOfType((DefaultHost)vm.Host, theType);
                return Utility.GetSlotForInteger(vm.SlotFactory, size);
            }

            [MethodHook]
            public static Slot GetSystemMaxDBCSCharSize(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // This number is only used for marshalling code in-process with the debuggee
                return new IntegerSlot(new Integer(PrimitiveType.Int32, 0, 0), vm.Host);
            }

            /// <summary>
            /// For a COM object returns an empty array of the return type's element type; for any
            /// other argument a null slot.
            /// </summary>
            [MethodHook]
            public static Slot GetInspectableIids(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot comObject = args.Args[0];
                if (comObject != null && comObject.IsComObject)
                {
                    Type elementType = ((MethodInfo)method).ReturnType.GetElementType();
                    Slot emptyArray = Utility.GetSlotForArray(vm.SlotFactory, elementType, 0);
                    return emptyArray;
                }

                return Utility.GetSlotForNull(vm.SlotFactory);
            }
        }

        internal static class System_AppContextDefaultValues
        {
            /// <summary>
            /// Writes the identifier ".NETFramework", an empty profile and the version 40000
            /// through the three out pointers. In the major * 10000 + minor * 100 + build encoding
            /// that ParseFrameworkName produces below, 40000 reads as version 4.0.
            /// </summary>
            [MethodHook]
            internal static Slot ParseTargetFrameworkName(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sIdentifier = args.Args[0];
                Slot sProfile = args.Args[1];
                Slot sVersion = args.Args[2];

                sIdentifier.StoreIndirect(Utility.GetSlotForString(vm.SlotFactory, ".NETFramework"));
                sProfile.StoreIndirect(Utility.GetSlotForString(vm.SlotFactory, String.Empty));
                sVersion.StoreIndirect(Utility.GetSlotForInteger(vm.SlotFactory, 40000));
                return null;
            }

            [MethodHook]
            internal static Slot OpenRegKeyNoThrow(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Returning a null RegistryKey bypasses the registry lookup in PrepareForAppContextDefaultValues().
                return Utility.GetSlotForNull(vm.SlotFactory);
            }

        }

        internal static class System_Runtime_Versioning_CompatibilitySwitch
        {
            // Sets the config flags for .NET 4.0 App Compat
            [MethodHook]
            internal static Slot GetAppContextOverridesInternalCall(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Returns a null slot, so no overrides string is supplied.
                return Utility.GetSlotForNull(vm.SlotFactory);
            }

            // Sets the config flags for .NET 4.0 App Compat
            [MethodHook]
            internal static Slot GetValueInternalCall(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Only the exact switch name tested below, compared ordinally, is reported set;
                // the answer is the Boolean's string form, "True" or "False".
                var flagName = SlotDecoder.GetAsString(args.Args[0]);
                bool compatValue = false;
                if (string.Equals(flagName, "Switch.System.Globalization.NoAsyncCurrentCulture", StringComparison.Ordinal))
                {
                    compatValue = true;
                }

                return Utility.GetSlotForString(vm.SlotFactory, compatValue.ToString());
            }
        }

        /// <summary>
        /// Reads the entry assembly's TargetFrameworkAttribute and turns it into a
        /// TargetFrameworkId and an encoded version. Both getters parse the attribute again on each
        /// call; nothing is cached.
        /// </summary>
        internal static class System_Runtime_Versioning_BinaryCompatibility
        {
            #region get_AppWasBuiltForFramework
            /// <summary>
            /// The framework id is returned as an enum slot of the method's return type, built from
            /// its integer value.
            /// </summary>
            [MethodHook]
            internal static Slot get_AppWasBuiltForFramework(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                TargetFrameworkId appWasBuiltForFramework;
                int appWasBuiltForVersion;
                ReadTargetFrameworkId(vm, out appWasBuiltForFramework, out appWasBuiltForVersion);

                Type returnType = ((MethodInfo)(method)).ReturnType;
                Slot sFrameworkId = Utility.GetSlotForEnum(vm.SlotFactory, returnType, Utility.GetSlotForInteger(vm.SlotFactory, (int)appWasBuiltForFramework));
                return sFrameworkId;
            }
            #endregion

            #region get_AppWasBuiltForVersion
            /// <summary>
            /// Returns the encoded version, for example 40502 for a v4.5.2 target, or 0 when there
            /// is no attribute.
            /// </summary>
            [MethodHook]
            internal static Slot get_AppWasBuiltForVersion(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                TargetFrameworkId appWasBuiltForFramework;
                int appWasBuiltForVersion;
                ReadTargetFrameworkId(vm, out appWasBuiltForFramework, out appWasBuiltForVersion);

                Slot sFrameworkVer = Utility.GetSlotForInteger(vm.SlotFactory, appWasBuiltForVersion);
                return sFrameworkVer;
            }

            /// <summary>
            /// A missing attribute string gives Unspecified with version 0; otherwise the moniker
            /// is parsed into the id and the version.
            /// </summary>
            private static void ReadTargetFrameworkId(VirtualMachine vm, out TargetFrameworkId fxId, out int fxVersion)
            {
                string fxString = GetTargetFrameworkNameOfApplication(vm);

                fxVersion = 0;
                if (fxString == null)
                {
                    fxId = TargetFrameworkId.Unspecified;
                    return;
                }

                if (ParseTargetFrameworkMonikerIntoEnum(vm, fxString, out fxId, out fxVersion))
                {
                    return;
                }

                fxId = TargetFrameworkId.Unrecognized;
            }

            /// <summary>
            /// Scans the entry-point assembly's custom attributes for TargetFrameworkAttribute by
            /// full type name and returns its first constructor argument when that is a string; the
            /// scan stops at the first such attribute. Null means no entry assembly or no usable
            /// attribute.
            /// </summary>
            private static string GetTargetFrameworkNameOfApplication(VirtualMachine vm)
            {
                var applicationAssembly = vm.TypeUniverse.TryGetEntryPointAssembly();
                if (applicationAssembly != null)
                {
                    var customAttributeDatas = applicationAssembly.GetCustomAttributesData();
                    foreach (var customAttributeData in customAttributeDatas)
                    {
                        if (string.Equals(customAttributeData.Constructor.DeclaringType.FullName, "System.Runtime.Versioning.TargetFrameworkAttribute", StringComparison.Ordinal))
                        {
                            using (var attributeArgs = customAttributeData.ConstructorArguments.GetEnumerator())
                            {
                                if (attributeArgs.MoveNext())
                                {
                                    var arg = attributeArgs.Current;
                                    if (Utility.GetRawElementType(arg.ArgumentType) == CorElementType.STRING)
                                    {
                                        return arg.Value as string;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }

                return null;
            }

            //
            // General format is: <identifier>, Version=v<version>
            //
            // where identifier is either
            //    .NETCore
            //    .NETPortable
            //    .NETFramework
            //    WindowsPhone / WindowsPhoneApp
            //    Silverlight
            //
            private static bool ParseTargetFrameworkMonikerIntoEnum(VirtualMachine vm, String targetFrameworkMoniker, out TargetFrameworkId targetFramework, out int targetFrameworkVersion)
            {
                // Starting values; every switch branch below replaces the id and some override the
                // version. Example: "Silverlight,Version=v5.0,Profile=WindowsPhone71" becomes
                // Phone with version 70100.
                targetFramework = TargetFrameworkId.NotYetChecked;
                targetFrameworkVersion = 0;

                String identifier;
                String profile;

                ParseFrameworkName(vm, targetFrameworkMoniker, out identifier, out targetFrameworkVersion, out profile);

                // The identifier match is ordinal and case-sensitive, as a C# string switch is.
                switch (identifier)
                {
                    case ".NETFramework":
                        targetFramework = TargetFrameworkId.NetFramework;
                        break;
                    case ".NETPortable":
                        targetFramework = TargetFrameworkId.Portable;
                        break;
                    case ".NETCore":
                        targetFramework = TargetFrameworkId.NetCore;
                        break;
                    case "WindowsPhone":
                        // WindowsPhone below 80100 counts as Unspecified. Example: v8.0 encodes as
                        // 80000 and is Unspecified, while v8.1 encodes as 80100 and becomes Phone.
                        targetFramework = (targetFrameworkVersion < 80100) ? TargetFrameworkId.Unspecified : TargetFrameworkId.Phone;
                        break;
                    case "WindowsPhoneApp":
                        targetFramework = TargetFrameworkId.Phone;
                        break;
                    case "Silverlight":
                        targetFramework = TargetFrameworkId.Silverlight;
                        if (!string.IsNullOrEmpty(profile))
                        {
                            // Silverlight profiles naming a phone release map to Phone with a
                            // fixed version that replaces the parsed one; other
                            // WindowsPhone-prefixed profiles are Unrecognized with 70100, and any
                            // other profile is Unrecognized with the parsed version.
                            if (profile == "WindowsPhone")
                            {
                                targetFramework = TargetFrameworkId.Phone;
                                targetFrameworkVersion = 70000;
                            }
                            else if (profile == "WindowsPhone71")
                            {
                                targetFramework = TargetFrameworkId.Phone;
                                targetFrameworkVersion = 70100;
                            }
                            else if (profile == "WindowsPhone8")
                            {
                                targetFramework = TargetFrameworkId.Phone;
                                targetFrameworkVersion = 80000;
                            }
                            else if (profile.StartsWith("WindowsPhone", StringComparison.Ordinal))
                            {
                                targetFramework = TargetFrameworkId.Unrecognized;
                                targetFrameworkVersion = 70100;
                            }
                            else
                            {
                                targetFramework = TargetFrameworkId.Unrecognized;
                            }
                        }
                        break;
                    default:
                        targetFramework = TargetFrameworkId.Unrecognized;
                        break;
                }

                return true;
            }

            /// <summary>
            /// Splits a moniker such as ".NETFramework, Version=v4.5, Profile=Client" into
            /// identifier, encoded version and profile, raising interpreted ArgumentExceptions from
            /// mscorlib resource keys for null or empty input, too few or too many components,
            /// malformed or unknown keys, or a missing Version.
            /// </summary>
            private static void ParseFrameworkName(VirtualMachine vm, String frameworkName, out String identifier, out Int32 version, out String profile)
            {
                identifier = null;
                version = 0;
                profile = null;

                if (frameworkName == null)
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_ArgumentNullException, "frameworkName");
                }

                if (frameworkName.Length == 0)
                {
                    throw DefaultHostUtility.GetArgumentExceptionFromResource(vm, "Argument_StringZeroLength", "frameworkName");
                }

                // Two or three comma-separated parts are allowed: the identifier plus Version, and
                // optionally Profile; a lone identifier or four parts fail.
                string[] components = frameworkName.Split(c_componentSeparator);

                if (components.Length < 2 || components.Length > 3)
                {
                    throw DefaultHostUtility.GetArgumentExceptionFromResource(vm, "Argument_FrameworkNameTooShort", "frameworkName");
                }

                identifier = components[0].Trim();

                if (identifier.Length == 0)
                {
                    throw DefaultHostUtility.GetArgumentExceptionFromResource(vm, "Argument_FrameworkNameInvalid", "frameworkName");
                }

                // all other components are optional and can appear in any order
                // although only one is expected of each type (version and profile)
                bool versionFound = false;
                profile = null;
                for (int i = 1; i < components.Length; i++)
                {
                    // Each later part must split into exactly one key and one value around '=';
                    // keys match case-insensitively and surrounding spaces are trimmed.
                    String[] keyValue = components[i].Split(c_keyValueSeparator);

                    if (keyValue.Length != 2)
                    {
                        throw DefaultHostUtility.GetArgumentExceptionFromResource(vm, "Argument_FrameworkNameInvalid", "frameworkName");
                    }

                    String key = keyValue[0].Trim();
                    String value = keyValue[1].Trim();

                    if (key.Equals(c_versionKey, StringComparison.OrdinalIgnoreCase))
                    {
                        versionFound = true;
                        if (value.Length > 0)
                        {
                            // A leading 'v' or 'V' is dropped before host System.Version parses
                            // the rest.
                            if (value[0] == c_versionValuePrefix || value[0] == char.ToUpperInvariant(c_versionValuePrefix))
                            {
                                value = value.Substring(1);
                            }
                        }

                        Version realVersion = new Version(value);
                        // Encoding: major * 10000 + minor * 100 + build, skipping non-positive
                        // parts. Example: "4.5.2" gives 40000 + 500 + 2 = 40502, and "4.0" gives
                        // 40000 since Build is -1 there.
                        version = realVersion.Major * 10000;
                        if (realVersion.Minor > 0)
                        {
                            version += realVersion.Minor * 100;
                        }
                        if (realVersion.Build > 0)
                        {
                            version += realVersion.Build;
                        }
                    }
                    else if (key.Equals(c_profileKey, StringComparison.OrdinalIgnoreCase))
                    {
                        // An empty Profile value leaves profile null.
                        if (!string.IsNullOrEmpty(value))
                        {
                            profile = value;
                        }
                    }
                    else
                    {
                        throw DefaultHostUtility.GetArgumentExceptionFromResource(vm, "Argument_FrameworkNameInvalid", "frameworkName");
                    }
                }

                if (!versionFound)
                {
                    throw DefaultHostUtility.GetArgumentExceptionFromResource(vm, "Argument_FrameworkNameMissingVersion", "frameworkName");
                }
            }
            #endregion

            #region IsReferenceOrContainsReferences
            /// <summary>
            /// Returns without running any static constructor.
            /// </summary>
            [MethodHook]
            internal static Slot RunClassConstructor(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            /// <summary>
            /// Same checks and type walk as the RuntimeHelpers hook of the same name.
            /// </summary>
            [MethodHook]
            internal static Slot IsReferenceOrContainsReferences(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (!method.IsGenericMethod || method.IsGenericMethodDefinition)
                {
                    throw new InterpreterExecutionException("Expecting IsReferenceOrContainsReferences to be a closed generic method");
                }

                var genericArguments = method.GetGenericArguments();
                if (genericArguments.Length != 1)
                {
                    throw new InterpreterExecutionException("Expecting IsReferenceOrContainsReferences to have a single generic parameter");
                }

                var result = IsReferenceOrContainsReferences_Helper(genericArguments[0]);
                return Utility.GetSlotForBool(vm.SlotFactory, result);
            }

            /// <summary>
            /// Same rules as the RuntimeHelpers helper: primitives and pointers false, reference
            /// types true, structs true when any instance field is, recursively.
            /// </summary>
            private static bool IsReferenceOrContainsReferences_Helper(Type t)
            {
                if (t.IsPrimitive || t.IsPointer)
                {
                    return false;
                }

                if (!t.IsValueType)
                {
                    return true;
                }

                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (IsReferenceOrContainsReferences_Helper(field.FieldType))
                    {
                        return true;
                    }
                }

                return false;
            }
            #endregion

            // Component 1: Identifier (eg: .NETFramework)
            // Component 2: Version
            // Component 3: Profile
            private const Char c_componentSeparator = ',';
            /// <summary>
            /// '=' splits each optional component into key and value.
            /// </summary>
            private const Char c_keyValueSeparator = '=';
            /// <summary>
            /// Version values may start with this letter in either case.
            /// </summary>
            private const Char c_versionValuePrefix = 'v';
            /// <summary>
            /// Key names are compared with OrdinalIgnoreCase.
            /// </summary>
            private const String c_versionKey = "Version";
            private const String c_profileKey = "Profile";

            /// <summary>
            /// Outcome of reading the target framework. NotYetChecked is only the parser's starting
            /// value, replaced in every switch branch; Unspecified marks no attribute or an early
            /// WindowsPhone identifier, and Unrecognized an identifier or profile outside the
            /// table.
            /// </summary>
            internal enum TargetFrameworkId
            {
                NotYetChecked = 0,
                Unrecognized,
                Unspecified,
                NetFramework,
                Portable,
                NetCore,
                Silverlight,
                Phone,
            }
        }

        internal static class System_Number
        {
            /// <summary>
            /// ParseInt32 and TryParseInt32 are handed to a DirectExecuteHook built over a
            /// DefaultMarshaller for this VM, with a new pair created per call.
            /// </summary>
            [MethodHook]
            internal static Slot ParseInt32(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return new DirectExecuteHook(new DefaultMarshaller(vm)).Execute(vm, method, args);
            }

            [MethodHook]
            internal static Slot TryParseInt32(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return new DirectExecuteHook(new DefaultMarshaller(vm)).Execute(vm, method, args);
            }
        }

        internal static class System_ParseNumbers
        {
            private enum FormatFlags
            {
                LeftAlign = 0x0001,
                CenterAlign = 0x0002,
                RightAlign = 0x0004,
                PrefixSpace = 0x0008,
                PrintSign = 0x0010,
                PrintBase = 0x0020,
                TreatAsUnsigned = 0x0010,
                PrintAsI1 = 0x0040,
                PrintAsI2 = 0x0080,
                PrintAsI4 = 0x0100,
                PrintRadixBase = 0x0200,
                AlternateForm = 0x0400
            }

            /// <summary>
            /// Parse flag bits as passed in the flags argument; StringToIntHelper accepts
            /// PARSE_NOSPACE on its own.
            /// </summary>
            private enum ParseFlags
            {
                PARSE_TREATASUNSIGNED = 0x0200,
                PARSE_TREATASI1 = 0x0400,
                PARSE_TREATASI2 = 0x0800,
                PARSE_ISTIGHT = 0x1000,
                PARSE_NOSPACE = 0x2000,
            }

            /// <summary>
            /// Formats by reflecting into the host core library's internal
            /// System.ParseNumbers.LongToString with the same five arguments, so it depends on the
            /// host exposing that type and signature.
            /// </summary>
            [MethodHook]
            internal static Slot LongToString(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var value = SlotDecoder.GetAsInt64(args.Args[0]);
                var radix = SlotDecoder.GetAsInt32(args.Args[1]);
                var flags = SlotDecoder.GetAsInt32(args.Args[2]);
                var digits = (char)SlotDecoder.GetAsInt32(args.Args[3]);
                var minDigits = SlotDecoder.GetAsInt32(args.Args[4]);

                var systemAssembly = typeof(string).Assembly;
                var parseNumbersType = systemAssembly.GetType("System.ParseNumbers");
                var method2 = parseNumbersType.GetMethod("LongToString", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, new System.Type[] { typeof(long), typeof(int), typeof(int), typeof(char), typeof(int) }, null);
                var stringValue = method2.Invoke(null, new object[] { value, radix, flags, digits, minDigits });

                return Utility.GetSlotForString(vm.Host.SlotFactory, (string)stringValue);
            }

            /// <summary>
            /// Int32 counterpart, reflecting into ParseNumbers.IntToString with the same five
            /// arguments.
            /// </summary>
            [MethodHook]
            internal static Slot IntToString(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var value = SlotDecoder.GetAsInt32(args.Args[0]);
                var radix = SlotDecoder.GetAsInt32(args.Args[1]);
                var flags = SlotDecoder.GetAsInt32(args.Args[2]);
                var digits = (char)SlotDecoder.GetAsInt32(args.Args[3]);
                var minDigits = SlotDecoder.GetAsInt32(args.Args[4]);

                var systemAssembly = typeof(string).Assembly;
                var parseNumbersType = systemAssembly.GetType("System.ParseNumbers");
                var method2 = parseNumbersType.GetMethod("IntToString", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, new System.Type[] { typeof(int), typeof(int), typeof(int), typeof(char), typeof(int) }, null);
                var stringValue = method2.Invoke(null, new object[] { value, radix, flags, digits, minDigits });

                return Utility.GetSlotForString(vm.Host.SlotFactory, (string)stringValue);
            }

            /// <summary>
            /// StringToInt and StringToLong share StringToIntHelper; the declared return type tells
            /// the helper which width to produce.
            /// </summary>
            [MethodHook]
            internal static Slot StringToInt(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return StringToIntHelper(vm, method, args);
            }

            [MethodHook]
            internal static Slot StringToLong(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return StringToIntHelper(vm, method, args);
            }

            /// <summary>
            /// Handles only the four-parameter overload whose last parameter points at the current
            /// index; every other overload goes to Stuff.ExecuteWorker. Radix 10 or 16 with flags
            /// exactly PARSE_NOSPACE is parsed here: reading from the index, accepting one sign,
            /// consuming digits until the first invalid character and writing the stop position
            /// back through the pointer.
            /// </summary>
            private static Slot StringToIntHelper(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                bool isSuccessfulPartsParse = true;

                ParameterInfo[] paramList = method.GetParameters();
                if (paramList.Length == 4 && paramList[3].ParameterType.IsPointer)
                {
                    isSuccessfulPartsParse = false;
                }

                if (isSuccessfulPartsParse)
                {
                    return Stuff.ExecuteWorker(vm, vm.CallStack.Peek(), args);
                }

                var stringArg = args.Args[0];
                var radixArg = args.Args[1];
                var flagsArg = args.Args[2];

                string str = SlotDecoder.GetAsString(stringArg);
                var radix = SlotDecoder.GetAsInt32(radixArg);
                var sFlags = SlotDecoder.GetAsInt32(flagsArg);

                int index = 0;
                Slot sStackCharSlotRI = args.Args[3];

                // A null index pointer means parsing starts at position 0.
                if (!sStackCharSlotRI.IsNull())
                {
                    index = SlotDecoder.GetAsInt32(sStackCharSlotRI.LoadIndirect());
                }

                bool isLongCall = Utility.GetRawElementType(((MethodInfo)method).ReturnType) == CorElementType.I8;

                switch (radix)
                {
                    case 10: //DEC
                    case 16: //HEX
                        {
                            // Any other flag value, including PARSE_NOSPACE combined with more
                            // bits, raises NotSupportedException.
                            if (sFlags != (int)ParseFlags.PARSE_NOSPACE)
                            {
                                throw vm.GetBuiltInSystemException(KnownType.System_NotSupportedException);
                            }

                            // Check for a sign
                            bool neg = false;
                            // A minus sign is valid only for radix 10; a leading '+' is skipped
                            // for either radix.
                            if (str[index] == '-')
                            {
                                if (radix != 10)
                                {
                                    throw vm.GetBuiltInSystemException(KnownType.System_ArgumentException);
                                }
                                neg = true;
                                index++;
                            }
                            else if (str[index] == '+')
                            {
                                index++;
                            }

                            ulong result = 0;
                            int i = index;
                            // Example: "-42" in radix 10 sets neg, reads 4 and 2 for 42, stops at
                            // the end with i = 3, writes 3 back and returns -42; "1Fz" in radix 16
                            // reads 1 and F for 31 and stops at 'z' with i = 2.
                            for (; i < str.Length; i++)
                            {
                                int hex = GetValidDigit(str[i], radix);
                                if (hex == -1)
                                {
                                    break;
                                }

                                bool overflow = false;

                                try
                                {
                                    result = checked((result * (uint)radix) + (uint)hex);
                                }
                                catch (OverflowException)
                                {
                                }

                                // For the Int32 form a running value above 0xffffffff raises an
                                // interpreted OverflowException, so the unsigned 32-bit range
                                // passes before the final cast. Example: "4294967295" passes and
                                // casts to -1.
                                if (result > 0xffffffff && !isLongCall)
                                {
                                    overflow = true;
                                }
                                if (overflow)
                                {
                                    throw vm.GetBuiltInSystemException(KnownType.System_OverflowException);
                                }
                            }

                            // The stop position is written before the sign is applied, whether or
                            // not any digit was read.
                            sStackCharSlotRI.StoreIndirect(Utility.GetSlotForInteger(vm.SlotFactory, i));

                            if (neg)
                            {
                                // Negation is two's complement on the unsigned value, so the final
                                // cast yields the negative number.
                                result = unchecked((ulong)(-(long)result));
                            }

                            Slot ret;
                            if (isLongCall)
                            {
                                ret = Utility.GetSlotForObject(vm.SlotFactory, unchecked((long)result));
                            }
                            else
                            {
                                ret = Utility.GetSlotForInteger(vm.SlotFactory, unchecked((int)result));
                            }
                            return ret;
                        }
                    default:
                        throw vm.GetBuiltInSystemException(KnownType.System_NotSupportedException);
                }
            }

            /// <summary>
            /// Returns the digit value of c in the radix, or -1. Letters are upper-cased and map A
            /// = 10, B = 11 and so on. Example: 'f' in radix 16 gives 15, 'g' gives 16, which is
            /// not below 16, so -1, and '9' in radix 8 gives -1.
            /// </summary>
            private static int GetValidDigit(char c, int radix)
            {
                if ((c >= '0') && (c <= '9'))
                {
                    if ((c - '0') < radix)
                    {
                        return c - '0';
                    }
                }
                else
                {
                    if (char.IsLower(c))
                    {
                        c = char.ToUpperInvariant(c);
                    }

                    int j = (c - 'A') + 10;
                    if ((j >= 10) && (j < radix))
                    {
                        return j;
                    }
                }

                return -1;
            }

            private static void UnusedParameter(object o)
            {
            }
        }

        internal static class System_Object
        {
            /// <summary>
            /// Hashes args[0], not the receiver, with SlotUtility.GetDefaultHashCode;
            /// RuntimeHelpers.GetHashCode forwards here with the same argument layout.
            /// </summary>
            [MethodHook]
            internal static Slot InternalGetHashCode(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var sThat = args.Args[0];
                return Utility.GetSlotForInteger(vm.SlotFactory, SlotUtility.GetDefaultHashCode(sThat));
            }

            /// <summary>
            /// Static Equals(a, b) compares its two arguments and the instance form compares This
            /// with args[0], both through Slot.IsEqual; the argument counts are asserted.
            /// </summary>
            [MethodHook]
            internal static Slot Equals(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (method.IsStatic)
                {
                    Assert.Verify(args.Args.Length == 2, "Should have two arguments");
                    var sThat = args.Args[0];
                    var sThat2 = args.Args[1];

                    return Utility.GetSlotForBool(vm.SlotFactory, Slot.IsEqual(sThat, sThat2));
                }

                Assert.Verify(args.Args.Length == 1, "Should have one argument");
                return Utility.GetSlotForBool(vm.SlotFactory, Slot.IsEqual(args.This, args.Args[0]));
            }

            /// <summary>
            /// A transparent-proxy type raises UnableToDecodeTransparentProxyException, and a
            /// by-ref wrapper is stripped so a receiver passed by reference reports the referenced
            /// type.
            /// </summary>
            [MethodHook]
            internal static Slot GetType(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type type = args.This.GetTypeX();
                if (vm.Host.IsTransparentProxy(type))
                {
                    throw new UnableToDecodeTransparentProxyException();
                }

                if (type.IsByRef)
                {
                    type = type.GetElementType();
                }

                return Utility.GetSlotForType(vm.SlotFactory, type);
            }

            /// <summary>
            /// Value types, including a by-ref to a value type, are unboxed if boxed, copied and
            /// boxed again. Reference types are allocated without running a constructor, and each
            /// instance field from GetAllInstanceFields is copied across with SetField.
            /// </summary>
            [MethodHook]
            internal static Slot MemberwiseClone(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sThis = args.This;
                var type = sThis.GetTypeX();
                Slot ret;
                if ((type.IsValueType) || (type.IsByRef && type.GetElementType().IsValueType))
                {
                    if (sThis.IsBox)
                    {
                        sThis = sThis.GetUnboxValue();
                    }

                    ret = sThis.MakeValueTypeCopy();
                    ret = Utility.Box(vm, ret);
                }
                else
                {
                    ret = vm.DirectAllocateObject(type);

                    foreach (var field in Utility.GetAllInstanceFields(type, true))
                    {
                        Slot fieldValue = sThis.GetField(field);
                        ret.SetField(fieldValue, field);
                    }
                }

                return ret;
            }
        }

        internal static class System_Guid
        {
            /// <summary>
            /// A fresh host Guid, converted through Utility.GetSlotForGuid.
            /// </summary>
            [MethodHook]
            internal static Slot NewGuid(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var guid = Guid.NewGuid();
                return Utility.GetSlotForGuid(vm, guid);
            }
        }

        internal static class System_Enum
        {
            #region Helpers
            /// <summary>
            /// Insertion sort of values with the invariant comparer, moving names in step so
            /// names[i] stays paired with values[i]. Example: values {2, 0, 1} with names {C, A, B}
            /// become {0, 1, 2} and {A, B, C}. Equal values keep their field order, since an
            /// element moves left only past strictly greater ones.
            /// </summary>
            internal static void SortEnumValues(object[] values, string[] names)
            {
                var comparer = System.Collections.Comparer.DefaultInvariant;

                for (int i = 1; i < values.Length; i++)
                {
                    var j = i;
                    var tempStr = names[i];
                    var key = values[i];

                    bool swapped = false;
                    // Shifts greater predecessors right until one is not greater or the start is
                    // reached; the held key and name then fill the gap.
                    while (comparer.Compare(values[j - 1], key) > 0)
                    {
                        values[j] = values[j - 1];
                        names[j] = names[j - 1];
                        j--;
                        swapped = true;
                        if (j == 0)
                        {
                            break;
                        }
                    }
                    if (swapped)
                    {
                        names[j] = tempStr;
                        values[j] = key;
                    }
                }
            }
            #endregion

            /// <summary>
            /// Returns a Type slot for the enum's underlying integral type.
            /// </summary>
            [MethodHook]
            internal static Slot GetUnderlyingType(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sThis = args.Args[0];

                Type type = SlotDecoder.GetAsType(sThis);

                return Utility.GetSlotForType(vm.SlotFactory, Utility.GetUnderlyingEnumType(type));
            }

            /// <summary>
            /// Dereferences a by-ref receiver, decodes the enum as its primitive value and returns
            /// it as a host boxed-object slot.
            /// </summary>
            [MethodHook]
            internal static Slot InternalGetValue(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot value = args.This;
                if (value.GetTypeX().IsByRef)
                {
                    value = value.LoadIndirect();
                }

                PrimitiveValue primVal = SlotDecoder.GetAsPrimitive(value);

                return vm.SlotFactory.GetSlotForHostObject(primVal.BoxedValue);
            }

            /// <summary>
            /// Adapts the overload taking a type handle and two wrapped references: each
            /// reference's TypedReference target is dug out of its m_ptr field, and the call is
            /// reissued as InternalGetEnumValues(type, values, names).
            /// </summary>
            [MethodHook]
            internal static Slot GetEnumValues(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type runtimeType = SlotDecoder.DecodeRuntimeTypeHandle(args.Args[0]);

                const BindingFlags InstanceBindingFlags = BindingFlags.NonPublic | BindingFlags.Instance;
                FieldInfo m_ptr = args.Args[1].GetTypeX().GetField("m_ptr", InstanceBindingFlags);

                TypedReferenceSlot ts1 = ((TypedReferencePointerOnStackSlot)args.Args[1].GetField(m_ptr)).TypedReference;
                TypedReferenceSlot ts2 = ((TypedReferencePointerOnStackSlot)args.Args[2].GetField(m_ptr)).TypedReference;
                Slot s1 = ts1.RefSlot;
                Slot s2 = ts2.RefSlot;

                Type refType = vm.TypeUniverse.GetBuiltInType(CorElementType.TYPE);
                return InternalGetEnumValues(vm, null, new CallArgs(null, new TypeSlot(vm.Host, runtimeType, refType), s1, s2));
            }
            /// <summary>
            /// Builds the value-sorted value and name arrays for the enum in args[0], storing the
            /// values through args[1] and the names through args[2].
            /// </summary>
            [MethodHook]
            internal static Slot InternalGetEnumValues(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var enumType = SlotDecoder.GetAsType(args.Args[0]);

                // One-element arrays act as out parameters for GetEnumNamesAndValuesHelper.
                Slot[] pNamesSlot = { null };
                Slot[] ptrArrOfSlot = { null };

                GetEnumNamesAndValuesHelper(vm, enumType, pNamesSlot, ptrArrOfSlot);
                args.Args[1].StoreIndirect(ptrArrOfSlot[0]);
                args.Args[2].StoreIndirect(pNamesSlot[0]);

                return null;
            }

            /// <summary>
            /// Turns the raw value in args[1] into an enum of the type held by the TypeSlot in
            /// args[0] and boxes it.
            /// </summary>
            [MethodHook]
            public static Slot InternalBoxEnum(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var enumType = (TypeSlot)args.Args[0];
                return vm.SlotFactory.CreateBox(vm.SlotFactory.GetSlotForEnum(enumType.TypeX, args.Args[1]));
            }

            /// <summary>
            /// A null flag raises ArgumentNullException and a flag of another enum type
            /// ArgumentException. Otherwise every bit set in flag must also be set in the receiver,
            /// tested byte by byte. Example: receiver 0b0110 with flag 0b0100 passes, since 0110
            /// AND 0100 = 0100; flag 0b1000 fails.
            /// </summary>
            [MethodHook]
            internal static Slot HasFlag(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot that = args.This;
                Slot flag = args.Args[0];

                if (flag.IsNull())
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_ArgumentNullException, "flag");
                }

                if (flag.IsBox)
                {
                    flag = flag.GetUnboxValue();
                }

                if (that.GetTypeX().IsByRef)
                {
                    that = that.LoadIndirect();
                }

                // Reference comparison of the two Type objects: they must be the same instance,
                // not merely equal.
                if ((object)that.GetTypeX() != (object)flag.GetTypeX())
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_ArgumentException);
                }

                // 1. Take the underlying bytes of 'that'
                // 2. Take the underlying bytes of 'flag'
                // 3. AND -> Compare

                byte[] flagBytes = SlotDecoder.GetBytes(flag);
                byte[] thatBytes = SlotDecoder.GetBytes(that);

                bool result = true;
                for (int i = 0; i < thatBytes.Length; ++i)
                {
                    // If one byte fails the bit flag condition, the result is false.
                    if (flagBytes[i] != (byte)(thatBytes[i] & flagBytes[i]))
                    {
                        result = false;
                        break;
                    }
                }

                return Utility.GetSlotForBool(vm.SlotFactory, result);
            }
            /// <summary>
            /// Fills sNameArray[0] with a string array of names and sValueArray[0] with a ulong
            /// array of values, both sorted by value; a null holder skips that array. Values are
            /// converted to UInt64 with ConvertUnsafe.
            /// </summary>
            internal static void GetEnumNamesAndValuesHelper(VirtualMachine vm, Type enumType, Slot[] sNameArray, Slot[] sValueArray)
            {
                string[] names;
                object[] values;

                GetEnumNamesAndValuesSorted(enumType, out names, out values);

                if (sNameArray != null)
                {
                    var stringType = vm.TypeUniverse.GetBuiltInType(CorElementType.STRING);

                    sNameArray[0] = Utility.GetSlotForArray(vm.SlotFactory, stringType, names.Length);

                    for (int i = 0; i < names.Length; ++i)
                    {
                        Slot sName = Utility.GetSlotForString(vm.SlotFactory, names[i]);
                        sNameArray[0].StoreElement(i, sName);
                    }
                }

                if (sValueArray != null)
                {
                    Type uLongType = vm.TypeUniverse.GetBuiltInType(CorElementType.U8);

                    sValueArray[0] = Utility.GetSlotForArray(vm.SlotFactory, uLongType, values.Length);
                    for (int i = 0; i < values.Length; ++i)
                    {
                        var primitiveValueType = new PrimitiveValue(values[i]);
                        var pv = PrimitiveImpl.ConvertUnsafe(primitiveValueType, PrimitiveType.UInt64);
                        var sValue = Utility.GetSlotForObject(vm.SlotFactory, pv.BoxedValue);
                        sValueArray[0].StoreElement(i, sValue);
                    }
                }
            }

            /// <summary>
            /// Reads the enum's declared static fields, its members, together with their raw
            /// constant values, then sorts both arrays by value.
            /// </summary>
            internal static void GetEnumNamesAndValuesSorted(Type enumType, out string[] names, out object[] values)
            {
                IList<FieldInfo> fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

                names = new string[fields.Count];
                values = new object[fields.Count];

                for (int i = 0; i < fields.Count; ++i)
                {
                    names[i] = fields[i].Name;

                    values[i] = fields[i].GetRawConstantValue();
                }

                SortEnumValues(values, names);
            }

            /// <summary>
            /// Two framework shapes exist, told apart by the hooked method's parameter count, 2 or
            /// 5; any other count throws.
            /// </summary>
            [MethodHook]
            internal static Slot GetCachedValuesAndNames(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                switch (method.GetParameters().Length)
                {
                    case 2:
                        return GetCachedValuesAndNames_2param(vm, method, args);
                    case 5:
                        return GetCachedValuesAndNames_5param(vm, method, args);
                    default:
                        throw new InterpreterExecutionException("Unexpected number of arguments in call to method hook System.Enum.GetCachedValuesAndNames");
                }
            }

            /// <summary>
            /// Returns a new ValuesAndNames object built by running its only constructor with the
            /// values array and either the names array or null, as the Boolean in args[1] decides.
            /// </summary>
            private static Slot GetCachedValuesAndNames_2param(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type enumType = SlotDecoder.GetAsType(args.Args[0]);
                bool getNames = SlotDecoder.GetAsBoolean(args.Args[1]);

                Slot[] pNamesSlot = getNames ? new Slot[] { null } : null;
                Slot[] ptrArrOfSlot = new Slot[] { null };

                GetEnumNamesAndValuesHelper(vm, enumType, pNamesSlot, ptrArrOfSlot);

                Type valuesAndNamesType = method.DeclaringType.GetNestedType("ValuesAndNames", BindingFlags.Public | BindingFlags.NonPublic);

                if (valuesAndNamesType == null)
                {
                    throw new InterpreterExecutionException("Unable to resolve type System.Enum+ValuesAndNames");
                }

                var ctors = valuesAndNamesType.GetConstructors();
                MethodBase ctor = ctors.Length == 1 ? ctors[0] : null;

                if (ctor == null)
                {
                    throw new InterpreterExecutionException("Unexpected number of .ctors for System.Enum+ValuesAndNames");
                }

                // The object is allocated without a constructor, then the interpreted .ctor is run
                // on it with retVal as this.
                Slot retVal = vm.DirectAllocateObject(valuesAndNamesType);
                var sArgs = new CallArgs(retVal, ptrArrOfSlot[0], getNames ? pNamesSlot[0] : Utility.GetSlotForNull(vm.SlotFactory));
                vm.ExecuteMethod(ctor, sArgs);
                return retVal;
            }

            /// <summary>
            /// Stores the values through args[1] when args[3] is true and the names through args[2]
            /// when args[4] is true; the helper skips whichever array was not requested.
            /// </summary>
            private static Slot GetCachedValuesAndNames_5param(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type enumType = SlotDecoder.GetAsType(args.Args[0]);
                bool getValues = SlotDecoder.GetAsBoolean(args.Args[3]);
                bool getNames = SlotDecoder.GetAsBoolean(args.Args[4]);

                Slot[] pNamesSlot = getNames ? new Slot[] { null } : null;
                Slot[] ptrArrOfSlot = getValues ? new Slot[] { null } : null;

                GetEnumNamesAndValuesHelper(vm, enumType, pNamesSlot, ptrArrOfSlot);

                if (getNames)
                {
                    args.Args[2].StoreIndirect(pNamesSlot[0]);
                }

                if (getValues)
                {
                    args.Args[1].StoreIndirect(ptrArrOfSlot[0]);
                }

                return null;
            }

            /// <summary>
            /// Returns the enum's primitive underlying value, dereferencing a by-ref receiver
            /// first.
            /// </summary>
            internal static Slot GetValue(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sThat = args.This;

                if (sThat.GetTypeX().IsByRef)
                {
                    sThat = sThat.LoadIndirect();
                }

                PrimitiveValue p2 = SlotDecoder.GetAsPrimitive(sThat);
                return Utility.GetSlotForPrimitive(vm.SlotFactory, p2);
            }

            /// <summary>
            /// Hash of the host boxed primitive, so an enum hashes like its underlying value.
            /// </summary>
            internal static Slot GetHashCode(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                object b = SlotDecoder.GetAsPrimitive(args.This).BoxedValue;
                Slot ret = Utility.GetSlotForInteger(vm.SlotFactory, b.GetHashCode());
                return ret;
            }
        }

        internal static class System_Activator
        {
            /// <summary>
            /// Supports CreateInstance(Type), CreateInstance(Type, bool) and the generic
            /// CreateInstance&lt;T&gt;(), chosen from declared parameter types; other overloads
            /// raise UnsupportedInterpreterOperationException.
            /// </summary>
            [MethodHook]
            internal static Slot CreateInstance(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type[] args2 = Utility.GetParameterTypes(method);

                if (args2.Length == 1 && Utility.IsBuiltInType(args2[0], CorElementType.TYPE))
                {
                    Type type = SlotDecoder.GetAsType(args.Args[0]);
                    if (type == null)
                    {
                        throw DefaultHostUtility.GetArgumentNullExceptionFromResource(vm, "ArgumentNull_Generic", "type");
                    }

                    // A public parameterless constructor is executed through the VM and its result
                    // returned; without one, InstantiateTypeWithDefaultConstructor builds the
                    // instance with non-public constructors disallowed and the result is boxed.
                    ConstructorInfo ctor = GetDefaultConstructor(type, false);
                    if (ctor != null)
                    {
                        return vm.ExecuteMethod(ctor, new CallArgs());
                    }

                    return Utility.Box(vm, Utility.InstantiateTypeWithDefaultConstructor(vm, type, false));
                }
                else if (args2.Length == 2 && Utility.IsBuiltInType(args2[0], CorElementType.TYPE) && Utility.IsBuiltInType(args2[1], CorElementType.BOOLEAN))
                {
                    Type type = SlotDecoder.GetAsType(args.Args[0]);
                    if (type == null)
                    {
                        throw DefaultHostUtility.GetArgumentNullExceptionFromResource(vm, "ArgumentNull_Generic", "type");
                    }

                    bool nonPublic = SlotDecoder.GetAsBoolean(args.Args[1]);
                    // Here nonPublic from args[1] decides whether non-public constructors may be
                    // used.
                    return Utility.Box(vm, Utility.InstantiateTypeWithDefaultConstructor(vm, type, nonPublic));
                }
                else if (args2.Length == 0)
                {
                    // For CreateInstance<T>() T comes from the generic argument and non-public
                    // constructors are allowed; the result is returned unboxed.
                    Type type = method.GetGenericArguments()[0];
                    return Utility.InstantiateTypeWithDefaultConstructor(vm, type, true);
                }

                throw new UnsupportedInterpreterOperationException("Unsupported overload of Activator.CreateInstance");
            }

            /// <summary>
            /// Looks up an instance constructor with no parameters, public only unless
            /// allowNonPublic is set.
            /// </summary>
            private static ConstructorInfo GetDefaultConstructor(Type type, bool allowNonPublic)
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | (allowNonPublic ? BindingFlags.NonPublic : 0);

                return type.GetConstructor(flags, null, new Type[0], null);
            }
        }

        internal static class System_RuntimeTypeHandle
        {
            /// <summary>
            /// Instantiates the generic definition of the type in args[0] with the type in args[1]
            /// as its single argument. Example: List&lt;int&gt; with string yields a new
            /// List&lt;string&gt;.
            /// </summary>
            [MethodHook]
            public static Slot CreateInstanceForAnotherGenericParameter(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot thisValueSlot = args.Args[0];
                Slot typeArg1Slot = args.Args[1];

                Type relatedType = SlotDecoder.GetAsType(thisValueSlot);

                return CreateInstanceForAnotherGenericParameterHelper(vm, relatedType, typeArg1Slot);
            }


            /// <summary>
            /// Only single-argument generics are accepted; anything else is an interpreter
            /// assertion.
            /// </summary>
            internal static Slot CreateInstanceForAnotherGenericParameterHelper(VirtualMachine virtualMachine, Type type, Slot sGenericParameter)
            {
                if (type.GetGenericArguments().Length == 1)
                {
                    Type genericType = type.GetGenericTypeDefinition().MakeGenericType(new Type[] { SlotDecoder.GetAsType(sGenericParameter) });

                    // Reflection may use non-public constructors.
                    return Utility.InstantiateTypeWithDefaultConstructor(virtualMachine, genericType, true);
                }

                throw new AssertedInterpreterExecutionException("Should have exactly one generic argument");
            }

            /// <summary>
            /// The static form reads the type from args[0] and the instance form decodes the
            /// receiver as a runtime type handle; either way the instance is created with
            /// non-public constructors allowed.
            /// </summary>
            internal static Slot Allocate(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type type;

                if (method.IsStatic)
                {
                    type = SlotDecoder.GetAsType(args.Args[0]);
                }
                else
                {
                    type = SlotDecoder.DecodeRuntimeTypeHandle(args.This);
                }

                return Utility.InstantiateTypeWithDefaultConstructor(vm, type, true);
            }
        }

        internal static class System_Type
        {
            /// <summary>
            /// op_Inequality and op_Equality share AreTypeSlotsEqual.
            /// </summary>
            [MethodHook]
            public static Slot op_Inequality(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                bool eq = AreTypeSlotsEqual(args);

                return Utility.GetSlotForBool(vm.SlotFactory, !eq);
            }

            [MethodHook]
            public static Slot op_Equality(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                bool eq = AreTypeSlotsEqual(args);

                return Utility.GetSlotForBool(vm.SlotFactory, eq);
            }

            /// <summary>
            /// Two nulls are equal and one null is unequal; otherwise the decoded Type objects are
            /// compared with Equals.
            /// </summary>
            private static bool AreTypeSlotsEqual(CallArgs args)
            {
                Slot slot1 = args.Args[0];
                Slot slot2 = args.Args[1];

                bool isNull1 = slot1.IsNull();
                bool isNull2 = slot2.IsNull();
                bool eq = false;

                if (isNull1 && isNull2)
                {
                    eq = true;
                }
                else if (isNull1 != isNull2)
                {
                    eq = false;
                }
                else
                {
                    Type inputType1 = SlotDecoder.GetAsType(slot1);
                    Type inputType2 = SlotDecoder.GetAsType(slot2);

                    eq = inputType1.Equals(inputType2);
                }

                return eq;
            }

            /// <summary>
            /// Resolves a name in three steps: the system assembly, then the module of the method
            /// that called the current one, then TypeNameParser over the type universe. A null name
            /// raises ArgumentNullException; an empty one raises TypeLoadException when
            /// throwOnError, else gives null. When nothing is found and some lookup threw, a
            /// TypeLoadException for the name is raised even when throwOnError is false.
            /// </summary>
            private static Type ResolveTypeDotGetType(VirtualMachine vm, string name, bool throwOnError)
            {
                Exception loadException = null;
                Type objType = null;

                if (name == null)
                {
                    throw DefaultHostUtility.GetArgumentNullException(vm, null, "typeName");
                }

                if (name.Length == 0)
                {
                    if (throwOnError)
                    {
                        throw DefaultHostUtility.GetBuiltInSystemExceptionFromResource(vm, KnownType.System_TypeLoadException, "Arg_TypeLoadNullStr");
                    }

                    return null;
                }

                try
                {
                    objType = vm.TypeUniverse.GetSystemAssembly().GetType(name, throwOnError);
                }
                catch (Exception ex)
                {
                    // Lookup errors are kept rather than thrown, so the later steps still run.
                    loadException = ex;
                }

                if (objType == null)
                {
                    // Try the module of the calling method, then fall back to parsing the type name
                    MethodBase cm = vm.CallerOfCurrentMethod;

                    if (cm != null)
                    {
                        objType = cm.DeclaringType.Module.GetType(name);
                    }

                    if (objType == null)
                    {
                        try
                        {
                            objType = TypeNameParser.ParseTypeName(vm.TypeUniverse, null, name, throwOnError);
                        }
                        catch (Exception ex2)
                        {
                            loadException = ex2;
                        }
                    }
                }

                if (loadException != null && objType == null)
                {
                    throw DefaultHostUtility.GetTypeLoadException(vm, name);
                }

                return objType;
            }

            /// <summary>
            /// An instance call with no arguments is Object.GetType. Otherwise args[0] is the name,
            /// args[1] throwOnError and args[2] ignoreCase when present; case-insensitive lookup is
            /// refused with NotSupportedException.
            /// </summary>
            [MethodHook]
            public static Slot GetType(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (args.This != null && args.Args.Length == 0)
                {
                    return MscorlibHooks.System_Object.GetType(vm, method, args);
                }
                bool throwOnError = args.Args.Length > 1 && SlotDecoder.GetAsBoolean(args.Args[1]);
                bool ignoreCase = args.Args.Length > 2 && SlotDecoder.GetAsBoolean(args.Args[2]);

                // We don't support case-insensitive type lookups.
                if (ignoreCase)
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_NotSupportedException, DefaultHostResources.NotSupported_CaseInsensitiveTypeLookups);
                }

                Type type = ResolveTypeDotGetType(vm, SlotDecoder.GetAsString(args.Args[0]), throwOnError);

                // When resolution gives null, a call with two or more arguments and throwOnError
                // raises TypeLoadException; otherwise the result is a null slot.
                if (type == null)
                {
                    if (args.Args.Length >= 2)
                    {
                        if (throwOnError)
                        {
                            throw vm.GetBuiltInSystemException(KnownType.System_TypeLoadException);
                        }
                    }

                    return Utility.GetSlotForNull(vm.SlotFactory);
                }

                return Utility.GetSlotForType(vm.SlotFactory, type);
            }

            [MethodHook]
            public static Slot GetTypeFromHandle(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type returnType = SlotDecoder.DecodeRuntimeTypeHandle(args.Args[0]);

                return Utility.GetSlotForType(vm.SlotFactory, returnType);
            }

            /// <summary>
            /// The TypeCode comes from the debugger metadata Type.GetTypeCode and is returned as a
            /// host boxed enum.
            /// </summary>
            [MethodHook]
            public static Slot GetTypeCode(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type arg1 = SlotDecoder.GetAsType(args.Args[0]);
                TypeCode typeCode = Type.GetTypeCode(arg1);
                Slot sType = Utility.GetSlotForObject(vm.SlotFactory, typeCode);
                return sType;
            }
        }

        internal static class System_RuntimeType
        {
            #region Functionality
            /// <summary>
            /// Tests whether args[0] is an instance of the type the receiver represents.
            /// </summary>
            [MethodHook]
            public static Slot IsInstanceOfType(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type t1 = SlotDecoder.GetAsType(args.This);
                bool ret = Stuff.IsInst(args.Args[0], t1, false);
                Slot sType = Utility.GetSlotForBool(vm.SlotFactory, ret);
                return sType;
            }

            /// <summary>
            /// Gets the enum's value-sorted values as ulongs and turns each back into an enum value
            /// of the receiver's type, returning an array of that enum type.
            /// </summary>
            [MethodHook]
            internal static Slot GetEnumValues(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type enumType = SlotDecoder.GetAsType(args.This);

                Slot[] ptrArrOfSlot = { null };
                MscorlibHooks.System_Enum.GetEnumNamesAndValuesHelper(vm, enumType, null, ptrArrOfSlot);

                Slot pValues = ptrArrOfSlot[0];

                int valuesLength = pValues.GetArrayLength();
                Slot retArraySlot = Utility.GetSlotForArray(vm.SlotFactory, enumType, valuesLength);

                for (int i = 0; i < valuesLength; ++i)
                {
                    Slot value = Utility.GetSlotForEnum(vm.SlotFactory, enumType, pValues.GetElement(i));
                    retArraySlot.StoreElement(i, value);
                }

                return retArraySlot;
            }

            /// <summary>
            /// Accepts a string name, matched case-sensitively, or an integer of exactly the enum's
            /// underlying type, searched in the value-sorted table; an enum value of the same type
            /// counts as its underlying type. Mismatched types throw host ArgumentExceptions, and
            /// any other value type answers false.
            /// </summary>
            internal static Slot IsEnumDefined(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (args.Args.Length != 1)
                {
                    throw new ArgumentException("args.Args");
                }

                if (args.Args[0] == null)
                {
                    throw new ArgumentNullException("enum value");
                }

                Slot value = args.Args[0];
                Type valueType = value.GetTypeX();
                Type enumType = SlotDecoder.GetAsType(args.This);

                if (valueType.IsEnum)
                {
                    if (valueType.IsEquivalentTo(enumType))
                    {
                        valueType = Utility.GetUnderlyingEnumType(valueType); // treat the enum as its underlying type.
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("Enum and object must be same type. {0} - {1}", enumType, valueType));
                    }
                }

                string[] names;
                object[] values;
                MscorlibHooks.System_Enum.GetEnumNamesAndValuesSorted(enumType, out names, out values);

                // string
                if (valueType.IsEquivalentTo(vm.TypeUniverse.GetBuiltInType(CorElementType.STRING)))
                {
                    // string case is case-sensitive
                    bool bRet = Array.IndexOf(names, SlotDecoder.GetAsString(value)) >= 0;

                    return Utility.GetSlotForBool(vm.SlotFactory, bRet);
                }

                // Integer types
                if (Utility.IsInteger(PrimitiveImpl.GetPrimitiveTypeFromTypeX(valueType)))
                {
                    Type underlyingType = Utility.GetUnderlyingEnumType(enumType);

                    if (!valueType.IsEquivalentTo(underlyingType))
                    {
                        throw new ArgumentException(string.Format("Enum underlying type and object must be same type. {0} - {1}", underlyingType, valueType));
                    }

                    // Binary search relies on GetEnumNamesAndValuesSorted having sorted the
                    // values. Example: values {0, 1, 4} searched for 4 give index 2, for 3 a
                    // negative index and false.
                    bool b = Array.BinarySearch(values, SlotDecoder.GetAsPrimitive(value).BoxedValue) >= 0;

                    return Utility.GetSlotForBool(vm.SlotFactory, b);
                }

                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }
            #endregion
        }

        internal static class System_Reflection_RtFieldInfo
        {
            /// <summary>
            /// Reads the field the receiver describes from the object in args[0].
            /// </summary>
            [MethodHook]
            public static Slot InternalGetValue(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot obj = args.Args[0];
                Slot that = args.This;

                return obj.GetField(SlotDecoder.GetAsField(that));
            }

            /// <summary>
            /// Checks the value against the field type, unboxes value types, then writes a static
            /// field through the host when the target is null and an instance field otherwise.
            /// </summary>
            [MethodHook]
            public static Slot InternalSetValue(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sThis = args.This;

                Slot sTargetObject = args.Args[0];
                Slot sValue = args.Args[1];

                FieldInfo sourceField = SlotDecoder.GetAsField(sThis);

                Stuff.AssertThrowIsInst(sValue, sourceField.FieldType, false);

                if (sValue.GetTypeX().IsValueType)
                {
                    sValue = sValue.GetUnboxValue();
                }

                if (sTargetObject.IsNull())
                {
                    vm.Host.WriteStaticField(sourceField, sValue, vm);
                }
                else
                {
                    sTargetObject.SetField(sValue, sourceField);
                }

                return null;
            }
        }

        internal static class System_Reflection_Assembly
        {
            private const string Gac = @"\microsoft.net\assembly";
            /// <summary>
            /// GAC root computed once from the expanded windir variable and lower-cased, so it can
            /// be compared with lower-cased paths.
            /// </summary>
            private static readonly string Net4Gac = Environment.ExpandEnvironmentVariables("%windir%").ToLower() + Gac;

            /// <summary>
            /// The executing assembly is that of the method calling the current one. For a closure
            /// class named &lt;&gt;c whose location is "&lt;Unknown&gt;", the assembly is taken
            /// from the runtime type of argument 0 of the call stack's last frame instead.
            /// </summary>
            [MethodHook]
            internal static Slot GetExecutingAssembly(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var caller = vm.CallerOfCurrentMethod;
                var assembly = caller.DeclaringType.Assembly;
                if (assembly.Location == "<Unknown>" && caller.DeclaringType.Name == "<>c")
                {
                    // The interpreter reports an unknown location for lambda closure classes, so use the assembly of the calling frame
                    assembly = vm.CallStack.Last().GetArgument(0).GetTypeX().Assembly;
                }
                return Utility.GetSlotForAssembly(vm.SlotFactory, assembly);
            }

            // Determines if resource assemblies like fr-FR\mscorlib.dll should be loaded using
            // a relative path to the base assembly.
            [MethodHook]
            internal static Slot UseRelativeBindForSatellites(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            /// <summary>
            /// The instance form takes the receiver's AssemblyName and the one-argument form a host
            /// AssemblyName object; only a name whose reference matches the system assembly's
            /// definition counts as a framework assembly.
            /// </summary>
            [MethodHook]
            internal static Slot IsFrameworkAssembly(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                AssemblyName sourceAssembly;

                switch (args.Args.Length)
                {
                    case 0:
                        sourceAssembly = SlotDecoder.GetAsAssembly(args.This).GetName();
                        break;
                    case 1:
                        sourceAssembly = (AssemblyName)((RealObjectSlot)args.Args[0]).RealObject;
                        break;
                    default:
                        throw new AssertedInterpreterExecutionException("Unexpected overload of IsFrameworkAssembly() called");
                }

                // Compare against the system assembly
                if (AssemblyName.ReferenceMatchesDefinition(vm.TypeUniverse.GetSystemAssembly().GetName(), sourceAssembly))
                {
                    return Utility.GetSlotForBool(vm.SlotFactory, true);
                }

                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            /// <summary>
            /// Checks the RuntimeAssembly.nLoad signature, 8 parameters or 9 with an extra one
            /// shifting the last three, then resolves the AssemblyName through the DefaultHost. An
            /// assembly not found gives null unless the throw-on-not-found flag is set, which
            /// raises FileNotFoundException.
            /// </summary>
            [MethodHook]
            internal static Slot nLoad(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                ParameterInfo[] pis = method.GetParameters();
                bool isAlwaysProbing;
                var len = pis.Length;
                switch (len)
                {
                    case 8:
                        isAlwaysProbing = false;
                        break;
                    case 9:
                        isAlwaysProbing = true;
                        break;
                    default:
                        throw new InterpreterExecutionException("Unexpected signature of RuntimeAssembly.nLoad()");
                }

                Assert.Verify(Utility.IsKnownType(pis[0].ParameterType, KnownType.System_Reflection_AssemblyName));    // AssemblyName
                Assert.Verify(Utility.IsBuiltInType(pis[1].ParameterType, CorElementType.STRING));                     // codeBase
                Assert.Verify(Utility.IsKnownType(pis[2].ParameterType, KnownType.System_Security_Evidence));          // Evidence
                Assert.Verify(Utility.IsKnownType(pis[3].ParameterType, KnownType.System_Reflection_Assembly));        // location hint
                Assert.Verify(pis[4].ParameterType.IsByRef && Utility.IsKnownType(pis[4].ParameterType.GetElementType(), KnownType.System_Runtime_StackCrawlMark)); // StackCrawlMark&
                // With 9 parameters the three Boolean flags sit at indices 6, 7 and 8 instead of
                // 5, 6 and 7.
                var argOffsetAdjustment = isAlwaysProbing ? 1 : 0;
                var arg5Idx = 5 + argOffsetAdjustment;
                var arg6Idx = 6 + argOffsetAdjustment;
                var arg7Idx = 7 + argOffsetAdjustment;
                Assert.Verify(Utility.IsBuiltInType(pis[arg5Idx].ParameterType, CorElementType.BOOLEAN));              // throw on file not found
                Assert.Verify(Utility.IsBuiltInType(pis[arg6Idx].ParameterType, CorElementType.BOOLEAN));              // for introspection
                Assert.Verify(Utility.IsBuiltInType(pis[arg7Idx].ParameterType, CorElementType.BOOLEAN));

                var assemblyName = (AssemblyName)((RealObjectSlot)args.Args[0]).RealObject;
                SlotDecoder.GetAsString(args.Args[1]);
                SlotDecoder.GetAsAssembly(args.Args[3]);

                var shouldThrow = SlotDecoder.GetAsBoolean(args.Args[arg5Idx]);
                Assert.Verify(!SlotDecoder.GetAsBoolean(args.Args[arg6Idx]), "Need to implement case where forIntrospection is true");

                var assembly = ((DefaultHost)vm.Host).ResolveAssemblyNoThrowOnError(assemblyName);
                if (assembly == null)
                {
                    if (!shouldThrow)
                    {
                        return Utility.GetSlotForNull(vm.SlotFactory);
                    }
                    else
                    {
                        throw vm.GetBuiltInSystemException(KnownType.System_IO_FileNotFoundException);
                    }
                }

                return Utility.GetSlotForAssembly(vm.SlotFactory, assembly);
            }

            /// <summary>
            /// Answers for MetadataOnlyAssembly receivers only: when Location is available and a
            /// CodeBase exists, the CodeBase directory is tested against the GAC root; otherwise
            /// every DLL under the root is scanned for a matching full name.
            /// </summary>
            [MethodHook]
            internal static Slot GlobalAssemblyCache(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (ClrVersionUtility.GetReflectionObject(args.This) is Microsoft.MetadataReader.MetadataOnlyAssembly assemblyMetaDataOnly)
                {
                    var assemblyLocationNotIteratable = false;
                    try
                    {
                        // Reading Location may throw NotSupportedException, which routes the check
                        // to the slow scan.
                        assemblyLocationNotIteratable = assemblyMetaDataOnly.Location != null;
                    }
                    catch (NotSupportedException)
                    {
                        assemblyLocationNotIteratable = false;
                    }

                    bool isInGacDirectory;
                    if (assemblyLocationNotIteratable && assemblyMetaDataOnly.CodeBase != null)
                    {
                        isInGacDirectory = IsInGacDirectory(assemblyMetaDataOnly.CodeBase);
                    }
                    else
                    {
                        isInGacDirectory = SlowCheckIsInGacDirectory(assemblyMetaDataOnly.FullName);
                    }

                    return Utility.GetSlotForBool(vm.SlotFactory, isInGacDirectory);
                }

                throw new InterpreterExecutionException("'this' must be MetadataOnlyAssembly");
            }

            /// <summary>
            /// Walks all *.dll files under the GAC root recursively, comparing each file's assembly
            /// full name; files whose name cannot be read count as non-matching. The cost grows
            /// with the number of installed assemblies.
            /// </summary>
            private static bool SlowCheckIsInGacDirectory(string assemblyFullName)
            {
                var files = Directory.EnumerateFiles(Net4Gac, "*.dll", SearchOption.AllDirectories);
                return files.Any(file =>
                {
                    try
                    {
                        return System.Reflection.AssemblyName.GetAssemblyName(file).FullName == assemblyFullName;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                });
            }

            /// <summary>
            /// The CodeBase URI's path is lower-cased and its directory must start with the GAC
            /// root followed by \gac_, so only the gac_-prefixed subfolders match.
            /// </summary>
            private static bool IsInGacDirectory(string assemblyCodeBase)
            {
                var uri = new Uri(assemblyCodeBase);

                string gacRoot = $@"{Net4Gac}\gac_";
                var result = Path.GetDirectoryName(uri.AbsolutePath.ToLower())?.StartsWith(gacRoot) ?? false;
                return result;
            }
        }

        internal static class System_Reflection_AssemblyName
        {
            /// <summary>
            /// Creates a host AssemblyName, empty or parsed from the string argument, and wraps it
            /// as a RealObjectSlot; nLoad and IsFrameworkAssembly read such objects back through
            /// RealObject.
            /// </summary>
            [MethodHook]
            internal static Slot __ctor(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                AssemblyName ret = null;

                switch (args.Args.Length)
                {
                    case 0:
                        ret = new AssemblyName();
                        break;
                    case 1:
                        ret = new AssemblyName(SlotDecoder.GetAsString(args.Args[0]));
                        break;
                    default:
                        throw new InterpreterExecutionException("Wrong number of arguments to AssemblyName ctor");
                }

                return RealObjectSlot.Create(vm.Host, ret);
            }
        }

        internal static class System_Delegate
        {
            /// <summary>
            /// Two delegates have equal types when their runtime types are Equal.
            /// </summary>
            [MethodHook]
            internal static Slot InternalEqualTypes(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, args.Args[0].GetTypeX().Equals(args.Args[1].GetTypeX()));
            }

            /// <summary>
            /// Creates an unbound DelegateSlot of the given type, decoded from a type handle or a
            /// Type according to the first parameter's declared type; BindToMethodInfo or
            /// BindToMethodName binds it afterwards.
            /// </summary>
            [MethodHook]
            internal static Slot InternalAlloc(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type type;

                if (Utility.IsKnownType(method.GetParameters()[0].ParameterType, KnownType.System_RuntimeTypeHandle))
                {
                    type = SlotDecoder.DecodeRuntimeTypeHandle(args.Args[0]);
                }
                else
                {
                    type = SlotDecoder.GetAsType(args.Args[0]);
                }

                return new DelegateSlot(vm.Host, null, null, type);
            }

            /// <summary>
            /// Binds the receiver delegate to the target in args[0] and the method in args[1],
            /// decoded as a method handle or a MethodBase according to the parameter type, and
            /// reports true.
            /// </summary>
            [MethodHook]
            internal static Slot BindToMethodInfo(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot thisSlot = args.Args[0];
                Slot type2Slot = args.Args[1];

                MethodBase methodInfo;
                if (Utility.IsKnownType(method.GetParameters()[1].ParameterType, KnownType.System_RuntimeMethodHandle))
                {
                    methodInfo = SlotDecoder.DecodeRuntimeMethodHandle(type2Slot);
                }
                else
                {
                    methodInfo = SlotDecoder.GetAsMethod(type2Slot);
                }

                ((DelegateSlot)args.This).BindToMethod(thisSlot, methodInfo);

                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }

            /// <summary>
            /// Looks the method up by name on the type in args[1]: static methods when the target
            /// is null, instance ones otherwise. Not found or ambiguous returns false and leaves
            /// the delegate unbound.
            /// </summary>
            [MethodHook]
            internal static Slot BindToMethodName(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot thisSlot = args.Args[0]; // Potentially Null for static methods
                Slot type2Slot = args.Args[1];
                Slot method2Slot = args.Args[2];

                Type type2;
                if (Utility.IsKnownType(method.GetParameters()[1].ParameterType, KnownType.System_RuntimeTypeHandle))
                {
                    type2 = SlotDecoder.DecodeRuntimeTypeHandle(type2Slot);
                }
                else
                {
                    type2 = SlotDecoder.GetAsType(type2Slot);
                }

                MethodBase methodInfo = null;
                try
                {
                    methodInfo = type2.GetMethod(SlotDecoder.GetAsString(method2Slot),
                        BindingFlags.NonPublic | BindingFlags.Public | (thisSlot.IsNull() ? BindingFlags.Static : BindingFlags.Instance)
                        );
                    if (methodInfo == null)
                    {
                        return Utility.GetSlotForBool(vm.SlotFactory, false);
                    }
                }
                catch (System.Reflection.AmbiguousMatchException)
                {
                    return Utility.GetSlotForBool(vm.SlotFactory, false);
                }

                ((DelegateSlot)args.This).BindToMethod(thisSlot, methodInfo);

                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }

            /// <summary>
            /// A delegate without a method gives a null slot.
            /// </summary>
            [MethodHook]
            internal static Slot get_Method(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                MethodBase methodOfDelegate = args.This.GetMethodOfDelegate();

                if (methodOfDelegate == null)
                {
                    return Utility.GetSlotForNull(vm.SlotFactory);
                }

                return Utility.GetSlotForMethod(vm.SlotFactory, methodOfDelegate);
            }

            [MethodHook]
            internal static Slot get_Target(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return args.This.GetTargetObjectOfDelegate();
            }
        }

        internal static class System_WeakReference
        {
            /// <summary>
            /// Hooked objects execute the call themselves. Otherwise the m_handle field is read as
            /// an address, the native int stored there is loaded, and zero means the target is
            /// gone; a non-zero value is the target object's heap address.
            /// </summary>
            [MethodHook]
            internal static Slot get_Target(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (args.This is HookedObjectSlot rcSlot)
                {
                    var result = rcSlot.TryExecute(vm, method, args, out var executed);
                    return result;
                }
                else
                {
                    // 1. Get the handle out of the object
                    FieldInfo handleField = args.This.GetTypeX().GetField("m_handle", BindingFlags.NonPublic | BindingFlags.Instance);
                    var iPtrIHandle = SlotDecoder.GetAsIntPtr(args.This.GetField(handleField));

                    // 2. Dereference it
                    Slot sHandle = vm.SlotFactory.GetSlotForHeapValue(vm.Host, (ulong)iPtrIHandle.ToInt64(), vm.TypeUniverse.GetBuiltInType(CorElementType.I));
                    if (SlotDecoder.GetAsIntPtr(sHandle) == IntPtr.Zero)
                    {
                        return Utility.GetSlotForNull(vm.SlotFactory);
                    }
                    else
                    {
                        return vm.SlotFactory.GetSlotForHeapObject(vm.Host, (ulong)((IntPtr)SlotDecoder.GetAsIntPtr(sHandle)).ToInt64());
                    }
                }
            }

            /// <summary>
            /// Same handle walk as get_Target, answering whether the stored address is non-zero.
            /// </summary>
            [MethodHook]
            internal static Slot get_IsAlive(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                if (args.This is HookedObjectSlot rcSlot)
                {
                    var result = rcSlot.TryExecute(vm, method, args, out var executed);
                    return result;
                }
                else
                {
                    // 1. Get the handle out of the object
                    FieldInfo handleField = args.This.GetTypeX().GetField("m_handle", BindingFlags.NonPublic | BindingFlags.Instance);
                    var iPtrIHandle = SlotDecoder.GetAsIntPtr(args.This.GetField(handleField));

                    // 2. Dereference it
                    Slot sHandle = vm.SlotFactory.GetSlotForHeapValue(vm.Host, (ulong)iPtrIHandle.ToInt64(), vm.TypeUniverse.GetBuiltInType(CorElementType.I));
                    if (SlotDecoder.GetAsIntPtr(sHandle) == IntPtr.Zero)
                    {
                        return Utility.GetSlotForBool(vm.SlotFactory, false);
                    }
                    else
                    {
                        return Utility.GetSlotForBool(vm.SlotFactory, true);
                    }
                }
            }

            /// <summary>
            /// Constructs a WeakReferenceSlot around args[0].
            /// </summary>
            [MethodHook]
            internal static Slot __ctor(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var weakReference = new WeakReferenceSlot(args.Args[0]);
                return weakReference;
            }
        }
        internal static class System_Reflection_CustomAttributeData
        {
            /// <summary>
            /// Returns the assembly's custom attribute data as a list slot built by
            /// DefaultHostUtility.
            /// </summary>
            [MethodHook]
            internal static Slot GetCustomAttributes(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var assembly = SlotDecoder.GetAsAssembly(args.Args[0]);
                return DefaultHostUtility.GetSlotForListOfCustomAttributeData(vm, assembly.GetCustomAttributesData());
            }
        }

        internal static class System_Reflection_FieldInfo
        {
            [MethodHook]
            internal static Slot GetFieldFromHandle(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                FieldInfo fi = SlotDecoder.DecodeRuntimeFieldHandle(args.Args[0]);
                return Utility.GetSlotForField(vm.SlotFactory, fi);
            }
        }

        internal static class System_Reflection_MethodBase
        {
            [MethodHook]
            internal static Slot GetMethodFromHandle(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                MethodBase mb = SlotDecoder.DecodeRuntimeMethodHandle(args.Args[0]);
                return Utility.GetSlotForMethod(vm.SlotFactory, mb);
            }
        }

        internal static class System_Text_RegularExpressions_Regex
        {
            /// <summary>
            /// Only the static four-argument overload is rewritten: its RegexOptions argument is
            /// rebuilt without Compiled, keeping the enum type. Example: options 0x9, IgnoreCase |
            /// Compiled, become 0x1. The call then runs through Stuff.ExecuteWorker with the
            /// adjusted arguments.
            /// </summary>
            [MethodHook]
            public static Slot IsMatch(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Clear the RegexOptions.Compiled flag before executing the static overload.
                const int compiledFlagValue = 0x8;

                if (args.This == null && args.Args.Length == 4)
                {
                    int setFlags = SlotDecoder.GetAsInt32(args.Args[2]);
                    var newRegexOption = setFlags & ~compiledFlagValue;
                    var newEnum = new EnumSlot(ClrVersionUtility.GetClrVersion(vm.Host).GetSlotForPrimitive(new PrimitiveValue(newRegexOption, PrimitiveType.Int32)), args.Args[2].GetTypeX());
                    args = new CallArgs(args.This, args.Args[0], args.Args[1], newEnum, args.Args[3]);
                }

                return Stuff.ExecuteWorker(vm, vm.CallStack.Peek(), args);
            }
        }

        internal static class System_Runtime_Remoting_RemotingServices
        {
            /// <summary>
            /// Asks the host whether the argument's runtime type is a transparent proxy.
            /// </summary>
            [MethodHook]
            internal static Slot IsTransparentProxy(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var isTransparentProxy = vm.Host.IsTransparentProxy(args.Args[0].GetTypeX());
                return Utility.GetSlotForBool(vm.SlotFactory, isTransparentProxy);
            }
        }

        internal static class System_Resource_ResourceManager
        {
            [MethodHook]
            internal static Slot GetSatelliteAssembliesFromConfig(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // No satellite assemblies from config; no app config processing happens here.
                return Utility.GetSlotForNull(vm.SlotFactory);
            }
        }

        internal static class System_Resource_ManifestBasedResourceGroveler
        {
            /// <summary>
            /// Finds the assembly's NeutralResourcesLanguageAttribute. If present, its culture name
            /// is written through the string handle's backing slot and its fallback location,
            /// MainAssembly when the attribute has one argument, through args[2], and true is
            /// returned; otherwise false with nothing written.
            /// </summary>
            [MethodHook]
            internal static Slot GetNeutralResourcesLanguageAttribute(VirtualMachine VM, MethodBase method, CallArgs args)
            {
                var sAssembly = args.Args[0];
                var sStringHandleOnStack = args.Args[1];
                var sFallbackLocation = args.Args[2];

                var assembly = SlotDecoder.GetAsAssembly(sAssembly);

                foreach (var customAttributeData in assembly.GetCustomAttributesData())
                {
                    if (Utility.IsKnownType(customAttributeData.Constructor.DeclaringType, KnownType.System_Resources_NeutralResourcesLanguageAttribute))
                    {
                        var cultureName = (string)customAttributeData.ConstructorArguments[0].Value;
                        UltimateResourceFallbackLocation location = UltimateResourceFallbackLocation.MainAssembly;
                        if (customAttributeData.ConstructorArguments.Count == 2)
                        {
                            location = (UltimateResourceFallbackLocation)(int)(customAttributeData.ConstructorArguments[1].Value);
                        }

                        var backingSlot = ((StringHandleOnStackSlot)sStringHandleOnStack).BackingSlot;
                        var cultureNameSlot = new StringSlot(cultureName, VM.Host);
                        backingSlot.StoreIndirect(cultureNameSlot);
                        sFallbackLocation.StoreIndirect(Utility.GetSlotForObject(VM.SlotFactory, location));

                        return Utility.GetSlotForBool(VM.SlotFactory, true);
                    }
                }

                return Utility.GetSlotForBool(VM.SlotFactory, false);
            }
        }

        internal static class Internal_Reflection_Core_NonPortable_RuntimeEENamedType
        {
            /// <summary>
            /// Formats an EE named type by its TypeSlot FullName; any other receiver throws
            /// InterpreterExecutionException.
            /// </summary>
            [MethodHook]
            internal static Slot ToString(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var thisValue = args.This as TypeSlot;
                if (thisValue != null)
                {
                    return Utility.GetSlotForString(vm.SlotFactory, thisValue.FullName);
                }
                throw new InterpreterExecutionException();
            }
        }

        internal static class System_Security_CodeAccessPermission
        {
            // No security restrictions are applied in interpretation
            [MethodHook]
            internal static Slot Demand(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            [MethodHook]
            internal static Slot DemandInternal(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            [MethodHook]
            internal static Slot Assert(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            [MethodHook]
            internal static Slot AssertAllPossible(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            [MethodHook]
            internal static Slot RevertAssert(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }
        }

        internal static class System_Security_Principal_WindowsIdentity
        {
            /// <summary>
            /// Returns a WindowsImpersonationContext allocated without running a constructor.
            /// </summary>
            [MethodHook]
            internal static Slot Impersonate(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type identityType = vm.TypeUniverse.GetKnownType(KnownType.System_Security_Principal_WindowsImpersonationContext);

                Slot result = vm.DirectAllocateObject(identityType);
                return result;
            }
        }

        internal static class System_Security_CodeAccessSecurityEngine
        {
            [MethodHook]
            internal static Slot Check(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            [MethodHook]
            internal static Slot QuickCheckForAllDemands(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Permissions are not demanded here, so report that all demands pass.
                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }
        }

        internal static class System_Security_SecurityContext
        {
            [MethodHook]
            internal static Slot GetImpersonationFlowMode(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }
        }

        internal static class System_Runtime_Serialization_FormatterServices
        {
            /// <summary>
            /// Allocates the requested type without running a constructor, as
            /// GetUninitializedObject requires.
            /// </summary>
            [MethodHook]
            internal static Slot nativeGetUninitializedObject(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var instanceType = SlotDecoder.GetAsType(args.Args[0]);
                return vm.DirectAllocateObject(instanceType);
            }

            [MethodHook]
            internal static Slot GetEnableUnsafeTypeForwarders(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }
        }

        internal static class System_SpecialLdTokenResult
        {
            /// <summary>
            /// An EETypeSlot answers from its container type: true for a generic type definition.
            /// Any other argument must decode to an IntPtr whose low bit is the marker. Example:
            /// 0x1001 gives true and 0x1000 false.
            /// </summary>
            [MethodHook]
            internal static Slot HasSpecialLdTokenResultBit(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                bool result = false;

                EETypeSlot eeType = args.Args[0] as EETypeSlot;
                if (eeType != null)
                {
                    result = eeType.GetContainerType().IsGenericTypeDefinition;
                }
                else
                {
                    PrimitiveValue handle = SlotDecoder.GetAsPrimitive(args.Args[0]);
                    if (handle.PrimType == PrimitiveType.IntPtr)
                    {
                        result = (((System.IntPtr)handle.ValueAsIntPtr).ToInt64() & 1L) != 0; // a special ldtoken result always has the low bit set
                    }
                    else
                    {
                        throw new InterpreterExecutionException();
                    }
                }

                return Utility.GetSlotForBool(vm.SlotFactory, result);
            }
        }

        internal static class System_Text_StringBuilder
        {
            /// <summary>
            /// Reads the m_StringValue field. With no arguments that slot is returned as is; with
            /// (startIndex, length) the substring is taken on the host, and an ArgumentException
            /// becomes the matching interpreted exception.
            /// </summary>
            [MethodHook]
            internal static Slot ToString(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var stringBuilderType = args.This.GetTypeX();
                var internalStringValueField = stringBuilderType.GetField("m_StringValue", BindingFlags.NonPublic | BindingFlags.Instance);
                if (internalStringValueField == null)
                {
                    throw new InterpreterExecutionException("No StringValue field on StringBuilder type");
                }

                var valueSlot = args.This.GetField(internalStringValueField);
                if (args.Args.Length == 0)
                {
                    return valueSlot;
                }

                if (args.Args.Length != 2)
                {
                    Assert.Verify(false, "Unsupported overload of StringBuilder.ToString()");
                }

                int startIndex = SlotDecoder.GetAsInt32(args.Args[0]);
                int length = SlotDecoder.GetAsInt32(args.Args[1]);
                string value = SlotDecoder.GetAsString(valueSlot);

                string retVal;

                try
                {
                    retVal = value.Substring(startIndex, length);
                }
                catch (ArgumentException argEx)
                {
                    throw DefaultHostUtility.GetExceptionFromHostException(vm, argEx, argEx.Message);
                }

                return Utility.GetSlotForString(vm.SlotFactory, retVal);
            }
        }

        internal static class System_String
        {
            /// <summary>
            /// Supported constructors, chosen by declared parameter types: (char*) or (sbyte*) read
            /// up to a NUL, (char[]) the whole array, (char, int) a repeated character, (char* or
            /// sbyte*, int, int) a counted read from a start, and (char[], int, int) a slice. Any
            /// other overload asserts.
            /// </summary>
            [MethodHook]
            internal static Slot __ctor(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Type[] paramTypes = Utility.GetParameterTypes(method);

                Type charType = vm.TypeUniverse.GetBuiltInType(CorElementType.CHAR);
                Type charPtrType = charType.MakePointerType();
                Type charArrayType = charType.MakeArrayType();
                Type sbytePtrType = vm.TypeUniverse.GetBuiltInType(CorElementType.I1).MakePointerType();
                Type int32Type = vm.TypeUniverse.GetBuiltInType(CorElementType.I4);

                // sbyte* is read by the same routine as char*, stepping by its element size and
                // widening each element to a char.
                bool isCharPtrConstructor = paramTypes[0].Equals(charPtrType) || paramTypes[0].Equals(sbytePtrType);

                int paramCount = paramTypes.Length;
                switch (paramCount)
                {
                    case 1:
                        {
                            if (isCharPtrConstructor)
                            {
                                vm.VerifySlotNonNull(args.Args[0]);
                                string value = ReadNullTerminatedString(args.Args[0], 0, -1);
                                return Utility.GetSlotForString(vm.SlotFactory, value);
                            }
                            else if (paramTypes[0].Equals(charArrayType))
                            {
                                vm.VerifySlotNonNull(args.Args[0]);
                                string s = GetStringFromCharArraySlot(args.Args[0], 0, args.Args[0].GetArrayLength());
                                return Utility.GetSlotForString(vm.SlotFactory, s);
                            }

                        }
                        break;

                    case 2:
                        {
                            if (paramTypes[0].Equals(charType) && paramTypes[1].Equals(int32Type))
                            {
                                char a1 = (char)SlotDecoder.GetAsPrimitive(args.Args[0]).BoxedValue;
                                int length = SlotDecoder.GetAsInt32(args.Args[1]);
                                string retStr;
                                try
                                {
                                    // Example: ('x', 3) gives "xxx"; a negative count makes the
                                    // host throw ArgumentOutOfRangeException, which is translated
                                    // for the interpreted program.
                                    retStr = new string(a1, length);
                                }
                                catch (ArgumentException argEx)
                                {
                                    throw DefaultHostUtility.GetExceptionFromHostException(vm, argEx, argEx.Message);
                                }

                                return Utility.GetSlotForString(vm.SlotFactory, retStr);
                            }
                            break;
                        }
                    case 3:
                        {
                            if (isCharPtrConstructor && paramTypes[1].Equals(int32Type) && paramTypes[2].Equals(int32Type))
                            {
                                vm.VerifySlotNonNull(args.Args[0]);

                                int start = SlotDecoder.GetAsInt32(args.Args[1]);
                                int iaLength = SlotDecoder.GetAsInt32(args.Args[2]);
                                // Negative start or length is rejected here before reading through
                                // the pointer.
                                if (start < 0 || iaLength < 0)
                                {
                                    throw vm.GetBuiltInSystemException(KnownType.System_ArgumentException, "Negative index not allowed");
                                }

                                // The counted read stops after iaLength characters rather than at
                                // a NUL.
                                string retStr = ReadNullTerminatedString(args.Args[0], start, iaLength);
                                return Utility.GetSlotForString(vm.SlotFactory, retStr);
                            }
                            else if (paramTypes[0].Equals(charArrayType) && paramTypes[1].Equals(int32Type) && paramTypes[2].Equals(int32Type))
                            {
                                vm.VerifySlotNonNull(args.Args[0]);

                                int start = SlotDecoder.GetAsInt32(args.Args[1]);
                                int length = SlotDecoder.GetAsInt32(args.Args[2]);

                                if (start < 0 || length < 0)
                                {
                                    throw vm.GetBuiltInSystemException(KnownType.System_ArgumentException, "Negative index not allowed");
                                }

                                string retStr = GetStringFromCharArraySlot(args.Args[0], start, length);
                                return Utility.GetSlotForString(vm.SlotFactory, retStr);
                            }

                            break;
                        }
                }

                Assert.Verify(false, "Unexpected overload");
                return null;
            }

            /// <summary>
            /// Copies length characters starting at startIndex from a char array slot, one element
            /// at a time.
            /// </summary>
            private static string GetStringFromCharArraySlot(Slot slot, int startIndex, int length)
            {
                StringBuilder arrayStr = new StringBuilder(length);
                for (int i = 0; i < length; i++)
                {
                    char ch = (char)SlotDecoder.GetAsPrimitive(slot.GetElement(i + startIndex)).BoxedValue;
                    arrayStr.Append(ch);
                }

                string retStr = arrayStr.ToString();
                return retStr;
            }

            /// <summary>
            /// Walks memory from the pointer in steps of the pointed-to element size. A length of
            /// -1 stops at the first NUL, a non-negative length reads exactly that many characters
            /// with NULs included, and 0 returns an empty string. Example: a char* to "ab\0" with
            /// -1 gives "ab"; with start 1 and length 1 the pointer first moves 2 bytes and the
            /// read gives "b".
            /// </summary>
            private static string ReadNullTerminatedString(Slot slot, int startIndex, int length)
            {
                int basePointer = PrimitiveImpl.GetSize(PrimitiveImpl.GetPrimitiveTypeFromTypeX(slot.GetTypeX().GetElementType()));

                StringBuilder arrayStr = new StringBuilder();

                // Perform the pointer read, since the data might not be an array
                if (startIndex != 0)
                {
                    slot = slot.PointerAdd(basePointer * startIndex);
                }

                while (length != 0)
                {
                    char ch = (char)PrimitiveImpl.ConvertUnsafe(SlotDecoder.GetAsPrimitive(slot.LoadIndirect()), PrimitiveType.Char).BoxedValue;
                    if (length == -1 && ch == '\0')
                    {
                        break;
                    }

                    arrayStr.Append(ch);

                    if (length >= 0 && arrayStr.Length == length)
                    {
                        break;
                    }

                    slot = slot.PointerAdd(basePointer);
                }

                string retStr = arrayStr.ToString();
                return retStr;
            }

            [MethodHook]
            internal static Slot IsAscii(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            [MethodHook]
            internal static Slot InternalUseRandomizedHashing(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Always deterministic for debugger consistency.
                return Utility.GetSlotForBool(vm.SlotFactory, false);
            }

            /// <summary>
            /// Ordinal comparison of up to len characters of each string from the given indices, by
            /// host string.CompareOrdinal.
            /// </summary>
            [MethodHook]
            internal static Slot nativeCompareOrdinalEx(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var strA = args.Args[0];
                var indexA = args.Args[1];
                var strB = args.Args[2];
                var indexB = args.Args[3];
                var len = args.Args[4];

                var managedStrA = SlotDecoder.GetAsString(strA);
                var managedIndexA = SlotDecoder.GetAsInt32(indexA);
                var managedStrB = SlotDecoder.GetAsString(strB);
                var managedIndexB = SlotDecoder.GetAsInt32(indexB);
                var managedLen = SlotDecoder.GetAsInt32(len);

                var result = string.CompareOrdinal(managedStrA, managedIndexA, managedStrB, managedIndexB, managedLen);

                return Utility.GetSlotForInteger(vm.SlotFactory, result);
            }

            /// <summary>
            /// Copies byteLength bytes from the pointer in args[0] into a host array and decodes
            /// them with the host Encoding that matches the interpreted encoding object.
            /// </summary>
            [MethodHook]
            internal static Slot CreateStringFromEncoding(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot bytes = args.Args[0];
                int byteLength = SlotDecoder.GetAsInt32(args.Args[1]);
                Slot sEncoding = args.Args[2];

                var hostEncoding = DefaultHostUtility.GetHostEncodingFromSlot(vm, sEncoding);

                var byteArray = new byte[byteLength];
                bytes.BulkLoadIndirect(0, byteArray, 0, byteLength);

                var retString = hostEncoding.GetString(byteArray, 0, byteLength);

                return Utility.GetSlotForString(vm.SlotFactory, retString);
            }

            /// <summary>
            /// Returns a MutableStringSlot of the requested length.
            /// </summary>
            [MethodHook]
            internal static Slot FastAllocateString(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                int length = SlotDecoder.GetAsInt32(args.Args[0]);
                return new MutableStringSlot(length, vm.Host);
            }

            /// <summary>
            /// Range checks match String.IndexOf(char, int, int): startIndex may equal the length,
            /// and count may not run past the end. Example: for "abc", startIndex 3 with count 0
            /// returns -1, while startIndex 1 with count 3 raises ArgumentOutOfRangeException for
            /// count.
            /// </summary>
            [MethodHook]
            internal static Slot IndexOf(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var value = SlotDecoder.GetAsString(args.This);
                var chars = SlotDecoder.GetAsInt32(args.Args[0]);
                var startIndex = SlotDecoder.GetAsInt32(args.Args[1]);
                var count = SlotDecoder.GetAsInt32(args.Args[2]);

                if (startIndex < 0 || startIndex > value.Length)
                {
                    throw DefaultHostUtility.GetArgumentOutOfRangeExceptionFromResource(vm, "ArgumentOutOfRange_Index", "startIndex");
                }

                if (count < 0 || count > value.Length - startIndex)
                {
                    throw DefaultHostUtility.GetArgumentOutOfRangeExceptionFromResource(vm, "ArgumentOutOfRange_Count", "count");
                }

                var result = value.IndexOf((char)chars, startIndex, count);
                return Utility.GetSlotForInteger(vm.SlotFactory, result);
            }

            /// <summary>
            /// Same bounds as IndexOf, checked before the null test on the character array; the
            /// characters are copied into a host array and searched on the host.
            /// </summary>
            [MethodHook]
            internal static Slot IndexOfAny(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var value = SlotDecoder.GetAsString(args.This);
                var sAnyOf = args.Args[0];
                var startIndex = SlotDecoder.GetAsInt32(args.Args[1]);
                var count = SlotDecoder.GetAsInt32(args.Args[2]);

                if (startIndex < 0 || startIndex > value.Length)
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_ArgumentOutOfRangeException);
                }

                if (count < 0 || count > value.Length - startIndex)
                {
                    throw DefaultHostUtility.GetArgumentOutOfRangeExceptionFromResource(vm, "ArgumentOutOfRange_Count", "count");
                }

                if (sAnyOf.IsNull())
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_ArgumentNullException);
                }

                char[] allInput = new char[sAnyOf.GetArrayLength()];
                for (int i = 0; i < allInput.Length; i++)
                {
                    allInput[i] = (char)SlotDecoder.GetAsInt32(sAnyOf.GetElement(i));
                }

                var result = value.IndexOfAny(allInput, startIndex, count);
                return Utility.GetSlotForInteger(vm.SlotFactory, result);
            }

            /// <summary>
            /// One argument takes the tail from startIndex and two take a counted slice, both on
            /// the host string.
            /// </summary>
            [MethodHook]
            internal static Slot Substring(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var value /* this */ = SlotDecoder.GetAsString(args.This);
                var startIndex = SlotDecoder.GetAsInt32(args.Args[0]);

                string retStr = null;

                if (args.Args.Length == 1)
                {
                    retStr = value.Substring(startIndex);
                }
                else
                {
                    var length = SlotDecoder.GetAsInt32(args.Args[1]);
                    retStr = value.Substring(startIndex, length);
                }

                return Utility.GetSlotForString(vm.SlotFactory, retStr);
            }

            /// <summary>
            /// Indexes the decoded host string directly and returns the character as a primitive
            /// slot.
            /// </summary>
            [MethodHook]
            internal static Slot get_Chars(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var text = SlotDecoder.GetAsString(args.This);
                var index = SlotDecoder.GetAsInt32(args.Args[0]);

                char c = (char)text[index];
                return Utility.GetSlotForPrimitive(vm.SlotFactory, new PrimitiveValue(c));
            }

            /// <summary>
            /// Joins args[0] then args[1] on the host.
            /// </summary>
            [MethodHook]
            internal static Slot Concat(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var sThis = args.Args[0];
                var sValue = args.Args[1];

                var a2 = SlotDecoder.GetAsString(sThis);
                var a1 = SlotDecoder.GetAsString(sValue);

                var retStr = a2 + a1;

                return Utility.GetSlotForString(vm.SlotFactory, retStr);
            }

            /// <summary>
            /// Host IndexOf(string, startIndex, count, comparison); the comparison arrives as a
            /// host object and is cast to StringComparison.
            /// </summary>
            [MethodHook]
            internal static Slot IndexOf_StringComparison(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var value /* this */ = SlotDecoder.GetAsString(args.This);

                var arg1 = SlotDecoder.GetAsString(args.Args[0]);
                var arg2 = SlotDecoder.GetAsInt32(args.Args[1]);
                var arg3 = SlotDecoder.GetAsInt32(args.Args[2]);
                var arg4 = (StringComparison)SlotDecoder.GetAsHostObject(args.Args[3]);

                var retVal = value.IndexOf(arg1, arg2, arg3, arg4);

                return Utility.GetSlotForInteger(vm.SlotFactory, retVal);
            }
        }

        internal static class System_Threading_Interlocked
        {
            /// <summary>
            /// Compare-and-swap on the location in args[0]: args[1] is written only when the
            /// current value equals the comparand args[2], and the value read before the write is
            /// returned either way. Example: location 5, value 9, comparand 5 stores 9 and returns
            /// 5.
            /// </summary>
            [MethodHook]
            internal static Slot CompareExchange(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                // Only valid because interpretation is single-threaded
                var locationSlotOldValue = args.Args[0].LoadIndirect();

                if (Slot.IsEqual(locationSlotOldValue, args.Args[2]))
                {
                    args.Args[0].StoreIndirect(args.Args[1]);
                }

                // Return Slot Old Value
                return locationSlotOldValue;
            }

            /// <summary>
            /// Stores args[1] at the location and returns the previous value.
            /// </summary>
            [MethodHook]
            internal static Slot Exchange(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot locationSlotOldValue = args.Args[0].LoadIndirect();
                Slot valueSlot = args.Args[1];

                args.Args[0].StoreIndirect(valueSlot);

                return locationSlotOldValue;
            }

            /// <summary>
            /// Adds +1 or -1 to the value at the location, choosing an Int32 or Int64 addend from
            /// the parameter's element type so PrimitiveImpl.Add sees matching widths; the new
            /// value is stored and returned. Example: 41 becomes 42 for Increment.
            /// </summary>
            private static Slot IncrementDecrement(VirtualMachine vm, MethodBase method, CallArgs args, bool isIncrement)
            {
                var arg0 = args.Args[0];
                PrimitiveValue x = SlotDecoder.GetAsPrimitive(arg0.LoadIndirect());

                var iToAdd = isIncrement ? 1 : -1;
                object aObject;
                if (Utility.IsBuiltInType(method.GetParameters()[0].ParameterType.GetElementType(), CorElementType.I4))
                {
                    aObject = iToAdd;
                }
                else
                {
                    aObject = (long)iToAdd;
                }
                PrimitiveValue y = new PrimitiveValue(aObject);
                PrimitiveValue result = PrimitiveImpl.Add(x, y, ArithmeticFlags.None);

                Slot retVal = Utility.GetSlotForPrimitive(vm.SlotFactory, result);
                arg0.StoreIndirect(retVal);
                return retVal;
            }

            [MethodHook]
            internal static Slot Increment(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return IncrementDecrement(vm, method, args, true);
            }

            [MethodHook]
            internal static Slot Decrement(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return IncrementDecrement(vm, method, args, false);
            }

            /// <summary>
            /// Adds args[1] to the stored value and returns the value from before the add. Example:
            /// stored 10 plus 5 leaves 15 and returns 10.
            /// </summary>
            [MethodHook]
            internal static Slot ExchangeAdd(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot location1 = args.Args[0].LoadIndirect();
                Slot valueToAdd = args.Args[1];

                var x = SlotDecoder.GetAsPrimitive(location1);
                var y = SlotDecoder.GetAsPrimitive(valueToAdd);

                var result = PrimitiveImpl.Add(x, y, ArithmeticFlags.None);

                var sResult = Utility.GetSlotForPrimitive(vm.SlotFactory, result);
                args.Args[0].StoreIndirect(sResult);
                return location1;
            }
        }

        internal static class System_Threading_ReaderWriterLock
        {
            [MethodHook]
            internal static Slot __ctor(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return new ReaderWriterLockSlot(vm.Host);
            }
        }

        /// <summary>
        /// Lock entry and exit do nothing and return null.
        /// </summary>
        internal static class System_Threading_Monitor
        {
            [MethodHook]
            internal static Slot Enter(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }


            [MethodHook]
            internal static Slot ReliableEnter(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            [MethodHook]
            internal static Slot Exit(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }
        }

        internal static class System_Threading_Thread
        {
            /// <summary>
            /// Barriers and critical-region markers return null without effect.
            /// </summary>
            [MethodHook]
            internal static Slot MemoryBarrier(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            [MethodHook]
            internal static Slot BeginCriticalRegion(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            [MethodHook]
            internal static Slot EndCriticalRegion(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return null;
            }

            /// <summary>
            /// Reads m_CurrentUICulture or m_CurrentCulture, chosen by the Boolean in args[2], from
            /// the thread object in args[0], stores it through args[3] and returns true.
            /// </summary>
            [MethodHook]
            internal static Slot nativeGetSafeCulture(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var sNativeThread = args.Args[0];
                var sUiCulture = args.Args[2];
                var sResult = args.Args[3];

                string trueStr = SlotDecoder.GetAsBoolean(sUiCulture) ? "m_CurrentUICulture" : "m_CurrentCulture";
                FieldInfo fieldTrueStr = sNativeThread.GetTypeX().GetField(trueStr, DefaultHostUtility.InstanceBindingFlags);
                Slot sTrueFieldValue = sNativeThread.GetField(fieldTrueStr);

                sResult.StoreIndirect(sTrueFieldValue);
                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }

            /// <summary>
            /// Same cache flush as the CultureInfo hook of the same name.
            /// </summary>
            [MethodHook]
            internal static Slot nativeSetThreadLocale(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var CultureCache = ((DefaultHost)vm.Host).CultureCache;
                CultureCache.FlushCurrentCultureCache();
                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }

            [MethodHook]
            internal static Slot nativeSetThreadUILocale(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                var CultureCache = ((DefaultHost)vm.Host).CultureCache;
                CultureCache.FlushCurrentUICultureCache();
                return Utility.GetSlotForBool(vm.SlotFactory, true);
            }

            /// <summary>
            /// Runs get_CurrentThread through the VM and uses the thread object's default hash code
            /// as its handle.
            /// </summary>
            [MethodHook]
            internal static Slot InternalGetCurrentThread(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                MethodBase getCurrentThreadMethod = method.DeclaringType.GetMethod("get_CurrentThread");
                Slot sThread = vm.ExecuteMethod(getCurrentThreadMethod, new CallArgs());
                IntPtr threadHandle = new IntPtr(SlotUtility.GetDefaultHashCode(sThread));

                return Utility.GetSlotForObject(vm.SlotFactory, threadHandle);
            }

            /// <summary>
            /// Returns the thread's managed id field, trying m_ManagedThreadId and then
            /// _managedThreadId, and asserting when neither exists.
            /// </summary>
            [MethodHook]
            internal static Slot get_ManagedThreadId(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                const BindingFlags instanceBindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

                var runtimeType = args.This.GetTypeX();
                var field = runtimeType.GetField("m_ManagedThreadId", instanceBindingFlags);

                if (field == null)
                {
                    field = runtimeType.GetField("_managedThreadId", instanceBindingFlags);

                    if (field == null)
                    {
                        throw new AssertedInterpreterExecutionException("Can't find field System.Threading.Thread.m_ManagedThreadId or System.Threading.Thread._managedThreadId");
                    }
                }

                var result = args.This.GetField(field);

                return result;
            }
        }

        internal static class System_Threading_ExecutionContext
        {
            /// <summary>
            /// Capture returns a new ExecutionContextSlot on each call.
            /// </summary>
            [MethodHook]
            internal static Slot Capture(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return new ExecutionContextSlot(vm.Host);
            }
        }

        /// <summary>
        /// Volatile reads and writes are plain indirect loads and stores here.
        /// </summary>
        internal static class System_Threading_Volatile
        {
            [MethodHook]
            internal static Slot Read(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                return args.Args[0].LoadIndirect();
            }

            [MethodHook]
            internal static Slot Write(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                args.Args[0].StoreIndirect(args.Args[1]);
                return null;
            }
        }

        /// <summary>
        /// TypedReference fields are reached by name: Value holds the target reference and Type the
        /// runtime type handle; System_Array's InternalSetValue and InternalGetReference use the
        /// same accessors.
        /// </summary>
        internal static class System_TypedReference
        {
            /// <summary>
            /// Loads the TypedReference at args[0], then reads the referenced value typed by the
            /// decoded handle.
            /// </summary>
            public static Slot InternalToObject(VirtualMachine vm, MethodBase method, CallArgs args)
            {
                Slot sTarget = args.Args[0].LoadIndirect();

                FieldInfo fieldValue = System_TypedReference.GetValueField(sTarget);
                FieldInfo fieldType = System_TypedReference.GetTypeField(sTarget);

                Slot sDataFieldRef = sTarget.GetField(fieldValue);
                Slot sTypeHandle = sTarget.GetField(fieldType);

                Type type = SlotDecoder.DecodeRuntimeTypeHandle(sTypeHandle);
                return sDataFieldRef.LoadIndirect(type);
            }
            /// <summary>
            /// Null when the slot's type has no non-public Value instance field; GetTypeField
            /// behaves the same for Type.
            /// </summary>
            internal static FieldInfo GetValueField(Slot sElemRef)
            {
                return sElemRef.GetTypeX().GetField("Value", BindingFlags.Instance | BindingFlags.NonPublic);
            }
            internal static FieldInfo GetTypeField(Slot sElemRef)
            {
                return sElemRef.GetTypeX().GetField("Type", BindingFlags.Instance | BindingFlags.NonPublic);
            }
        }
    }
}
