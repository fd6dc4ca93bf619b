using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Hud.Floating
{
    /// <summary>Shows an adornment floating by the line of each target, in every open editor of the target's file.</summary>
    public abstract class FloatingVisualization : EditorHudVisualization
    {
        private readonly FloatingAdornmentFactory _adornmentFactory;
        private readonly FloatingAdornmentManagerFactory _adornmentManagerFactory;

        protected FloatingVisualization(OpenTextViewCollection openTextViewCollection, FloatingAdornmentFactory adornmentFactory,
            FloatingAdornmentManagerFactory adornmentManagerFactory)
            : base(openTextViewCollection)
        {
            _adornmentFactory = adornmentFactory;
            _adornmentManagerFactory = adornmentManagerFactory;
        }

        protected abstract FloatingPositioning FloatingPositioning { get; }

        protected abstract double HorizontalOffset { get; }

        protected abstract double VerticalOffset { get; }

        protected override void Show(IWpfTextView view, VisualizationTarget target)
        {
            FloatingAdornmentTag tag = _adornmentFactory.Create(HorizontalOffset, target, FloatingPositioning);
            tag.VerticalOffset = VerticalOffset;
            _adornmentManagerFactory.GetManager(view).Add(tag);
        }

        protected override void Hide(IWpfTextView view, VisualizationTarget target)
        {
            _adornmentManagerFactory.GetManager(view).Remove(target);
        }

        protected override void Forget(VisualizationTarget target)
        {
            _adornmentFactory.Release(target);
        }
    }
}
