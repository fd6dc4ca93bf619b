/*
 * Pairs the resolved runtime (concrete) type of a debugger value with its declared type; both are
 * settable so the concrete one can be replaced.
 */
namespace SolvaVex.Infrastructure.Roslyn.FindingTypes
{
    public class DebugTypeInfo
    {
        public DebugTypeInfo(TypeInfo concreteType, TypeInfo declaredType)
        {
            ConcreteType = concreteType;
            DeclaredType = declaredType;
        }

        public TypeInfo ConcreteType { get; set; }
        public TypeInfo DeclaredType { get; set; }
    }
}
