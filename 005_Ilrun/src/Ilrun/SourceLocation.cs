namespace Ilrun
{
    /// <summary>
    /// A source location consisting of a file name, line and column.
    /// </summary>
    internal class SourceLocation
    {
        /// <summary>
        /// Set only in the constructor and never changed afterwards. No checks are made on the file
        /// name, line or column.
        /// </summary>
        private string m_fileName;
        private int m_line;
        private int m_column;

        /// <summary>
        /// Creates a <c>SourceLocation</c>.
        /// </summary>
        public SourceLocation(string fileName, int line, int column)
        {
            m_fileName = fileName;
            m_line = line;
            m_column = column;
        }

        /// <summary>
        /// The file name.
        /// </summary>
        public string FileName
        {
            get { return m_fileName; }
        }

        /// <summary>
        /// The Line.
        /// </summary>
        public int Line
        {
            get { return m_line; }
        }

        /// <summary>
        /// The column.
        /// </summary>
        public int Column
        {
            get { return m_column; }
        }
    }
}
