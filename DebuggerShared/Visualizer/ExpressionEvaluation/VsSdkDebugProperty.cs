using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Visualizer.ExpressionEvaluation
{
    /// <summary>A property of Visual Studio's debugger (<see cref="IDebugProperty2"/>), read once when made.</summary>
    public class VsSdkDebugProperty : IVsDebugPropertyAbstraction
    {
        public const enum_DEBUGPROP_INFO_FLAGS InfoFlags =
            enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_NAME | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_FULLNAME |
            enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_TYPE | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_VALUE |
            enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_ATTRIB | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_PROP;

        public const uint Radix = 10;
        public const uint EvaluationTimeout = 5000;

        private static readonly object LastEvaluatedLock = new object();
        private static List<LastEvaluatedInfo> _lastEvaluated = new List<LastEvaluatedInfo>();

        private readonly DEBUG_PROPERTY_INFO _info;

        /// <summary>The members read by the last reading of an object's members, each with its object (a timed-out one among them shows which).</summary>
        public static LastEvaluatedInfo[] LastEvaluated
        {
            get
            {
                lock (LastEvaluatedLock)
                {
                    return _lastEvaluated.ToArray();
                }
            }
        }

        public VsSdkDebugProperty(DEBUG_PROPERTY_INFO info)
        {
            _info = info;
        }

        public VsSdkDebugProperty(IDebugProperty2 property) : this(GetInfo(property))
        {
        }

        public string DisplayName => _info.bstrName;

        public string FullName => _info.bstrFullName;

        public string Type => _info.bstrType;

        public string Value => _info.bstrValue;

        public bool IsExpandable => (_info.dwAttrib & enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_OBJ_IS_EXPANDABLE) != 0;

        public IEnumerable<IVsDebugPropertyAbstraction> GetDataMembersCollection()
        {
            Guid noFilter = Guid.Empty;
            if (_info.pProperty == null ||
                _info.pProperty.EnumChildren(InfoFlags, Radix, ref noFilter, enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_ACCESS_ALL, null, EvaluationTimeout, out IEnumDebugPropertyInfo2 children) != 0 ||
                children == null)
            {
                yield break;
            }
            var parent = new DebugValue(this, false);
            var evaluated = new List<LastEvaluatedInfo>();
            lock (LastEvaluatedLock)
            {
                _lastEvaluated = evaluated;
            }
            var buffer = new DEBUG_PROPERTY_INFO[1];
            uint fetched;
            while (children.Next(1, buffer, out fetched) == 0 && fetched == 1)
            {
                var child = new VsSdkDebugProperty(buffer[0]);
                lock (LastEvaluatedLock)
                {
                    evaluated.Add(new LastEvaluatedInfo(parent, child));
                }
                yield return child;
            }
        }

        /// <summary>A member the debugger read, and the object it was read of.</summary>
        public class LastEvaluatedInfo
        {
            public LastEvaluatedInfo(DebugValue parent, IVsDebugPropertyAbstraction property)
            {
                Parent = parent;
                vsDebugProperty = property;
            }

            public DebugValue Parent { get; }

            // Named as its readers (the timeout dialog) name it.
            public IVsDebugPropertyAbstraction vsDebugProperty { get; }
        }

        private static DEBUG_PROPERTY_INFO GetInfo(IDebugProperty2 property)
        {
            var info = new DEBUG_PROPERTY_INFO[1];
            property.GetPropertyInfo(InfoFlags, Radix, EvaluationTimeout, null, 0, info);
            return info[0];
        }
    }
}
