// Stand-in for FluentCommandLineParser (Fclp.Internals.Extensions.UsefulExtension): string.IsNullOrWhiteSpace as an extension.
namespace Fclp.Internals.Extensions
{
    public static class UsefulExtension
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
