/*
 * Abstract base for data values that carry no object: they report as non-null, non-primitive
 * values of type object with no members, and subclasses supply only the display name and how a
 * rename is handled. Casts, snapshot copies and specialization changes return the same instance,
 * and a member lookup for comparison yields the shared missing value. ToString shows the display
 * name, so text output of these placeholders matches what they display.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.Infrastructure.DataValues
{
    public abstract class BlankDataValue : IDataValue
    {
        public abstract string DisplayName { get; }

        public abstract IDataValue ChangeDisplayName(string newName);

        protected BlankDataValue()
        {
            // Each instance gets its own empty dictionary; the setter is private, so callers can
            // add entries to it but cannot replace it.
            SavedCustomExpressions = new Dictionary<string,IDataValue>();
        }

        #region IDataValue Members

        public bool IsNull => false;
        public virtual bool RepresentsThrownException => false;

        public bool IsPrimitive => false;

        /// <summary>
        /// A new empty collection is created on each read, so Count is 0 and indexing returns null
        /// rather than throwing.
        /// </summary>
        public IReadOnlyDataMembersList<IDataValue> DataMembers => new EmptyDataMembersCollection();

        public object PrimitiveValue => null;

        public string DeclaredTypeReference => typeof(object).FullName;

        public virtual string InternalName => string.Empty; 

        public string ConcreteTypeReference => typeof(object).FullName;

        public static string NotAvailableText => Resources.NotAvailableText;

        public IDataValue CastTo(string classFullyQualifiedName)
        {
            return this;
        }

        public IDataValue MakeSnapshotCopy(string snapshotName)
        {
            return this;
        }

        /// <summary>
        /// Any member name gives MissingDataValue.Instance, so comparing blank values always sees
        /// the not-available text.
        /// </summary>
        public IDataValue GetMemberForComparison(string memberName)
        {
            return MissingDataValue.Instance;
        }

        public bool IsInstanceOfAnonymousType => false;

        public IDataValue CastToConcreteType()
        {
            return this;
        }

        public Dictionary<string, IDataValue> SavedCustomExpressions { get; private set; }

        #region IDataValue Members

        public bool HasDataMembers => false;

        #endregion

        public bool RepresentsType => false;

        public bool HasLazyLoadMembers
        {
            get { return false; }
            // Setting is rejected with NotSupportedException; the getter reports false.
            set { throw new NotSupportedException(); }
        }

        #endregion

        public override string ToString()
        {
            return DisplayName;
        }

        public IEnumerable<string> GetMembersNames()
        {
            return Enumerable.Empty<string>();
        }

        public SpecializedDataValue SpecializedDataValue => SpecializedDataValue.Normal;

        public IDataValue ChangeSpecializedDataValue(SpecializedDataValue specializedDataValue)
        {
            return this;
        }

        public string GetMemoryAddress()
        {
            return null;
        }
    }
}
