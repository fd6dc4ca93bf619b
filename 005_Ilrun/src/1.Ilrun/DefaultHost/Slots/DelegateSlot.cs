using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.Symbols;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// The slot representing a delegate type.
    /// </summary>
    internal class DelegateSlot : HookedObjectSlot
    {
        /// <summary>
        /// A delegate slot has one of two forms. The single form holds a target and a method. The
        /// combined form sets m_invocationList to the single delegates in call order and holds no
        /// target or method of its own.
        /// </summary>
        private Slot m_slotInstance;

        private MethodBase m_method;

        private Slot[] m_invocationList;

        /// <summary>
        /// func is decoded as a runtime method handle. When func is null, m_method stays null until
        /// BindToMethod sets it.
        /// </summary>
        public DelegateSlot(IHost host, Slot slotInstance, Slot func, Type type)
            : base(host, type)
        {
            this.m_slotInstance = slotInstance;
            if (func != null)
                this.m_method = SlotDecoder.DecodeRuntimeMethodHandle(func);
        }

        /// <summary>
        /// Used only by CombineImpl and RemoveImpl, so a combined delegate never has its own target
        /// or method.
        /// </summary>
        private DelegateSlot(IHost host, Slot[] invocationList, Type type)
            : base(host, type)
        {
            this.m_invocationList = invocationList;
        }

        internal override ICollection<Slot> ChildSlots
        {
            get
            {
                // When a target exists it goes after all invocation list entries. Example: two
                // entries plus a target give three slots, with the target at index 2.
                int length = this.m_slotInstance == null ? 0 : 1;
                if (this.m_invocationList != null)
                    length += this.m_invocationList.Length;
                Slot[] childSlots = new Slot[length];
                if (this.m_invocationList != null)
                    Array.Copy((Array) this.m_invocationList, (Array) childSlots, this.m_invocationList.Length);
                if (this.m_slotInstance != null)
                    childSlots[length - 1] = this.m_slotInstance;
                return (ICollection<Slot>) childSlots;
            }
        }

        internal void BindToMethod(Slot sTarget, MethodBase method)
        {
            this.m_slotInstance = sTarget;
            this.m_method = method;
        }

        public override MethodBase GetMethodOfDelegate()
        {
            return this.m_method;
        }

        public override Slot GetTargetObjectOfDelegate()
        {
            return this.m_slotInstance;
        }

        /// <summary>
        /// Calls GetInvocationList through the VM, so any delegate slot is flattened, not only a
        /// DelegateSlot. The result holds one slot per entry.
        /// </summary>
        private static Slot[] GetInvocationList(VirtualMachine vm, Slot sDelegate)
        {
            MethodInfo method = vm.TypeUniverse.GetKnownType(KnownType.MulticastDelegate).GetMethod("GetInvocationList");
            MethodInfo method2 = vm.ResolveVirtual(sDelegate, method);
            Slot slot = vm.ExecuteMethod(method2, new CallArgs(sDelegate));
            Slot[] array = new Slot[slot.GetArrayLength()];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = slot.GetElement(i);
            }

            return array;
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;
            // Methods are matched by name only. Any other name goes to the base, which throws
            // MethodNotHookedException.
            if (method.Name == "Invoke")
            {
                Slot retVal = InvokeImpl(virtualMachine, method, callArguments);
                // A void invocation yields no slot, so a null slot is returned instead and callers
                // always get a value.
                if (retVal == null)
                    retVal = Utility.GetSlotForNull(virtualMachine.SlotFactory);

                return retVal;
            }
            else if (method.Name == "GetInvocationList")
            {
                return GetInvocationListImpl(virtualMachine);
            }
            else if (method.Name == "Equals")
            {
                // Equals compares invocation lists, so two separately built delegates with the
                // same method and target compare equal.
                return Utility.GetSlotForBool(virtualMachine.SlotFactory, IsInvocationListEqual(virtualMachine, this, callArguments.Args[0]));
            }
            else if (method.Name == "CombineImpl")
            {
                return CombineImpl(callArguments);
            }
            else if (method.Name == "RemoveImpl")
            {
                return RemoveImpl(virtualMachine, callArguments);
            }
            return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }

        private Slot RemoveImpl(VirtualMachine virtualMachine, CallArgs callArguments)
        {
            var deltaSlot = callArguments.Args[0];

            // Removing null leaves the delegate unchanged. A delta of another delegate type
            // throws.
            if (deltaSlot.IsNull())
                return this;

            if (!deltaSlot.GetTypeX().Equals(GetTypeX()))
                throw new InvalidOperationException();

            var deltaList = GetInvocationList(virtualMachine, deltaSlot);
            if (m_invocationList == null) //If the current invocation list is empty and we are removing the first, we return a null
            {
                if (deltaList.Length == 1 && CallEquals(virtualMachine, this, deltaSlot))
                {
                    return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                }
                else //If not, this was not a proper removal and we currently return a this
                {
                    return this;
                }
            }

            var currentList = m_invocationList;
            var deltaArray = GetInvocationList(virtualMachine, deltaSlot);

            //We search for a sublist of the invocation list by going from the end to the front until we find one
            //that matches the invocation list of the single delegate to remove
            for (int i = currentList.Length; i >= deltaArray.Length; i--)
            {
                // The loop runs from the end, so the last occurrence is removed. Stopping at i ==
                // deltaArray.Length keeps subListStart at zero or above. Example: [a,b,a] minus
                // [a] tries start 2 first and gives [a,b]. A delta longer than the list skips the
                // loop and returns this unchanged.
                int subListStart = i - deltaArray.Length;
                //Check the section if we have a match
                bool match = true;

                for (int j = subListStart; j < subListStart + deltaArray.Length; j++)
                {
                    if (!CallEquals(virtualMachine, currentList[j], deltaArray[j - subListStart]))
                    {
                        match = false;
                        break;
                    }
                }
                

                //We found a match. Recombine the sections up to the start of the match with the rest of the invocation list and return a null
                //if the combined array is empty, or a DelegateSlot of the combined array
                if (match)
                {
                    var combinedArray = new Slot[currentList.Length - deltaArray.Length];

                    if(subListStart > 0) // If we are above 0, the beginning of the array should be copied
                        Array.Copy(currentList, combinedArray, subListStart);
                    if (currentList.Length > subListStart + deltaArray.Length) //If the match was before the end of the array, we copy the rest
                        Array.Copy(currentList, subListStart + deltaArray.Length, combinedArray, subListStart, currentList.Length - (subListStart + deltaArray.Length));


                    // A single remaining entry is returned as itself rather than wrapped. An empty
                    // result becomes null, as in the single-delegate case above.
                    if (combinedArray.Length == 1)
                        return combinedArray[0];
                    if (combinedArray.Length == 0)
                        return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                    return new DelegateSlot(Host, combinedArray, GetTypeX());
                }
            }
            return this;
        }

        private static bool CallEquals(VirtualMachine vm, Slot s1, Slot s2)
        {
            // Resolves the override of object.Equals on s1, so each slot is compared through its
            // own Equals handling.
            var method = vm.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_OBJECT).GetMethod("Equals", BindingFlags.Public | BindingFlags.Instance);
            var overrideMethod = vm.ResolveVirtual(s1, method);
            return SlotDecoder.GetAsBoolean(vm.ExecuteMethod(overrideMethod, new CallArgs(s1, s2)));
        }

        private Slot InvokeImpl(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments)
        {
            Slot[] args = callArguments.Args;

            //If this delegate represents a combination of more than one delegate (i.e. using +),
            //we need to do the call for that on each function in the invocation list
            if (m_invocationList != null)
            {
                Slot retVal = null;
                // Every entry gets the same arguments in list order. Only the last entry's result
                // is returned, and earlier results are discarded.
                foreach (var delegateToCall in m_invocationList)
                {
                    retVal = virtualMachine.ExecuteMethod(method, new CallArgs(delegateToCall, args));
                }
                return retVal;
            }

            // A null target slot is passed as no target at all.
            Slot sTarget = this.m_slotInstance.IsNull() ? null : this.m_slotInstance;

            //First, check if we are trying to call this with the same amount of arguments as there are parameters in the method:
            //Under certain circumstances, this may be the case for a type that is a subclass of another, which has overridden
            //one  of its abstract methods into at least one static non-virtual method that takes in the target object as the first
            //parameter. This is the case for the delegate subclasses created at compile time that are generated when binding a non-static
            //method without its target. In that case, we convert the slot target into the first argument of the call, making it static and
            //null the target.
            if (this.m_method.IsStatic && args.Length + 1 == this.m_method.GetParameters().Length)
            {
                // Example: two call arguments and a static method with three parameters become
                // [target, arg0, arg1], with no separate target.
                Slot[] argsWithTarget = new Slot[args.Length + 1];
                for (int i = 0; i < args.Length; i++)
                {
                    argsWithTarget[i + 1] = args[i];
                }
                argsWithTarget[0] = this.m_slotInstance;
                args = argsWithTarget;

                sTarget = null;
            }

            return virtualMachine.ExecuteMethod(this.m_method, new CallArgs(sTarget, args));
        }

        /// <summary>
        /// Always returns a fresh array, so writes to the result never reach m_invocationList.
        /// </summary>
        private Slot GetInvocationListImpl(VirtualMachine virtualMachine)
        {
            Slot array;

            //If the current invocation list is null, we are in the base case, and return an array holding only this
            if (m_invocationList == null)
            {
                // The array element type is MulticastDelegate in both branches.
                array = Utility.GetSlotForArray(virtualMachine.SlotFactory, virtualMachine.TypeUniverse.GetKnownType(KnownType.MulticastDelegate), 1);
                array.StoreElement(0, this);
            }
            else //Alternatively, we use the existing invocation list, copying it to a new array
            {
                array = Utility.GetSlotForArray(virtualMachine.SlotFactory, virtualMachine.TypeUniverse.GetKnownType(KnownType.MulticastDelegate), m_invocationList.Length);
                for (int i = 0; i < m_invocationList.Length; i++)
                {
                    array.StoreElement(i, m_invocationList[i]);
                }
            }
                
            return array;
        }

        private Slot CombineImpl(CallArgs callArguments)
        {
            Slot argsSlot = callArguments.Args[0];

            if (argsSlot.IsNull())
                return this;

            if (!argsSlot.GetTypeX().Equals(GetTypeX()))
                throw new InvalidOperationException("");

            Slot[] appendedList;
            DelegateSlot argsDelegate = argsSlot as DelegateSlot;
            // A combined argument is flattened, so the result stays one level deep. Example: [a,b]
            // + [c,d] gives [a,b,c,d], and single x + c gives [x,c].
            Slot[] argsList = argsDelegate != null && argsDelegate.m_invocationList != null ? argsDelegate.m_invocationList : new[] { argsSlot };

            //If the current invocation list is null, we will return a combined list of this and the invocation list of argsSlot
            if (this.m_invocationList == null)
            {
                appendedList = new Slot[1 + argsList.Length];
                appendedList[0] = this;
                Array.Copy(argsList, 0, appendedList, 1, argsList.Length);
            }
            else // Otherwise, the invocation list of argsSlot is appended to the new DelegateSlot's invocation list.
            {
                appendedList = new Slot[this.m_invocationList.Length + argsList.Length];
                Array.Copy(this.m_invocationList, appendedList, this.m_invocationList.Length);
                Array.Copy(argsList, 0, appendedList, this.m_invocationList.Length, argsList.Length);
            }

            // Neither operand is modified. A new slot is returned unless the argument is null.
            return new DelegateSlot(this.Host, appendedList, GetTypeX());
        }

        public override string ToString()
        {
            // The single form prints the target type and method. The combined form prints only the
            // entry count.
            if (m_invocationList == null)
                return "Delegate: " + m_slotInstance.GetTypeX() + "." + m_method;
            return "Delegate (" + m_invocationList.Length + " invocations)";
        }

        private static bool IsInvocationListEqual(VirtualMachine vm, Slot s1, Slot s2)
        {
            var invocationList = GetInvocationList(vm, s1);
            var otherInvocationList = GetInvocationList(vm, s2);

            if(invocationList.Length == otherInvocationList.Length)
            {
                // Lists must have the same length and equal entries in the same order. A one-entry
                // list is compared by method and target directly, not through Equals.
                if (invocationList.Length == 1)
                    return s1.GetMethodOfDelegate().Equals(s2.GetMethodOfDelegate()) && Slot.IsEqual(s1.GetTargetObjectOfDelegate(), s2.GetTargetObjectOfDelegate());

                for (int i = 0; i < invocationList.Length; i++)
                {
                    if (!CallEquals(vm, invocationList[i], otherInvocationList[i]))
                        return false;
                }
                return true;
            }
            return false;
        }
    }
}
