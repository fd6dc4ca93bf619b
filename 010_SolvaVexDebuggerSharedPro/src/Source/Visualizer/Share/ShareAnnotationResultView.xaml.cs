/*
 * Code-behind for the share result view; its constructor loads the XAML-defined content.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.Share
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ShareView.xaml
    /// </summary>
    public partial class ShareAnnotationResultView : UserControl
    {
        public ShareAnnotationResultView()
        {
            this.InitializeComponent();
        }
    }
}
