// Stand-in for SolvaVex.Newtonsoft.Json, the shim's renamed Json.NET with its internals (not served by any registry):
// the internal JsonWriter.ContainerPath and JsonWriter.Top, read from the served writer.
using System.Reflection;

namespace Newtonsoft.Json
{
    public static class JsonWriterExtensions
    {
        private static readonly PropertyInfo ContainerPathProperty = typeof(JsonWriter).GetProperty("ContainerPath", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly PropertyInfo TopProperty = typeof(JsonWriter).GetProperty("Top", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The path of the container being written, without the current property or index.</summary>
        public static string ContainerPath(this JsonWriter writer)
        {
            return (string)ContainerPathProperty.GetValue(writer);
        }

        /// <summary>How many containers are open.</summary>
        public static int Top(this JsonWriter writer)
        {
            return (int)TopProperty.GetValue(writer);
        }
    }
}
