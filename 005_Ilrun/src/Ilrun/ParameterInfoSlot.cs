/*
 * Wraps a reflected parameter in a slot typed as the runtime's parameter info. Public calls
 * declared on that known type are forwarded to the reflection subsystem along with the wrapped
 * parameter. Anything else, including a call named "Unused", falls through to
 * ThrowMethodNotHooked.
 */
using System;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;
using System.Diagnostics.Contracts;

namespace Ilrun
{
	class ParameterInfoSlot : HookedObjectSlot
	{
		private ParameterInfo m_param;

		internal ParameterInfoSlot(ParameterInfo pi, IHost host)
			: base(host, host.TypeUniverse.GetKnownType(KnownType.RuntimeParameterInfo))
		{
			m_param = pi;
		}

		public override ParameterInfo GetParameterWorker()
		{
			return m_param;
		}

		internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
		{
			useInterpreter = false;
			if (method.IsPublic && method.DeclaringType.Equals(virtualMachine.TypeUniverse.GetKnownType(KnownType.RuntimeParameterInfo)))
			{
				switch (method.Name)
				{
					case "Unused":
						;
						break;
					default:
						return ReflectionSubsystem.InvokeReflection(virtualMachine, m_param, method, callArguments);
				}
			}
			return ThrowMethodNotHooked(method);
		}
	}
}
