/*
 * Lists the kinds of reflection object, from types and members to modules, assemblies and
 * parameters.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using System;

namespace Ilrun
{
    enum ReflectionObjectType
    {
        None,
        Type,
        Method,
        Constructor,
        Field,
        Property,
        Module,
        Assembly,
        ParameterInfo,
    }

    // ValueCreateDelegate: declared in Impl/Ldb/Util.cs
}
