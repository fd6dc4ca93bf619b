namespace SolvaVex.Infrastructure.DataValues
{
    /// <summary>
    /// Represents an implicitly thrown exception, displayed by its exception type
    /// </summary>
    public class ImplicitlyThrownExceptionDataValue : BlankDataValue
    {
        public ImplicitlyThrownExceptionDataValue(string exceptionType)
        {
            ExceptionType = exceptionType;
        }

        /// <summary>
        /// The exception type doubles as the display name.
        /// </summary>
        public override string DisplayName => ExceptionType;

        public string ExceptionType { get; private set; }

        public override IDataValue ChangeDisplayName(string newName)
        {
            // The name stays the exception type.
            return this;
        }
    }
}
