using System.Collections.Generic;

namespace SolvaVex.Infrastructure.DataValues
{
    public enum SpecializedDataValue
    {
        Normal,
        BooleanRedGreen,
        BooleanString,
        // The names the LINQ results views give the same displays: a value as usual, a column of booleans in red/green.
        Unspecialized = Normal, Masked = BooleanRedGreen, BooleanCollection = BooleanRedGreen
    }
    /// <summary>
    /// A value with its type names, members and display names. The transforming methods return a
    /// value instead of changing this one; some implementations return the same instance.
    /// </summary>
    public interface IDataValue
    {
        bool RepresentsType { get; }

        bool RepresentsThrownException { get; }

        bool HasLazyLoadMembers { get; }

        bool HasDataMembers { get; }

        #region Methods

        bool IsInstanceOfAnonymousType { get; }

        /// <summary>
        /// Indicates whether the value that the data value represents is null
        /// </summary>
        bool IsNull { get; }

        /// <summary>
        /// Indicates whether the datavalue represents a primitive or not
        /// </summary>
        bool IsPrimitive { get; }

        /// <summary>
        /// Gets the data member of the value.
        /// </summary>
        IReadOnlyDataMembersList<IDataValue> DataMembers { get; }
        
        /// <summary>
        /// Gets the primitive value behind this data value
        /// </summary>
        object PrimitiveValue { get; }

        /// <summary>
        /// Gets the name of declared type of this value
        /// </summary>
        string DeclaredTypeReference { get; }

        /// <summary>
        /// Gets the name of the concrete type of this value
        /// </summary>
        string ConcreteTypeReference { get; }

        string DisplayName { get; }
        /// <summary>
        /// May be empty, as in the blank and decorator implementations.
        /// </summary>
        string InternalName { get; }

        /// <summary>
        /// Casts the data value to a parent class
        /// </summary>
        /// <param name="classFullyQualifiedName">The full name of the class being cast to</param>
        IDataValue CastTo(string classFullyQualifiedName);

        /// <summary>
        /// Creates a copy of the data value that gets a specific name
        /// </summary>
        IDataValue MakeSnapshotCopy(string snapshotName);

        /// <summary>
        /// Retrieves a data value that can be used for comparison of the value of 2 data values
        /// </summary>
        IDataValue GetMemberForComparison(string memberName);

        /// <summary>
        /// Convenience method to get a value of the concrete type instead of its declared type
        /// </summary>
        IDataValue CastToConcreteType();

        #endregion

        #region Properties
        /// <summary>
        /// A mutable dictionary. A decorator exposes the wrapped value's own instance.
        /// </summary>
        Dictionary<string, IDataValue> SavedCustomExpressions { get; }

        #endregion

        /// <summary>
        /// Implementations may ignore the new name and return the same instance.
        /// </summary>
        IDataValue ChangeDisplayName(string newName);

        IEnumerable<string> GetMembersNames();

        SpecializedDataValue SpecializedDataValue { get; }

        IDataValue ChangeSpecializedDataValue(SpecializedDataValue specializedDataValue);

        /// <summary>
        /// May return null, as both base implementations do.
        /// </summary>
        string GetMemoryAddress();
    }
}
