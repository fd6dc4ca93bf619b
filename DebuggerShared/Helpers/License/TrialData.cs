// Stand-in for SolvaVex's licence and trial check against its licence service (not part of this program): the service
// always refuses, so the trial-protected features stay locked.
using System.ComponentModel;
using System.ComponentModel.Composition;

namespace DebuggerShared.Helpers.License
{
    [Export(typeof(ITrialData))]
    public class TrialData : ITrialData
    {
        private readonly LicenseData _licenseData = new LicenseData();

        // The licence service never changes its answer, so this is never raised.
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

        public ILicenseData LicenseData => _licenseData;

        public bool IsTrialOrLicenseValid => false;
    }
}
