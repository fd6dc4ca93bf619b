/*
 * Indexed, countable member list of a data value whose members can also be loaded all at once,
 * either synchronously or asynchronously with a count and a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SolvaVex.Infrastructure.DataValues
{
    public interface IReadOnlyDataMembersList<T> : IEnumerable<T>
    {
        T this[int i] { get; }

        int Count { get; }

        IEnumerable<IDataValue> LoadAllMembers();

        Task<IEnumerable<IDataValue>> LoadAllMembersAsync(int count, CancellationToken cancel);
    }
}
