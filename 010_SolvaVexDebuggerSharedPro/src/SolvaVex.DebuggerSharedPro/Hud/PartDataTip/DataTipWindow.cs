using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DebuggerShared.Visualizer.DataTip_replacement;
using Microsoft.CodeAnalysis.Text;
using SafeDebuggerShared.Visualizer.DataTip_replacement;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.Common.UI.Utils;

namespace SolvaVex.DebuggerSharedPro.Hud.PartDataTip
{
    /// <summary>
    /// SolvaVex's data tip: the value of the code under the mouse in a watch tree. It closes once the mouse has left it
    /// and the code it was opened over by more than the aura (and the caller allows it), unless it is the active window.
    /// </summary>
    public class DataTipWindow : DataTipWindowBase
    {
        private readonly DataTipInfo _dataTipInfo;
        private readonly int _auraSize;
        private readonly Func<bool> _allowClosing;
        private readonly DispatcherTimer _mouseWatch;

        /// <summary>Where in the code the last data tip was opened (line and column counted from 1).</summary>
        public static DebuggerPosition LastDataTipLocation { get; private set; }

        public DataTipWindow(DataTipInfo dataTipInfo, int auraSize, Func<bool> allowClosing)
        {
            LastDataTipLocation = new DebuggerPosition(dataTipInfo.SyntaxTree.GetLineSpan(dataTipInfo.Span).StartLinePosition);
            _dataTipInfo = dataTipInfo;
            _auraSize = auraSize;
            _allowClosing = allowClosing;
            try
            {
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.CanResizeWithGrip;
                SizeToContent = SizeToContent.WidthAndHeight;
                ShowInTaskbar = false;
                Topmost = true;
                MaxWidth = 800;
                MaxHeight = 600;
                Content = new Border
                {
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Child = new GenericWatchControl { VariablesToShow = new[] { dataTipInfo.Value } }
                };
                _mouseWatch = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Input, CloseIfMouseLeft, Dispatcher);
                Loaded += (sender, args) => _mouseWatch.Start();
                Closed += (sender, args) => _mouseWatch.Stop();
            }
            catch (Exception)
            {
                IsErrorOccured = true;
                throw;
            }
        }

        public override bool IsEligibleToBeClosedOnMouse()
        {
            if (IsActive || !_allowClosing())
            {
                return false;
            }
            var mouse = System.Windows.Forms.Cursor.Position;
            Point mouseInWpfCoordinates = WpfUtils.ConvertFromPhysicalToWpfCoordinate(new Point(mouse.X, mouse.Y));
            var boundsWithAura = new Rect(Left, Top, ActualWidth, ActualHeight);
            boundsWithAura.Inflate(_auraSize, _auraSize);
            return !boundsWithAura.Contains(mouseInWpfCoordinates);
        }

        public override bool IsShowingDataTipOver(TextSpan span)
        {
            return _dataTipInfo.Span == span;
        }

        private void CloseIfMouseLeft(object sender, EventArgs e)
        {
            if (IsLoaded && IsEligibleToBeClosedOnMouse())
            {
                Close();
            }
        }
    }
}
