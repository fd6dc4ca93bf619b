/*
 * Provides one log4net logger that is built on a background task the first time it is requested.
 * The task creates the log folder, deletes files older than the retention period, loads an XML
 * config chosen by debugger mode or by an override, and returns the named logger. The public
 * logger property blocks on that task, so the first caller may wait for the setup to finish.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using log4net.Config;

namespace SolvaVex.Infrastructure.Common.Services
{
    public static class Logger
    {
        private const int LogRetentionInDays = 30;

        private static Task<ILog> _solvaVex;
        private static string _log4netAlternateConfigFile = null;


        public static void InitializeLoggerInBackground()
        {
            // The first call starts the task, and later calls reuse it.
            if (_solvaVex == null)
            {
                _solvaVex = Task.Run(() => InstantiateLogger(), CancellationToken.None);
            }
        }

        private static ILog ConfigureLogging(string fullConfigFileName, string logFolder, string ozLoggerName)
        {
            try
            {
                if(!Directory.Exists(logFolder)) Directory.CreateDirectory(logFolder);
                ClearOldLogFiles(logFolder);
                ConfigureLog4NetFromXml(fullConfigFileName);
            }
            catch (Exception e)
            {
                // Setup errors are shown in a message box instead of being thrown, and the logger
                // is still returned.
                ShowError("Failed to load log4net - Logging is disabled: " + e);
            }

            var ozLogger = LogManager.GetLogger(ozLoggerName);
            return ozLogger;
        }

        // Apart from ConfigureLogging, so that a runtime without WPF (Mono) compiles that method.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowError(string message)
        {
            MessageBox.Show(message, "SolvaVex", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private static void ClearOldLogFiles(string logFolder)
        {
            try
            {
                foreach (string file in Directory.GetFiles(logFolder))
                {
                    var fi = new FileInfo(file);
                    var totalDays = DateTime.Now.Subtract(fi.LastWriteTime);
                    // Days counts whole days, so a file last written 30 days and 23 hours ago is
                    // kept; deletion starts at 31 full days.
                    if (totalDays.Days > LogRetentionInDays)
                    {
                        // Per-file and whole-folder errors are ignored, so cleanup can't stop
                        // configuration.
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
            catch (Exception)
            { }
        }

        private static void ConfigureLog4NetFromXml(string fullConfigFileName)
        {
            if (File.Exists(fullConfigFileName))
            {
                XmlConfigurator.Configure(new FileInfo(fullConfigFileName));
            }
            else
            {
                throw new FileNotFoundException(string.Format("Failed to found config file: {0}", fullConfigFileName));
            }
        }

        public static string PrivatizeString(string possiblyConfidential)
        {
            // Equal strings yield the same tag within one process; a null argument throws.
            return $"(hidden #{possiblyConfidential.GetHashCode()})";
        }

        public static ILog SolvaVex
        {
            get
            {
                InitializeLoggerInBackground();
                // Result blocks until setup finishes; an exception from InstantiateLogger surfaces
                // here wrapped in an AggregateException.
                return _solvaVex.Result;
            }
        }

        private static ILog InstantiateLogger()
        {
            var fullAssemblyPath = Consts.GetAssemblyPathByType(typeof(Logger));
            if (fullAssemblyPath == null) throw new ApplicationException("Failed to initialized SolvaVex looger");
            var log4NetConfigFileName = (Consts.SolvaVexDebuggerMode == SolvaVexDebuggerMode.VisualStudio) ? "log4net.VisualStudio.config" : "log4net.CloudDebugger.config";
            // A rooted override path replaces the assembly folder, since Path.Combine returns it
            // unchanged.
            return ConfigureLogging(Path.Combine(fullAssemblyPath, _log4netAlternateConfigFile ?? log4NetConfigFileName), Consts.LogFolder, "ElviRioLogger");
        }

        public static void SetLog4NetConfigFile(string log4netAlternateConfigFile)
        {
            // Takes effect only if set before the background task reads it, so call this before
            // the logger is first requested.
            _log4netAlternateConfigFile = log4netAlternateConfigFile;
        }

        public static void LogException(Exception e)
        {
            SolvaVex.Error("Exception occurred: " + e, e);
        }
    }
}
