namespace DebuggerShared.Hud.InterLine
{
    /// <summary>The plainest annotation of an expression's value (an <c>ExpressionViewModel</c>): "expression = value".</summary>
    public partial class ExpressionValueView
    {
        public ExpressionValueView()
        {
            InitializeComponent();
        }
    }
}
