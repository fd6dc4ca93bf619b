/*
 * Marks a class once; reflection on a subclass will not find it, and it stores no data.
 */
using System;

namespace _CodeGeneration.Bridge
{
    [AttributeUsage(
        AttributeTargets.Class,
        Inherited = false,
        AllowMultiple = false)]
    public sealed class GenStructuralConstructorAttribute : Attribute
    {
        public GenStructuralConstructorAttribute()
        {
        }
    }
}
