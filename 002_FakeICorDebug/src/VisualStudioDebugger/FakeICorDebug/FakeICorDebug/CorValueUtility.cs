namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    static class CorValueUtility
    {
        internal static ICorValue GetFieldValue(ICorObjectValue value, CorClass corClass, int fieldToken)
        {
            return value.GetFieldValue(corClass, fieldToken);
        }

        internal static void GetBaseIndicies(ICorArrayValue value, uint cdim, uint[] indicies)
        {
            int[] baseIndicies = value.BaseIndicies;
            for (int i = 0; i < cdim && i < baseIndicies.Length; i++)
                indicies[i] = (uint)baseIndicies[i];
        }
    }
}
