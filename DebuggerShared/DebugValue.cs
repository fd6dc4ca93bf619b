using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared
{
    /// <summary>
    /// A value of the debugged process as the debugger shows it: a property of the debugger's value tree, its name, the
    /// expression that evaluates it, its type and its members. A snapshot copy keeps the value and the members read so
    /// far after the debugger moves on; it is stale.
    /// </summary>
    public class DebugValue : IDataValue, ISupportsObjectId
    {
        private static readonly Dictionary<string, Func<string, object>> PrimitiveParsers = new Dictionary<string, Func<string, object>>
        {
            ["bool"] = v => bool.Parse(v),
            ["char"] = ParseChar,
            ["sbyte"] = v => sbyte.Parse(v, CultureInfo.InvariantCulture),
            ["byte"] = v => byte.Parse(v, CultureInfo.InvariantCulture),
            ["short"] = v => short.Parse(v, CultureInfo.InvariantCulture),
            ["ushort"] = v => ushort.Parse(v, CultureInfo.InvariantCulture),
            ["int"] = v => int.Parse(v, CultureInfo.InvariantCulture),
            ["uint"] = v => uint.Parse(v, CultureInfo.InvariantCulture),
            ["long"] = v => long.Parse(v, CultureInfo.InvariantCulture),
            ["ulong"] = v => ulong.Parse(v, CultureInfo.InvariantCulture),
            ["float"] = v => float.Parse(v, CultureInfo.InvariantCulture),
            ["double"] = v => double.Parse(v, CultureInfo.InvariantCulture),
            ["decimal"] = v => decimal.Parse(v.TrimEnd('M', 'm'), CultureInfo.InvariantCulture),
            ["string"] = ParseString
        };

        private readonly IVsDebugPropertyAbstraction _property;
        private readonly bool _isSnapshot;
        private List<DebugValue> _dataMembers;

        public DebugValue(IVsDebugPropertyAbstraction property, bool isSnapshot)
            : this(property, null, property.DisplayName, property.Type, isSnapshot)
        {
        }

        public DebugValue(IVsDebugPropertyAbstraction property, DebugValue parent, string displayName, string type)
            : this(property, parent, displayName, type, parent != null && parent._isSnapshot)
        {
        }

        private DebugValue(IVsDebugPropertyAbstraction property, DebugValue parent, string displayName, string type, bool isSnapshot)
        {
            _property = property;
            Parent = parent;
            DisplayName = displayName;
            DebuggerTypeString = type ?? string.Empty;
            _isSnapshot = isSnapshot;
        }

        public DebugValue Parent { get; }

        /// <summary>The debugger's property the value reads.</summary>
        public IVsDebugPropertyAbstraction VsDebugProperty => _property;

        public string DisplayName { get; }

        /// <summary>The expression that evaluates to the value.</summary>
        public string InternalName => _property.FullName;

        /// <summary>The type as the debugger shows it (<c>Base {Derived}</c> where the concrete type differs).</summary>
        public string DebuggerTypeString { get; }

        /// <summary>The value as the debugger shows it.</summary>
        public string DebuggerValueString => _property.Value;

        /// <summary>A snapshot copy: the value as it was, not as the debugged process now holds it.</summary>
        public bool IsStale => _isSnapshot;

        /// <summary>A row the debugger shows with no expression that gets it (a grouping such as "Non-Public members").</summary>
        public bool IsFake => string.IsNullOrEmpty(InternalName);

        /// <summary>A string value's characters, without the quotes and escapes the debugger shows it with.</summary>
        public string GetRawString() => (string)ParseString(DebuggerValueString ?? string.Empty);

        public string DeclaredTypeReference
        {
            get
            {
                int concreteStart = DebuggerTypeString.IndexOf(" {", StringComparison.Ordinal);
                return concreteStart < 0 ? DebuggerTypeString : DebuggerTypeString.Substring(0, concreteStart);
            }
        }

        public string ConcreteTypeReference
        {
            get
            {
                int concreteStart = DebuggerTypeString.IndexOf(" {", StringComparison.Ordinal);
                return concreteStart < 0 || !DebuggerTypeString.EndsWith("}")
                    ? DebuggerTypeString
                    : DebuggerTypeString.Substring(concreteStart + 2, DebuggerTypeString.Length - concreteStart - 3);
            }
        }

        public bool RepresentsType => ConcreteTypeReference == "System.RuntimeType" || ConcreteTypeReference == "System.Type";

        public bool RepresentsThrownException => DisplayName == "$exception";

        /// <summary>What the node stands for when it is not a plain member: a grouping node or a collection element.</summary>
        public SpecialNodeType MemberType => DebugNodeClassifier.GetSpecialMemberType(DisplayName);

        public bool HasLazyLoadMembers => false;

        public bool HasDataMembers => !IsNull && _property.IsExpandable;

        public bool IsInstanceOfAnonymousType => ConcreteTypeReference.Contains("AnonymousType");

        public bool IsNull => DebuggerValueString == "null";

        public bool IsPrimitive => PrimitiveParsers.ContainsKey(DeclaredTypeReference);

        public object PrimitiveValue
        {
            get
            {
                if (IsNull || !PrimitiveParsers.TryGetValue(DeclaredTypeReference, out Func<string, object> parse))
                {
                    return null;
                }
                try
                {
                    return parse(DebuggerValueString);
                }
                catch (FormatException)
                {
                    return null;
                }
                catch (OverflowException)
                {
                    return null;
                }
            }
        }

        public IReadOnlyDataMembersList<IDataValue> DataMembers => new MembersList(this);

        public Dictionary<string, IDataValue> SavedCustomExpressions { get; } = new Dictionary<string, IDataValue>();

        public SpecializedDataValue SpecializedDataValue { get; private set; } = SpecializedDataValue.Normal;

        public IDataValue ChangeSpecializedDataValue(SpecializedDataValue specializedDataValue)
        {
            var copy = (DebugValue)ChangeDisplayName(DisplayName);
            copy.SpecializedDataValue = specializedDataValue;
            return copy;
        }

        /// <summary>
        /// What identifies the object in the debugged process (its identity hash, as the debugger evaluates it); null for a
        /// primitive, null or snapshot value, which is no object there.
        /// </summary>
        public string GetMemoryAddress()
        {
            if (_isSnapshot || IsNull || IsPrimitive || string.IsNullOrEmpty(InternalName))
            {
                return null;
            }
            return new VsSDKExpressionEvaluator()
                .EvaluateExpression("System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(" + InternalName + ")")?.DebuggerValueString;
        }

        private static readonly Regex VisualStudioObjectId = new Regex(@"\s(\$\d+)\s*$");

        /// <summary>An object of the debugged process (not null, a primitive, a struct or a snapshot) can have an object ID.</summary>
        public bool CanHaveObjectId()
        {
            if (_isSnapshot || IsNull || IsPrimitive || string.IsNullOrEmpty(InternalName))
            {
                return false;
            }
            var type = Extension_Methods.DataValueTypeExtensions.GetDeclaredType(this);
            return type == null || !type.IsValueType;
        }

        public bool HasObjectId() => GetObjectIdAsText().Length > 0;

        /// <summary>The object ID the debugger shows after the value (<c>$1</c>…); empty where it has none.</summary>
        public string GetObjectIdAsText()
        {
            Match match = VisualStudioObjectId.Match(DebuggerValueString ?? string.Empty);
            return match.Success ? match.Groups[1].Value : string.Empty;
        }

        /// <summary>
        /// The debugger's object ID where the object has one; else a GC handle made in the debugged process keeps the object,
        /// and the ID is the expression that reads it back through that handle.
        /// </summary>
        public string MakeObjectId()
        {
            if (!CanHaveObjectId())
            {
                throw new InvalidOperationException(DisplayName + " cannot have an object ID");
            }
            if (HasObjectId())
            {
                return GetObjectIdAsText();
            }
            DebugValue handle = new VsSDKExpressionEvaluator().EvaluateExpression(
                "System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc((object)(" + InternalName + "))).ToInt64()");
            if (handle == null || !long.TryParse(handle.DebuggerValueString, NumberStyles.Integer, CultureInfo.InvariantCulture, out long address))
            {
                throw new SolvaVexException("The debugger could not make an object ID for " + InternalName);
            }
            return "System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(" + address.ToString(CultureInfo.InvariantCulture) + "L)).Target";
        }

        /// <summary>
        /// Sets the variable or member in the debugged process to <paramref name="newValueText"/> (an expression, as typed in
        /// the watch), by evaluating the assignment in the current stack frame. A snapshot value cannot be changed.
        /// </summary>
        public void ChangeValueAtRuntime(string newValueText)
        {
            if (_isSnapshot || string.IsNullOrEmpty(InternalName))
            {
                throw new InvalidOperationException(DisplayName + " is not a value of the running process");
            }
            if (new VsSDKExpressionEvaluator().EvaluateExpression(InternalName + " = " + newValueText) == null)
            {
                throw new SolvaVexException("The debugger could not set " + InternalName + " to " + newValueText);
            }
        }

        /// <summary>Deletes the object ID the debugger shows after the value, with Visual Studio's own command.</summary>
        public void DeleteObjectId()
        {
            if (!HasObjectId())
            {
                throw new InvalidOperationException(DisplayName + " has no object ID");
            }
            Services.VisualStudioServices.Dte.ExecuteCommand("Debug.DeleteObjectID", GetObjectIdAsText());
        }

        /// <summary>The value a method just returned, which the debugger shows after stepping over the call (<c>$ReturnValue</c>, "M returned").</summary>
        public bool IsMethodReturnValue()
        {
            return (InternalName ?? string.Empty).StartsWith("$ReturnValue", StringComparison.Ordinal) || DisplayName.EndsWith(" returned", StringComparison.Ordinal);
        }

        private List<DebugValue> LoadedDataMembers
        {
            get
            {
                if (_dataMembers == null)
                {
                    _dataMembers = HasDataMembers
                        ? _property.GetDataMembersCollection().Select(p => new DebugValue(p, this, p.DisplayName, p.Type)).ToList()
                        : new List<DebugValue>();
                }
                return _dataMembers;
            }
        }

        /// <summary>The value cast to another type, evaluated by the debugger; null where it cannot be (or is a snapshot).</summary>
        public IDataValue CastTo(string classFullyQualifiedName)
        {
            if (_isSnapshot || string.IsNullOrEmpty(InternalName))
            {
                return null;
            }
            if (classFullyQualifiedName == DeclaredTypeReference)
            {
                return this;
            }
            DebugValue cast = new VsSDKExpressionEvaluator().EvaluateExpression("((" + classFullyQualifiedName + ")(" + InternalName + "))");
            return cast?.ChangeDisplayName(DisplayName);
        }

        public IDataValue CastToConcreteType() => CastTo(ConcreteTypeReference);

        public IDataValue MakeSnapshotCopy(string snapshotName)
        {
            return new DebugValue(new SnapshotDebugProperty(this, snapshotName), null, snapshotName, DebuggerTypeString, true);
        }

        public IDataValue GetMemberForComparison(string memberName)
        {
            return LoadedDataMembers.FirstOrDefault(m => m.DisplayName == memberName);
        }

        public IDataValue ChangeDisplayName(string newName)
        {
            return new DebugValue(_property, Parent, newName, DebuggerTypeString, _isSnapshot) { SpecializedDataValue = SpecializedDataValue };
        }

        public IEnumerable<string> GetMembersNames() => LoadedDataMembers.Select(m => m.DisplayName);

        public override string ToString() => DisplayName + " = " + DebuggerValueString;

        private static object ParseChar(string value)
        {
            // The debugger shows a char as its code and the char itself: 65 'A'.
            int quote = value.IndexOf('\'');
            int end = value.LastIndexOf('\'');
            return quote >= 0 && end > quote
                ? (object)Regex.Unescape(value.Substring(quote + 1, end - quote - 1))[0]
                : quote >= 0 ? (object)value[quote + 1] : (char)int.Parse(value, CultureInfo.InvariantCulture);
        }

        private static object ParseString(string value)
        {
            if (value.Length < 2 || value[0] != '"' || value[value.Length - 1] != '"')
            {
                return value;
            }
            return Regex.Unescape(value.Substring(1, value.Length - 2));
        }

        /// <summary>The value and the members read so far, kept as they were.</summary>
        private class SnapshotDebugProperty : IVsDebugPropertyAbstraction
        {
            private readonly List<IVsDebugPropertyAbstraction> _members;

            public SnapshotDebugProperty(DebugValue value, string displayName)
            {
                DisplayName = displayName;
                FullName = value.InternalName;
                Type = value.DebuggerTypeString;
                Value = value.DebuggerValueString;
                IsExpandable = value.HasDataMembers;
                _members = value._dataMembers?.Select(m => (IVsDebugPropertyAbstraction)new SnapshotDebugProperty(m, m.DisplayName)).ToList()
                           ?? new List<IVsDebugPropertyAbstraction>();
            }

            public string DisplayName { get; }

            public string FullName { get; }

            public string Type { get; }

            public string Value { get; }

            public bool IsExpandable { get; }

            public IEnumerable<IVsDebugPropertyAbstraction> GetDataMembersCollection() => _members;
        }

        private class MembersList : IReadOnlyDataMembersList<IDataValue>
        {
            private readonly DebugValue _owner;

            public MembersList(DebugValue owner)
            {
                _owner = owner;
            }

            public IDataValue this[int i] => _owner.LoadedDataMembers[i];

            public int Count => _owner.LoadedDataMembers.Count;

            public IEnumerator<IDataValue> GetEnumerator() => _owner.LoadedDataMembers.Cast<IDataValue>().GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public IEnumerable<IDataValue> LoadAllMembers() => _owner.LoadedDataMembers.ToList();

            public Task<IEnumerable<IDataValue>> LoadAllMembersAsync(int count, CancellationToken cancel)
            {
                return Task.Run(() => _owner.LoadedDataMembers.Take(count).Cast<IDataValue>().ToList().AsEnumerable(), cancel);
            }
        }
    }
}
