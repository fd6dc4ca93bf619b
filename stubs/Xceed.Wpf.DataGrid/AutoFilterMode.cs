// Stands in for Xceed's AutoFilterMode: how a data grid view combines its auto-filter values.
namespace Xceed.Wpf.DataGrid
{
    public enum AutoFilterMode
    {
        None,
        And,
        Or
    }
}
