namespace PredictTestResource
{
    public interface IRun
    {
        void Run();
    }
}
