namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.PostException
{
    public partial class PostExceptionView
    {
        public PostExceptionView()
        {
            InitializeComponent();
        }
    }
}
