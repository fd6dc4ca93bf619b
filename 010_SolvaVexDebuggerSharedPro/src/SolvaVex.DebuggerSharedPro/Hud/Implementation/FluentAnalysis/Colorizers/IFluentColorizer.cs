/*
 * Pairs an Annotate step with a ClearAnnotation step that undoes it.
 */
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Colorizers
{
    public interface IFluentColorizer
    {
        void Annotate();

        void ClearAnnotation();
    }
}
