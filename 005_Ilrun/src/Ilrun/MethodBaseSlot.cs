/*
 * Wraps a reflected method as an interpreter object slot and answers calls that interpreted code
 * makes on it by consulting the host's metadata, without interpreting the callee's IL. TryExecute
 * sorts each incoming call first by visibility and then by name. The public calls handled are
 * Invoke, the method handle getter and the two custom attribute queries. The non-public calls
 * handled are overload detection, parameter types and the runtime module. Invoke is routed by its
 * parameter count, either to a constructor path that re-enters the virtual machine or to a
 * two-argument path that calls through reflection.
 */
using System;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;
using System.Diagnostics.Contracts;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
	class MethodBaseSlot : HookedObjectSlot
	{
		/// <summary>
		/// The method whose details are reported; the method parameter of TryExecute names the
		/// member being called on this object, not this one.
		/// </summary>
		private MethodBase m_method;

		internal MethodBaseSlot(IHost host, MethodBase method, Type methodType)
			: base(host, methodType)
		{
			m_method = method;
		}

		public override MethodBase GetMethodWorker()
		{
			return m_method;
		}

		internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
		{
			useInterpreter = false;

			const string managedMethodType = "System.Runtime.InteropServices._MethodBase";
			// A call through the explicit interface implementation carries the interface's full
			// name as a prefix. Stripping that prefix and the dot after it maps
			// "System.Runtime.InteropServices._MethodBase.Invoke" to "Invoke", which is then
			// looked up on the declaring type with the same parameter types.
			if (method.Name.StartsWith(managedMethodType, StringComparison.OrdinalIgnoreCase))
			{
				method = method.DeclaringType.GetMethod(method.Name.Substring(managedMethodType.Length + 1), Array.ConvertAll<ParameterInfo, Type>(method.GetParameters(), p => p.ParameterType));
			}

			if (method.IsPublic)
			{
				switch (method.Name)
				{
					case "Invoke":
						return this.ExecuteInvoke(virtualMachine, method, callArguments);

					case "get_MethodHandle":
						return SlotFactory.GetSlotForRuntimeMethodHandle(m_method);

					case "GetCustomAttributes":
						return Utility.GetCustomAttributesAsArraySlot(virtualMachine, m_method, callArguments);

					case "IsDefined":
					{
						bool isCustomAttributeDefined = Utility.IsCustomAttributeDefined(m_method, SlotDecoder.GetAsType(callArguments.Args[0]), SlotDecoder.GetAsBoolean(callArguments.Args[1]));
						return Utility.GetSlotForBool(virtualMachine.SlotFactory, isCustomAttributeDefined);
					}
				}
				// A public member not in the switch returns null instead of going to
				// ThrowMethodNotHooked.
				return null;
			}
			else
			{
				switch (method.Name)
				{
					case "get_IsOverloaded":
					{
						bool ret = false;
						// Instance and static members of every visibility are scanned, and true is
						// returned as soon as a second method with the same name turns up. A name
						// that occurs only once gives false.
						MethodInfo[] candidates = m_method.DeclaringType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
						for (int i = 0; i < candidates.Length; i ++)
						{
							if (candidates[i].Name == m_method.Name)
							{
								if (ret == false)
									ret = true;
								else
									return Utility.GetSlotForBool(virtualMachine.SlotFactory, true); 
							}
						}
						return Utility.GetSlotForBool(virtualMachine.SlotFactory, false);
					}

					case "GetParameterTypes":
					{
						ParameterInfo[] ps = m_method.GetParameters();
						Type elementType = virtualMachine.TypeUniverse.GetBuiltInType(CorElementType.Type); // Hack: Avoid circularity between method slot and type getting.
						Slot array = Utility.GetSlotForArray(virtualMachine.SlotFactory, elementType, ps.Length);
						int j = 0;
						foreach (ParameterInfo p in ps)
						{
							Slot element = Utility.GetSlotForType(virtualMachine.SlotFactory, p.ParameterType);
							array.StoreElement(j++, element);
						}
						return array;
					}

					case "GetRuntimeModule":
						return virtualMachine.SlotFactory.GetSlotForHostObject(m_method.Module);
				}
			}

			return ThrowMethodNotHooked(method);
		}

		private Slot ExecuteInvoke(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments)
		{
			// The count is for the Invoke overload being called, not for m_method. A constructor
			// with one parameter takes the constructor path, two parameters take the reflection
			// path, and any other count returns null.
			int parms = Utility.ParameterCount(method);

			if (m_method.IsConstructor && parms == 1)
			{
				return this.ExecuteConstructorInvoke(virtualMachine, callArguments);
			}

			if (parms == 2)
			{
				return this.ExecuteTwoArgInvoke(virtualMachine, callArguments);
			}

			return null;
		}

		private Slot ExecuteTwoArgInvoke(VirtualMachine virtualMachine, CallArgs callArguments)
		{
			Slot targetObject = callArguments.Args[0];
			Slot argArray = callArguments.Args[1];
			Slot retSlot = Utility.InvokeMethodViaReflection(virtualMachine, m_method, targetObject, argArray);
			// A null result from reflection becomes a null slot, so the caller always receives a
			// slot.
			if (retSlot == null)
			{
				retSlot = Utility.GetSlotForNull(virtualMachine.SlotFactory);
			}
			return retSlot;
		}

		private Slot ExecuteConstructorInvoke(VirtualMachine virtualMachine, CallArgs callArguments)
		{
			Slot argArray = callArguments.Args[0];
			Slot[] args = new Slot[argArray.GetArrayLength()];
			ParameterInfo[] expectedArgs = m_method.GetParameters();
			// Each element of the argument array is checked against the constructor's matching
			// parameter type. A boxed value is unboxed when that parameter is a value type, so the
			// constructor receives values in the form it declares.
			for (int i = 0; i < args.Length; i ++)
			{
				args[i] = argArray.GetElement(i);
				Type t = expectedArgs[i].ParameterType;
				if (!Stuff.IsInst(args[i], t, true))
					throw new InterpreterExecutionException("Cannot invoke method; argument is wrong type");
				if (t.IsValueType && !args[i].IsValueType)
					args [i] = args [i].GetUnboxValue();
			}

			CallArgs newArgs = new CallArgs();
			newArgs.Args = args;
			return virtualMachine.ExecuteMethod(m_method, newArgs);
		}
	}
}
