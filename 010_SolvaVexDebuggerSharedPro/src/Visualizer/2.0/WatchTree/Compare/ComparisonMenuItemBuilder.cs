/*
 * Builds the context-menu entry for ComparisonCommand. It picks the icon and header text from the
 * candidate's kind, so saved values look different from every other kind of candidate.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Compare
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ComparisonCandidateMenuItemBuilder : OzCommandMenuItemBuilder<ComparisonContextData>
    {
        [ImportingConstructor]
        public ComparisonCandidateMenuItemBuilder(ComparisonCommand command) : base(command)
        {
        }

        protected override string GetIcon(ComparisonContextData context)
        {
            // Only Saved candidates get the save-value icon. LeftSide, GeneralSubjectChild and any
            // other kind share the compare-with-left-side icon.
            switch (context.Candidate.ComparisonCandidateType)
            {
                case ComparisonCandidateType.Saved:
                    return nameof(Resources.Resources.WatchMenu_SaveValue);
                case ComparisonCandidateType.LeftSide:
                case ComparisonCandidateType.GeneralSubjectChild:
                default:
                    return nameof(Resources.Resources.QuickActions_CompareWithLeftSide);
            }
        }
        protected override RichText GetHeader(ComparisonContextData context)
        {
            string header;
            // Saved candidates get their own wording. In both formats the {0} slot is for the
            // candidate name passed to MakeHeader below.
            if (context.Candidate.ComparisonCandidateType == ComparisonCandidateType.Saved)
            {
                header = "Compare With Saved Value: {0}";
            }
            else
            {
                header = "Compare With: {0}";
            }

            return MakeHeader(header, false, context.Candidate.Name);
        }
    }
}
