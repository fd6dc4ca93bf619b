/*
 * Works out, while the debugger is stopped, how far a foreach loop that encloses the breakpoint
 * has progressed. EnumerateLocals pairs the foreach statements of the current method body, in
 * source order, with compiler-generated locals from the current stack frame whose names start with
 * CS$5, CS$6 or CS$7. For each loop that encloses the breakpoint it records the current index, the
 * element count and an object ID for the collection. GetIteration reruns this scan on every call
 * and returns the record for the requested statement, while GetCollection reads the list left by
 * the last scan, so it depends on a prior GetIteration. Enumerator-based loops are resolved
 * through a table of enumerator type prefixes naming the fields that hold the position and the
 * collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Identifier.Foresee;
using SolvaVex.Infrastructure.ExtensionMethods;
using DebuggerShared;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.VersionCompatibility;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller.DebugLaunchers;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Foresee;
using SolvaVex.Infrastructure.Common;
using static SolvaVex.Infrastructure.Common.Consts;
using SolvaVex.Infrastructure.DataValues;
using ReflectionMagic;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Foresee
{
    /// <summary>
    /// Class to determine for a foreach the current iteration number
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class ForeseeManager
    {
        /// <summary>
        /// Per-loop record holding the syntax node, the current position, the element count and an
        /// object ID string that can be evaluated again later; "In-Memory Query" loops get -1 for
        /// both numbers and no ID.
        /// </summary>
        private class ForEachInfo
        {
            public readonly ForEachStatementSyntax Statement;
            /// <summary>
            /// Left writable because EnumerateLocals adjusts it after construction, for the Queue
            /// case and the zero-based offset.
            /// </summary>
            public int Index;
            public readonly int Total;
            private readonly string _collectionObjectId;
            public readonly bool IsArray;

            public ForEachInfo(ForEachStatementSyntax statement, int index, int total, string collectionObjectID,
                bool isArray = false)
            {
                Statement = statement;
                Index = index;
                Total = total;
                _collectionObjectId = collectionObjectID;
                IsArray = isArray;
            }

            /// <summary>
            /// Evaluates the stored object ID string as an expression with a 10000 timeout on each
            /// call, through a new VsSDKExpressionEvaluator rather than the injected evaluator.
            /// </summary>
            public IDataValue GetCollection()
            {
                return new VsSDKExpressionEvaluator().EvaluateExpression(_collectionObjectId,
                    10000u);
            }
        }

        /// <summary>
        /// Replaced, not appended to, by each EnumerateLocals call and null before the first one.
        /// </summary>
        private List<ForEachInfo> _statements;

        private const string ArrayEnumeratorPrefix = "System.SZArrayHelper.SZGenericArrayEnumerator";

        private readonly SafeDebuggerShared.Visualizer.Controller.DebugController _debugController;
        private readonly IExpressionEvaluator _evaluator;

        /// <summary>
        /// Stores the MEF-supplied dependencies; an exception here is logged without showing the
        /// notification UI and is not rethrown.
        /// </summary>
        [ImportingConstructor]
        public ForeseeManager(IExpressionEvaluator evaluator, SafeDebuggerShared.Visualizer.Controller.DebugController debugController)
        {
            try
            {
                _evaluator = evaluator;
                _debugController = debugController;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public string CodeFileName { get; private set; }

        /// <summary>
        /// Both comparisons are strict, so the boundaries count as outside: for a span of 100 to
        /// 150, position 100 gives false and 120 gives true.
        /// </summary>
        private static bool IsWithin(SyntaxNode node, int position)
        {
            return node.SpanStart < position && node.Span.End > position;
        }

        private void EnumerateLocals()
        {
            var breakStateData = _debugController.BreakStateData;
            var parseData = _debugController.GetUpdatedParseData();

            // An empty list makes GetIteration report the enumerable type as unsupported.
            if (breakStateData == null || parseData == null)
            {
                // We're somewhere that's not debugging or we are not in a supported language
                _statements = new List<ForEachInfo>();
                return;
            }

            CodeFileName = breakStateData.CodeFileName;

            var breakpointPosition = parseData.DebuggerPosition;
            // Takes the first BlockSyntax child of the debugged context and collects its foreach
            // statements in document order, without descending into lambdas or anonymous methods;
            // First throws if there is no block child.
            var foreachStatements = parseData.DebuggedCodeContext.ChildNodes()
                .First(node => node is BlockSyntax)
                .DescendantNodes(node => !(node is SimpleLambdaExpressionSyntax) &&
                                                     !(node is ParenthesizedLambdaExpressionSyntax) &&
                                                     !(node is AnonymousMethodExpressionSyntax)).OfType<ForEachStatementSyntax>().ToArray();


            // The CS$ locals, ordered by the last four characters of their names compared as
            // strings, are consumed in step with the foreach statements below.
            var locals = GetSpecialVariables(breakStateData);
            int localIndex = 0; // index in the list of compiler generated variables

            _statements = new List<ForEachInfo>(foreachStatements.Length);
            // Two cursors advance together, j over statements and localIndex over locals, and the
            // scan stops when either runs out.
            for (int j = 0; j < foreachStatements.Length && localIndex < locals.Length; j++)
            {
                var foreachStatement = foreachStatements[j];
                var prop = locals[localIndex];
                // Loops ending before the breakpoint still own locals that must be skipped: two
                // for a CS$6 name (array and counter), one otherwise.
                if (foreachStatement.Span.End < breakpointPosition)
                {
                    // 1) skip foreach statements before the current breakpoint 
                    localIndex += prop.bstrName.StartsWith("CS$6") ? 2 : 1;
                }
                else if (prop.bstrValue == "In-Memory Query")
                {
                    // A local whose value text is "In-Memory Query" gives no position, so only a
                    // placeholder is recorded; GetIteration then returns Min(-1, -2) = -2 as the
                    // current iteration and -2 as the total.
                    if (IsWithin(foreachStatement, breakpointPosition))
                    {
                        _statements.Add(new ForEachInfo(foreachStatement, -1, -1, null));

                    }

                    localIndex++;
                }
                else if (prop.bstrName.StartsWith("CS$6$"))
                {
                    // 2) array
                    if (IsWithin(foreachStatement, breakpointPosition))
                    {
                        // The array case: this local holds the array, its object ID lets the
                        // evaluator read Length, and the next local holds the counter, so a length
                        // of 5 with a counter of 2 gives Index 2 and Total 5.
                        var arrayPropObjectID = MakeObjectID((IDebugProperty3) prop.pProperty);
                        IDataValue result = EvalUsingObjectId("((System.Array){0}).Length", arrayPropObjectID);

                        // Reads the counter from the following local, so one must exist at
                        // localIndex + 1.
                        int foreachStatementIndex = Convert.ToInt32(locals[localIndex + 1].bstrValue);
                        ForEachInfo info = new ForEachInfo(foreachStatement, foreachStatementIndex,
                            Convert.ToInt32(result.PrimitiveValue), arrayPropObjectID, true);
                        _statements.Add(info);
                    }

                    // Skip this locals variable and the next one, which are array and counter
                    localIndex += 2;
                }
                else if (prop.bstrName.StartsWith("CS$5$"))
                {
                    // 3) CS$5$ is some or complex collection enumerator 
                    if (IsWithin(foreachStatement, breakpointPosition))
                    {
                        // CS$5$ locals hold an enumerator, which is wrapped so its type name and
                        // data members can be read.
                        IDebugProperty3 localP3 = (IDebugProperty3) prop.pProperty;
                        IDebugProperty2 derived;
                        localP3.GetDerivedMostProperty(out derived);
                        VsSdkDebugProperty property = new VsSdkDebugProperty(localP3);
                        var type = property.Type;

                        // The enumerator type is tried against the table first; if it is not
                        // listed, its first data member is tried in its place, and type follows
                        // whichever one matched.
                        var info = GetForeachInfoFromEnumerator(property, foreachStatement);

                        // if info is null, maybe it's a LINQ query, so dig into its own members
                        if (info == null)
                        {
                            var collec = property.GetDataMembersCollection();

                            if (collec.Count > 0)
                            {
                                var f =
                                    (VsSdkDebugProperty) collec.GetExpressionByIndex(0);

                                info = GetForeachInfoFromEnumerator(f, foreachStatement);
                                if (info != null)
                                    type = f.Type;
                            }
                        }

                        if (info != null)
                        {
                            // A non-generic Queue enumerator at -1 is taken to be on its last
                            // element, so a Total of 4 gives Index 3.
                            if (info.Index == -1 && type.StartsWith("System.Collections.Queue"))
                            {
                                info.Index = info.Total - 1;
                            }
                            else
                            {
                                // type is the one that matched the table, so First finds its row;
                                // the row's offset is subtracted and clamped at zero, so List
                                // (offset 1) with index 3 gives 2 and index 0 gives 0.
                                var collectionInfo =
                                    _collectionList.First(item => type.StartsWith(item.PartialTypeName));
                                info.Index = Math.Max(0, info.Index - collectionInfo.ZeroBasedOffset);
                            }

                            _statements.Add(info);
                        }
                    }

                    localIndex++;
                }
                else
                {
                    // A local of no recognised kind is consumed while j-- undoes the loop
                    // increment, so the same statement is tried against the next local.
                    localIndex++;
                    j--;
                }
            }
        }

        /// <summary>
        /// Returns null when the enumerator's type starts with no table prefix; otherwise reads the
        /// position field as-is, before the caller applies the offset, and gets the total by
        /// casting the collection field to ICollection and evaluating Count through its object ID.
        /// </summary>
        private ForEachInfo GetForeachInfoFromEnumerator(VsSdkDebugProperty prop,
            ForEachStatementSyntax fe)
        {
            var temp = prop.GetDataMembersCollection();
            var memberNames = temp.GetMemberNames();
            var collectionInfo = _collectionList.FirstOrDefault(item => prop.Type.StartsWith(item.PartialTypeName));
            if (collectionInfo == null)
                return null;

            var indexProperty = temp.GetExpressionByIndex(memberNames.IndexOf(collectionInfo.IndexProperty));
            var collectionProperty = temp.GetExpressionByIndex(memberNames.IndexOf(collectionInfo.CollectionProperty)) as VsSdkDebugProperty;

            string collectionPropObjectID = MakeObjectID(collectionProperty.GetPropertyObject());
            int totalValue =
    Convert.ToInt32(EvalUsingObjectId("((System.Collections.ICollection){0}).Count", collectionPropObjectID).PrimitiveValue);

            int curr = Convert.ToInt32(indexProperty.Value);
            return new ForEachInfo(fe, curr, totalValue, collectionPropObjectID);
        }

        /// <summary>
        /// Lists all locals of the current stack frame without function evaluation, at radix 10
        /// with a 10000 timeout, inside a language switcher created for the process whose ID
        /// matches the break state.
        /// </summary>
        private static DEBUG_PROPERTY_INFO[] GetSpecialVariables(DebuggerBreakStateData breakStateData)
        {
            using (
                var switcher =
                    CreateLanguageSwitcher(DkmProcess.GetProcesses().First(p => (long) p.LivePart.Id == breakStateData.ProcessID)))
            {
                IDebugStackFrame2 stackFrame = VisualStudioServices.DebuggerInternal.CurrentStackFrame;
                IDebugProperty2 frameProperty2;

                // ThrowExceptionForHR turns a failing HRESULT into an exception, so the caller
                // never continues with an unset out parameter.
                Marshal.ThrowExceptionForHR(stackFrame.GetDebugProperty(out frameProperty2));

                IEnumDebugPropertyInfo2 pProperties;
                Guid rguidFilter = MemberTypeGuids.AllLocals;

                Marshal.ThrowExceptionForHR(frameProperty2.EnumChildren(enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_ALL
                                                                        | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_NOFUNCEVAL
                                                                        | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_NOFULLNAME,
                    10, ref rguidFilter,
                    enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_ACCESS_ALL, null, 10000, out pProperties));
                uint count;
                pProperties.GetCount(out count);

                uint count2;
                // The array is sized to the reported count and filled by a single Next call.
                var ppPropertyInfo = new DEBUG_PROPERTY_INFO[count];
                pProperties.Next(count, ppPropertyInfo, out count2);

                return

                    ppPropertyInfo.Select(local => new {local, name = local.bstrName})
                        .Where(a => a.name.StartsWith("CS$5") || a.name.StartsWith("CS$6") || a.name.StartsWith("CS$7"))
                        .OrderBy(a => a.name.Substring(a.name.Length - 4))
                        .Select(a => a.local)
                        .ToArray();
            }
        }

        /// <summary>
        /// Chooses the switcher class by Visual Studio major version: 12 and 14 each have one, and
        /// any other version throws InvalidOperationException.
        /// </summary>
        private static LanguageServiceSwitcher CreateLanguageSwitcher(DkmProcess activeProcess)
        {
            var version = VisualStudioServices.GetVisualStudioVersion().Major;

            switch (version)
            {
                case 12:
                    return new LanguageServiceSwitcher2013(activeProcess);
                case 14:
                    return new LanguageServiceSwitcher2015(activeProcess);
            }
            throw new InvalidOperationException("Cannot create language switcher for Visual Studio version " + version);
        }

        /// <summary>
        /// Returns early with -1 values and a reason code for any major version other than 12 and
        /// then for 64-bit processes; otherwise it rescans the locals and looks up the statement
        /// with ==.
        /// </summary>
        public void GetIteration(ForEachStatementSyntax fe, out ForeseeResult result)
        {
            result = new ForeseeResult();

            var proc = global::DebuggerShared.Visualizer.Controller.DebugLaunchers.ProcessUtils.TryGetProcess(VisualStudioServices.DteDebugger.CurrentProcess.ProcessID);
            if (VisualStudioServices.GetVisualStudioVersion().Major != 12)
            {
                result.CurrIteration = -1;
                result.Result = ForeseeAnalisysResult.VisualStudio2010And2012And2015NotSupported;
                result.TotalIterations = -1;
                return;
            }
            if (proc != null && proc.Is64BitProcess())
            {
                result.CurrIteration = -1;
                result.Result = ForeseeAnalisysResult.Procces64BitNotSupported;
                result.TotalIterations = -1;
                return;
            }

            EnumerateLocals();
            var item = _statements.FirstOrDefault(stmt => stmt.Statement == fe);

            if (item == null || item.Statement == null)
            {
                result.CurrIteration = -1;
                result.Result = ForeseeAnalisysResult.EnumerableTypeNotSupported;
                result.TotalIterations = -1;
                return;
            }

            // TotalIterations is the last valid index, and the current value is capped to it:
            // Total 5 with Index 7 gives 4 and 4.
            result.CurrIteration = Math.Min(item.Index, item.Total - 1);
            result.TotalIterations = item.Total - 1;
            result.IsArray = item.IsArray;
        }

        /// <summary>
        /// Puts the object ID into the {0} placeholder of the expression, evaluates it with a 10000
        /// timeout and asserts that a primitive value came back.
        /// </summary>
        private IDataValue EvalUsingObjectId(string expression, string collectionObjectId)
        {
            var result = _evaluator.EvaluateExpression(string.Format(expression, collectionObjectId),
                10000u);
            Guard.Assert(result.PrimitiveValue != null);
            return result;
        }

        private static string MakeObjectID(IDebugProperty3 prop3)
        {
            var rawObjectID = ObjectIDManufacturer.MakeObjectID(prop3);
            // An ID beginning with "ObjID" loses those five characters and gains a trailing "#",
            // so "ObjID3" becomes "3#"; other IDs pass through unchanged.
            return rawObjectID.StartsWith("ObjID") ? rawObjectID.Substring(5) + "#" : rawObjectID;
        }

        public IDataValue GetCollection(ForEachStatementSyntax stmt)
        {
            // Searches the list from the last scan; First throws if the statement was not recorded
            // then.
            return _statements.First(s => s.Statement == stmt).GetCollection();
        }

        /// <summary>
        /// One table row: an enumerator type prefix, the names of its position and collection
        /// members, and the amount subtracted from the position to reach a zero-based index.
        /// </summary>
        private class CollectionInfo
        {
            public readonly string PartialTypeName;
            public readonly string IndexProperty;
            public readonly string CollectionProperty;
            public readonly int ZeroBasedOffset;

            public CollectionInfo(string typename, string index, string collection, int zeroBasedOffset = 0)
            {
                PartialTypeName = typename;
                IndexProperty = index;
                CollectionProperty = collection;
                ZeroBasedOffset = zeroBasedOffset;
            }
        }

        /// <summary>
        /// Rows are matched with StartsWith in array order, so the first matching prefix wins.
        /// </summary>
        private static readonly CollectionInfo[] _collectionList = {
new CollectionInfo("System.Collections.Generic.List(Of","index","list",1),
new CollectionInfo("System.Collections.Generic.Dictionary(Of","index","dictionary",1),
new CollectionInfo("System.Collections.Generic.Stack(Of","_index","_stack"),
new CollectionInfo("System.Collections.Generic.Queue(Of","_index","_q"),
new CollectionInfo("System.Collections.Generic.LinkedList(Of","index","list",1),
new CollectionInfo("System.Collections.ArrayList","index","list"),
new CollectionInfo("System.Collections.Stack","_index","_stack"),
new CollectionInfo("System.Collections.Queue","_index","_q",1),
new CollectionInfo("System.Collections.BitArray","index","bitarray"),
new CollectionInfo("System.SZArrayHelper.SZGenericArrayEnumerator","_index","_array")
        };
    }

    /// <summary>
    /// Helpers that reach internal data items attached to a DkmProcess.
    /// </summary>
    internal static class DkmProcessExtensions
    {
        public static object GetEEItem(this DkmProcess dkmProcess)
        {
            return GetDataItemFromContainer(dkmProcess,
             "VSDebugEngine.ShimManagedEE.ExpressionEvaluatorDataItem");
        }

        private static object GetDataItemFromContainer(DkmDataContainer container, string typeKey)
        {
            // Reads the container's non-public m_dict through ReflectionMagic and returns the
            // first item whose runtime type full name equals the key, wrapped as dynamic, or null
            // if none matches.
            foreach (DkmDataItem item in (IEnumerable<DkmDataItem>)container.AsDynamic().m_dict.Values.RealObject)
            {
                if (((object)item).GetType().FullName == typeKey)
                {
                    return item.AsDynamic();
                }
            }

            return null;
        }
    }
}
