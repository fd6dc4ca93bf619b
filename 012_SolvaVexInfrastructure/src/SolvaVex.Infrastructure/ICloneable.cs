/*
 * Declares a clone operation that returns a typed copy.
 */
namespace SolvaVex.Infrastructure
{
    public interface ICloneable<T>
    {
        T Clone();
    }
}
