namespace DebuggerShared.Helpers
{
    /// <summary>A debugger value whose object can be given an ID that names it in later breaks and breakpoint conditions.</summary>
    public interface ISupportsObjectId
    {
        bool CanHaveObjectId();

        bool HasObjectId();

        /// <summary>The ID's text, as an expression naming the object; empty where it has none.</summary>
        string GetObjectIdAsText();

        /// <summary>Gives the object an ID (or finds the one it has) and returns its text.</summary>
        string MakeObjectId();

        /// <summary>Takes the object's ID away.</summary>
        void DeleteObjectId();
    }
}
