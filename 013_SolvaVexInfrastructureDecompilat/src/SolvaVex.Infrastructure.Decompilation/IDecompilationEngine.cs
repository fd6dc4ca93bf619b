namespace SolvaVex.Infrastructure.Decompilation
{
    public interface IDecompilationEngine
    {
        DecompiledMethod DecompileFrameCode(FrameMethodInfo f);
        DecompiledMethod GetIfItsAlreadyDecompiled(FrameMethodInfo stackFrameInfo);
    }
}
