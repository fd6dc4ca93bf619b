using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using DebuggerShared;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Pinned
{
	// Keeps the values pinned from the watch tree, one container per root expression, each drawn in the code by its
	// visualization below the containers already open; while the debugger runs, the pinned values stand as placeholders.
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class PinnedVisualizationController
	{
		private readonly Dictionary<string, PinnedVisualization> _containers = new Dictionary<string, PinnedVisualization>();

		[ImportingConstructor]
		public PinnedVisualizationController(DebugController debugController)
		{
			debugController.EnterRunMode += (sender, args) =>
			{
				foreach (var container in _containers.Values)
				{
					container.ViewModel.TurnValuesToPlaceholders();
				}
			};
			debugController.EnterDesignMode += (sender, args) =>
			{
				foreach (var container in _containers.Values)
				{
					container.OnEnterDesignMode();
				}
			};
		}

		public void AddValue(IDataValue value, string containerId)
		{
			if (!_containers.TryGetValue(containerId, out PinnedVisualization container))
			{
				container = new PinnedVisualization(this, _containers.Values.Select(opened => (FrameworkElement)opened.Control));
				container.ViewModel.ContainerId = containerId;
				_containers.Add(containerId, container);
				container.Draw();
			}
			if (!container.ViewModel.HasValue(value))
			{
				container.ViewModel.Values.Add(new[] { value });
			}
		}

		public void RemoveValue(IDataValue value, string containerId)
		{
			if (_containers.TryGetValue(containerId, out PinnedVisualization container))
			{
				container.ViewModel.RemoveValue(value);
				if (container.ViewModel.Values.Count == 0)
				{
					RemoveContainer(containerId);
				}
			}
		}

		public void RemoveContainer(string containerId)
		{
			if (_containers.TryGetValue(containerId, out PinnedVisualization container))
			{
				container.Clear();
				_containers.Remove(containerId);
			}
		}

		public bool IsDataValuePinned(DebugValue value)
		{
			return value != null && _containers.Values.Any(container => container.ViewModel.HasValue(value));
		}
	}
}
