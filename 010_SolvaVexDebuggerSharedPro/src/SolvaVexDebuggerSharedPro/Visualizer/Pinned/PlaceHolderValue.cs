using DebuggerShared;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Pinned
{
	// Stands for a pinned value while the debugger runs: its name stays (so it still matches the value it stands for),
	// its value is not available until the debugger breaks again.
	public class PlaceHolderValue : BlankDataValue
	{
		private readonly DebugValue _pinnedValue;

		public PlaceHolderValue(DebugValue pinnedValue)
		{
			_pinnedValue = pinnedValue;
		}

		public override string DisplayName => _pinnedValue.DisplayName;

		public override string InternalName => _pinnedValue.InternalName;

		public override IDataValue ChangeDisplayName(string newName) => this;
	}
}
