/*
 * Wraps a value and keeps the wrapper on rename by returning itself, while every other member
 * forwards to the wrapped value.
 */
namespace SolvaVex.Infrastructure.DataValues
{
    public class NotDisplayDataValue : DataValueDecorator
    {
        public NotDisplayDataValue(IDataValue value):base(value)
        {
            
        }

        public override IDataValue ChangeDisplayName(string newName)
        {
            return this;
        }
    }
}
