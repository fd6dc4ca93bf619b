using System.ComponentModel.Composition;

namespace DebuggerShared.Visualizer.Factory
{
    /// <summary>The about window's presenter the menu command builders are given; nothing asks it to show the window yet.</summary>
    [Export(typeof(IAboutWindowPresenter))]
    public class AboutWindowPresenter : IAboutWindowPresenter
    {
    }
}
