using System.ComponentModel;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class PropertyChangedEventHandlerExtensions
    {
        /// <summary>Tells the handlers, if any, that <paramref name="propertyName"/> of <paramref name="sender"/> changed.</summary>
        public static void Fire(this PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }
    }
}
