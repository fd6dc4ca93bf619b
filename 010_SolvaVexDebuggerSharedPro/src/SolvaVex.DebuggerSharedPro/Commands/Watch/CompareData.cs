/*
 * Pairs a display name with an untyped content object; both are set in the constructor and cannot
 * be reassigned from outside the class.
 */
namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    public class CompareData
    {
         public CompareData(string compareContentName, object compareContent)
        {
            Data = compareContent;
            Name = compareContentName;
        }

        public object Data { get; private set; }

        public string Name { get; private set; }
        }
    }
