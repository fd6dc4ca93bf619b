/*
 * Shared placeholder for an unavailable value: the protected constructor leaves Instance as the
 * object used here, it displays the not-available resource text, and renaming returns it
 * unchanged.
 */
namespace SolvaVex.Infrastructure.DataValues
{
    public class MissingDataValue : BlankDataValue
    {
        protected MissingDataValue()
        {
            
        }

        public override string DisplayName
        {
            get { return NotAvailableText; }
        }

        public static readonly MissingDataValue Instance = new MissingDataValue();
        public override IDataValue ChangeDisplayName(string newName)
        {
            return this;
        }
    }
}
