using System;
using System.Collections.Generic;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    /// <summary>
	/// DefaultSlot represents a "slot" on the virtual machine. It has a Type and has operations that can be 
	/// performed on it. Some of the operations have default implementation in terms of properties. These type
	/// may get specialized by other ObjectSlot implementations, like PrimitiveSlot.
	/// 
	/// Slots are the basic objects that get moved around on the internal stack. They're often returned to
	/// the Expression Evaluator.
	/// 
	/// This provides access to the type information. Properties can be changed by subclasses if they
	/// have a different semantic.
	/// </summary>
	internal abstract class DefaultSlot : Slot
	{
		private IObjectLayout m_layout;
		private IObjectLayout m_elementLayout;
	    private DefaultHost m_host;

        protected DefaultSlot(IHost host)
		{
			m_host = host as DefaultHost;
        }

        internal virtual ICollection<Slot> ChildSlots
		{
			get
			{
				return new Slot[] { };
			}
		}

		/// <summary>
		/// This should be invoked by all the methods on slots that return copies of fields or local slots. 
		/// This ensures that local changes to the structs don't propagate up as changes to the original slot.        
		/// </summary>
		/// <returns>Copy of the struct.</returns>
		public override Slot MakeValueTypeCopy()
		{
			var t = GetTypeX();
			if (!t.IsValueType ||   // Reference types don't need copies.
                t.IsPrimitive || // We represent primitives copies as different objects already.
                t.IsEnum ||
                t.IsByRef ||     // ByRef slots (which are actually addresses of value types) should be returned as is.
                t.IsPointer ||  // Pointers should be returned as is.
                IsBox)            // Boxes should be returned as is.
                return this;

		    var result = (DefaultSlot)SlotFactory.CreateValueTypeCopy(t, this);
			
			if (result != null)
			{
                // Implementation specific shortcut.
				return result;
			}
            else
            {
                // Create empty slot with descriptor but without data.
                result = (DefaultSlot)SlotFactory.CreateValueType(t);

                // Bulk copy the individual fields. It'll hit every Slot.SetField and force subclasses
                // to do the right thing if they're interested in knowing when elements of a struct
                // are updated.
                DefaultHostUtility.DeepCopyFieldsOfValueType(this, result);
                result.InternalSetLayout(this.GetObjectLayout());

                return result;
            }
		}


        internal virtual Slot TryExecute(
			VirtualMachine virtualMachine,
			MethodBase method,
			CallArgs callArguments,
			out bool useInterpreter)
		{
			useInterpreter = true;
			return null;
		}

		internal override Slot TryAutoMarshal(Microsoft.VisualStudio.Debugger.Metadata.Type expected)
		{
			var slot = this;
			var sourceType = slot.GetTypeX();

		    if (slot.IsNull() && expected.IsPrimitive)
			{
				// Cast null
                var defaultValue = PrimitiveImpl.GetDefaultValue(PrimitiveImpl.GetPrimitiveTypeFromTypeX(expected));
				return Utility.GetSlotForPrimitive(SlotFactory, defaultValue);
			}

			if (slot.IsBox && !expected.IsValueType && !expected.IsPointer)
			{
				return slot;
			}

		    if (expected.IsPointer)
			{
				return slot.ConvertToPointer(expected);
			}

			if (sourceType.Equals(expected))
			{
				return slot;
			}

			if (expected.IsByRef && !DefaultHostUtility.IsTrue(slot))
			{
                return slot.Host.SlotFactory.CreateNullReference(expected);
			}

		    if (slot.IsValueType && !expected.IsValueType)
			{
				if (expected.IsByRef)
				{
					if (Utility.IsBuiltInType(sourceType, CorElementType.ELEMENT_TYPE_I) || Utility.IsBuiltInType(sourceType, CorElementType.ELEMENT_TYPE_U))
					{
						// Convert an IntPtr or UIntPtr to an I reference.
                        return new PointerAsReferenceSlot(slot.ConvertToPointer(expected.GetElementType().MakePointerType()));
					}
				}
				return Utility.Box(null, slot);
			}

			var sourceElementType = PrimitiveImpl.GetPrimitiveTypeFromTypeX(sourceType);

		    if (expected.IsEnum)
			{
				var underlyingSlot = slot.TryAutoMarshal(Utility.GetUnderlyingEnumType (expected));
				return underlyingSlot.SlotFactory.GetSlotForEnum(expected, underlyingSlot);
			}

			var expectedElementType = PrimitiveImpl.GetPrimitiveTypeFromTypeX(expected);

			if (sourceType.IsEnum)
			{
                var primitiveValue = PrimitiveImpl.ConvertUnsafe(SlotDecoder.GetAsPrimitive(slot), expectedElementType);
				return Utility.GetSlotForPrimitive(slot.SlotFactory, primitiveValue);
			}

            if (sourceType.IsPointer || sourceType.IsByRef)
		    {
                if (expectedElementType == PrimitiveType._ELEMENT_TYPE_I || expectedElementType == PrimitiveType._ELEMENT_TYPE_U)
                {
                    return ((DefaultSlot)slot).ConvertToInteger((CorElementType)expectedElementType);
                }
            }

            if (sourceElementType == PrimitiveType._ELEMENT_TYPE_END || expectedElementType == PrimitiveType._ELEMENT_TYPE_END)
			{
				// These are types we don't have primitive values for - such as VAR/MVAR etc.
                
                return slot;
			}

			var val2 = PrimitiveImpl.ConvertUnsafe(SlotDecoder.GetAsPrimitive(slot), expectedElementType);
			return Utility.GetSlotForPrimitive(slot.SlotFactory, val2);
		}

		public override void BulkStoreIndirect(byte[] data, int offset, int length)
		{
			// C# assigns "c = '$'" as bulk store, so we need to cope. Only allow for the primitive character and  
			// value type cases to avoid invalid casts.
			if (this.GetTypeX().GetElementType().IsValueType && !this.LoadIndirect().IsBox && !this.GetTypeX().GetElementType().IsPrimitive)
			{
				DefaultHostUtility.AssignBytesToValueType(this.LoadIndirect(), data, offset, length);
				return;
			}

            // Interpreting pointer types as pointer sized integers.

			if (this.GetTypeX().GetElementType().IsPointer && length == IntPtr.Size) {
			    ulong intPtr;
				if (IntPtr.Size == 4) {
				    intPtr = BitConverter.ToUInt32(data, offset);
				} else {
				    intPtr = BitConverter.ToUInt64(data, offset);
				}
				var intPtrSlot = Utility.GetSlotForObject(SlotFactory, intPtr).ConvertToPointer(GetTypeX().GetElementType());
				StoreIndirect(intPtrSlot);
				return;
			}

		    var ptrType = TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_U1).MakePointerType();

		    var moveThis = (ConvertToPointer(ptrType));

			for (var i = 0; i < length; i++)
			{
				var primVal = Utility.GetSlotForPrimitive(SlotFactory, new PrimitiveValue(data[i + offset]));
				moveThis.StoreIndirect(primVal);
				if (i + 1 >= length) break;
				moveThis = moveThis.PointerAdd(1);
			}
		}

        public virtual void BulkCopyArrayElementsTo(DefaultSlot targetArray)
        {
            var dims = this.GetDimensions();
            var lbounds = this.GetLowerBounds();
            var indices = new int[dims.Length];

            Array.Copy(lbounds, indices, dims.Length);
            // Quick check for 0 dimention array.
            var isZero = dims.Length == 0;
            foreach (var t in dims)
            {
                if (t == 0)
                {
                    isZero = true;
                    break;
                }
            }

            if (isZero) return;

		    var dim = 0;

		    while (true)
		    {
                var value = this.GetElement(indices);

                targetArray.StoreElement(indices, value);

                dim = 0;
                indices[dim]++;
				while (indices[dim] == lbounds[dim] + dims[dim])
				{
					indices[dim] = lbounds[dim];
					dim++;
					if (dim == dims.Length)
						return;
					indices[dim]++;
				}
			}
        }

        #region DEBUG
        [ThreadStatic]
        private static InfiniteRecursionGuard s_irgGetBytes;

	    private static InfiniteRecursionGuard IrgGetBytes
	    {
	        get {
	            if (s_irgGetBytes == null)
	            {
	                s_irgGetBytes = new InfiniteRecursionGuard(10, "GetBytes");
	            }
	            return s_irgGetBytes;
	        }
	    }

	    public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
		{
			using (new InfiniteRecursionGuardClient(IrgGetBytes))
			{
				var t = GetTypeX();
				if (IsNull())
				{
					for (int i = 0; i < length; i++)
					{
						buffer[i + bufferOffset] = 0;
					}
					return;
				}

				if (Utility.IsBuiltInType(t, CorElementType.ELEMENT_TYPE_U) || Utility.IsBuiltInType(t, CorElementType.ELEMENT_TYPE_I))
				{
                    ClrVersionUtility.GetClrVersion(this.DefaultHost).GetBytesOfIntPtr(this, buffer, bufferOffset, slotOffset, length);
					return;
				}

				base.GetBytes(buffer, bufferOffset, slotOffset, length);
			}
		}
