/*
 * Converts interpreter slots into host CLR objects. Strings, primitives and decimals are decoded
 * directly. Enums, types, arrays and complex objects go through GetHostTypeForTypeX, which maps a
 * metadata type to a System.Type only when IsTypeSupportedInHost approves it. Assemblies and
 * unsupported types throw InterpreterExecutionException. The file also holds
 * InfiniteRecursionGuard, which counts nested entries and throws at a set depth, and
 * InfiniteRecursionGuardClient, which pairs Enter and Exit around a using block.
 */
namespace Ilrun
{
    using System;
    using System.Collections.Generic;
    using System.Reflection.Adds;
    using System.Runtime.Serialization;
    using System.Linq;
    using System.Diagnostics.Contracts;

    using Microsoft.VisualStudio.Debugger.Metadata;

    internal abstract class HostMarshalerBase : SlotMarshaler<object>
    {
        protected bool IsTypeSupportedInHost(Microsoft.VisualStudio.Debugger.Metadata.Type type, bool fTypeOnly)
        {
            // Checks in order. By-refs and pointers are refused. Arrays recurse on their element
            // type, so int[][] resolves to int and is supported. Mscorlib exception types are
            // accepted. With fTypeOnly, any public mscorlib type is accepted. The subclass worker
            // has the last say.
            if (Utility.IsBuiltInType(type)) return true;
            if (type.IsEnum && Utility.IsMscorlib(type)) return true;
            if (type.IsArray) return IsTypeSupportedInHost(type.GetElementType(), fTypeOnly);
            if (type.IsByRef) return false;
            if (type.IsPointer) return false;
            if (Utility.IsMscorlib(type) && LmrPlumbing.GetTypeUniverseForType(type).GetKnownType(KnownType.Exception).IsAssignableFrom(type)) return true;
            if (fTypeOnly && Utility.IsMscorlib(type) && type.IsPublic)
            {
                return true;
            }
            if (IsTypeSupportedInHostWorker(type, fTypeOnly)) return true;
            return false;
        }

        protected virtual bool IsTypeSupportedInHostWorker(Microsoft.VisualStudio.Debugger.Metadata.Type type, bool fTypeOnly)
        {
            Contract.Requires(type != null);
            return false;
        }

        protected virtual System.Type GetHostTypeForTypeX(Microsoft.VisualStudio.Debugger.Metadata.Type type, bool fTypeOnly)
        {
            if (IsTypeSupportedInHost(type, fTypeOnly))
            {
                // Type.GetType with a plain full name searches the calling assembly and the core
                // library, and returns null when the type is not found.
                if (type.Assembly.FullName.StartsWith("System.Private"))
                    return System.Type.GetType(type.FullName);
                else
                    return System.Type.GetType(type.AssemblyQualifiedName);
            }
            return null;
        }

        protected override object MarshalValueArray(object[] elements, Microsoft.VisualStudio.Debugger.Metadata.Type arrayType)
        {
            // An unsupported element type falls back to object[]; Array.Copy then fills either
            // array element by element.
            System.Type hostElementType = GetHostTypeForTypeX(arrayType.GetElementType(), false);

            Array retVal;
            if (hostElementType == null)
            {
                retVal = new object[elements.Length];
            }
            else
            {
                retVal = Array.CreateInstance(hostElementType, elements.Length);
            }
            Array.Copy(elements, retVal, elements.Length);
            return retVal;
        }

        protected override object MarshalComplexObjectData(Microsoft.VisualStudio.Debugger.Metadata.Type objectType, IDictionary<FieldInfo, object> fieldValues)
        {
            System.Type realType = GetHostTypeForTypeX(objectType, false);
            if (realType == null) return MarshalComplexObjectDataForUnsupportedHostType(objectType, fieldValues);

            // No constructor runs on the new object; its fields are set one by one by reflection
            // below.
            var retVal = FormatterServices.GetUninitializedObject(realType);

            // DeclaredOnly finds a field only on the type that declares it, which is why each
            // field's own declaring type is resolved.
            foreach (KeyValuePair<FieldInfo, object> kvp in fieldValues)
            {
                // The field is looked up on its declaring type, which is realType or one of its base types.
                GetHostTypeForTypeX(kvp.Key.DeclaringType, false).GetField(kvp.Key.Name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly).SetValue(retVal, kvp.Value);
            }

            return retVal;
        }

