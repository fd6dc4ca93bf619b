using System.Collections.Generic;
using System.IO;
using DebuggerShared;
using DebuggerShared.Commands.Compare;
using DebuggerShared.Visualizer.Dialogs.Options;
using SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.Options;
using Xunit;

namespace SolvaVex.Tests.Dialogs
{
    [Collection("Settings file")]
    public class OptionsViewModelTests
    {
        private class CompareTools : ICompareToolsFinder
        {
            public List<string> GetCompareTools() => new List<string> { "Visual Studio" };

            public string GetSelectedCompareTool() => "Visual Studio";
        }

        [Fact]
        public void ChangesReachTheSettingsOnlyOnOkAndResetLocationPutsTheBoxesBelowTheLine()
        {
            var settingsFile = Path.Combine(Path.GetTempPath(), "SolvaVexOptionsTest" + System.Guid.NewGuid() + ".json");
            var oldSettingsFile = ElviRioSettings.SettingsFilePath;
            var settings = BugAidSettings.Default;
            var oldAbove = settings.SimplifyBoxesShouldBeAboveLine;
            ElviRioSettings.SettingsFilePath = settingsFile;
            settings.SimplifyBoxesShouldBeAboveLine = false;
            try
            {
                var cancelled = new OptionsViewModel(OptionsTabEnum.HUD, new CompareTools());
                cancelled.SimplifyBoxesShouldBeAboveLine = true;
                cancelled.CancelCommand.Execute(null);
                Assert.False(settings.SimplifyBoxesShouldBeAboveLine);

                var accepted = new OptionsViewModel(OptionsTabEnum.solvaVex, new CompareTools());
                Assert.False(accepted.HudViewModel.ResetPositionCommand.CanExecute(null));
                accepted.SimplifyBoxesShouldBeAboveLine = true;
                accepted.OkCommand.Execute(null);
                Assert.True(settings.SimplifyBoxesShouldBeAboveLine);
                Assert.True(accepted.OptionsFinishedSuccessfully);

                var reset = new OptionsViewModel(OptionsTabEnum.HUD, new CompareTools());
                Assert.True(reset.HudViewModel.ResetPositionCommand.CanExecute(null));
                reset.HudViewModel.ResetPositionCommand.Execute(null);
                Assert.True(settings.SimplifyBoxesShouldBeAboveLine);
                reset.OkCommand.Execute(null);
                Assert.False(settings.SimplifyBoxesShouldBeAboveLine);
            }
            finally
            {
                ElviRioSettings.SettingsFilePath = oldSettingsFile;
                settings.SimplifyBoxesShouldBeAboveLine = oldAbove;
                File.Delete(settingsFile);
            }
        }
    }
}
