// Stand-in for ApprovalTests 3 (ApprovalTests.Reporters.VisualStudioReporter): Visual Studio's own diff view (devenv /diff).
namespace ApprovalTests.Reporters
{
    public class VisualStudioReporter : GenericDiffReporter
    {
        public VisualStudioReporter()
            : base(@"Microsoft Visual Studio\2019\Community\Common7\IDE\devenv.exe", "/diff \"{0}\" \"{1}\"")
        {
        }
    }
}
