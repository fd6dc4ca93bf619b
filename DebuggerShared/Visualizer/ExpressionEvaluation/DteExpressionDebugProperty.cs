using System.Collections.Generic;
using EnvDTE;

namespace DebuggerShared.Visualizer.ExpressionEvaluation
{
    /// <summary>A value that Visual Studio's automation model (<see cref="Expression"/>) evaluated.</summary>
    public class DteExpressionDebugProperty : IVsDebugPropertyAbstraction
    {
        private readonly Expression _expression;

        public DteExpressionDebugProperty(Expression expression, string fullName)
        {
            _expression = expression;
            FullName = fullName;
        }

        public string DisplayName => _expression.Name;

        public string FullName { get; }

        public string Type => _expression.Type;

        public string Value => _expression.Value;

        public bool IsExpandable => _expression.IsValidValue && _expression.DataMembers.Count > 0;

        public IEnumerable<IVsDebugPropertyAbstraction> GetDataMembersCollection()
        {
            foreach (Expression member in _expression.DataMembers)
            {
                yield return new DteExpressionDebugProperty(member, MemberExpression(FullName, member.Name));
            }
        }

        /// <summary>The expression of a member: an index (<c>[0]</c>) follows its parent as is, a named member after a dot.</summary>
        public static string MemberExpression(string parentExpression, string memberName)
        {
            return memberName.StartsWith("[") ? parentExpression + memberName : "(" + parentExpression + ")." + memberName;
        }
    }
}
