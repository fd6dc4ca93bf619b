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

    delegate V ValueCreateDelegate<K, V>(K key);
}
