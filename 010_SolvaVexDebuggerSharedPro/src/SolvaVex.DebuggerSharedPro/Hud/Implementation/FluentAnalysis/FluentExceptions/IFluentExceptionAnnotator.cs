/*
 * Pairs an Annotate step with a ClearAnnotation step that undoes it.
 */
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.FluentExceptions
{
    public interface IFluentExceptionAnnotator
    {
        void Annotate();

        void ClearAnnotation();
    }
}
