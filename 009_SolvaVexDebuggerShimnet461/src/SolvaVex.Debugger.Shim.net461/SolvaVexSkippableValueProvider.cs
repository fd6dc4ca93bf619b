/*
 * Wraps a member's value provider so each read can be abandoned on request. GetValue registers the
 * member with the SkipMessageListener and runs the read through WithCancellation. It turns the
 * resulting TimeoutException into a PropertySkippedException that carries the member's qualified
 * name.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SolvaVex.Newtonsoft.Json;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    public class SolvaVexSkippableValueProvider : SkippableValueProviderDecorator
    {
        private readonly IValueProvider _valueProvider;
        private readonly SkipMessageListener _skipMessageListener;

        public override MemberInfo MemberInfo
        {
            get
            {
                // For the ToString provider, the reported member is the ToString method, giving
                // names like "Ns.Foo.ToString()" for skip requests and the property sender.
                if (_valueProvider is ToStringValueProvider toStringValueProvider)
                {
                    return toStringValueProvider.MemberInfo;
                }
                return base.MemberInfo;
            }
        }

        public SolvaVexSkippableValueProvider(IValueProvider valueProvider, SkipMessageListener skipMessageListener) : base(valueProvider)
        {
            _valueProvider = valueProvider;
            _skipMessageListener = skipMessageListener;
        }

        public override object GetValue(object target)
        {
            using (_skipMessageListener.StartListening(MemberInfo, out var cancellationToken))
            {
                try
                {
                    return WithCancellation.Run(() => _valueProvider.GetValue(target), cancellationToken);
                }
                catch (TimeoutException)
                {
                    throw new PropertySkippedException("Property skip requested", MemberInfo.ToFullyQualifiedName());
                }
                catch (JsonSerializationException e) when (e.InnerException != null)
                {
                    // Unwraps Newtonsoft's wrapper so callers see the getter's own exception.
                    throw e.InnerException;
                }
            }
        }
    }
}
