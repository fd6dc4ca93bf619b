using System;

namespace DebuggerShared.Helpers.Exceptions
{
    /// <summary>A failure in SolvaVex's own logic; says whether the error report should be sent.</summary>
    public class SolvaVexException : Exception
    {
        public enum ReportingSettingEnum
        {
            Report,
            DontReport
        }

        public SolvaVexException(string message, Exception innerException = null, ReportingSettingEnum reportingSetting = ReportingSettingEnum.Report)
            : base(message, innerException)
        {
            ReportingSetting = reportingSetting;
        }

        public ReportingSettingEnum ReportingSetting { get; }
    }
}
