/*
 * Provides a Slot that cannot be used for anything. Every overridden member, property getters
 * included, throws MissingTrackedCloneDataException instead of returning a value. Reads, writes,
 * pointer math, array access, metadata lookups and cloning therefore all raise the same exception
 * to the caller. A single shared instance is exposed, and the private constructor keeps it the
 * only one.
 */
using System;
using Microsoft.VisualStudio.Debugger.Metadata;
using TMD = Microsoft.VisualStudio.Debugger.Metadata;
using System.Diagnostics;

namespace Ilrun.Tracking
{
   /// <summary>
   /// Holds no fields, so every instance would behave the same; one shared instance is enough.
   /// </summary>
   internal class MissingTrackedCloneDataSlot : Slot
   {
      #region Construction

      /// <summary>
      /// Shared singleton; because the class has no state, a reference comparison against Instance
      /// is enough to recognise it.
      /// </summary>
      public static readonly MissingTrackedCloneDataSlot Instance = new MissingTrackedCloneDataSlot();

      /// <summary>
      /// Private so that Instance is the only object of this type that can exist.
      /// </summary>
      private MissingTrackedCloneDataSlot()
      {
      }

      #endregion

      #region Public Overrides

      /// <summary>
      /// Even the host is unavailable, so anything that reaches through this slot to its host fails
      /// here as well.
      /// </summary>
      public override IHost Host
      {
         get { throw new MissingTrackedCloneDataException(); }
      }

      public override IObjectLayout GetArrayElementLayout()
      {
         throw new MissingTrackedCloneDataException();
      }

      /// <summary>
      /// Raw byte reads throw before anything is copied, leaving the caller's buffer untouched.
      /// </summary>
      public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
      {
         throw new MissingTrackedCloneDataException();
      }

      public override long GetAsPointerWorker()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override Slot ConvertToPointer(TMD.Type pointerType)
      {
         throw new MissingTrackedCloneDataException();
      }

      public override void BulkStoreIndirect(byte[] data, int offset, int length)
      {
         throw new MissingTrackedCloneDataException();
      }
      public override void BulkLoadIndirect(int slotOffset, byte[] data, int offset, int length)
      {
         throw new MissingTrackedCloneDataException();
      }

      protected internal override string GetStringWorker()
      {
         throw new MissingTrackedCloneDataException();
      }

      /// <summary>
      /// Type, parameter, field, method, assembly, property and module lookups all throw, so no
      /// metadata can be read from this slot.
      /// </summary>
      public override TMD.Type GetTypeWorker()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override TMD.ParameterInfo GetParameterWorker()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override TMD.FieldInfo GetFieldWorker()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override TMD.MethodBase GetMethodWorker()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override TMD.Assembly GetAssemblyWorker()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override TMD.PropertyInfo GetPropertyWorker()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override TMD.Module GetModuleWorker()
      {
         throw new MissingTrackedCloneDataException();
      }

      /// <summary>
      /// Delegate inspection throws for both the bound method and the target object.
      /// </summary>
      public override TMD.MethodBase GetMethodOfDelegate()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override Slot GetTargetObjectOfDelegate()
      {
         throw new MissingTrackedCloneDataException();
      }

      /// <summary>
      /// Pointer arithmetic throws instead of yielding a new slot, so no derived slot can be built
      /// from this one.
      /// </summary>
      public override Slot PointerAdd(int offset)
      {
         throw new MissingTrackedCloneDataException();
      }

      protected internal override bool UsesPointerArithmeticSemantics
      {
         get { throw new MissingTrackedCloneDataException(); }
      }
      /// <summary>
      /// IsNull also throws, so a null test cannot be used to screen out this slot before it is
      /// used.
      /// </summary>
      public override bool IsNull()
      {
         throw new MissingTrackedCloneDataException();
      }
      public override VirtualAddress GetVirtualAddress()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override void StoreIndirect(Slot value)
      {
         throw new MissingTrackedCloneDataException();
      }

      public override Slot LoadIndirect()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override Slot LoadIndirect(TMD.Type expectedType)
      {
         throw new MissingTrackedCloneDataException();
      }

      public override Slot GetField(TMD.FieldInfo field)
      {
         throw new MissingTrackedCloneDataException();
      }

      public override void SetField(Slot value, TMD.FieldInfo field)
      {
         throw new MissingTrackedCloneDataException();
      }

      public override Slot GetFieldAddress(TMD.FieldInfo field)
      {
         throw new MissingTrackedCloneDataException();
      }

      /// <summary>
      /// Both the single-index and multi-index element writers throw; the same holds for the
      /// element reads and addresses below.
      /// </summary>
      public override void StoreElement(int index, Slot value)
      {
         throw new MissingTrackedCloneDataException();
      }

      public override void StoreElement(int[] indices, Slot value)
      {
         throw new MissingTrackedCloneDataException();
      }

      public override Slot GetElement(int index)
      {
         throw new MissingTrackedCloneDataException();
      }

      public override Slot GetElement(int[] indices)
      {
         throw new MissingTrackedCloneDataException();
      }

      public override Slot GetElementAddress(int index)
      {
         throw new MissingTrackedCloneDataException();
      }

      public override Slot GetElementAddress(int[] indices)
      {
         throw new MissingTrackedCloneDataException();
      }

      /// <summary>
      /// Length, bounds and dimension queries throw, so an array's shape cannot be learned from
      /// this slot.
      /// </summary>
      public override int GetArrayLength()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override int[] GetLowerBounds()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override int[] GetUpperBounds()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override int[] GetDimensions()
      {
         throw new MissingTrackedCloneDataException();
      }

      public override Slot GetUnboxValue()
      {
         throw new MissingTrackedCloneDataException();
      }
      public override bool IsBox
      {
         get { throw new MissingTrackedCloneDataException(); }
      }
      public override bool IsComObject
      {
         get { throw new MissingTrackedCloneDataException(); }
      }

      public override Slot MakeValueTypeCopy()
      {
         throw new MissingTrackedCloneDataException();
      }

      internal override Slot TryAutoMarshal(TMD.Type expected)
      {
         throw new MissingTrackedCloneDataException();
      }

      /// <summary>
      /// The dirty counter and CloneWorkaround both throw, so cloning this slot stops with the
      /// exception rather than producing a copy.
      /// </summary>
      public override int CloneWorkAroundDirtySince
      {
         get { throw new MissingTrackedCloneDataException(); }
      }

      public override Slot CloneWorkaround(CloneWorkaroundContext context)
      {
         throw new MissingTrackedCloneDataException();
      }

      #endregion
      #region Object Members

      public override PrimitiveValue GetAsPrimitive()
      {
         throw new MissingTrackedCloneDataException();
      }

      /// <summary>
      /// ToString throws too, so formatting this slot raises the exception; this includes
      /// TrackedSlot.ToString when its Value is Instance.
      /// </summary>
      public override string ToString()
      {
         throw new MissingTrackedCloneDataException();
      }

      #endregion

      public override IObjectLayout GetObjectLayout()
      {
         throw new MissingTrackedCloneDataException();
      }

      /// <summary>
      /// Type lookup through GetTypeX throws, just like GetTypeWorker above.
      /// </summary>
      public override TMD.Type GetTypeX()
      {
         throw new MissingTrackedCloneDataException();
      }
   }
}
