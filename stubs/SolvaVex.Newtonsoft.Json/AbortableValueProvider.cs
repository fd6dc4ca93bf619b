// Stand-in for SolvaVex.Newtonsoft.Json, the shim's renamed Json.NET with its internals (not served by any registry):
// a value provider that hands on to the served one but lets a thread abort through. The served providers wrap every
// exception of a getter, a ThreadAbortException too, in a JsonSerializationException; the shim skips a property by
// aborting its getter (WithCancellation), and must see that abort as it is.
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SolvaVex.Newtonsoft.Json
{
    public class AbortableValueProvider : IValueProvider
    {
        private readonly MemberInfo _memberInfo;
        private readonly IValueProvider _valueProvider;

        public AbortableValueProvider(MemberInfo memberInfo, IValueProvider valueProvider)
        {
            _memberInfo = memberInfo;
            _valueProvider = valueProvider;
        }

        public object GetValue(object target)
        {
            try
            {
                return _valueProvider.GetValue(target);
            }
            catch (JsonSerializationException e) when (e.InnerException is ThreadAbortException abort)
            {
                throw abort;
            }
        }

        public void SetValue(object target, object value)
        {
            _valueProvider.SetValue(target, value);
        }
    }
}
