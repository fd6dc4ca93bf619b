/*
 * Exposes the current recursion depth for binding: a single shared instance follows the analyzer's
 * RecursionDepthChanged event and raises change notifications for the depth and for the flag
 * derived from it.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Services;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Recursion
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RecursionAnnotationViewModel : ObservableObject
    {
        [ImportingConstructor]
        public RecursionAnnotationViewModel(RecursionDepthAnalyzer recursionDepthAnalyzer)
        {
            try
            {
                // If subscribing fails, the error is logged without UI and not rethrown, and the
                // depth stays at zero.
                recursionDepthAnalyzer.RecursionDepthChanged += OnRecursionDepthChanged;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }
        /// <summary>
        /// Depth 1 gives false; depth 2 or more gives true.
        /// </summary>
        public bool IsInRecursion => RecursionDepth > 1;
        private int _recursionDepth;
        public int RecursionDepth
        {
            get{ return _recursionDepth; }
            set
            {
                // Equal values return early, so no notification fires; a real change raises both
                // properties because IsInRecursion is derived from the depth.
                if (value == _recursionDepth)
                    return;
                _recursionDepth = value;
                RaisePropertyChanged(nameof(RecursionDepth));
                RaisePropertyChanged(nameof(IsInRecursion));
            }
        }

        private void OnRecursionDepthChanged(object sender, RecursionDepthChangedEventArgs e)
        {
            RecursionDepth = e.Depth;         
        }
    }

}
