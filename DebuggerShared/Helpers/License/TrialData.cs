using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;

namespace DebuggerShared.Helpers.License
{
    /// <summary>The licence state, read from the licence file and read again when the file changes.</summary>
    [Export(typeof(ITrialData))]
    public class TrialData : ITrialData, IDisposable
    {
        private readonly FileSystemWatcher _watcher;
        private LicenseData _licenseData;

        public TrialData()
        {
            _licenseData = License.LicenseData.Read();
            var folder = Path.GetDirectoryName(License.LicenseData.LicenseFilePath);
            if (Directory.Exists(folder))
            {
                _watcher = new FileSystemWatcher(folder, Path.GetFileName(License.LicenseData.LicenseFilePath));
                _watcher.Changed += OnLicenseFileChanged;
                _watcher.Created += OnLicenseFileChanged;
                _watcher.Deleted += OnLicenseFileChanged;
                _watcher.EnableRaisingEvents = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ILicenseData LicenseData => _licenseData;

        public bool IsTrialOrLicenseValid => _licenseData.IsValid;

        private void OnLicenseFileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                _licenseData = License.LicenseData.Read();
            }
            catch (IOException)
            {
                return;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LicenseData)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsTrialOrLicenseValid)));
        }

        public void Dispose() => _watcher?.Dispose();
    }
}
