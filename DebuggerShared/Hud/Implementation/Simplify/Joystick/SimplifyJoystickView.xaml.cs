namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    /// <summary>The switch of the statement's display: highlighted by SolvaVex or not.</summary>
    public partial class SimplifyJoystickView
    {
        public SimplifyJoystickView()
        {
            InitializeComponent();
        }
    }
}
