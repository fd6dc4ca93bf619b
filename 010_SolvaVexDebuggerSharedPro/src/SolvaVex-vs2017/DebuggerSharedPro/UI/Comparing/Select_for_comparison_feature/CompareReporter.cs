/*
 * Writes two values to temporary text files and opens them in a diff tool. The tool is either an
 * external program driven through an ApprovalTests reporter or Visual Studio's Tools.DiffFiles
 * command. A lazily built static table maps each tool name to its reporter.
 * FillOptionalCompareToolsInSettings uses that table to record tool paths in the user settings,
 * and ShowDiffViewer reads those settings to pick the tool.
 */
namespace SolvaVex.DebuggerSharedPro.Commands.Compare {
  using ApprovalTests.Reporters;

  using global::DebuggerShared;
  using global::DebuggerShared.Commands.Compare;

  using global::DebuggerShared.Extension_Methods;

  using global::DebuggerShared.Services;
  using global::DebuggerShared.Services.ErrorNotification;
  using global::DebuggerShared.Visualizer.CompareDiffWindow.DiffBuilder;

  using SolvaVex.DebuggerSharedPro.Visualizer.Compare;
  using SolvaVex.Infrastructure.Common;
  using SolvaVex.Infrastructure.Common.Extensions;
  using SolvaVex.Infrastructure.Common.Services;
  using SolvaVex.Infrastructure.DataValues;
  using SolvaVex.Infrastructure.ExtensionMethods;
  using SolvaVex.Infrastructure.Roslyn;

  using System;
  using System.Collections.Generic;

  using System.ComponentModel.Composition;

  using System.Globalization;
  using System.IO;
  using System.Linq;
  

  [Export (typeof (ICompareToolsFinder))]
  [PartCreationPolicy (CreationPolicy.Shared)]
  internal class CompareReporter : ICompareToolsFinder {
    private const string VisualStudioDiffViewer = "Visual Studio Diff Viewer";
    private const string ToolsDifffilesCommandName = "Tools.DiffFiles";
    private const string DateFormat = "yyyy-MM-dd_hh-mm-ss-fff";

    /// <summary>
    /// Starts true so that the first fill scans every tool. The fill clears it in finally, even on
    /// failure, and later fills scan only when the path dictionary is empty.
    /// </summary>
    public static bool _shouldUpdateCompareToolPath = true;

    /// <summary>
    /// Its keys are the tool names offered to the user. ShowDiffViewer indexes this table with a
    /// name it first found in the settings path dictionary, whose keys the fill copies from here.
    /// </summary>
    private static readonly Lazy<Dictionary<string, GenericDiffReporter>> ToolToReporterDictionary = new Lazy<Dictionary<string, GenericDiffReporter>> (() =>  {
      var toolToReporterDictionary = new Dictionary<string, GenericDiffReporter>() {
                                          { "Beyond Compare 4", new BeyondCompare4Reporter()},
                                          { "Beyond Compare 3", new BeyondCompare3Reporter()},
                                          { "KDiff", new KDiffReporter()},
                                          { "WinMerge", new WinMergeReporter()},
                                          { "Araxis Merge", new AraxisMergeReporter()},
                                          { "Tortoise", new TortoiseTextDiffReporter()},
                                          { "P4Merge", new P4MergeTextReporter()},
                                          { VisualStudioDiffViewer, new VisualStudioReporter() },
                                        };
      return toolToReporterDictionary;
    });

    private static readonly List<char> InvalidCharecters = new List<char> {
                        '\"',
                        '/',
                        '*',
                        '<',
                        '>',
                        '|',
                        '\\'
                      };
    
    public List<string> GetCompareTools()
    {
      return GetCompareToolsImplementation();
    }

    public string GetSelectedCompareTool()
    {      
      try
      {
          // 
          // auto set diff program
          // 
          var settings = ElviRioSettings.Default;
          FillOptionalCompareToolsInSettings(ElviRioSettings.Default);
          
        // With no tool chosen yet, the first key of the path dictionary becomes both the setting
        // and the result. If reading the settings throws, the Visual Studio viewer name is
        // returned instead.
        if (string.IsNullOrEmpty(settings.CompareTool))
        {
          settings.CompareTool = settings.DiffToolNameToExePathDictionary.Keys.FirstOrDefault();
          return settings.DiffToolNameToExePathDictionary.Keys.FirstOrDefault();
        }

        return settings.CompareTool;
      }
      catch (Exception e)
      {
        ErrorNotificationLogger.LogException(e);
        return VisualStudioDiffViewer;
      }
    }

    private static List<string> GetCompareToolsImplementation()
    {
        
      return ToolToReporterDictionary.Value.Keys.ToList();
    }

