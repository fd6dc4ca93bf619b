using DebuggerShared;
using DebuggerShared.Helpers.License;
using DebuggerShared.Services;
using Moq;
using SolvaVex.Tests.Breakpoints;
using Xunit;

namespace SolvaVex.Tests.Margin
{
    [Collection("Visual Studio services")]
    public class MarginItemsFeatureToggleTests
    {
        [Fact]
        public void TheQuickActionsMarginIsOnOnlyWhileTheTrialOrLicenceIsValid()
        {
            var visualStudio = new FakeVisualStudio();
            VisualStudioServices.Initialize(visualStudio);
            Assert.True(BugAidSettings.Default.IsContextActionsEnabled);

            visualStudio.ComponentModel.Setup(m => m.GetService<ITrialData>()).Returns(new TrialData());
            Assert.False(new MarginItemsFeatureToggle().IsEnabled);

            visualStudio.ComponentModel.Setup(m => m.GetService<ITrialData>()).Returns(Mock.Of<ITrialData>(t => t.IsTrialOrLicenseValid));
            Assert.True(new MarginItemsFeatureToggle().IsEnabled);
        }
    }
}
