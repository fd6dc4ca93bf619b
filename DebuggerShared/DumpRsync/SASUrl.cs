namespace DumpRsync
{
    /// <summary>
    /// The shared-access address the cloud debugger server hands out for uploading one file.
    /// </summary>
    public class SASUrl
    {
        public string Url { get; set; }
    }
}
