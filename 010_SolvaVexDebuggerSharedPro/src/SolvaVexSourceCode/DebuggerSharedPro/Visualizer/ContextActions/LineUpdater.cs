/*
 * Draws a guide line from a breakpoint's margin glyph in the text editor to the floating
 * breakpoint editor window. The controller's EditorChanged and EditorClosed events record the
 * breakpoint being edited and find the margin item view model for its line in the open document.
 * On a change the line's end point is set from the window position; on a close it is reset and
 * hidden. UpdateTracepointWindowGuideLine repeats the placement from the controller's current
 * window rectangle, and ShouldShowLine tells each margin item whether it belongs to the edited
 * breakpoint.
 */
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.QuickActions;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.DebuggerSharedPro.UI;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Common.UI.Utils;
using SolvaVex.Infrastructure.WeakEventPattern;
using System;
using System.Windows;
using DebuggerShared.Extension_Methods.IVsTextViewEx;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ContextActions
{
public abstract class LineUpdater<TBreakpointInfo, TViewModel> : IDisposable, ILineUpdater
		where TBreakpointInfo : BreakpointInfoBase
		where TViewModel : BreakpointViewModelBase<TBreakpointInfo>
	{
		readonly BreakpointEditorWindowControllerBase<TBreakpointInfo, TViewModel> _controller;
		/// <summary>
		/// Holds the last breakpoint info from either controller event and stays null until the
		/// first one arrives. It is also overwritten on close, so ShouldShowLine checks
		/// IsEditorOpen to ignore a closed editor.
		/// </summary>
		TBreakpointInfo _currentlyEdited;
		readonly IMarginItemFinder _marginItemFinder;

		protected LineUpdater(
			IMarginItemFinder marginItemFinder,
			BreakpointEditorWindowControllerBase<TBreakpointInfo, TViewModel> controller)
		{
			_marginItemFinder = marginItemFinder;

			// Save a reference to the breakpoint editor window, so we can get it's window location later and position our line arrow accordingly
			_controller = controller;

			//running scene, watch for breakpoint editor changes.
			_controller.EditorChanged += OnEditorChanged;
			_controller.EditorClosed += OnEditorClosed;
		}

		/// <summary>
		/// Uses the window left, top and height carried in the event args. It returns silently when
		/// the breakpoint has no resolved location, its file isn't open, or no margin item exists
		/// on that line.
		/// </summary>
		private void OnEditorChanged(object sender, BreakpointEditorChangedEventArgs<TBreakpointInfo> e)
		{
			_currentlyEdited = e.Info;

			// happens when debugger is not running
			if (_currentlyEdited.ActualLocation == null) return;

			var vsTextView = IVsTextViewExtensions.FromOpenDocumentByFullFilePath(_currentlyEdited.ActualLocation.FilePath);

			if (vsTextView == null) return;

			// The WPF view is needed only for its ZoomLevel, which turns the offsets back into
			// unzoomed units.
			var wpfTextView = VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(vsTextView);
			if (wpfTextView == null) return;

			var vm = _marginItemFinder.GetMarginItemViewModel(
				vsTextView,
				_currentlyEdited.ActualLocation.Location.Line);

			if (vm == null || e.Info == null) return;
			UpdateTracepointLinePosition(vm, e.Left, e.Top, e.Height, wpfTextView.ZoomLevel);

		}
		/// <summary>
		/// Moves the end point back to the origin and hides the line on the edited breakpoint's
		/// margin item. No zoom level is needed here.
		/// </summary>
		private void OnEditorClosed(object sender, BreakpointEditorChangedEventArgs<TBreakpointInfo> e)
		{
			_currentlyEdited = e.Info;

			// happens when debugger is not running
			if (_currentlyEdited.ActualLocation == null) return;

			var vsTextView = IVsTextViewExtensions.FromOpenDocumentByFullFilePath(_currentlyEdited.ActualLocation.FilePath);

			if (vsTextView == null) return;

			var vm = _marginItemFinder.GetMarginItemViewModel(
				vsTextView,
				_currentlyEdited.ActualLocation.Location.Line);

			if (vm == null) return;
			vm.LineConnectorViewModel.LineEndX = 0;
			vm.LineConnectorViewModel.LineEndY = 0;

			vm.LineConnectorViewModel.IsVisible = false;
		}

		/// <summary>
		/// The end point is relative to the margin item. It is the window's top-left minus the
		/// item's screen position, converted from physical pixels to WPF units and then un-zoomed.
		/// </summary>
		private static void UpdateTracepointLinePosition(ContextActionsViewModel vm, double windowLeft, double windowTop, double windowHeight, double zoomLevel)
		{
			// A margin position within 0.1 of zero on either axis counts as unknown. The previous
			// end point is then kept, but the line is still shown.
			if (Math.Abs(vm.MarginItemScreenCoordinates.X) > 0.1 && Math.Abs(vm.MarginItemScreenCoordinates.Y) > 0.1)
			{
				var startPoint = WpfUtils.ConvertFromPhysicalToWpfCoordinate(vm.MarginItemScreenCoordinates);
				vm.LineConnectorViewModel.LineEndX = windowLeft - startPoint.X;
				vm.LineConnectorViewModel.LineEndY = windowTop - startPoint.Y;

				vm.LineConnectorViewModel.LineEndX = IVsTextViewVirtualExtension.CalculateOriginalValueBeforeZooming(zoomLevel, vm.LineConnectorViewModel.LineEndX);
				vm.LineConnectorViewModel.LineEndY = IVsTextViewVirtualExtension.CalculateOriginalValueBeforeZooming(zoomLevel, vm.LineConnectorViewModel.LineEndY);

				// When the window lies well above the glyph, the end moves to the window's
				// lower-left corner. Example with converted values: LineEndY -200 and windowHeight
				// 150 give -200 + 150 - 10 = -60 < 0, so the end shifts 5 right and down by the
				// un-zoomed height minus 5.
				if (vm.LineConnectorViewModel.LineEndY < 0 && (vm.LineConnectorViewModel.LineEndY + windowHeight - 10) < 0)
				{
					var originalWindowHeight = IVsTextViewVirtualExtension.CalculateOriginalValueBeforeZooming(zoomLevel, windowHeight);
					vm.LineConnectorViewModel.LineEndX += 5;
					vm.LineConnectorViewModel.LineEndY += originalWindowHeight - 5;
				}
			}

			vm.LineConnectorViewModel.IsVisible = true;
		}

		/// <summary>
		/// Places the line from the controller's current window rectangle instead of event args. It
		/// does nothing while the editor is closed.
		/// </summary>
		public void UpdateTracepointWindowGuideLine()
		{
			if (!_controller.IsEditorOpen || _currentlyEdited.ActualLocation == null)
			{
				return;
			}

			var vsTextView = IVsTextViewExtensions.FromOpenDocumentByFullFilePath(_currentlyEdited.ActualLocation.FilePath);

			if (vsTextView == null) return;

			var wpfTextView = VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(vsTextView);
			if (wpfTextView == null) return;

			var vm = _marginItemFinder.GetMarginItemViewModel(
				vsTextView,
				_currentlyEdited.ActualLocation.Location.Line
			);

			if (vm == null) return;

			var wpfEditorRect = _controller.GetWindowRect();

			UpdateTracepointLinePosition(vm, wpfEditorRect.X, wpfEditorRect.Y, wpfEditorRect.Height, wpfTextView.ZoomLevel);
		}

		/// <summary>
		/// Detaches both handlers so the controller stops calling into this instance.
		/// </summary>
		public void Dispose()
		{
			_controller.EditorChanged -= OnEditorChanged;
			_controller.EditorClosed -= OnEditorClosed;
		}

		/// <summary>
		/// True only while the editor is open and the item is on the edited breakpoint's resolved
		/// line in the same file, as judged by IsSameFileName. A null item or no edited breakpoint
		/// gives false.
		/// </summary>
		public bool ShouldShowLine(MarginItem marginItem)
		{
			if (marginItem == null) return false;
			if (_controller.IsEditorOpen && _currentlyEdited != null && _currentlyEdited.ActualLocation != null &&
			    _currentlyEdited.ActualLocation.FilePath.IsSameFileName(marginItem.DocumentFullPath) &&
				_currentlyEdited.ActualLocation.Location.Line == marginItem.LineNumber)
			    return true;
			return false;
		}
	}
}
