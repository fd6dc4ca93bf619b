namespace DebuggerShared.Services
{
    /// <summary>A Visual Studio command about to run: its argument, and whether a listener handled it (then it does not run).</summary>
    public class BeforeCommandExecutionEventArg : System.EventArgs
    {
        public BeforeCommandExecutionEventArg(object parameter)
        {
            Parameter = parameter;
        }

        public object Parameter { get; }

        public bool Handled { get; set; }
    }
}
