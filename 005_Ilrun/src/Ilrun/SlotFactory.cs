using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun.Tracking;
using System;
using System.Reflection.Adds;
using Ilrun.SlotImpls;
using System.Diagnostics.CodeAnalysis;

namespace Ilrun
{
    /// <summary>
    /// Holds per-interpreter static state: static field values, static constructor states and the
    /// culture cache. ResetStaticFields clears all three together.
    /// </summary>
    internal class StaticFieldRepository
    {
        public virtual CultureCache CultureCache
        {
            get { return m_cultureCache; }
        }

        // A few static fields of the core library are answered directly instead of being read:
        // Enum.intType, String.Empty and the Zero fields of IntPtr and UIntPtr.
        internal static Slot ReadStaticField_SpecialCaseInternalMscorlibFields(FieldInfo field, ISlotFactory factory)
        {
            // Only fields declared in the system assembly are candidates. Everything else returns
            // null so the caller reads the field normally.
            ITypeUniverse universe = factory.TypeUniverse;
            Microsoft.VisualStudio.Debugger.Metadata.Type fieldDeclaringType = field.DeclaringType;

            //Now make sure the declaring assembly of the field is the runtime infrastructure.
            if ((fieldDeclaringType != null) &&
            fieldDeclaringType.Assembly.Equals(universe.GetSystemAssembly()))
            {
                // Is it a field we know about?
                if (fieldDeclaringType.Equals(universe.GetBuiltInType(CorElementType.ELEMENT_TYPE_ENUM)))
                {
                    // Names are compared ordinally, so only the exact case matches.
                    if (field.Name.Equals("intType", StringComparison.Ordinal))
                    {
                        // Enum.intType holds the type of int.
                        return Utility.GetSlotForType(factory, factory.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_I4));
                    }
                }
                else if (fieldDeclaringType.Equals(universe.GetBuiltInType(CorElementType.ELEMENT_TYPE_STRING)))
                {
                    if (field.Name.Equals("Empty", StringComparison.Ordinal))
                    {
                        return Utility.GetSlotForString(factory, String.Empty);
                    }
                }
                else if (fieldDeclaringType.Equals(universe.GetBuiltInType(CorElementType.ELEMENT_TYPE_I)) ||
                         fieldDeclaringType.Equals(universe.GetBuiltInType(CorElementType.ELEMENT_TYPE_U)))
                {
                    // IntPtr.Zero and UIntPtr.Zero are a zero-initialized value of the declaring type.
                    if (field.Name.Equals("Zero", StringComparison.Ordinal))
                    {
                        return factory.CreateValueType(fieldDeclaringType);
                    }
                }
            }
            // Null means "not special-cased", not a null field value.
            return null;
        }

        // Some fields, such as String.Empty or IntPtr.Zero, must be specially handled here.
        public virtual Slot ReadStaticField(FieldInfo field, VirtualMachine virtualMachine)
        {
            // Cached values, including those stored by WriteStaticField, take precedence over the
            // special cases.
            if (m_staticValues.TryGetValue(field, out Slot slot))
            {
                return slot;
            }
            else
            {
                slot = ReadStaticField_SpecialCaseInternalMscorlibFields(field, virtualMachine.SlotFactory);
                if (slot == null)
                {
                    slot = ReadStaticFieldHelper(field, virtualMachine);
                }
                // The result is cached, so later reads return this same slot object rather than
                // building a new one.
                m_staticValues[field] = slot;
                return slot;
            }
        }

        public virtual void WriteStaticField(FieldInfo field, Slot value, VirtualMachine virtualMachine)
        {
            // A write replaces any cached value and does not run or check the static constructor.
            m_staticValues[field] = value;
        }

        /// <summary>
        /// Values and constructor states are cleared together, so the next access runs static
        /// constructors again against fresh field values.
        /// </summary>
        public virtual void ResetStaticFields()
        {
            m_staticValues.Clear();
            m_staticCtorState.Clear();
            m_cultureCache.FlushCurrentCultureCache();
            m_cultureCache.FlushCurrentUICultureCache();
        }

