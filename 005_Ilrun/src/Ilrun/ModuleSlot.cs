/*
 * Wraps a reflected module as an interpreter slot and answers the few calls made on it. The public
 * module handle getter is reported as not implemented, and other public calls yield null. The
 * non-public GetRuntimeAssembly returns a slot for the module's assembly, and any other non-public
 * call goes to ThrowMethodNotHooked.
 */
using System;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Diagnostics.Contracts;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
	class ModuleSlot : HookedObjectSlot
	{
		private Module m_module;

		internal ModuleSlot(IHost host, Module module, Type typeOfModule)
			: base(host, typeOfModule)
		{
			m_module = module;
		}

		public override Module GetModuleWorker()
		{
			return m_module;
		}

		internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
		{
			useInterpreter = false;

			if (method.IsPublic)
			{
				switch (method.Name)
				{
					case "get_ModuleHandle":
						throw new InterpreterExecutionException(method.Name + " not implemented by lmr");
				}
				return null;
			}
			else
			{
				switch (method.Name)
				{
					case "GetRuntimeAssembly":
						return Utility.GetSlotForAssembly(virtualMachine.SlotFactory, m_module.Assembly);
				}
			}

			return ThrowMethodNotHooked(method);
		}
	}
}
