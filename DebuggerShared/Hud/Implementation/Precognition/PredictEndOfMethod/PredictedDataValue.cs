using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.StatementVisualization.SpecialDataValues;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>
    /// Values Predict recorded while the interpreter ran the method (host objects decoded from the interpreter's
    /// slots), shown like debugger values: a recorded array or collection, or a group of values (an iteration's
    /// values, a loop's values by iteration), by its named members; any other value as a primitive.
    /// </summary>
    public class PredictedDataValue : IDataValue
    {
        private readonly IReadOnlyList<IDataValue> _members;

        private PredictedDataValue(string name, IReadOnlyList<IDataValue> members, SpecializedDataValue specializedDataValue)
        {
            DisplayName = name;
            _members = members;
            SpecializedDataValue = specializedDataValue;
        }

        /// <summary>A recorded value of the interpreter (its items become members when it is an array or a collection).</summary>
        public static IDataValue FromObject(string name, object value)
        {
            if (value is IEnumerable enumerable && !(value is string))
            {
                return Group(name, enumerable.Cast<object>().Select((item, i) => FromObject("[" + i + "]", item)));
            }
            return new PrimitiveDataValue(value, name);
        }

        /// <summary>A group of values under one name, each member keeping its own name.</summary>
        public static PredictedDataValue Group(string name, IEnumerable<IDataValue> members)
        {
            return new PredictedDataValue(name, members.ToList(), SpecializedDataValue.Normal);
        }

        public bool RepresentsType => false;

        public bool RepresentsThrownException => false;

        public bool HasLazyLoadMembers => false;

        public bool HasDataMembers => _members.Count > 0;

        public bool IsInstanceOfAnonymousType => false;

        public bool IsNull => false;

        public bool IsPrimitive => false;

        public IReadOnlyDataMembersList<IDataValue> DataMembers => new MembersList(_members);

        public object PrimitiveValue => null;

        public string DeclaredTypeReference => ConcreteTypeReference;

        public string ConcreteTypeReference => typeof(object[]).FullName;

        public string DisplayName { get; }

        public string InternalName => DisplayName;

        public Dictionary<string, IDataValue> SavedCustomExpressions { get; } = new Dictionary<string, IDataValue>();

        public SpecializedDataValue SpecializedDataValue { get; }

        public IDataValue CastTo(string classFullyQualifiedName) => this;

        public IDataValue MakeSnapshotCopy(string snapshotName) => ChangeDisplayName(snapshotName);

        public IDataValue GetMemberForComparison(string memberName)
        {
            return _members.FirstOrDefault(m => m.DisplayName == memberName) ?? MissingDataValue.Instance;
        }

        public IDataValue CastToConcreteType() => this;

        public IDataValue ChangeDisplayName(string newName) => new PredictedDataValue(newName, _members, SpecializedDataValue);

        public IEnumerable<string> GetMembersNames() => _members.Select(m => m.DisplayName);

        /// <summary>The same values shown another way, handed on to the members (a column of booleans).</summary>
        public IDataValue ChangeSpecializedDataValue(SpecializedDataValue specializedDataValue)
        {
            return new PredictedDataValue(DisplayName, _members.Select(m => m.ChangeSpecializedDataValue(specializedDataValue)).ToList(), specializedDataValue);
        }

        /// <summary>A value of the interpreter lives in no memory of the debugged process.</summary>
        public string GetMemoryAddress() => null;

        public override string ToString()
        {
            return "{" + string.Join(", ", _members.Select(m => m.ToString())) + "}";
        }

        private class MembersList : IReadOnlyDataMembersList<IDataValue>
        {
            private readonly IReadOnlyList<IDataValue> _members;

            public MembersList(IReadOnlyList<IDataValue> members)
            {
                _members = members;
            }

            public IDataValue this[int i] => _members[i];

            public int Count => _members.Count;

            public IEnumerator<IDataValue> GetEnumerator() => _members.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public IEnumerable<IDataValue> LoadAllMembers() => _members;

            public Task<IEnumerable<IDataValue>> LoadAllMembersAsync(int count, CancellationToken cancel)
            {
                return Task.FromResult(_members.Take(count));
            }
        }
    }
}
