/*
 * Contract for turning debugger type strings into resolved type information, singly or as a
 * concrete/declared pair.
 */
namespace SolvaVex.Infrastructure.Roslyn.FindingTypes
{
    public interface IDebuggerTypeStringAnalyzer
    {
        TypeInfo GetTypeInfo(string typeInCSharp);
        DebugTypeInfo GetTypeInfo(string concreteType, string declaredType);
    }
}
