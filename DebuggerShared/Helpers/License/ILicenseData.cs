using System.Threading.Tasks;

namespace DebuggerShared.Helpers.License
{
    /// <summary>The signed-in licence: who holds it and the key that lets the web pages sign the same user in.</summary>
    public interface ILicenseData
    {
        bool IsLoggedIn { get; }
        string LicensedEmail { get; }
        string OrganizationId { get; }

        /// <summary>The key a browser page signs in with; null when no licence is signed in.</summary>
        Task<string> AllowTemporaryLogIn();
    }
}
