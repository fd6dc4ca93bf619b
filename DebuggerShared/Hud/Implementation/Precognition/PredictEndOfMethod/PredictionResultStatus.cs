namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>How far a prediction got.</summary>
    public enum PredictionResultStatus
    {
        /// <summary>The method ran to its end.</summary>
        Success,
        /// <summary>The prediction was cut (the method ran too long): what ran before is shown.</summary>
        PartialFailure,
        /// <summary>The method threw while it ran: what ran before the exception is shown.</summary>
        CompleteFailure,
        /// <summary>The method could not be run at all (it did not compile, or is not supported).</summary>
        Failure
    }
}
