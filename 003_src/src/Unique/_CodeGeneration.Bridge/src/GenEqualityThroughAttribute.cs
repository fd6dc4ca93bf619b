/*
 * Tags a class once with member names; params allows zero names, and the array is not kept by the
 * instance.
 */
using System;

namespace _CodeGeneration.Bridge
{
    [AttributeUsage(
        AttributeTargets.Class,
        Inherited = false,
        AllowMultiple = false)]
    public sealed class GenEqualityThroughAttribute : Attribute
    {
        public GenEqualityThroughAttribute(
            params string[] memberNames)
        {
        }
    }
}
