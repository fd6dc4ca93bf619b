using System.Runtime.CompilerServices;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    /// <summary>
    /// Picks the <see cref="ClrVersion"/> for a host from its system assembly, once per host.
    /// </summary>
    internal static class ClrVersionUtility
    {
        private static readonly ConditionalWeakTable<IHost, ClrVersion> s_versions = new ConditionalWeakTable<IHost, ClrVersion>();

        internal static ClrVersion GetClrVersion(IHost host)
        {
            return s_versions.GetValue(host, CreateClrVersion);
        }

        private static ClrVersion CreateClrVersion(IHost host)
        {
            if (host.IsClrNativeCompilation())
            {
                return new ClrVersionPN(host);
            }

            Assembly system = host.TypeUniverse.GetSystemAssembly();
            if (system.GetName().Version.Major < 4)
            {
                return new ClrVersion35(host);
            }

            // 4.5 added the async method builders to mscorlib; 4.5.1 and later share its hooks.
            if (system.GetType("System.Runtime.CompilerServices.AsyncTaskMethodBuilder", false) == null)
            {
                return new ClrVersion40(host);
            }
            return new ClrVersion451(host);
        }

        /// <summary>
        /// The metadata object (Type, MethodBase, FieldInfo, PropertyInfo, Module, Assembly, ParameterInfo) that a
        /// reflection object slot stands for, or null when the slot is not one.
        /// </summary>
        internal static object GetReflectionObject(Slot slot)
        {
            ClrVersion version = GetClrVersion(slot.Host);
            ReflectionObjectType kind = version.GetReflectionObjectType(slot.GetTypeX());
            // The slots the ClrVersion makes itself carry the types it gives for runtime reflection objects.
            for (ReflectionObjectType t = ReflectionObjectType.Type; kind == ReflectionObjectType.None && t <= ReflectionObjectType.ParameterInfo; t++)
            {
                if (slot.GetTypeX().IsKnownType(version.GetTypeForRuntimeReflectionObject(t)))
                {
                    kind = t;
                }
            }

            switch (kind)
            {
                case ReflectionObjectType.Type:
                    return slot.GetTypeWorker();
                case ReflectionObjectType.Method:
                case ReflectionObjectType.Constructor:
                    return slot.GetMethodWorker();
                case ReflectionObjectType.Field:
                    return slot.GetFieldWorker();
                case ReflectionObjectType.Property:
                    return slot.GetPropertyWorker();
                case ReflectionObjectType.Module:
                    return slot.GetModuleWorker();
                case ReflectionObjectType.Assembly:
                    return slot.GetAssemblyWorker();
                case ReflectionObjectType.ParameterInfo:
                    return slot.GetParameterWorker();
                default:
                    return null;
            }
        }
    }
}