        protected virtual object MarshalComplexObjectDataForUnsupportedHostType(Microsoft.VisualStudio.Debugger.Metadata.Type objectType, IDictionary<FieldInfo, object> fieldValues)
        {
            throw new InterpreterExecutionException("Host type not supported");
        }

        protected override object MarshalStringSlot(Slot slot)
        {
            return SlotDecoder.GetAsString(slot);
        }

        protected override object MarshalPrimitiveSlot(Slot slot)
        {
            return SlotDecoder.GetAsHostObject(slot);
        }

        protected override object MarshalNullSlot(Slot slot)
        {
            return null;
        }

        protected override object MarshalEnumSlot(Slot slot)
        {
            System.Type realType = GetHostTypeForTypeX(slot.GetTypeX(), false);
            object value = SlotDecoder.GetAsHostObject(slot);

            // An enum with no host type is returned as its raw decoded value.
            return realType == null ?
                value : Enum.ToObject(realType, value);
        }

        protected override object MarshalTypeSlot(Slot typeSlot)
        {
            Microsoft.VisualStudio.Debugger.Metadata.Type marshaledType = SlotDecoder.GetAsType(typeSlot);
            // fTypeOnly is true here, so any public mscorlib type qualifies even when its values
            // could not be marshalled.
            System.Type hostType = GetHostTypeForTypeX(marshaledType, true);
            if (hostType == null)
            {
                throw new InterpreterExecutionException("Host type not supported");
            }
            return hostType;
        }
        
        protected override object MarshalAssemblySlot(Slot assemblySlot)
        {
            throw new InterpreterExecutionException("Marshalling host assemblies not supported");
        }

        protected override object MarshalDecimalSlot(Slot slot)
        {
            return SlotDecoder.GetAsHostObject(slot);
        }
    }
    #region InfiniteRecursionGuard

    /// <summary>
    /// This type is to catch situations like the trivial factorial implementation not being handled correctly (it was a bug in 2.0)
    /// where we would go into a loop (recurring from function entry) where previously calling factorial again wouldn't ever
    /// have happened (previously we'd execute the body directly).
    /// We don't want to catch infinite recursion, because that means the user made a mistake (and we shouldn't break when user step-into example3.cs)
    /// </summary>
    internal class InfiniteRecursionGuard
    {
        /// <summary>
        /// Current nesting depth: raised by Enter, lowered by Exit.
        /// </summary>
        int m_counter;
        int m_max;
        String m_methodName;

        internal InfiniteRecursionGuard(int max, String methodName)
        {
            m_max = max;
            m_methodName = methodName;
        }

        internal void Enter()
        {
            m_counter++;
            // Throws once the depth reaches m_max; with max 3, the third nested Enter throws.
            if (m_counter >= m_max)
                throw new AssertedInterpreterExecutionException("Suspiciously deep recursion in method " + m_methodName + "()");
        }

        internal void Exit()
        {
            m_counter--;
        }
    }

    /// <summary>
    /// Calls Enter on construction and Exit on Dispose, so wrapping a call in a using block keeps
    /// the guard's count balanced when the body throws.
    /// </summary>
    internal sealed class InfiniteRecursionGuardClient : IDisposable
    {
        InfiniteRecursionGuard m_guard;

        internal InfiniteRecursionGuardClient(InfiniteRecursionGuard guard)
        {
            m_guard = guard;
            m_guard.Enter();
        }

        public void Dispose()
        {
            m_guard.Exit();
            m_guard = null;
        }
    }

    #endregion // END InfiniteRecursionGuard
}
