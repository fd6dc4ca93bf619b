/*
 * A MetadataOnlyMethodInfo that keeps its parameter array after the first request instead of
 * rebuilding it each time.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;
using Microsoft.MetadataReader;
using System.Reflection.Adds.BaseTypes;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class CachedMethod : MetadataOnlyMethodInfo
    {
        private ParameterInfo[] m_params;

        internal CachedMethod(MetadataOnlyModule resolver, Token methodDef, Type[] typeArgs, Type[] methodArgs)
            : base(resolver, methodDef, typeArgs, methodArgs)
        {
        }

        /// <summary>
        /// The first call fills m_params from the base class; later calls return the same array
        /// instance.
        /// </summary>
        override public ParameterInfo[] GetParameters()
        {
            if (m_params == null)
            {
                m_params = base.GetParameters();
            }
            return m_params;
        }
    }
}
