namespace Ilrun
{
    /// <summary>
    /// Text the arithmetic trace puts between the operands of a binary operation.
    /// </summary>
    internal static class TypeString
    {
        public const string Concat = "with";
    }
}
