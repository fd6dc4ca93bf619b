// Stands in for Microsoft.VisualStudio.Debugger.Metadata.MemberInfo of the debugger's metadata reader (LMR).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.VisualStudio.Debugger.Metadata
{
    public abstract class MemberInfo
    {
        public abstract string Name { get; }
        public abstract Type DeclaringType { get; }
        public abstract MemberTypes MemberType { get; }
        public virtual Type ReflectedType { get { return DeclaringType; } }
        public virtual int MetadataToken { get { throw new InvalidOperationException(); } }
        public virtual Module Module { get { return DeclaringType.Module; } }
        public virtual IList<CustomAttributeData> GetCustomAttributesData() { return new CustomAttributeData[0]; }

        public virtual object[] GetCustomAttributes(bool inherit) { throw new InvalidOperationException("Metadata-only members cannot create attribute instances; use GetCustomAttributesData."); }
        public virtual object[] GetCustomAttributes(Type attributeType, bool inherit) { throw new InvalidOperationException("Metadata-only members cannot create attribute instances; use GetCustomAttributesData."); }

        public virtual bool IsDefined(Type attributeType, bool inherit)
        {
            return GetCustomAttributesData().Any(a => a.Constructor.DeclaringType.Equals(attributeType));
        }

        public virtual bool IsEquivalentTo(MemberInfo other) { return Equals(other); }

        readonly System.Collections.Concurrent.ConcurrentDictionary<Delegate, object> m_cachedInfo = new System.Collections.Concurrent.ConcurrentDictionary<Delegate, object>();

        /// <summary>A value of type <typeparamref name="T"/> the interpreter stored on this member (one per type).</summary>
        public bool TryGetCachedValue<T>(out T value)
        {
            object found;
            if (m_cachedValues.TryGetValue(typeof(T), out found))
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }

        public void SetCachedValue<T>(T value) { m_cachedValues[typeof(T)] = value; }

        readonly System.Collections.Concurrent.ConcurrentDictionary<System.Type, object> m_cachedValues = new System.Collections.Concurrent.ConcurrentDictionary<System.Type, object>();

        /// <summary>Information the interpreter computes once per member: <paramref name="create"/>'s result, kept on the member.</summary>
        public TInfo GetOrCreateCachedInfo<TInfo, TMember>(Func<TMember, TInfo> create) where TMember : MemberInfo
        {
            return (TInfo)m_cachedInfo.GetOrAdd(create, c => create((TMember)this));
        }

        public static bool operator ==(MemberInfo left, MemberInfo right)
        {
            if (ReferenceEquals(left, right)) return true;
            if ((object)left == null || (object)right == null) return false;
            return left.Equals(right);
        }

        public static bool operator !=(MemberInfo left, MemberInfo right) { return !(left == right); }
        public override bool Equals(object obj) { return base.Equals(obj); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }
}
