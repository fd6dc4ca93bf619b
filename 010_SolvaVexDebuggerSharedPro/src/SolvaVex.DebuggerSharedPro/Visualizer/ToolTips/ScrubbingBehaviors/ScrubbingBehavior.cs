/*
 * Turns vertical mouse dragging, wheel turns and navigation keys on a WPF element into signed
 * index steps that a subclass applies through UpdateIndex. Pressing the left button claims a
 * static owner slot shared by every instance, sets IsListening and installs a WH_MOUSE hook. The
 * first hooked mouse-move starts a sampled timer that keeps measuring the vertical offset from the
 * press point. A hooked button-up tears all of this down in StopCalculatePosition. Hovering for a
 * short delay also sets IsListening, and each change of IsListening is passed on to
 * AfterStartListening or AfterStopListening.
 */
using System;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using SolvaVex.DebuggerSharedPro.Hud.PartDataTip;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionDataTip;
using SolvaVex.Infrastructure.Common.Interop;

namespace SolvaVex.DebuggerSharedPro.Behaviors
{
	public abstract class ScrubbingBehavior : System.Windows.Interactivity.Behavior<FrameworkElement>, IDisposable
	{
		#region Fields

		private IKeyNavigationObserver _keyNavigationObserver;

		/// <summary>
		/// Win32 message identifiers compared with the hook's WParam: mouse move starts the
		/// sampling timer, and left button up ends the scrub.
		/// </summary>
		private const int WmMouseMove = 0x0200;
		private const int WmLButtonUp = 0x0202;

		#endregion

		#region Properties

		/// <summary>
		/// Turning this off stops any scrub in progress. Turning it on while the pointer is over
		/// the element starts listening at once and claims ownership.
		/// </summary>
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(ScrubbingBehavior), new PropertyMetadata(true, OnIsEnabledChanged));

		public bool IsEnabled
		{
			get { return (bool)GetValue(IsEnabledProperty); }
			set { SetValue(IsEnabledProperty, value); }
		}

		/// <summary>
		/// Read-only to outside code; only this class sets it, and each change runs
		/// AfterStartListening or AfterStopListening.
		/// </summary>
		public static readonly DependencyPropertyKey IsListeningPropertyKey = DependencyProperty.RegisterReadOnly("IsListening", typeof(bool), typeof(ScrubbingBehavior), new PropertyMetadata(false, OnIsListeningChanged));
		public static readonly DependencyProperty IsListeningProperty = IsListeningPropertyKey.DependencyProperty;

		public bool IsListening
		{
			get { return (bool)GetValue(IsListeningProperty); }
			private set { SetValue(IsListeningPropertyKey, value); }
		}

		public static readonly DependencyProperty MaxDistanceInPixelsProperty = DependencyProperty.Register("MaxDistanceInPixels", typeof(int), typeof(ScrubbingBehavior), new PropertyMetadata(500));

		public int MaxDistanceInPixels
		{
			get { return (int)GetValue(MaxDistanceInPixelsProperty); }
			set { SetValue(MaxDistanceInPixelsProperty, value); }
		}

		#endregion

		#region Properties

		private WIN32POINT _lastPoint;
		/// <summary>
		/// Element-relative point captured on button down; OnMouseMove measures the drag offset
		/// from it, so it must be set before the timer fires.
		/// </summary>
		private Point? _positionOnClickDown;
		/// <summary>
		/// True from a left press on the element until the scrub stops; while it is set,
		/// mouse-leave does not stop listening and hover does not restart it.
		/// </summary>
		private bool _isMousePressed;
		private bool _disposing;
		private bool _disposed;
		/// <summary>
		/// Shared by all instances so only one behavior scrubs at a time; null means the slot is
		/// free, and NeedToListenToChanges lets only a free or owning instance react.
		/// </summary>
		private static ScrubbingBehavior _behaviorThatResponsibleForScrubbing = null;

		protected ScrubbingBehavior()
		{
		}

		protected abstract Task AfterStartListening();
		protected abstract void AfterStopListening();

		/// <summary>
		/// Receives signed steps, for example +1 for Down, -11 for PageUp and -32767 for Home.
		/// </summary>
		protected abstract void UpdateIndex(int indexDelta);

		#endregion

		/// <summary>
		/// Checked first in nearly every handler, so events that arrive during or after Dispose do
		/// nothing.
		/// </summary>
		protected bool DisposedOrDisposing => _disposing || _disposed;

		#region IsEnabled

