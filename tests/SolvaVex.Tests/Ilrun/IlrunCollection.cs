using Xunit;

namespace SolvaVex.Tests.Ilrun
{
    /// <summary>The interpreter runs one evaluation at a time (its recursion guards are shared), so its tests run in sequence.</summary>
    [CollectionDefinition("Ilrun")]
    public class IlrunCollection
    {
    }
}
