using System.IO;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.ViewModels
{
    /// <summary>
    /// The quick watch of every instance of a type: DebuggerHost dumps the instances' addresses from the debugged process,
    /// and the debugger shim (loaded there) reads them back as an array, shown at the tree's root.
    /// </summary>
    public class ShowAllInstancesViewModel : QuickWatchViewModel
    {
        private const uint EvaluationTimeout = 30000;

        public ShowAllInstancesViewModel(ShowAllInstancesService service, string typeName, string propertyToEmphasize,
            IExpressionEvaluator expressionEvaluator, TypeFinder typeFinder)
            : base(typeName, expressionEvaluator, new IDataValue[0], isExpressionReadOnly: true, rootExpressionHasSideEffects: true, expandFirstLevel: true)
        {
            var type = TypeFinder.GetTypeInfo(typeName).Symbol;
            if (type == null)
            {
                throw new SolvaVexException($"The type {typeName} is not found where the debugger broke", null,
                    SolvaVexException.ReportingSettingEnum.DontReport);
            }

            var dumpFile = service.GetBinaryFilePath();
            File.Delete(dumpFile);
            service.LaunchDebugger(WinDbgHelper.ToWinDbgTypeName(type));
            Tree.MemberToEmphasize = propertyToEmphasize;
            var instances = expressionEvaluator.EvaluateExpression(
                $"global::SolvaVex.Debugger.Shim.SerializeIntoJson.ObjectDumpReader.ReadInstances(@\"{dumpFile}\")", EvaluationTimeout);
            ShowValues(instances);
        }
    }
}
