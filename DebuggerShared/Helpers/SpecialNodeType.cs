namespace DebuggerShared.Helpers
{
    // What a watch node stands for when it is not a plain member of its parent: the debugger's own grouping nodes
    // ("Raw View", "Results View", "Static members", "Non-Public members", the base-class node "base {T}") and
    // collection elements ("[3]").
    public enum SpecialNodeType
    {
        None,
        NotSpecial = None,
        CollectionElement,
        Enumerable,
        TypeOfFormat,
        RawView,
        StaticMembers,
        NonPublicMembers,
        DynamicView
    }
}
