using System.Collections.Generic;
using System.IO;
using System.Linq;
using DebuggerShared;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using Xunit;

namespace SolvaVex.Tests.Compare
{
    // The settings file path is static: the tests that point it elsewhere run one at a time.
    [Collection("Settings file")]
    public class SavedSnapshotsManagerTests
    {
        [Fact]
        public void SnapshotsWhoseFilesAreGoneAndDeletedOnesLeaveTheSettings()
        {
            var settingsFile = Path.Combine(Path.GetTempPath(), "SolvaVexSnapshotsTest" + System.Guid.NewGuid() + ".json");
            var kept = Path.GetTempFileName();
            var oldSettingsFile = ElviRioSettings.SettingsFilePath;
            var settings = ElviRioSettings.Default;
            var oldSavedValues = settings.SavedValues;
            ElviRioSettings.SettingsFilePath = settingsFile;
            settings.SavedValues = new List<SavedValueUniques>
            {
                new SavedValueUniques { Name = "order at 10:00", Type = "Shop.Order", FilePath = kept },
                new SavedValueUniques { Name = "order at 09:00", Type = "Shop.Order", FilePath = kept + ".gone" }
            };
            try
            {
                var manager = new SavedSnapshotsManager(null);
                var deleted = new List<string>();
                manager.ValueDeleted += (sender, args) => deleted.Add(args.Name);

                manager.ClearOldSnapshots(null, null);
                Assert.Equal(new[] { "order at 09:00" }, deleted);
                Assert.Equal(new[] { "order at 10:00" }, settings.SavedValues.Select(v => v.Name));

                manager.RemoveValue("order at 10:00");
                Assert.Equal(new[] { "order at 09:00", "order at 10:00" }, deleted);
                Assert.Empty(settings.SavedValues);
                Assert.False(File.Exists(kept));
                Assert.DoesNotContain("order at 10:00", File.ReadAllText(settingsFile));

                manager.RemoveValue("never saved");
                Assert.Equal(2, deleted.Count);
            }
            finally
            {
                ElviRioSettings.SettingsFilePath = oldSettingsFile;
                settings.SavedValues = oldSavedValues;
                File.Delete(settingsFile);
                File.Delete(kept);
            }
        }
    }
}
