/*
 * Tags a class once with two types; neither is kept by the instance, so both exist only in usage
 * metadata.
 */
using System;

namespace _CodeGeneration.Bridge
{
    [AttributeUsage(
        AttributeTargets.Class,
        Inherited = false,
        AllowMultiple = false)]
    public sealed class GenImplementWithAttribute : Attribute
    {
        public GenImplementWithAttribute(
            Type @interface,
            Type implementer)
        {
        }
    }
}
