using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    abstract class AbstractArrayValue : FakeValueBase, ICorDebugArrayValue
    {
        protected AbstractArrayValue(FakeProcess process, ulong address, CorAppDomain appDomain) : base(process, address, appDomain) { }

        public abstract int Rank { get; }

        /// <summary>The size of the elements.</summary>
        public override int Size
        {
            get
            {
                uint count;
                GetCount(out count);
                return (int)count * DefaultHostUtility.GetSizeOfType((DefaultHost)Slot.Host, TypeX.GetElementType());
            }
        }

        public void GetElementType(out System.Reflection.Adds.CorElementType pType)
        {
            pType = TypeX.GetElementType().GetRawElementType();
        }

        public void GetRank(out uint pnRank)
        {
            pnRank = (uint)Rank;
        }

        public abstract void GetCount(out uint pnCount);
        public abstract void GetDimensions(uint cdim, uint[] dims);
        public abstract void HasBaseIndicies(out int pbHasBaseIndicies);
        public abstract void GetBaseIndicies(uint cdim, uint[] indicies);
        public abstract void GetElement(uint cdim, int[] indices, out ICorDebugValue ppValue);
        public abstract void GetElementAtPosition(uint nPosition, out ICorDebugValue ppValue);
    }
}
