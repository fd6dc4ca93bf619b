using System;

namespace PredictTestResource
{
    public class ThrowingRun : IRun
    {
        public void Run()
        {
            throw new InvalidOperationException("ThrowingRun failed on purpose");
        }
    }
}
