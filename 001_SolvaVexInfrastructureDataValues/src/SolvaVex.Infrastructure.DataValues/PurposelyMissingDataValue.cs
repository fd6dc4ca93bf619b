/*
 * Blank value whose display name is never assigned, so it stays null, and which returns itself on
 * rename.
 */
namespace SolvaVex.Infrastructure.DataValues
{
    public class PurposelyMissingDataValue : BlankDataValue
    {
        public override string DisplayName { get; }
        public override IDataValue ChangeDisplayName(string newName)
        {
            return this;
        }
    }
}