#endregion // DEBUG

		public override Slot GetFieldAddress(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
        {
            // Just in case the underlying field we're representing hasn't been initialized, we'll have it's value initialized again when we retrieve it in
            // GetField below.
            GetField(field);
		    return new FieldAddressSlot(this, field);
		}

		public override Slot GetElementAddress(int index)
		{
			return new ArrayElementAddressSlot(this, index);
		}

		public override Slot GetElementAddress(int[] indices)
		{
            if (indices.Length == 1)
                return GetElementAddress(indices[0]);
            else
			    return new Ilrun.MDArrayElementAddressSlot(this, indices);
		}

		public virtual Slot ConvertToInteger(CorElementType integerType)
		{
			var currentType = GetTypeX();

            if (this.UsesPointerArithmeticSemantics || currentType.IsByRef || currentType.IsPointer || Utility.IsBuiltInType(currentType, CorElementType.ELEMENT_TYPE_STRING))
			{
			    return new UntypedAddressSlot(this, integerType);
			}

		    return DefaultConvert(integerType);
		}

		internal Slot DefaultConvert (CorElementType targetType)
		{
			var primValue = PrimitiveImpl.ConvertUnsafe (SlotDecoder.GetAsPrimitive (this), targetType);
			return Utility.GetSlotForPrimitive (this.SlotFactory, primValue);
		}

		public DefaultHost DefaultHost
		{
			get 
			{ 
				return this.m_host;
			}
		}

		/// <summary>
		/// This is to make sure that in designtime the AssertValid is invoked.
		/// </summary>
		public void AssertValid()
		{
#if DEBUG
			AssertValidImpl();
#endif
		}

		protected virtual void AssertValidImpl()
		{
		}

        public override IHost Host
        {
            get { return DefaultHost; }
        }


        public override Slot ConvertToPointer(Microsoft.VisualStudio.Debugger.Metadata.Type pointerType)
        {
            DefaultHostUtility.AssertValidPointerType(DefaultHost, pointerType);

            if (this.IsBox)
            {
                return this.GetUnboxValue().ConvertToPointer(pointerType);
            }

			if (this.GetTypeX().Equals(pointerType))
				return this;

			if (Utility.GetRawElementType(pointerType.GetElementType()) == CorElementType.ELEMENT_TYPE_VOID)
            {
                // A void pointer keeps the source address and exposes it as the destination type.
                return new UntypedAddressSlot(this, pointerType);
            }

		    if (this.GetTypeX().IsPrimitive)
			{
				if (Utility.IsInteger(PrimitiveImpl.GetPrimitiveTypeFromTypeX(this.GetTypeX())))
				{

                    ulong intVal = ((UIntPtr)PrimitiveImpl.ConvertUnsafe(SlotDecoder.GetAsPrimitive(this), PrimitiveType._ELEMENT_TYPE_U).BoxedValue).ToUInt64();
					return SlotFactory.CreatePointerSlotFromAddress(pointerType, intVal);
				}
				throw new InterpreterExecutionException("Cannot implicitly convert floating point numbers to pointers");
			}

			if (Utility.IsBuiltInType(this.GetTypeX(), CorElementType.ELEMENT_TYPE_STRING))
			{
				// Data portion of a string follows the reference.
				var offset = this.DefaultHost.GetOffsetToStringData();
				return new StringPointerSlot(pointerType, this, 0, offset);
			}

			return new PointerSlot(pointerType, this, 0);
		}

        public DefaultSlotFactory SlotFactory
        {
            get { return base.SlotFactory as DefaultSlotFactory; }
        }

		public override IObjectLayout GetObjectLayout()
		{
			var type = GetTypeX();
		    if (m_layout == null)
		    {
		        if (type.IsPrimitive || type.IsEnum || !m_host.IsClrNativeCompilation())
		            m_layout = new DefaultObjectLayout(type);
		        else
		            m_layout = m_host.GetClrNcHostService().GetObjectLayout(type);
		    }
		    return m_layout;
		}

	    public override IObjectLayout GetArrayElementLayout()
	    {
		    var tElem = GetTypeX().GetElementType();
		    if (this.m_elementLayout == null)
			    this.m_elementLayout = new DefaultObjectLayout(tElem);
		    return this.m_elementLayout;
	    }

	    internal void InternalSetLayout(IObjectLayout layout)
	    {
		    m_layout = layout;
	    }

        protected bool HasLayoutBeenCreated
	    {
		    get
		    {
			    return m_layout != null;
		    }
	    }

	    public virtual int GetDefaultHashCode()
		{
			return InternalGetHashCode();
		}


		internal int InternalGetHashCode()
		{
			if (IsNull() == true)
			{
				return 0;
			}
            else
            {
                Microsoft.VisualStudio.Debugger.Metadata.Type t = GetTypeX();
				var addressObject = GetVirtualAddress();
				if (addressObject.Domain != null) {
                    return addressObject.Domain.GetHashCode();
				}
                if (t.IsPrimitive || t.IsEnum || t.IsPointer)
                {
					return SlotDecoder.GetAsPrimitive (this).BoxedValue.GetHashCode();
                }
				return t.GetHashCode();
			}
		}

		internal virtual Integer GetAsIntegerValue()
		{
			var t = this.GetTypeX();

			if (t.IsEnum)
				t = Utility.GetUnderlyingEnumType(t);

			var elementType = Utility.GetRawElementType(t);
            
			if (t.IsPrimitive && Utility.IsInteger((PrimitiveType)elementType))
			{
                if (this.UsesPointerArithmeticSemantics)
                {
                    if (this.IsNull())
                        return new Integer((PrimitiveType)elementType, 0, PrimitiveImpl.GetValidMaskForType(elementType));
                    else
                    {
                        return new Integer((PrimitiveType)elementType, (ulong)(this.GetVirtualAddress().Offset & 0x7), 0x7);
                    }
                }
				return Integer.CreateFromPrimitiveValue(SlotDecoder.GetAsPrimitive(this));
			}

			Illegal();
			return null;
		}

		// Tells if the slot is an exception.
		internal bool IsException
		{
			get
			{
				var tException = TypeUniverse.GetKnownType(KnownType.Type_Exception);
				return ((Stuff.IsInst(this, tException, true)));
			}
		}

		internal virtual ExceptionStackTrace CapturedStackTrace
		{
			get
			{
				Illegal();
                return null;
			}
			set
			{
				Illegal();
			}
		}
	}
}
