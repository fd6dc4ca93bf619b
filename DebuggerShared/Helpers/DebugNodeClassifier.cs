using System;

namespace DebuggerShared.Helpers
{
    // Tells the debugger's grouping nodes and collection elements from members, by the name the debugger shows.
    public static class DebugNodeClassifier
    {
        public static SpecialNodeType GetSpecialMemberType(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
                return SpecialNodeType.None;

            switch (displayName)
            {
                case "Results View":
                    return SpecialNodeType.Enumerable;
                case "Raw View":
                    return SpecialNodeType.RawView;
                case "Static members":
                    return SpecialNodeType.StaticMembers;
                case "Non-Public members":
                    return SpecialNodeType.NonPublicMembers;
                case "Dynamic View":
                    return SpecialNodeType.DynamicView;
            }

            if (displayName.StartsWith("base {", StringComparison.Ordinal) && displayName.EndsWith("}", StringComparison.Ordinal))
                return SpecialNodeType.TypeOfFormat;

            if (DebuggerNameAndValueStringParser.IsCollectionIndex(displayName))
                return SpecialNodeType.CollectionElement;

            return SpecialNodeType.None;
        }
    }
}
