// Stand-in for SolvaVex.Newtonsoft.Json, the shim's renamed Json.NET with its internals (not served by any registry):
// a value provider that hands on to the served one it wraps and tells which member that one reads.
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace SolvaVex.Newtonsoft.Json
{
    public class SkippableValueProviderDecorator : IValueProvider
    {
        private readonly IValueProvider _valueProvider;

        public SkippableValueProviderDecorator(IValueProvider valueProvider)
        {
            _valueProvider = valueProvider;
        }

        /// <summary>The member the wrapped provider reads (Json.NET's value providers keep it in _memberInfo).</summary>
        public virtual MemberInfo MemberInfo =>
            (MemberInfo)_valueProvider.GetType().GetField("_memberInfo", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(_valueProvider);

        public virtual object GetValue(object target)
        {
            return _valueProvider.GetValue(target);
        }

        public virtual void SetValue(object target, object value)
        {
            _valueProvider.SetValue(target, value);
        }
    }
}
