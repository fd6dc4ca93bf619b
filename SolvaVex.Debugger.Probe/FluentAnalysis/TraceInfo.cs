namespace P_F_A
{
    /// <summary>What one operator of a traced query did: how many items (or results) it gave, and the exception it threw.</summary>
    public class TraceInfo
    {
        public int NumberOfItems { get; set; }
        public bool HasException { get; set; }

        /// <summary>The thrown exception's type, with its namespace.</summary>
        public string ExceptionFullName { get; set; }

        /// <summary>The thrown exception's type as shown to the user (its full name as well).</summary>
        public string ExceptionType { get; set; }

        public string ExceptionMessage { get; set; }
    }
}
