/*
 * Opens a data-tip window whenever the scrubbing base starts listening, and ties that window to
 * this behavior by its hash code. Starting closes any other open tip, suppresses automatic
 * closing, shows the window through the subclass and draws a connector line from the editor to it.
 * Stopping lifts the suppression. Disposing closes the window if it is still the one recorded.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shapes;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.PartDataTip;

namespace SolvaVex.DebuggerSharedPro.Behaviors
{
	public abstract class ScrubbingBehaviorWithWindow : ScrubbingBehavior
	{
		public static readonly DependencyProperty ConnectionProperty = DependencyProperty.Register("Connection", typeof(Line), typeof(ScrubbingBehaviorWithWindow), new PropertyMetadata(null));
		/// <summary>
		/// Hash of the tip window this behavior opened; null means none, so the next start closes
		/// whatever tip is open.
		/// </summary>
		protected int? LastWindowHashCode = null;
		private LineToWindowConnector _lineToWindowConnector = null;
		/// <summary>
		/// Its syntax tree's file path locates the open editor view the connector line is drawn in;
		/// without a path no line is drawn.
		/// </summary>
		protected SyntaxNode Node { get; set; }

		public Line Connection
		{
			get { return (Line)GetValue(ConnectionProperty); }
			set { SetValue(ConnectionProperty, value); }
		}

		protected ScrubbingBehaviorWithWindow()
		{
		}

		protected abstract Task<bool> ShowToolTipWindow();

		protected override async Task AfterStartListening()
		{
			if (DisposedOrDisposing)
				return;

			PartDataTipWindow.SuppressCloseDataTip = true;
			CloseExistingDataTipIfNeeded();

			if (await ShowToolTipWindow())
			{
				// Recorded only when ShowToolTipWindow reports success, so a failed show leaves
				// the previous value in place.
				LastWindowHashCode = PartDataTipService.Window?.GetHashCode();

				CreateLineConnector();
			}
		}

		protected override void AfterStopListening()
		{
			if (DisposedOrDisposing)
				return;

			PartDataTipWindow.SuppressCloseDataTip = false;
		}

		protected override void UpdateIndex(int indexDelta)
		{
		}

		protected void CreateLineConnector()
		{
			if (Connection == null || PartDataTipService.Window == null)
				return;

			var filePath = Node?.SyntaxTree?.FilePath;
			if (string.IsNullOrWhiteSpace(filePath))
				return;

			var vsTextView = filePath.FromOpenDocumentByFullFilePath();
			if (vsTextView == null)
				return;

			var wpfTextView = VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(vsTextView);
			if (wpfTextView == null)
				return;

			// The old connector is disposed before it is replaced, so repeated starts keep only
			// one connector.
			_lineToWindowConnector?.Dispose();
			_lineToWindowConnector = new LineToWindowConnector(wpfTextView, Connection, PartDataTipService.Window, 25, 15);
		}

        protected bool IsEligibleToCloseDataTip()
        {
	        return !AssociatedObject.IsMouseOver;
        }

        protected virtual void CloseExistingDataTipIfNeeded()
        {
	        // Closes the open tip unless it is the one this behavior recorded, so restarting over
	        // the same element keeps its own window.
	        if (!LastWindowHashCode.HasValue || LastWindowHashCode != PartDataTipService.Window?.GetHashCode())
		        PartDataTipService.CloseDataTipIfOpen();
        }

        protected virtual void OnDataTipClosed()
        {
	        LastWindowHashCode = null;
        }

        protected override void DisposeInternal()
		{
			_lineToWindowConnector?.Dispose();

			if (LastWindowHashCode == PartDataTipService.Window?.GetHashCode())
			{
				// This means that the same window is open, 
				// typically because this is the behavior controlling the window.
				// Because the behavior is now disposed we should close the window.
				PartDataTipService.CloseDataTipIfOpen();
			}

			base.DisposeInternal();
		}
	}
}
