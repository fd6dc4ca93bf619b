/*
 * Forwards the data value contract to a wrapped value, so subclasses override only what they
 * change and inherit the rest. Most reads and operations pass straight to the wrapped value; the
 * exceptions are InternalName, which is empty, RepresentsThrownException, which is false unless
 * overridden, and GetMemoryAddress, which returns null. Operations such as CastTo,
 * MakeSnapshotCopy and ChangeSpecializedDataValue return the wrapped value's result, so the
 * decorator does not carry over to the value they produce.
 */
using System.Collections.Generic;

namespace SolvaVex.Infrastructure.DataValues
{
    public abstract class DataValueDecorator : IDataValue
    {
        protected DataValueDecorator(IDataValue other)
        {
            // The wrapped value is stored without a null check; a null only shows up as a
            // NullReferenceException on the first forwarded member.
            Other = other;
        }

        protected IDataValue Other { get; private set; }

        #region IDataValue Members

        public bool RepresentsType => Other.RepresentsType;

        public bool IsNull => Other.IsNull;

        public virtual bool RepresentsThrownException { get { return false; } }

        public bool IsPrimitive => Other.IsPrimitive;

        public IReadOnlyDataMembersList<IDataValue> DataMembers => Other.DataMembers;

        public object PrimitiveValue => Other.PrimitiveValue;

        public string DeclaredTypeReference => Other.DeclaredTypeReference;
        public string InternalName => string.Empty;

        public string ConcreteTypeReference => Other.ConcreteTypeReference;

        public virtual string DisplayName => Other.DisplayName;

        public IDataValue CastTo(string classFullyQualifiedName)
        {
            return Other.CastTo(classFullyQualifiedName);
        }

        public IDataValue MakeSnapshotCopy(string snapshotName)
        {
            return Other.MakeSnapshotCopy(snapshotName);
        }


        public IDataValue GetMemberForComparison(string memberName)
        {
            return Other.GetMemberForComparison(memberName);
        }

        public bool IsInstanceOfAnonymousType => Other.IsInstanceOfAnonymousType; 

        public IDataValue CastToConcreteType()
        {
            return Other.CastToConcreteType();
        }

        public Dictionary<string, IDataValue> SavedCustomExpressions => Other.SavedCustomExpressions;
        #region IDataValue Members

        public bool HasDataMembers => Other.HasDataMembers;


        #endregion

        public bool HasLazyLoadMembers => Other.HasLazyLoadMembers; 

        /// <summary>
        /// Returns whatever the wrapped value produces for the rename, not wrapped again;
        /// NotDisplayDataValue overrides this to keep itself.
        /// </summary>
        public virtual IDataValue ChangeDisplayName(string newName)
        {
            return Other.ChangeDisplayName(newName);
        }

        #endregion

        public IEnumerable<string> GetMembersNames()
        {
            return Other.GetMembersNames();
        }

        public SpecializedDataValue SpecializedDataValue => Other.SpecializedDataValue;

        public IDataValue ChangeSpecializedDataValue(SpecializedDataValue specializedDataValue)
        {
            return Other.ChangeSpecializedDataValue(specializedDataValue);
        }

        public string GetMemoryAddress()
        {
            return null;
        }

        /// <summary>
        /// ToString goes to the wrapped value directly, so an overridden DisplayName does not
        /// change the text it returns.
        /// </summary>
        public override string ToString()
        {
            return Other.ToString();
        }
    }
}
