namespace SolvaVex.Infrastructure.DataValues
{
    /// <summary>
    /// The result of an evaluation the debugger could only finish by letting every thread run (the caller may
    /// ask again with all threads running).
    /// </summary>
    public class RequiresAllThreadsToRunValue : BlankDataValue
    {
        private readonly string _internalName;

        public RequiresAllThreadsToRunValue(string displayName, string internalName)
        {
            DisplayName = displayName;
            _internalName = internalName;
        }

        public override string DisplayName { get; }

        public override string InternalName => _internalName;

        public override IDataValue ChangeDisplayName(string newName)
        {
            return new RequiresAllThreadsToRunValue(newName, _internalName);
        }
    }
}
