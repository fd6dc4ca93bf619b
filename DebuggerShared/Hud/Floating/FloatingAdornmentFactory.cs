using System.Collections.Generic;
using System.Windows;
using DebuggerShared.Services;

namespace DebuggerShared.Hud.Floating
{
    /// <summary>Makes the floating adornment of a target: its view, bound to a view model of the target.</summary>
    public abstract class FloatingAdornmentFactory
    {
        private readonly Dictionary<VisualizationTarget, FrameworkElement> _views = new Dictionary<VisualizationTarget, FrameworkElement>();

        /// <summary>Whether a target keeps its view while it stays visualized.</summary>
        protected virtual bool CacheAdornmentViews { get; } = true;

        protected abstract FrameworkElement CreateView();

        public abstract ObservableObject CreateViewModel(VisualizationTarget visualizationTarget);

        public virtual FloatingAdornmentTag Create(double offset, VisualizationTarget target, FloatingPositioning floatingPositioning)
        {
            FrameworkElement view;
            if (!CacheAdornmentViews || !_views.TryGetValue(target, out view))
            {
                view = CreateView();
                view.DataContext = CreateViewModel(target);
                if (CacheAdornmentViews)
                {
                    _views[target] = view;
                }
            }
            return new FloatingAdornmentTag(target, view, offset, floatingPositioning);
        }

        /// <summary>Forgets the view of a target that is no longer visualized.</summary>
        public void Release(VisualizationTarget target)
        {
            _views.Remove(target);
        }
    }
}
