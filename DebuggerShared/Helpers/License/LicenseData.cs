// Stand-in for SolvaVex's sign-in and licence service, which is not part of this program: it always refuses.
// Nobody is signed in, no licence is valid, and no key is made; nothing on this machine can change that.
using System.Threading.Tasks;

namespace DebuggerShared.Helpers.License
{
    public class LicenseData : ILicenseData
    {
        public bool IsLoggedIn => false;

        public string LicensedEmail => null;

        public string OrganizationId => null;

        public Task<string> AllowTemporaryLogIn() => Task.FromResult<string>(null);
    }
}
