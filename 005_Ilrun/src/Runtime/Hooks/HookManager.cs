/*
 * Decides which interpreted method calls are answered by hook delegates instead, each taking the
 * virtual machine, the called method and its arguments and returning a Slot. TryGetHook asks the
 * CLR version object of the VM's host for a method's hook and caches the answer on the method
 * itself. The Add helpers fill a caller-supplied dictionary keyed by class name and method name,
 * and AddDefaultHooks uses them to register probe handlers and to send chosen String, Decimal,
 * Math, Convert, Environment and CultureInfo members to DefaultMarshaller.Execute.
 * GetHookForPublicReflectionMethod filters reflection calls and routes the accepted ones to
 * ExecuteReflectionMethod.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun.Hooks.MscorlibHooks;
using Ilrun.Hooks;
using Ilrun.Hooks.MscorlibHooks.System.Reflection;
using System.Reflection.Adds;
using System;

using Method = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using ParameterInfo = Microsoft.VisualStudio.Debugger.Metadata.ParameterInfo;
using Ilrun.Hooks.DebuggerProbeHooks;

namespace Ilrun
{
    internal static class HookManager
    {
        /// <summary>
        /// On the first call for a method, the lookup goes through ClrVersionUtility and its result
        /// is stored with SetCachedValue. Later calls for the same method read that cached delegate
        /// instead of repeating the lookup.
        /// </summary>
        internal static MethodHookDelegate TryGetHook(VirtualMachine vm, Method method, CallArgs args)
        {

            MethodHookDelegate dlg;
            if (!method.TryGetCachedValue(out dlg))
            {
                // Which hook is chosen depends on the CLR version object that ClrVersionUtility
                // selects for vm.Host.
                dlg = ClrVersionUtility.GetClrVersion(vm.Host).TryGetHook(method);
                method.SetCachedValue(dlg);
            }
            return dlg;
        }

        /// <summary>
        /// Registers hook under the plain class and method name, with no overload filter on the
        /// key. Dictionary.Add throws if an equal key is already present, so each pair can be
        /// registered only once per dictionary.
        /// </summary>
        private static void AddHook(Dictionary<HookKey, MethodHookDelegate> hookDict, string className, string methodName, MethodHookDelegate hook)
        {
            hookDict.Add(new HookKey(className, methodName), hook);
        }

        /// <summary>
        /// Works like AddHook, but the key also carries the parameter type names in overloadToHook,
        /// which pick out the overload to hook.
        /// </summary>
        internal static void AddHookForOneOverloadOnly(Dictionary<HookKey, MethodHookDelegate> hookDict, string className, string methodName, string[] overloadToHook, MethodHookDelegate hook)
        {
            HookKey key = new HookKey(className, methodName);
            // The filter is assigned before Add, so the key stored in the dictionary already holds
            // it.
            key.ParameterTypesForOverloadsToHook = overloadToHook;
            hookDict.Add(key, hook);
        }

        private static void AddConstructorHook(Dictionary<HookKey, MethodHookDelegate> hookDict, string className, MethodHookDelegate hook)
        {
            // Instance constructors carry the metadata name .ctor, so this registers hook under
            // that name for className.
            AddHook(hookDict, className, ".ctor", hook);
        }

        /// <summary>
        /// Builds the delegate object directly: a delegate constructor receives the target object
        /// and the method pointer as its two arguments. These are wrapped in a DelegateSlot
        /// together with the delegate type that declares the constructor.
        /// </summary>
        internal static Slot DelegateConstructorHook(VirtualMachine vm, Method method, CallArgs args)
        {
            return new DelegateSlot(vm.Host, args.Args[0], args.Args[1], method.DeclaringType);
        }

        /// <summary>
        /// Returns ExecuteReflectionMethod for a public instance method of a reflection type, or
        /// null for no hook. For example, MethodInfo.get_Name gets the hook, while
        /// MethodInfo.Invoke, any static method and any non-public method get null.
        /// </summary>
        internal static MethodHookDelegate GetHookForPublicReflectionMethod(IHost host, Method method)
        {
            string MethodBase69 = "System.Runtime.InteropServices._MethodBase";
            // Explicit implementations of the interface named in MethodBase69 have names starting
            // with that prefix. The prefix and the one character after it are cut off, so
            // System.Runtime.InteropServices._MethodBase.Invoke becomes Invoke, and the declaring
            // type's method of that name is checked instead.
            if (method.Name.StartsWith(MethodBase69, StringComparison.Ordinal))
            {
                var m = method.DeclaringType.GetMethod(method.Name.Substring(MethodBase69.Length + 1));
                return GetHookForPublicReflectionMethod(host, m);
            }
            if (!method.IsPublic)
                return null;
            if (method.IsStatic)
                return null;

            Type declaringType = method.DeclaringType;
            // The built-in Type is accepted at once. Any other declaring type needs a known full
            // name, and unknown names get no hook.
            if (!Utility.IsBuiltInType(declaringType, CorElementType.ELEMENT_TYPE_TYPE))
            {
                KnownType knownType;
                if (!KnownTypeMap.TryGetByName(declaringType.FullName, out knownType))
                    return null;
                switch (knownType)
                {
                    case KnownType.Assembly:
                    case KnownType.MethodInfo:
                    case KnownType.ConstructorInfo:
                    case KnownType.MethodBase:
                    case KnownType.MemberInfo:
                    case KnownType.FieldInfo:
                    case KnownType.PropertyInfo:
                    case KnownType.ParameterInfo:
                    case KnownType.Module:
                        break;
                    default:
                        // Known types outside the listed reflection cases are accepted only if the
                        // host's CLR version object classifies them as a reflection object type,
                        // with None meaning no hook.
                        var r = ClrVersionUtility.GetClrVersion(host);
                        switch (r.GetReflectionObjectType(declaringType))
                        {
                            case ReflectionObjectType.None:
                                return null;
                            default:
                                break;
                        }
                        break;
                }
            }

            string name = method.Name;
            // The match is on the name alone, so every overload with one of these names gets no
            // reflection hook, whatever its declaring reflection type.
            switch (name)
            {
                case "Invoke":
                case "get_MethodHandle":
                case "GetCustomAttributes":
                case "IsDefined":
                case "GetValue":
                case "SetValue":
                case "get_TypeHandle":
                case "get_TypeInitializer":
                case "IsEquivalentTo":
                case "IsInstanceOfType":
                case "GetEnumName":
                case "GetEnumNames":
                case "get_CodeBase":
                case "get_EscapedCodeBase":
                case "get_Evidence":
                case "get_ImageRuntimeVersion":
                case "get_ReflectionOnly":
                case "CreateInstance":
                case "get_ModuleHandle":
                    return null;
            }

            return ExecuteReflectionMethod;
        }

        /// <summary>
        /// Runs a hooked reflection call. The receiver slot in args.This is turned back into its
        /// reflection object, and that object is handed with the method and arguments to
        /// ReflectionSubsystem.InvokeReflection.
        /// </summary>
        private static Slot ExecuteReflectionMethod(VirtualMachine vm, Method method, CallArgs args)
        {
            object info = ClrVersionUtility.GetReflectionObject(args.This);

            string MethodBase69 = "System.Runtime.InteropServices._MethodBase";
            // Uses the same prefix stripping as GetHookForPublicReflectionMethod, so the method
            // that is invoked is the declaring type's own method of the stripped name.
            if (method.Name.StartsWith(MethodBase69, StringComparison.Ordinal))
            {
                var m = method.DeclaringType.GetMethod(method.Name.Substring(MethodBase69.Length + 1));
                method = m;
            }
            ParameterInfo p = info as ParameterInfo;
            // ParameterInfo.ToString is answered here as the parameter type's text, a space and
            // the parameter name. For a parameter named count, that gives the type text followed
            // by " count", which is returned as a string slot from the VM's slot factory.
            if (p != null && method.Name.Equals("ToString"))
            {
                string s = p.ParameterType + " " + p.Name;
                return Utility.GetSlotForString(vm.SlotFactory, s);
            }
            return ReflectionSubsystem.InvokeReflection(vm, info, method, args);
        }

        /// <summary>
        /// Fills hookDict with the default table. AddHook uses Dictionary.Add, so calling this
        /// twice on one dictionary, or after one of these keys is already registered, throws.
        /// </summary>
        internal static void AddDefaultHooks(Dictionary<HookKey, MethodHookDelegate> hookDict)
        {
            // Probe and instrumentation methods are mapped to dedicated handlers, so their calls
            // are served by these hook classes rather than by the methods' own bodies.
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "StartNewSubmission", SolvaVex_Debugger_Probe_Predict_Hook.StartNewSubmission);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "BeginLoop", SolvaVex_Debugger_Probe_Predict_Hook.BeginLoop);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "BeginInsideLoop", SolvaVex_Debugger_Probe_Predict_Hook.BeginInsideLoop);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "EndInsideLoop", SolvaVex_Debugger_Probe_Predict_Hook.EndInsideLoop);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "EndInsideDoWhileLoop", SolvaVex_Debugger_Probe_Predict_Hook.EndInsideDoWhileLoop);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "EndLoop", SolvaVex_Debugger_Probe_Predict_Hook.EndLoop);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "LogEnterMethod", SolvaVex_Debugger_Probe_Predict_Hook.LogEnterMethod);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "LogExitMethod", SolvaVex_Debugger_Probe_Predict_Hook.LogExitMethod);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "LogEnterBranch", SolvaVex_Debugger_Probe_Predict_Hook.LogEnterBranch);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "LogExitBranch", SolvaVex_Debugger_Probe_Predict_Hook.LogExitBranch);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "LogJump", SolvaVex_Debugger_Probe_Predict_Hook.LogJump);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "LogObject", SolvaVex_Debugger_Probe_Predict_Hook.LogObject);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "AddException", SolvaVex_Debugger_Probe_Predict_Hook.AddException);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "LogLoopValue", SolvaVex_Debugger_Probe_Predict_Hook.LogLoopValue);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "LogPostfix", SolvaVex_Debugger_Probe_Predict_Hook.LogPostfix);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "LogPrefix", SolvaVex_Debugger_Probe_Predict_Hook.LogPrefix);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.Hook", "GetValuesForIndexesOuterStorage", SolvaVex_Debugger_Probe_Predict_Hook.GetValuesForIndexesOuterStorage);

            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.InstrumentationContainerBuilder", "LogVariableChange", SolvaVex_Debugger_Probe_Predict_InstrumentationContainerBuilder.LogVariableChange);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.InstrumentationContainerBuilder", "LogException", SolvaVex_Debugger_Probe_Predict_InstrumentationContainerBuilder.LogException);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.InstrumentationContainerBuilder", "LogVoid", SolvaVex_Debugger_Probe_Predict_InstrumentationContainerBuilder.LogVoid);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.InstrumentationContainerBuilder", "ResizeIfNecessary", SolvaVex_Debugger_Probe_Predict_InstrumentationContainerBuilder.ResizeIfNeccessary);
            AddHook(hookDict, "SolvaVex.Debugger.Probe.Predict.InstrumentationContainerBuilder", "CloneWorkaround", SolvaVex_Debugger_Probe_Predict_InstrumentationContainerBuilder.CloneWorkaround);

            // From here on, every entry maps to the same handler, DefaultMarshaller.Execute. None
            // of these keys has an overload filter.
            AddHook(hookDict, "System.String", "get_Length", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.String", "get_Chars", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.String", "LastIndexOf", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.String", "Replace", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.String", "CompareTo", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.String", "ToCharArray", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.String", "ToUpper", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.String", "ToLower", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.String", "StartsWith", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.String", "EndsWith", DefaultMarshaller.Execute);

            AddHook(hookDict, "System.Decimal", "Compare", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "ToString", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "GetHashCode", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "FCallCompare", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "FCallDivide", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "FCallDivideOverflowed", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "FCallFloor", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "FCallMultiply", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "FCallMultiplyOverflowed", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "FCallRound", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "FCallToCurrency", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "ToDouble", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "FCallToInt32", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "ToSingle", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "FCallTruncate", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "FCallAddSubOverflowed", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "FCallAddSub", DefaultMarshaller.Execute);

            // Only CultureInfo's constructor is hooked, under the .ctor key.
            AddConstructorHook(hookDict, "System.Globalization.CultureInfo", DefaultMarshaller.Execute);

            AddHook(hookDict, "System.Environment", "get_TickCount", DefaultMarshaller.Execute);

            AddHook(hookDict, "System.Convert", "ToDecimal", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Convert", "ToDouble", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Convert", "ToSingle", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Convert", "ToString", DefaultMarshaller.Execute);

            AddHook(hookDict, "System.Math", "Abs", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Acos", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Asin", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Atan", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Atan2", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "BigMul", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Ceiling", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Cos", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Cosh", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Exp", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Floor", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Log", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Log10", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Pow", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Round", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Sin", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Sinh", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Sqrt", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Tan", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Tanh", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Math", "Truncate", DefaultMarshaller.Execute);

            // This second block for System.Decimal holds the public arithmetic, rounding and
            // operator names. None of them repeats a name from the earlier Decimal block, which
            // Dictionary.Add would reject.
            AddHook(hookDict, "System.Decimal", "Add", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "Ceiling", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "Divide", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "Floor", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "Multiply", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "Negate", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "Round", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "Subtract", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "op_Addition", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "op_Division", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "op_Equality", DefaultMarshaller.Execute);
            // op_Explicit and op_Implicit are keyed by name only, so the key does not tell the
            // different conversion operators apart by their parameter or return types.
            AddHook(hookDict, "System.Decimal", "op_Explicit", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "op_GreaterThan", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "op_GreaterThanOrEqual", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "op_Implicit", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "op_Inequality", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "op_LessThan", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "op_Modulus", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "op_Multiply", DefaultMarshaller.Execute);
            AddHook(hookDict, "System.Decimal", "op_Subtraction", DefaultMarshaller.Execute);
        }
    }
}
