// Stand-in for the ReflectionMagic library (not served by the package registry here):
// AsDynamic() wraps an object so that dynamic code reaches its private and public members by reflection.
namespace ReflectionMagic
{
    public static class PrivateReflectionUsingDynamicExtensions
    {
        public static dynamic AsDynamic(this object o)
        {
            return PrivateReflectionDynamicObject.WrapObjectIfNeeded(o);
        }
    }
}
