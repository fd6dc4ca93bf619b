using System.Threading;

namespace PredictTestResource
{
    public class RecordedRun : IRun
    {
        private static int runCount;

        public static int RunCount => runCount;

        public void Run()
        {
            Interlocked.Increment(ref runCount);
        }
    }
}
