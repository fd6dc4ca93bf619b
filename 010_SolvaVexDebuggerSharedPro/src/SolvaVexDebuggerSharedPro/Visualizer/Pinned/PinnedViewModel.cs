/*
 * Holds the groups of data values shown in one pinned container, which is identified by
 * ContainerId. A group matches a value when any of its members has the same InternalName. The
 * close command passes ContainerId to the controller's RemoveContainer. Placeholder conversion
 * wraps each single-DebugValue group in a PlaceHolderValue and leaves other groups as they are.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Pinned
{
	public class PinnedViewModel : ObservableObject
	{
		private ObservableCollection<IEnumerable<IDataValue>> _values;
		private readonly PinnedVisualizationController _controller;
		private RelayCommand _closeCommand;

		public PinnedViewModel(PinnedVisualizationController controller,string containerID)
		{
			_controller = controller;
			ContainerId = containerID;
		}

		public ObservableCollection<IEnumerable<IDataValue>> Values =>
			_values ?? (_values = new ObservableCollection<IEnumerable<IDataValue>>());

		public string ContainerId { get; set; }

		public RelayCommand CloseCommand =>
			_closeCommand ?? (_closeCommand = new RelayCommand(e => _controller.RemoveContainer(ContainerId), null));

		/// <summary>
		/// When no group matches, FindValue gives null, Remove finds nothing to remove, and the
		/// call has no effect.
		/// </summary>
		public void RemoveValue(IDataValue data)
		{
			var value = FindValue(data);
			Values.Remove(value);
		}

		public bool HasValue(IDataValue data) => FindValue(data) != null;

		/// <summary>
		/// Returns the first group holding any value whose InternalName equals data's. Returns null
		/// when no group does or when data is null.
		/// </summary>
		private IEnumerable<IDataValue> FindValue(IDataValue data)
		{
			return Values.FirstOrDefault(t => t.FirstOrDefault(d => IsRepresentingSameDebugValue(d, data)) !=
			                                  null);
		}

		/// <summary>
		/// Compares by InternalName rather than by reference, so two distinct objects for the same
		/// debug value count as the same. A null on either side never matches.
		/// </summary>
		public static bool IsRepresentingSameDebugValue(IDataValue a, IDataValue b)
		{
			return a != null && b != null && a.InternalName == b.InternalName;
		}

		public void TurnValuesToPlaceholders()
		{
			// ToList builds the replacement list before Clear runs. Otherwise the lazy Select
			// would read the emptied collection.
			var newValues = _values.Select(TurnIntoPlaceholder).ToList();
			for (var i = 0; i < _values.Count; i++)
			{
				_values.Clear();
				_values.AddRange(newValues);
			}
		}

		private IEnumerable<IDataValue> TurnIntoPlaceholder(IEnumerable<IDataValue> oldValue)
		{
			// Only groups of exactly one value are converted. Empty and multi-value groups are
			// returned as they are.
			if (oldValue.Count() != 1)
			{
				return oldValue;
			}
			return new IDataValue[] {TurnIntoPlaceholder(oldValue.Single())};
		}

		private IDataValue TurnIntoPlaceholder(IDataValue val)
		{
			var debugValue = val as DebugValue;
			// Values that are not a DebugValue are returned unchanged.
			if (debugValue == null)
			{
				return val;
			}

			IDataValue value = new PlaceHolderValue(debugValue);
		    return value;
		}
	}
}
