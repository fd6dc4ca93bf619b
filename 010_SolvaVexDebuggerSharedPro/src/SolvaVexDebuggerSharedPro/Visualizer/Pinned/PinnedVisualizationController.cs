using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Pinned
{
	// Keeps the values pinned from the watch tree, one container per root expression; while the debugger runs,
	// the pinned values stand as placeholders.
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class PinnedVisualizationController
	{
		private readonly Dictionary<string, PinnedViewModel> _containers = new Dictionary<string, PinnedViewModel>();

		[ImportingConstructor]
		public PinnedVisualizationController(DebugController debugController)
		{
			debugController.EnterRunMode += (sender, args) =>
			{
				foreach (var container in _containers.Values)
				{
					container.TurnValuesToPlaceholders();
				}
			};
		}

		public void AddValue(IDataValue value, string containerId)
		{
			if (!_containers.TryGetValue(containerId, out PinnedViewModel container))
			{
				container = new PinnedViewModel(this, containerId);
				_containers.Add(containerId, container);
			}
			if (!container.HasValue(value))
			{
				container.Values.Add(new[] { value });
			}
		}

		public void RemoveValue(IDataValue value, string containerId)
		{
			if (_containers.TryGetValue(containerId, out PinnedViewModel container))
			{
				container.RemoveValue(value);
				if (container.Values.Count == 0)
				{
					RemoveContainer(containerId);
				}
			}
		}

		public void RemoveContainer(string containerId)
		{
			_containers.Remove(containerId);
		}

		public bool IsDataValuePinned(DebugValue value)
		{
			return value != null && _containers.Values.Any(container => container.HasValue(value));
		}
	}
}
