using System.ComponentModel.Composition;
using DebuggerShared.Hud;
using DebuggerShared.Hud.InterLine;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.PostException
{
    /// <summary>Shows the exception the debugger stopped on above the line that threw or caught it.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PostExceptionVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        protected PostExceptionVisualization(OpenTextViewCollection openTextViewCollection, PostExceptionAdornmentFactory adornmentFactory,
            PostExceptionTaggerProvider taggerProvider)
            : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }
    }
}
