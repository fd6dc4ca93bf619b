/*
 * Runs the Show all Instances feature. Show checks whether the debugger shim can load, loads it
 * from this assembly's folder, then opens a modal quick watch window driven by a
 * ShowAllInstancesViewModel that receives this service, a new evaluator and the type finder.
 * InProgress and Finished bracket each Show call: the flag is set on entry, then reset and the
 * event raised in the finally block. The class is a shared MEF part exported as
 * IDoesntWorkWithPredict.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.ViewModels;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [InheritedExport]
  [Export(typeof(IDoesntWorkWithPredict))]
  public class ShowAllInstancesService : IDoesntWorkWithPredict
  {
    /// <summary>
    /// Injected through the constructor and passed to each view model that Show creates.
    /// </summary>
    private readonly TypeFinder _typeFinder;

    public event Action Finished;

    /// <summary>
    /// True from the start of Show until its finally block runs.
    /// </summary>
    public bool InProgress { get; private set; }

    [ImportingConstructor]
    public ShowAllInstancesService(TypeFinder typeFinder)
    {
      // Construction errors are logged without UI instead of being thrown out of MEF composition.
      try
      {
        _typeFinder = typeFinder;
      }
      catch (Exception ex)
      {
        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, WarnOrErrorLevel.Error);
      }
    }

    public string GetBinaryFilePath()
    {
      // The file name is keyed by the debugged process id, so process 4242 gives
      // SolvaVexObjectDump_4242.bin in the temp folder and each process gets its own file.
      int currentProcessId = VisualStudioServices.DteDebugger.CurrentProcess.ProcessID;
      return Path.Combine(Consts.TempFolder, $"SolvaVexObjectDump_{currentProcessId}.bin");
    }

    public void Show(string typeName, string propertyToEmphasize = null)
    {
      InProgress = true;

      // Set only when CanLoadShim fails, and then used to pick the message shown.
      DebuggerShimLoader.CantLoadShimReason reason;
      try
      {
        if (!DebuggerShimLoader.CanLoadShim(out reason))
        {
          ShowFailureMessageBox(reason);
          return;
        }

        try
        {
          // The shim is loaded from the folder of this type's assembly.
          DebuggerShimLoader.LoadShim(Consts.GetAssemblyPathByType(GetType()));
        }
        catch (SolvaVexException)
        {
          SolvaVexMessageBoxWindow.Show("Show all Instances", "Unable to visualize type instances. Make sure the debugged process has sufficient privileges.", MessageBoxButton.OK);
          return;
        }
        catch (FuncEvalTimedOutException)
        {
          SolvaVexMessageBoxWindow.Show("Show all Instances", "Unable to visualize type instances failed because a previous function evaluation timed out.\n"
            + "Perform a Step Over and try again.", MessageBoxButton.OK);
          return;
        }

        // Blocks until the quick watch window closes, so Finished is raised only after that.
        ShowDialogModal(typeName, propertyToEmphasize);
      }
      finally
      {
        // Runs on every exit path, including early returns and exceptions, so InProgress never
        // stays true.
        InProgress = false;
        Finished?.Invoke();
      }
    }

    private static void ShowFailureMessageBox(DebuggerShimLoader.CantLoadShimReason reason)
    {
      // A reason with no case here shows no message, and Show just returns.
      switch (reason)
      {
        case DebuggerShimLoader.CantLoadShimReason.DumpFileDebugging:
          SolvaVexMessageBoxWindow.Show("Not Supported", "'Show all Instances' is not available in crash dump debugging.", MessageBoxButton.OK);
          break;
        case DebuggerShimLoader.CantLoadShimReason.WindowsPhone:
          SolvaVexMessageBoxWindow.Show("Not Supported", "'Show all Instances' is not available in Windows Phone apps.", MessageBoxButton.OK);
          break;
        case DebuggerShimLoader.CantLoadShimReason.Windows8AndUp:
          SolvaVexMessageBoxWindow.Show("Not Supported", "'Show all Instances' is not available in Windows Store apps.", MessageBoxButton.OK);
          break;
        case DebuggerShimLoader.CantLoadShimReason.Silverlight:
          SolvaVexMessageBoxWindow.Show("Not Supported", "'Show all Instances' is not available in Silverlight projects.", MessageBoxButton.OK);
          break;
        case DebuggerShimLoader.CantLoadShimReason.NotInDebugMode:
          SolvaVexMessageBoxWindow.Show("Show all Instances", "Show all Instances can only be used in a break mode, you must first break execution in the debugger by hitting a breakpoint, or pausing execution.", MessageBoxButton.OK);
          break;
      }
    }   

    private void ShowDialogModal(string typeName, string propertyToEmphasize)
    {
      // Each dialog gets a new expression evaluator and the shared type finder.
      new QuickWatchWindow(new ShowAllInstancesViewModel(this, typeName,
        propertyToEmphasize, new VsSDKExpressionEvaluator(), _typeFinder)).ShowModal();
    }

    public void LaunchDebugger(string winDbgTypeName)
    {
      // Blocks until the host exits; exceptions from the launcher reach the caller.
      DebuggerHostLauncher.Launch(VisualStudioServices.DteDebugger.CurrentProcess.ProcessID, winDbgTypeName);
    }

    /// <summary>
    /// Determines whether the Show all instances button can be enabled for a given symbol.
    /// </summary>
    public bool CanShowAllInstances(ITypeSymbol type)
    {
      // Needs both break mode and an instantiable reference type; outside break mode the result is
      // false whatever the type.
      return (VisualStudioServices.DteDebugger.CurrentMode == EnvDTE.dbgDebugMode.dbgBreakMode 
        && type.IsInstantiableReferenceType());
    }
  }
}
