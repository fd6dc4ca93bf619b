namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    /// <summary>A case of <see cref="MatchExtensions"/>: whether a value matches, and as what.</summary>
    public interface IMatchPattern<T>
    {
        bool TryMatch(object value, out T matched);
    }
}
