using System;
using DebuggerShared;
using SolvaVex.Tests.Commands;
using Xunit;

namespace SolvaVex.Tests.WatchTree
{
    public class WatchValueEditingTests
    {
        [Fact]
        public void OnlyLiveValuesAreChangedAndOnlyExistingObjectIdsDeleted()
        {
            var total = new DebugValue(new DebugValueTests.Property("total", "order.Total", "int", "42"), false);
            var snapshot = (DebugValue)total.MakeSnapshotCopy("before");

            // Editing a watch cell sets the variable in the debugged process: a snapshot is not in it any more.
            Assert.Throws<InvalidOperationException>(() => snapshot.ChangeValueAtRuntime("43"));
            Assert.Throws<InvalidOperationException>(() => total.DeleteObjectId());

            var returned = new DebugValue(new DebugValueTests.Property("Shop.Order.GetTotal returned", "$ReturnValue1", "int", "42"), false);
            Assert.True(returned.IsMethodReturnValue());
            Assert.False(total.IsMethodReturnValue());
        }
    }
}
