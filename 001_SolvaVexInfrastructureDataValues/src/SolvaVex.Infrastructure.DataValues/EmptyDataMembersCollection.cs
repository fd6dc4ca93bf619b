/*
 * Member list with no entries, used by BlankDataValue for its DataMembers: enumeration yields
 * nothing, Count is 0, and both loaders return empty sequences, the async one as an
 * already-completed task.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SolvaVex.Infrastructure.DataValues
{
    public class EmptyDataMembersCollection : IReadOnlyDataMembersList<IDataValue>
    {
        public IEnumerator<IDataValue> GetEnumerator()
        {
            return Enumerable.Empty<IDataValue>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Any index, even a negative one, returns null instead of throwing, so callers should
        /// check Count first.
        /// </summary>
        public IDataValue this[int i] => null;

        public int Count => 0;

        public IEnumerable<IDataValue> LoadAllMembers()
        {
            return new IDataValue[0];
        }

        public Task<IEnumerable<IDataValue>> LoadAllMembersAsync(int count, CancellationToken cancel)
        {
            return Task.FromResult(Enumerable.Empty<IDataValue>());
        }
    }

}