		private static void OnIsEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			ConvertToBehavior(dependencyObject)?.OnIsEnabledChanged(e);
		}

		private void OnIsEnabledChanged(DependencyPropertyChangedEventArgs e)
		{
			if (DisposedOrDisposing)
				return;

			if (e.OldValue == e.NewValue)
				return;

			// In any case, we need to stop listening when the value changed,
			// if the new value is the same as before, then start listening will be called from elsewhere 
			StopCalculatePosition();

			if (!(e.NewValue as bool? ?? false))
				return;

			// Enabling starts listening only if the pointer is already over the element; otherwise
			// the next MouseEnter starts it.
			if (!AssociatedObject.IsMouseOver)
				return;

			if (TryStartListening())
			{
				_behaviorThatResponsibleForScrubbing = this;
			}
		}

		#endregion IsEnabled

		#region IsListening

		private static void OnIsListeningChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			ConvertToBehavior(dependencyObject)?.OnIsListeningChanged(e);
		}

		private void OnIsListeningChanged(DependencyPropertyChangedEventArgs e)
		{
			if (DisposedOrDisposing)
				return;

			if (e.NewValue == e.OldValue)
				return;

			if ((bool)e.NewValue)
			{
				AfterStartListening();
			}
			else
			{
				AfterStopListening();
			}
		}

		#endregion IsListening

		protected override void OnAttached()
		{
			base.OnAttached();

			if (AssociatedObject == null)
				return;

			// Removing before adding means a repeated OnAttached does not subscribe twice.
			AssociatedObject.MouseLeftButtonDown -= MouseLeftButtonDownHandler;
			AssociatedObject.MouseLeftButtonDown += MouseLeftButtonDownHandler;

			AssociatedObject.MouseEnter -= AssociatedObjectMouseEnter;
			AssociatedObject.MouseEnter += AssociatedObjectMouseEnter;

			AssociatedObject.MouseLeave -= AssociatedObjectMouseLeave;
			AssociatedObject.MouseLeave += AssociatedObjectMouseLeave;

			AssociatedObject.MouseWheel -= AssociatedObjectOnMouseWheel;
			AssociatedObject.MouseWheel += AssociatedObjectOnMouseWheel;

			_mouseHook.OnHookCallback -= MouseHookCallback;
			_mouseHook.OnHookCallback += MouseHookCallback;

			// Key releases come from a component-model service instead of the element; the
			// observer is kept so OnDetaching and DisposeInternal can unsubscribe from it.
			_keyNavigationObserver = VisualStudioServices.ComponentModel.GetService<IKeyNavigationObserver>();
			_keyNavigationObserver.OnKeyUp -= KeyNavigationObserverOnKeyUp;
			_keyNavigationObserver.OnKeyUp += KeyNavigationObserverOnKeyUp;
		}

		private void KeyNavigationObserverOnKeyUp(object sender, KeyEventArgs keyEventArgs)
		{
			if (DisposedOrDisposing)
				return;

			if (!IsListening)
				return;

			// Keys act only for the instance that owns the scrub, or for any instance when none
			// owns it.
			if (!NeedToListenToChanges())
				return;

			var key = keyEventArgs.Key;
			if (HandleKeyPressed(key))
			{
				keyEventArgs.Handled = true;
			}
		}

		/// <summary>
		/// Up/Down give ±1, PageUp/PageDown ±11, and Home/End -32767 and +32767. Left, Right and
		/// every other key return false, so the key event stays unhandled.
		/// </summary>
		protected bool HandleKeyPressed(Key pressedKey)
		{
			if (DisposedOrDisposing)
				return false;

			if (pressedKey == Key.Down)
			{
				UpdateIndex(1);
				return true;
			}
			if (pressedKey == Key.Up)
			{
				UpdateIndex(-1);
				return true;
			}

			if (pressedKey == Key.Left || pressedKey == Key.Right)
			{
				return false;
			}

			if (pressedKey == Key.PageUp)
			{
				UpdateIndex(-10 - 1);
				return true;
			}
			if (pressedKey == Key.PageDown)
			{
				UpdateIndex(10 + 1);
				return true;
			}

			if (pressedKey == Key.Home)
			{
				UpdateIndex(short.MinValue + 1);
				return true;
			}
			if (pressedKey == Key.End)
			{
				UpdateIndex(short.MaxValue);
				return true;
			}

			return false;
		}

		private async void AssociatedObjectMouseEnter(object sender, MouseEventArgs e)
		{
			if (DisposedOrDisposing)
				return;

			if (!IsEnabled)
				return;

			if (!NeedToListenToChanges())
				return;

			// Wait for the mouse to finish moving
			await Task.Run(() =>
			{
				// Sleeps on a pool thread so the UI thread stays free; the checks below repeat
				// because disposal, IsEnabled or ownership may have changed during the 100 ms.
				System.Threading.Thread.Sleep(100);
			});

			if (DisposedOrDisposing)
				return;

			if (!IsEnabled)
				return;

			if (!NeedToListenToChanges())
				return;

			// Check again that the mouse is over the behavior
			if (!AssociatedObject.IsMouseOver)
				return;

			// Does nothing while the button is held, because a press has already set IsListening.
			TryStartListening();
		}

		private bool NeedToListenToChanges()
		{
			if (DisposedOrDisposing)
				return false;

			if (!IsEnabled)
				return false;

			if (_behaviorThatResponsibleForScrubbing == null)
				return true;

			if (ReferenceEquals(_behaviorThatResponsibleForScrubbing, this))
				return true;

			return false;
		}

		private bool TryStartListening()
		{
			if (DisposedOrDisposing)
				return false;

			// Do not start listening if the mouse is pressed
			if (!_isMousePressed)
			{
				IsListening = true;
				return true;
			}

			return false;
		}

		private void AssociatedObjectMouseLeave(object sender, MouseEventArgs e)
		{
			if (DisposedOrDisposing)
				return;

			if (!NeedToListenToChanges())
				return;

			// If the mouse moved away from the associated object, 
			// and the mouse is currently up it means that we don't need to listen anymore
			if (!_isMousePressed)
			{
				StopCalculatePosition();
			}
		}

		/// <summary>
		/// Frees the shared owner slot and clears IsListening, which fires AfterStopListening. Also
		/// removes the mouse hook and disposes the sampling timer so OnMouseMove stops running.
		/// </summary>
		private void StopCalculatePosition()
		{
			_behaviorThatResponsibleForScrubbing = null;

			IsListening = false;

			_isMousePressed = false;

			_mouseHook.Unhook();

			_calculateNewIndexToken?.Dispose();
			_calculateNewIndexToken = null;
		}

		private void MouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
		{
			if (DisposedOrDisposing)
				return;

			if (AssociatedObject == null)
				return;

			if (!NeedToListenToChanges())
				return;

			// Claiming ownership here blocks hover, leave, key and mouse-move handling in other
			// instances until StopCalculatePosition frees the slot.
			_behaviorThatResponsibleForScrubbing = this;
			IsListening = true;
			_isMousePressed = true;
			_positionOnClickDown = e.GetPosition(AssociatedObject);
			// From here on, moves and the button-up are seen through the hook rather than through
			// element events.
			_mouseHook.Hook();
		}

		private void MouseHookCallback(object sender, HookProcArgs hookProcArgs)
		{
			if (DisposedOrDisposing)
				return;

			if (!_isMousePressed)
			{
				StopCalculatePosition();
				return;
			}

			try
			{
				// Only code 0 (HC_ACTION) is processed; any other code returns without reading
				// LParam.
				if (hookProcArgs.Code != 0)
					return;

				var mouseHookStruct = (WIN32MOUSEHOOKSTRUCT)Marshal.PtrToStructure(hookProcArgs.LParam, typeof(WIN32MOUSEHOOKSTRUCT));

				// The timer is created once per press, on the first qualifying move; later moves
				// fall through because the token is already set.
				if (_calculateNewIndexToken == null && (int)hookProcArgs.WParam == WmMouseMove && !_lastPoint.Equals(mouseHookStruct.pt))
				{
					// the timer is here in order to reduce the number of events that are handled
					_calculateNewIndexToken = Observable
						.Interval(TimeSpan.FromMilliseconds(200))
						.Sample(TimeSpan.FromMilliseconds(400))
						.ObserveOnDispatcher()
						.Subscribe(_ =>

					{
						// Runs on the dispatcher about every 400 ms until the token is disposed,
						// stepping by the current offset each time. Holding the pointer still away
						// from the press point therefore keeps scrolling.
						OnMouseMove();
					});
				}
				else if ((int)hookProcArgs.WParam == WmLButtonUp)
				{
					// Left mouse button was up
					OnMouseButtonUp();
				}
			}
			catch (Exception exc)
			{
				// Exceptions from marshalling or from the timer setup are logged instead of
				// escaping the hook callback.
				ErrorNotificationLogger.LogException(exc);
			}
		}

		private void OnMouseButtonUp()
		{
			if (DisposedOrDisposing)
				return;

			StopCalculatePosition();
		}

		private void AssociatedObjectOnMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (DisposedOrDisposing)
				return;

			// Wheel turns are ignored while the left button is held, so the drag is the only
			// source of steps.
			if (Mouse.LeftButton == MouseButtonState.Pressed)
				return;

			// A standard notch of 120 gives 120/30 = 4, negated to -4, which EaseDelta turns into
			// -1, the same step as the Up key.
			var newIndexDelta = CalculateDelta(e.Delta / 30 * -1, MaxDistanceInPixels);
			if (newIndexDelta.HasValue && newIndexDelta != 0)
			{
				UpdateIndex(newIndexDelta.Value);
			}

			// Marked handled even when no step was applied, so the wheel turn does not bubble on
			// to scroll a containing element.
			e.Handled = true;
		}
		private void OnMouseMove()
		{
			if (DisposedOrDisposing)
				return;

			if (!NeedToListenToChanges())
				return;

			// Ends the scrub if the behavior is disabled or if the button was released without the
			// hook seeing it.
			if (!IsEnabled || Mouse.LeftButton != MouseButtonState.Pressed || !_isMousePressed)
			{
				StopCalculatePosition();
				return;
			}

			// Offset is measured from the press point and only Y is used: a 40 px drag down yields
			// +3 per tick, and 10 px up yields -1.
			var pointerOffset = Mouse.GetPosition(AssociatedObject) - _positionOnClickDown.Value;
			var newIndexDelta = CalculateDelta((int)pointerOffset.Y, MaxDistanceInPixels);
			if (newIndexDelta.HasValue && newIndexDelta != 0)
			{
				UpdateIndex(newIndexDelta.Value);
			}
		}

		/// <returns>If null, no changes are needed. If the value is not null, index should update</returns>
		private static int? CalculateDelta(int deltaIxPixels, double maxDistanceInPixels)
		{
			var delta = EaseDelta(deltaIxPixels, maxDistanceInPixels);
			return delta;
		}

		/// <summary>
		/// Buckets the pixel distance: 0 gives 0, 1–24 gives 1, 25–64 gives 3, and the input's sign
		/// is restored at the end.
		/// </summary>
		private static int EaseDelta(int deltaIxPixels, double maxDistanceInPixels)
		{
			var sign = Math.Sign(deltaIxPixels);

			if (sign == 0)
				return 0;

			var deltaInPixelsAbs = Math.Abs(deltaIxPixels);
			var normalizedDelta = 0;

			if (deltaInPixelsAbs < 25)
				normalizedDelta = 1;
			else if (deltaInPixelsAbs < 65)
				normalizedDelta = 3;
			else
			{
				var delta = deltaInPixelsAbs - 65;
				normalizedDelta = (2 ^ delta) + 3;
			}

			if (sign < 0)
				normalizedDelta = normalizedDelta * -1;

			return normalizedDelta;
		}

		/// <summary>
		/// Mirrors the subscriptions made in OnAttached; the key observer is null-checked because
		/// it is assigned only once OnAttached reaches that point.
		/// </summary>
		protected override void OnDetaching()
		{
			AssociatedObject.MouseLeftButtonDown -= MouseLeftButtonDownHandler;
			AssociatedObject.MouseEnter -= AssociatedObjectMouseEnter;
			AssociatedObject.MouseLeave -= AssociatedObjectMouseLeave;
			AssociatedObject.MouseWheel -= AssociatedObjectOnMouseWheel;

			_mouseHook.OnHookCallback -= MouseHookCallback;

			if (_keyNavigationObserver != null)
				_keyNavigationObserver.OnKeyUp -= KeyNavigationObserverOnKeyUp;

			base.OnDetaching();
		}

		private static ScrubbingBehavior ConvertToBehavior(DependencyObject dependencyObject)
		{
			return dependencyObject as ScrubbingBehavior;
		}

		/// <summary>
		/// One hook per behavior; Hook and Unhook are called for each press, while the callback
		/// subscription lasts from OnAttached until detaching.
		/// </summary>
		private readonly SystemHook _mouseHook = new SystemHook(Win32HookTypeEnum.WH_MOUSE);

		/// <summary>
		/// _disposing stays set while DisposeInternal runs so that re-entrant events return early.
		/// The finally block marks the object disposed even if teardown throws, which makes later
		/// calls do nothing.
		/// </summary>
		public void Dispose()
		{
			if (DisposedOrDisposing)
				return;

			_disposing = true;
			try
			{
				DisposeInternal();
			}
			finally
			{
				_disposing = false;
				_disposed = true;
			}
		}

		protected virtual void DisposeInternal()
		{
			AssociatedObject.MouseLeftButtonDown -= MouseLeftButtonDownHandler;
			AssociatedObject.MouseEnter -= AssociatedObjectMouseEnter;
			AssociatedObject.MouseLeave -= AssociatedObjectMouseLeave;
			AssociatedObject.MouseWheel -= AssociatedObjectOnMouseWheel;

			_mouseHook.OnHookCallback -= MouseHookCallback;
			_keyNavigationObserver.OnKeyUp -= KeyNavigationObserverOnKeyUp;
		}

		/// <summary>
		/// Subscription to the sampling timer; non-null means a drag is being tracked, and
		/// disposing it stops the OnMouseMove calls.
		/// </summary>
		private IDisposable _calculateNewIndexToken;
	}
}
