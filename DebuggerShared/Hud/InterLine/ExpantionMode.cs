namespace DebuggerShared.Hud.InterLine
{
    /// <summary>How an annotation between the lines opens up.</summary>
    public enum ExpantionMode
    {
        /// <summary>Shown, without an expander.</summary>
        Visible,
        /// <summary>Expanded unless the user collapsed it.</summary>
        RegularExpanded,
        AlwaysExpanded,
        /// <summary>Widens when its content needs more room than the line gives.</summary>
        ExtendWidthIfNeeded,
        /// <summary>Expands when scheduled (at a break) and when the user opens it.</summary>
        ScheduledAndUser,
        /// <summary>Follows the user's settings.</summary>
        UserPrefrences,
        /// <summary>Its expander's popup is always shown.</summary>
        ExpanderPopupAlwaysShown
    }
}
