using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DebuggerShared.Helpers.License
{
    /// <summary>
    /// The licence as the sign-in left it in the user's licence file. Stands in for the sign-in service (billing is
    /// not part of this program): without a licence file nothing is signed in, and no key is ever made up here.
    /// </summary>
    public class LicenseData : ILicenseData
    {
        public static string LicenseFilePath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolvaVex", "License.json");

        [JsonProperty] public string LicensedEmail { get; private set; }
        [JsonProperty] public string OrganizationId { get; private set; }
        [JsonProperty] public string Key { get; private set; }
        [JsonProperty] public DateTime ExpirationDate { get; private set; }

        [JsonIgnore]
        public bool IsLoggedIn => !string.IsNullOrEmpty(LicensedEmail) && !string.IsNullOrEmpty(Key);

        [JsonIgnore]
        public bool IsValid => IsLoggedIn && ExpirationDate.ToUniversalTime() > DateTime.UtcNow;

        public Task<string> AllowTemporaryLogIn() => Task.FromResult(IsLoggedIn ? Key : null);

        public static LicenseData Read()
        {
            if (!File.Exists(LicenseFilePath))
                return new LicenseData();
            return JsonConvert.DeserializeObject<LicenseData>(File.ReadAllText(LicenseFilePath)) ?? new LicenseData();
        }
    }
}