        // 1. If cctor not run, and we need to run it, mark it as being run and run it.
        // 2. If cctor not run, and we don't need to run it, remember that cctor not run
        // 3. If being run, update state that accessing a static field with cctor violates beforefieldinit
        // 4. If exception while running, rethrow that exception whenever accessed
        public virtual void EnsureStaticCtorRun(Microsoft.VisualStudio.Debugger.Metadata.Type type, bool fAccessingStaticField, VirtualMachine vm)
        {
            // A type with no entry is treated as NotRun.
            if (!m_staticCtorState.TryGetValue(type, out StaticConstructorState state))
            {
                state = StaticConstructorState.NotRun;
            }

            // A failed state is rethrown on every later access. A TypeInitializationException slot
            // is turned into a fresh interpreter exception; an InterpreterExecutionException is
            // thrown as the same object.
            if (state.IsFailed)
            {
                if (state.TypeInitializationException != null)
                {
                    throw vm.GetInterpreterException(state.TypeInitializationException);
                }
                else
                {
                    throw state.InterpreterExecutionException;
                }
            }

            // StaticConstructorState has no equality overload, so this is a reference comparison
            // with the shared NotRun instance. InProgress returns here, so a static constructor
            // that reaches its own type again does not re-enter.
            if (state != StaticConstructorState.NotRun)
            {
                // cctor being run or already run. Do nothing
                return;
            }

            // at this point, cctor not run

            // if accessing static field, cctor had to be run
            // if not accessing static field, check if it has to be run
            if (!fAccessingStaticField && 0 != (type.Attributes &
                                               System.Reflection.TypeAttributes.BeforeFieldInit))
            {
                // if it's beforefieldinit and not accessing a static field, run all
                // other code. cctor gets run when a static field is accessed
                return;
            }

            // mark as being run
            m_staticCtorState[type] = StaticConstructorState.InProgress;

            // Get the static ctor
            ConstructorInfo staticCtor = Utility.TryGetStaticConstructor(type);

            // Recording Complete lets later calls return at the state check without looking up the
            // constructor again.
            if (staticCtor == null)
            {
                // no static ctor, mark it as complete and return
                m_staticCtorState[type] = StaticConstructorState.Complete;
                return;
            }

            // ctor exists - run it.
            try
            {
                // The state is InProgress while this runs. The static constructor is called with
                // no this and no arguments.
                vm.ExecuteMethod(staticCtor, new CallArgs(null, new Slot[0]));
                // after running the ctor, mark it as run
                m_staticCtorState[type] = StaticConstructorState.Complete;
            }
            catch (InterpreterException ex)
            {
                // The interpreted exception is wrapped in a TypeInitializationException built
                // inside the interpreter. The message is the type's full name and the inner
                // exception is the thrown slot.
                Microsoft.VisualStudio.Debugger.Metadata.Type typeInitExceptionType = vm.TypeUniverse.GetKnownType(KnownType.System_TypeInitializationException);
                Microsoft.VisualStudio.Debugger.Metadata.Type stringType = vm.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_STRING);
                Microsoft.VisualStudio.Debugger.Metadata.Type exceptionType = vm.TypeUniverse.GetKnownType(KnownType.System_Exception);

                // Selects the public (string, Exception) constructor of
                // TypeInitializationException.
                ConstructorInfo ctor = typeInitExceptionType.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null,
                                                                            new Microsoft.VisualStudio.Debugger.Metadata.Type[] { stringType, exceptionType },
                                                                            null);

                // exception already in interpreter representation
                // need to make an slot of TypeInitializationException
                Slot typeInitException = vm.ExecuteMethod(ctor, new CallArgs(null, new Slot[] { Utility.GetSlotForString(vm.SlotFactory, type.FullName), ex.ExceptionSlot }));

                // set the static cctor to failed
                m_staticCtorState[type] = StaticConstructorState.GetFailedState(typeInitException);
                // throw the exception
                throw vm.GetInterpreterException(typeInitException);

            }
            catch (InterpreterExecutionException ex2)
            {
                // interpreter exception -- mark cctor as failed
                m_staticCtorState[type] = StaticConstructorState.GetFailedState(ex2);
                // Rethrows with the original stack; the failed state is stored first so later
                // accesses fail the same way.
                throw;
            }
        }

        protected virtual Slot ReadStaticFieldHelper(FieldInfo field, VirtualMachine virtualMachine)
        {
            // Fallback for fields that are neither cached nor special-cased; ReadStaticField
            // caches whatever this returns.
            return VirtualMachine.GetDefaultValueForType(field.FieldType, virtualMachine.SlotFactory);
        }

        // dictionary keeping track of static field values. if not in dictionary,
        // the runtime calls the static default ctor.
        private Dictionary<FieldInfo, Slot> m_staticValues = new Dictionary<FieldInfo, Slot>();

        // Keeps track of type initialization states
        private Dictionary<Microsoft.VisualStudio.Debugger.Metadata.Type, StaticConstructorState> m_staticCtorState = new Dictionary<Microsoft.VisualStudio.Debugger.Metadata.Type, StaticConstructorState>();

        // Keeps track of the culture cache state.
        private CultureCache m_cultureCache = new CultureCache();
    }
}
