using System.Collections.Generic;
using System.Windows;
using DebuggerShared.Services;

namespace DebuggerShared.Hud.InterLine
{
    /// <summary>Makes the view of an inter-line annotation, bound to a view model of the target it annotates.</summary>
    public abstract class InterlineAnnotationAdornmentFactory : DebuggerShared.Hud.Implementation.Identifier.AdornmentFactory
    {
        private readonly Dictionary<VisualizationTarget, FrameworkElement> _views = new Dictionary<VisualizationTarget, FrameworkElement>();

        /// <summary>Whether a target keeps its view while it stays visualized (the editor asks again on each layout).</summary>
        protected virtual bool CacheAdornmentViews => true;

        protected abstract FrameworkElement CreateView();

        public FrameworkElement CreateAdornment(VisualizationTarget visualizationTarget)
        {
            FrameworkElement view;
            if (CacheAdornmentViews && _views.TryGetValue(visualizationTarget, out view))
            {
                return view;
            }
            view = CreateView();
            view.DataContext = CreateViewModel(visualizationTarget);
            if (CacheAdornmentViews)
            {
                _views[visualizationTarget] = view;
            }
            return view;
        }

        /// <summary>Forgets the view of a target that is no longer visualized.</summary>
        public void Release(VisualizationTarget visualizationTarget)
        {
            _views.Remove(visualizationTarget);
        }
    }
}
