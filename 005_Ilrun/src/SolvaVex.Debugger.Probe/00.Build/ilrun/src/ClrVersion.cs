using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using FieldInfo = Microsoft.VisualStudio.Debugger.Metadata.FieldInfo;

namespace Ilrun
{
    /// <summary>
    /// What differs between versions of the CLR the interpreted code runs on: how reflection objects and primitives
    /// are represented as slots, and which BCL methods are hooked. <see cref="ClrVersionUtility.GetClrVersion"/>
    /// picks the subclass (ClrVersion35, ClrVersion40, ClrVersion45 ...) for a host.
    /// </summary>
    internal abstract class ClrVersion
    {
        private readonly IHost m_host;

        protected ClrVersion(IHost host)
        {
            m_host = host;
        }

        internal IHost Host
        {
            get { return m_host; }
        }

        internal ITypeUniverse TypeUniverse
        {
            get { return m_host.TypeUniverse; }
        }

        internal abstract Slot GetSlotForType(Type type);
        internal abstract Slot GetSlotForField(FieldInfo field);
        internal abstract Slot GetSlotForMethod(MethodBase method);
        internal abstract Slot GetSlotForAssembly(Assembly assembly);
        internal abstract Slot GetSlotForModule(Module module);
        internal abstract Slot GetSlotForPrimitive(PrimitiveValue pv);
        internal abstract bool IsTransparentProxy(Type type);
        internal abstract KnownType GetTypeForRuntimeReflectionObject(ReflectionObjectType type);
        internal abstract ReflectionObjectType GetReflectionObjectType(Type runtimeType);
        internal abstract MethodHookDelegate TryGetHook(MethodBase method);
        internal abstract RuntimeAddedMethodInfo GetHookedInterfaceMethod(MethodBase method, Type slotType);
        internal abstract Slot GetFieldOfPrimitive(Slot value, FieldInfo field);
        internal abstract void GetBytesOfIntPtr(Slot sIntPtr, byte[] buffer, int bufferOffset, int slotOffset, int length);
        internal abstract FieldInfo GetIntPtrValueField(Type intPtrType);
    }
}
