using System.Collections.Generic;

namespace DebuggerShared
{
    /// <summary>
    /// A property of the debugger's value tree, read from Visual Studio's debugger (<c>VsSdkDebugProperty</c>) or from a
    /// value graph serialized in the debugged process.
    /// </summary>
    public interface IVsDebugPropertyAbstraction
    {
        /// <summary>The name the debugger shows (a variable, member or index).</summary>
        string DisplayName { get; }

        /// <summary>The expression that evaluates to the property.</summary>
        string FullName { get; }

        /// <summary>The type as the debugger shows it: the declared type, with the concrete one in braces where they differ.</summary>
        string Type { get; }

        /// <summary>The value as the debugger shows it.</summary>
        string Value { get; }

        bool IsExpandable { get; }

        IEnumerable<IVsDebugPropertyAbstraction> GetDataMembersCollection();
    }
}
