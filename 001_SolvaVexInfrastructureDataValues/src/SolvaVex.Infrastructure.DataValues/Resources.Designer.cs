using System.Globalization;
using System.Resources;

namespace SolvaVex.Infrastructure.DataValues
{
    /// <summary>
    /// Strongly typed access to Resources.resx (embedded as SolvaVex.Infrastructure.DataValues.Resources).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("SolvaVex.Infrastructure.DataValues.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static string NotAvailableText => ResourceManager.GetString("NotAvailableText", Culture);
    }
}
