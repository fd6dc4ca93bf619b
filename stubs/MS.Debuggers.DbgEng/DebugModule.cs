// Stands in for a module of the Windows debugger engine (MS.Debuggers.DbgEng): a module of the target process,
// named as the debugger names it (file name without "lib" prefix and extension: libcoreclr.so reads as "coreclr").

namespace MS.Debuggers.DbgEng
{
    public class DebugModule
    {
        public DebugModule(string path)
        {
            Path = path;
            Name = ModuleName(System.IO.Path.GetFileName(path));
        }

        public string Name { get; }

        public string Path { get; }

        private static string ModuleName(string fileName)
        {
            var so = fileName.IndexOf(".so", System.StringComparison.Ordinal);
            var name = so > 0 && (so + 3 == fileName.Length || fileName[so + 3] == '.')
                ? fileName.Substring(0, so)
                : System.IO.Path.GetFileNameWithoutExtension(fileName);
            return name.StartsWith("lib") && name.Length > 3 ? name.Substring(3) : name;
        }
    }
}
