namespace P_F_A
{
    /// <summary>
    /// How an operator's results are shown: what it consumed, what its lambda saw and what it produced.
    /// </summary>
    public enum ExtensionRepresentationType
    {
        Unknown,
        NoInput,
        Source,
        Projection,
        Selector,
        SelectorAction,
        Countinuation,
        Contains,
        Independent,
        TerminationOperator,
        DestinationAction,
        DestinationListAction,
        ConsumedSourceOnly,
        ConsumedSourceHollow,
        ConsumedSourceProduceEmpty,
        ConsumedSourceProducedWithOrder,
        ConsumedProjectionProduced
    }
}