    public static void ShowDiffViewer(IDataValue left, IDataValue right, string leftTitle, string rightTitle)
    {
      string[] paths = CreateFiles(GetText(left), GetText(right), leftTitle, rightTitle);

      // 
      // Show on diff viewer 
      // 
      var settings = ElviRioSettings.Default;
      var toolNameToExePathDictionary = settings.DiffToolNameToExePathDictionary;
      FillOptionalCompareToolsInSettings(ElviRioSettings.Default);
      string exePath;

      // An external tool is launched only when a tool other than Visual Studio's is selected and
      // its recorded path points to an existing file. An empty recorded path fails File.Exists, so
      // such a tool falls back to the Tools.DiffFiles command.
      if (settings.CompareTool != null && settings.CompareTool != VisualStudioDiffViewer && toolNameToExePathDictionary.TryGetValue(settings.CompareTool, out exePath) && File.Exists(exePath))
      {
        var _beyondDiffReporter = ToolToReporterDictionary.Value[settings.CompareTool];
          // CreateFiles put the right value's path at index 0, so the reporter receives the right
          // file first. The Visual Studio command below quotes the left file first.
          string args = _beyondDiffReporter.GetLaunchArguments(paths[0], paths[1]).Arguments;
          GenericDiffReporter.LaunchAsync(new LaunchArgs(exePath, args));
      }
        else
      {
        VisualStudioServices.Dte.ExecuteCommand(ToolsDifffilesCommandName, $"\"{paths[1]}\" \"{paths[0]}\"");
      }
    }

    private static string GetText(IDataValue value)
    {
      var debugValue = value as DebugValue;
      // String values are read through GetRawString. All other values go through ToString and then
      // UnescapeHelper.Unescape.
      if (debugValue != null && debugValue.GetConcreteType().Is(typeof(string)))
      {
        return debugValue.GetRawString();
      }

      return UnescapeHelper.Unescape(value.ToString());
    }

    public static void FillOptionalCompareToolsInSettings(ElviRioSettings settings)
    {
      try
      {
        if (_shouldUpdateCompareToolPath || settings.DiffToolNameToExePathDictionary.IsEmpty())
        {
          DiffToolNameToExePathDictionary toolNameToExePathDictionary = settings.DiffToolNameToExePathDictionary;
          var compareTools = GetCompareToolsImplementation();

          foreach (var currCompareTool in compareTools)
          {
            string diffProgram = ToolToReporterDictionary.Value[currCompareTool].GetDiffProgram();
            // A recorded, non-empty path is kept, so a location the user set survives rescans.
            // Otherwise the reporter's default program path is stored, or an empty string when
            // that file doesn't exist; the empty entry still records the tool name as a key.
            if (!toolNameToExePathDictionary.ContainsKey(currCompareTool) || toolNameToExePathDictionary[currCompareTool].IsEmpty())
            {
              toolNameToExePathDictionary[currCompareTool] = File.Exists(diffProgram) ? diffProgram : string.Empty;
            }
          }
        }
      }
      catch (Exception e)
      {
        Logger.SolvaVex.Error("Failed to initialize compare diff tools path", e);

      }
      finally
      {
        _shouldUpdateCompareToolPath = false;
      }
    }

    public static string[] CreateFiles(string left, string right, string leftTitle, string rightTitle)
    {
      // The timestamp uses hh, a 12-hour clock, down to milliseconds. Suffix 1 marks the right
      // file and suffix 2 the left, so the two names differ even within the same millisecond.
      string dateString = " " + DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
      return new[] {
                     WriteFileContent(right, rightTitle, dateString + "1"),
                     WriteFileContent(left, leftTitle, dateString + "2")
                   };
    }

    private static string WriteFileContent(string content, string title, string dateStr)
    {
      // This function will take care removing any invalid characters in the file name
      var fileName = MakeValidFileName(title) + dateStr + ".txt";

      InvalidCharecters.ForEach(c => fileName = fileName.Replace(c.ToString(), string.Empty));

      // The budget is 254 minus the temp folder length, for example 214 for a 40-character folder.
      // It is passed to Right when the file name is shortened.
      int maxPathLength = 254 - Consts.TempFolder.Length;
      var resultPath = Path.Combine(Consts.TempFolder, fileName.Right(maxPathLength));


      // FileMode.CreateNew throws IOException when the file already exists, so an existing file is
      // never overwritten.
      using (var resultFileStream = new FileStream(resultPath, FileMode.CreateNew))
      {
        resultFileStream.WriteString(content);
      }

      return resultPath;
    }

    private static string MakeValidFileName(string origFileName)
    {
      char[] invalidChars = Path.GetInvalidFileNameChars();
      // Each run of invalid file-name characters becomes one underscore, and leading or trailing
      // runs vanish. For example, a<b>.c. splits into a, b and .c., joins to a_b_.c. and loses its
      // trailing dot, giving a_b_.c.
      var validFileName = string.Join("_", origFileName.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries));
      return validFileName.TrimEnd('.');
    }
  }
}
