using System;
using System.Collections.Generic;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// A value on the virtual machine: a local, an argument, an evaluation stack entry, a field, an array element or
    /// an object on the virtual heap. Every slot has a type (<see cref="GetTypeX"/>) and a host; the operations below
    /// are those of the IL instructions, and each kind of slot overrides the ones that apply to it. An operation
    /// that does not apply to a slot's kind means the IL is not valid for the value, and throws.
    /// </summary>
    internal abstract class Slot
    {
        public abstract IHost Host { get; }

        public abstract Type GetTypeX();

        public ISlotFactory SlotFactory
        {
            get { return Host.SlotFactory; }
        }

        public ITypeUniverse TypeUniverse
        {
            get { return Host.TypeUniverse; }
        }

        public bool IsValueType
        {
            get { return GetTypeX().IsValueType; }
        }

        protected Exception NotValid(string operation)
        {
            return new InterpreterExecutionException(operation + " is not valid on a " + GetType().Name + " of type " + GetTypeX());
        }

        /// <summary>Throws: the operation is not valid for this slot.</summary>
        internal void Illegal()
        {
            throw NotValid("This operation");
        }

        #region Values

        public virtual bool IsNull()
        {
            return false;
        }

        /// <summary>
        /// The value, for a slot that holds it as a primitive; null otherwise (SlotDecoder then reads the slot's bytes).
        /// </summary>
        public virtual PrimitiveValue GetAsPrimitive()
        {
            return null;
        }

        public virtual void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            throw NotValid("Reading the bytes");
        }

        /// <summary>All the bytes of the value: a primitive's, or a value type's per its layout.</summary>
        public byte[] GetBytes()
        {
            int size = GetTypeX().IsPrimitive ? PrimitiveImpl.GetSize(PrimitiveImpl.GetPrimitiveTypeFromTypeX(GetTypeX())) : GetObjectLayout().ObjectSize;
            var buffer = new byte[size];
            GetBytes(buffer, 0, 0, size);
            return buffer;
        }

        public virtual Slot MakeValueTypeCopy()
        {
            return this;
        }

        /// <summary>The slot as a value of <paramref name="expected"/>; a slot that converts nothing is that value itself.</summary>
        internal virtual Slot TryAutoMarshal(Type expected)
        {
            return this;
        }

        public virtual bool IsBox
        {
            get { return false; }
        }

        public virtual bool IsComObject
        {
            get { return false; }
        }

        public virtual Slot GetUnboxValue()
        {
            throw NotValid("Unboxing");
        }

        public virtual IObjectLayout GetObjectLayout()
        {
            throw NotValid("The object layout");
        }

        public virtual IObjectLayout GetArrayElementLayout()
        {
            throw NotValid("The array element layout");
        }

        #endregion

        #region Reflection objects

        public string GetString()
        {
            return GetStringWorker();
        }

        protected internal virtual string GetStringWorker()
        {
            throw NotValid("Reading a string");
        }

        public virtual Type GetTypeWorker()
        {
            throw NotValid("Reading a Type");
        }

        public virtual ParameterInfo GetParameterWorker()
        {
            throw NotValid("Reading a ParameterInfo");
        }

        public virtual FieldInfo GetFieldWorker()
        {
            throw NotValid("Reading a FieldInfo");
        }

        public virtual MethodBase GetMethodWorker()
        {
            throw NotValid("Reading a MethodBase");
        }

        public virtual Assembly GetAssemblyWorker()
        {
            throw NotValid("Reading an Assembly");
        }

        public virtual PropertyInfo GetPropertyWorker()
        {
            throw NotValid("Reading a PropertyInfo");
        }

        public virtual Module GetModuleWorker()
        {
            throw NotValid("Reading a Module");
        }

        public virtual MethodBase GetMethodOfDelegate()
        {
            throw NotValid("Reading a delegate's method");
        }

        public virtual Slot GetTargetObjectOfDelegate()
        {
            throw NotValid("Reading a delegate's target");
        }

        #endregion

        #region Pointers and addresses

        public long GetAsPointer()
        {
            return GetAsPointerWorker();
        }

        public virtual long GetAsPointerWorker()
        {
            throw NotValid("Reading a pointer");
        }

        public virtual Slot ConvertToPointer(Type pointerType)
        {
            throw NotValid("Converting to a pointer");
        }

        public virtual Slot PointerAdd(int offset)
        {
            throw NotValid("Pointer arithmetic");
        }

        protected internal virtual bool UsesPointerArithmeticSemantics
        {
            get { return false; }
        }

        /// <summary>A heap object is its own address (its identity); a value or a null has none.</summary>
        public virtual VirtualAddress GetVirtualAddress()
        {
            return new VirtualAddress(IsNull() || (GetTypeX().IsValueType && !IsBox) ? null : this);
        }

        public virtual void StoreIndirect(Slot value)
        {
            throw NotValid("Storing through an address");
        }

        public virtual Slot LoadIndirect()
        {
            throw NotValid("Loading through an address");
        }

        public virtual Slot LoadIndirect(Type expectedType)
        {
            return LoadIndirect();
        }

        public virtual void BulkStoreIndirect(byte[] data, int offset, int length)
        {
            throw NotValid("Storing bytes through an address");
        }

        public virtual void BulkLoadIndirect(int slotOffset, byte[] data, int offset, int length)
        {
            throw NotValid("Loading bytes through an address");
        }

        #endregion

        #region Fields and elements

        public virtual Slot GetField(FieldInfo field)
        {
            throw NotValid("Reading field " + field.Name);
        }

        public virtual void SetField(Slot value, FieldInfo field)
        {
            throw NotValid("Writing field " + field.Name);
        }

        public virtual Slot GetFieldAddress(FieldInfo field)
        {
            throw NotValid("Taking the address of field " + field.Name);
        }

        public virtual void StoreElement(int index, Slot value)
        {
            throw NotValid("Storing an array element");
        }

        public virtual void StoreElement(int[] indices, Slot value)
        {
            throw NotValid("Storing an array element");
        }

        public virtual Slot GetElement(int index)
        {
            throw NotValid("Loading an array element");
        }

        public virtual Slot GetElement(int[] indices)
        {
            throw NotValid("Loading an array element");
        }

        public virtual Slot GetElementAddress(int index)
        {
            throw NotValid("Taking the address of an array element");
        }

        public virtual Slot GetElementAddress(int[] indices)
        {
            throw NotValid("Taking the address of an array element");
        }

        public virtual int GetArrayLength()
        {
            throw NotValid("The array length");
        }

        public virtual int[] GetLowerBounds()
        {
            throw NotValid("The array bounds");
        }

        public virtual int[] GetUpperBounds()
        {
            throw NotValid("The array bounds");
        }

        public virtual int[] GetDimensions()
        {
            throw NotValid("The array dimensions");
        }

        #endregion

        #region Snapshots (CloneWorkaround)

        /// <summary>
        /// The memory epoch this slot (or anything it holds) last changed in; 0 for a slot that never changes.
        /// </summary>
        public virtual int CloneWorkAroundDirtySince
        {
            get { return 0; }
        }

        /// <summary>
        /// A copy of the slot as it is now, for a snapshot. A slot that never changes is its own copy.
        /// </summary>
        public virtual Slot CloneWorkaround(CloneWorkaroundContext context)
        {
            return this;
        }

        /// <summary>
        /// One snapshot: copies each source slot once (shared slots stay shared in the copy) and knows how deep
        /// in the object graph the copy currently is.
        /// </summary>
        internal class CloneWorkaroundContext
        {
            private readonly Dictionary<Slot, Slot> m_copies = new Dictionary<Slot, Slot>();

            public int CurrentDepth { get; private set; }

            public Slot GetSlotForSource(Slot source)
            {
                Slot copy;
                if (source == null)
                {
                    return null;
                }
                if (m_copies.TryGetValue(source, out copy))
                {
                    return copy;
                }
                CurrentDepth++;
                try
                {
                    copy = source.CloneWorkaround(this);
                }
                finally
                {
                    CurrentDepth--;
                }
                m_copies[source] = copy;
                return copy;
            }
        }

        #endregion

        /// <summary>
        /// Whether two slots hold the same value: the same object for references, equal primitives for primitives.
        /// </summary>
        public static bool IsEqual(Slot s1, Slot s2)
        {
            if (ReferenceEquals(s1, s2))
            {
                return true;
            }
            if (s1 == null || s2 == null)
            {
                return false;
            }
            if (s1.IsNull() || s2.IsNull())
            {
                return s1.IsNull() && s2.IsNull();
            }
            if (s1.GetTypeX().IsPrimitive && s2.GetTypeX().IsPrimitive)
            {
                return Equals(SlotDecoder.GetAsPrimitive(s1).BoxedValue, SlotDecoder.GetAsPrimitive(s2).BoxedValue);
            }
            return s1.Equals(s2);
        }
    }
}
