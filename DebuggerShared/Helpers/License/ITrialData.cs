using System.ComponentModel;

namespace DebuggerShared.Helpers.License
{
    /// <summary>The user's licence (or trial) state; raises PropertyChanged when it changes.</summary>
    public interface ITrialData : INotifyPropertyChanged
    {
        ILicenseData LicenseData { get; }

        /// <summary>Whether the licensed features may run now: a licence was signed in and has not run out.</summary>
        bool IsTrialOrLicenseValid { get; }
    }
}
