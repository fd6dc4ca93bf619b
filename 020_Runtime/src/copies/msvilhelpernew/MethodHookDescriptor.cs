/*
 * Pairs an assembly, class and method name with the delegate to attach to that method, as a value
 * whose fields are set only by its constructor.
 */
namespace Ilrun
{
    internal struct MethodHookDescriptor
    {
        public readonly string AssemblyName;
        public readonly string ClassName;
        public readonly string MethodName;
        public readonly MethodHookDelegate Delegate;

        public MethodHookDescriptor(
            string assemblyName,
            string className,
            string methodName,
            MethodHookDelegate @delegate)
        {
            this.AssemblyName = assemblyName;
            this.ClassName = className;
            this.MethodName = methodName;
            this.Delegate = @delegate;
        }
    }
}
