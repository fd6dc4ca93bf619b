namespace DebuggerShared.Hud.InterLine
{
    /// <summary>The view model of an annotation shown between the lines of code.</summary>
    public interface IInterlineViewModel
    {
        bool IsVisible { get; }

        /// <summary>Whether the annotation widens to the width of the annotations below it.</summary>
        bool ShouldExpandWidthBasedOnItemsBelowIt { get; }

        ExpantionMode ExpantionMode { get; }
    }
}
