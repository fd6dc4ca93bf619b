/*
 * Marks a class at most once; subclasses do not inherit the mark, and it holds no data.
 */
using System;

namespace _CodeGeneration.Bridge
{
    [AttributeUsage(
        AttributeTargets.Class,
        Inherited = false,
        AllowMultiple = false)]
    public sealed class GenDtoAttribute : Attribute
    {
        public GenDtoAttribute()
        {
        }
    }
}
