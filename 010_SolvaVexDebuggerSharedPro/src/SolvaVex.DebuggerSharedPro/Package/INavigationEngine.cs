/*
 * Navigates to a type's definition, or to a member's definition within a class, by name.
 */
namespace SolvaVex.DebuggerSharedPro.Package
{
    public interface INavigationEngine
    {
        void GoToClassDefinition(string typeName);
        void GoToMemberDefinition(string className, string memeberNmae);
    }
}
