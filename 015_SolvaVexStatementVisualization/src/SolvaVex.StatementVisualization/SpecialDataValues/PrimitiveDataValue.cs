using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.StatementVisualization.SpecialDataValues
{
    /// <summary>
    /// A primitive value (number, bool, char, string or null) that the statement visualization computed by itself,
    /// rather than read from the debugger: a literal, an operator's result, a cast.
    /// </summary>
    public class PrimitiveDataValue : IDataValue
    {
        private readonly string _name;

        public PrimitiveDataValue(object value, string name = null)
            : this(value, name, SpecializedDataValue.Normal)
        {
        }

        protected PrimitiveDataValue(object value, string name, SpecializedDataValue specializedDataValue)
        {
            PrimitiveValue = value;
            _name = string.IsNullOrEmpty(name) ? BlankDataValue.NotAvailableText : name;
            SpecializedDataValue = specializedDataValue;
            SavedCustomExpressions = new Dictionary<string, IDataValue>();
        }

        public object PrimitiveValue { get; }

        public bool RepresentsType => false;

        public bool RepresentsThrownException => false;

        public bool HasLazyLoadMembers => false;

        public bool HasDataMembers => false;

        public bool IsInstanceOfAnonymousType => false;

        public bool IsNull => PrimitiveValue == null;

        public bool IsPrimitive => true;

        public IReadOnlyDataMembersList<IDataValue> DataMembers => new EmptyDataMembersCollection();

        public virtual string DeclaredTypeReference => ConcreteTypeReference;

        public virtual string ConcreteTypeReference => (PrimitiveValue?.GetType() ?? typeof(object)).FullName;

        public string DisplayName => _name;

        public string InternalName => _name;

        public Dictionary<string, IDataValue> SavedCustomExpressions { get; }

        public SpecializedDataValue SpecializedDataValue { get; }

        public IDataValue CastTo(string classFullyQualifiedName)
        {
            return this;
        }

        public IDataValue MakeSnapshotCopy(string snapshotName)
        {
            return ChangeDisplayName(snapshotName);
        }

        public IDataValue GetMemberForComparison(string memberName)
        {
            return MissingDataValue.Instance;
        }

        public IDataValue CastToConcreteType()
        {
            return this;
        }

        public virtual IDataValue ChangeDisplayName(string newName)
        {
            return new PrimitiveDataValue(PrimitiveValue, newName, SpecializedDataValue);
        }

        public IEnumerable<string> GetMembersNames()
        {
            return Enumerable.Empty<string>();
        }

        public virtual IDataValue ChangeSpecializedDataValue(SpecializedDataValue specializedDataValue)
        {
            return new PrimitiveDataValue(PrimitiveValue, _name, specializedDataValue);
        }

        /// <summary>
        /// A computed value lives in no memory of the debugged process
        /// </summary>
        public string GetMemoryAddress()
        {
            return null;
        }

        /// <summary>
        /// Renders the value as the debugger renders a C# value: null, true/false, quoted strings and chars, invariant numbers
        /// </summary>
        public override string ToString()
        {
            switch (PrimitiveValue)
            {
                case null:
                    return "null";
                case bool b:
                    return b ? "true" : "false";
                case string s:
                    return Utils.ToLiteral(s);
                case char c:
                    return "'" + c + "'";
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return PrimitiveValue.ToString();
            }
        }
    }
}
