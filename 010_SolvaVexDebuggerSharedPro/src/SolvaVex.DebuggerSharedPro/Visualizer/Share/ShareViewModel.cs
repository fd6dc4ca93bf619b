/*
 * Drives the share command, which captures the current debug state and publishes it to the cloud
 * debugger server as a session or as a snapshot added to the last session. A run writes a full
 * minidump into a fresh folder and collects existing PDB paths for the process modules. It then
 * builds a snapshot from the predicted state and the current frame's source, sends it over HTTP
 * along with a dump upload, and finally opens the session page in a browser. IsBusy gates the
 * command while a run is in progress. A background loop animates the Visual Studio status bar
 * until the run stops it through a shared cancellation flag.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.License;
using DebuggerShared.Hud.Implementation.Precognition.PredictDataTip;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.Share;
using DebuggerShared.Visualizer;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.CloudDebugger.Protocol;
using SolvaVex.CloudDebugger.Protocol.State;
using SolvaVex.DebuggerSharedPro.Services.DumpUploader;
using SolvaVex.DebuggerSharedPro.Services.Share;
using SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.NewSnapshot;
using SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.ExtensionMethods;
using SafeDebuggerShared.Visualizer.Controller;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Share
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ShareViewModel : ObservableObject
    {
        private readonly StateCacheExtractor _stateCacheExtractor;
        private readonly DebugController _debugController;
        private readonly ITrialData _trialData;
        private readonly INewSnapshotWindowProviderProvider _newSnapshotWindowProviderProvider;

        public PredictEndOfMethodViewModel PredictEndOfMethodViewModel { get; }
        private readonly PredictOrchestrator _predictOrchestrator;
        private readonly OzDebuggerStateExtractor _ozDebuggerStateExtractor;
        private readonly IDumpUploaderService _dumpUploaderService;
        private readonly ShareSessionManager _shareSessionManager;
        /// <summary>
        /// Lazily holds the assembly name of the predict Hook's assembly. Modules whose file name
        /// without extension matches it are left out of the PDB list.
        /// </summary>
        private readonly System.Lazy<System.Collections.Generic.List<string>> _ignoredModules = new System.Lazy<System.Collections.Generic.List<string>> (()=> new System.Collections.Generic.List<string>{typeof(SolvaVex.Debugger.Probe.Predict.Hook).Assembly.GetName().Name});
        private readonly System.Lazy<IVsStatusbar> _vsStatusBar = new System.Lazy<IVsStatusbar> (()=> VisualStudioServices.GetService<SVsStatusbar, IVsStatusbar>());

        [ImportingConstructor]
        public ShareViewModel(ShareSessionManager shareSessionManager, IDumpUploaderService dumpUploaderService,PredictOrchestrator predictOrchestrator, OzDebuggerStateExtractor ozDebuggerStateExtractor,StateCacheExtractor stateCacheExtractor, DebugController debugController,ITrialData trialData, INewSnapshotWindowProviderProvider newSnapshotWindowProviderProvider,PredictEndOfMethodViewModel predictEndOfMethodViewModel)
        {
            // Any exception thrown while storing the dependencies is logged without showing the
            // error UI, so the MEF part is still created.
            try
            {
                _stateCacheExtractor = stateCacheExtractor;
                _shareSessionManager = shareSessionManager;
                _dumpUploaderService = dumpUploaderService;
                _predictOrchestrator = predictOrchestrator;
                _ozDebuggerStateExtractor = ozDebuggerStateExtractor;
                _debugController = debugController;
                _trialData = trialData;
                _newSnapshotWindowProviderProvider = newSnapshotWindowProviderProvider;
                PredictEndOfMethodViewModel = predictEndOfMethodViewModel;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",ex,WarnOrErrorLevel.Error);
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }
        private ICommand _shareCommand;

        /// <summary>
        /// The command is created on first access. It cannot execute while IsBusy is true, which
        /// stops overlapping share runs.
        /// </summary>
        public ICommand ShareCommand => _shareCommand ?? (_shareCommand = new RelayCommand(Execute,o => !IsBusy));

        /// <summary>
        /// The method is async void, so every failure is handled inside it. Errors before the
        /// browser step undo a locally created session and are logged, while errors in the browser
        /// step are logged separately.
        /// </summary>
        private async void Execute(object o)
        {
            var openingInBrowser = false;
            var sessionCreated = false;
            try
            {
                IsBusy = true;
                StartFakeProgress("Creating a Dump file");
                var createNewSession = true;
                // When a debugging session already exists, a dialog decides between starting a new
                // session and adding a snapshot to the last one. Cancelling the dialog yields null
                // and ends the run, and the finally block still stops the progress and clears
                // IsBusy.
                if (_shareSessionManager.IsDebuggingSessionExists)
                {
                    var result = _newSnapshotWindowProviderProvider.ShowNewSnapshotWindow();
                    if (result == null)
                    {
                        return;
                    }

                    createNewSession = result == NewSnapshotResult.NewSession;
                }
                
                // The same new GUID serves as the dump folder name, the .dmp file name and the
                // snapshot ID, which ties the uploaded dump to its snapshot.
                var dumpId = Guid.NewGuid();
                var dumpFileFolder = Consts.GetDumpFolder(dumpId.ToString());
                if(!Directory.Exists(dumpFileFolder))
                {
                    Directory.CreateDirectory(dumpFileFolder);
                }
                var program = Path.GetFileNameWithoutExtension(VisualStudioServices.DteDebugger.CurrentProgram.Process.Name);
                var dumpFilePath = Path.Combine(dumpFileFolder,$"{dumpId}.dmp");
                // A full minidump of the current program is written synchronously before any cloud
                // call, so the upload later reads a finished file.
                VisualStudioServices.DteDebugger.WriteMinidump(dumpFilePath,
                    dbgMinidumpOption.dbgMinidumpFull);
                var pdbs = GetPdbs();
                
                var currentState = GetCurrentState();
                var snapshot = CreateSnapshotInstance(dumpId, currentState);
                ChangeStatusBarProgressLabel("Sending session to the Cloud");
                Guid sessionId;
                // A new session is posted to the server before its dump is uploaded. For an
                // existing session the dump is uploaded first and the snapshot is posted
                // afterwards.
                if (createNewSession)
                {
                    var session = _shareSessionManager.CreateSession(snapshot);
                    sessionCreated = true;
                    sessionId = session.Id;
                    await SendSessionToCloudDebuggerServer(session).ConfigureAwait(false);
                    await _dumpUploaderService.UploadDump(sessionId,dumpId,dumpFilePath,program,pdbs).ConfigureAwait(false);
                }
                else
                {
                    var lastSession = _shareSessionManager.LastSession;
                    sessionId = lastSession.Id;
                    // The snapshot is also appended to the locally held last session, so local
                    // state includes it even if a later send fails.
                    lastSession.Snapshots.Add(snapshot);
                    await _dumpUploaderService.UploadDump(sessionId,dumpId,dumpFilePath,program,pdbs).ConfigureAwait(false);
                    await SendSnapshotToCloudDebuggerServer(sessionId, snapshot).ConfigureAwait(false);
                }

                // The flag is set before opening the browser, so the catch block can tell a
                // browser failure from a failed share. In that case the already uploaded session
                // is not deleted.
                openingInBrowser = true;
                await OpenSessionInBrowser(sessionId);
            }
            catch (Exception exception)
            {
                if (!openingInBrowser)
                {
                    if (sessionCreated)
                    {
                        // The local session is removed only if it was created in this run. A
                        // failed snapshot added to an existing session leaves that session in
                        // place.
                        _shareSessionManager.DeleteLastSession();
                    }
                    Logger.SolvaVex.Error("Error during Share session ",exception);
                    
                }
                else
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to open session in browser", exception,WarnOrErrorLevel.Error);
                }
            }
            finally
            {
                // Stopping the progress only sets the shared flag. The background loop notices it
                // after its current 400 ms delay and then fills and clears the bar.
                StopFakeProgress();
                IsBusy = false;

            }
        }

        /// <summary>
        /// The label is only stored here. The progress loop reads it on its next tick, so a label
        /// change shows up within about 400 ms.
        /// </summary>
        private void ChangeStatusBarProgressLabel(string label)
        {
            _progressLabel = label;
        }

        bool _progressCancelled = false;
        private string _progressLabel;

        private void StopFakeProgress()
        {
            _progressCancelled = true;
        }

        /// <summary>
        /// A fixed cookie variable is shared by every Progress call, so each update and the final
        /// clear apply to the same status bar progress.
        /// </summary>
        void StartFakeProgress(string initialLabel)
        {
            ChangeStatusBarProgressLabel(initialLabel);
            _progressCancelled = false;
            var statusBar = _vsStatusBar.Value;
            uint cookie = 0;
            statusBar.Progress(ref cookie, 1, "", 0, 0);
            var total = 100u;

            // The animation runs on a background task and is not awaited, so the share run
            // continues while the bar moves.
            Task.Run(async () =>
            {
                try
                {
                    uint start = 0;
                    var end = total / 2;
                    uint i = 0;
                    while (!_progressCancelled)
                    {
                        // The bar advances one step out of 100 every 400 ms while the flag is
                        // clear.
                        statusBar.Progress(ref cookie, 1, _progressLabel, ++i, total);
                        await Task.Delay(400).ConfigureAwait(false);
                        // When i passes end, the window moves up by 10 and i jumps back to start.
                        // The windows run 0–50, then 10–60, 20–70, 30–80, 40–90, 50–100. Once end
                        // reaches 100 the window stays put, so each later wrap returns i to 50.
                        if (i > end)
                        {
                            if (end < total)
                            {
                                start += total / 10;
                                end += total / 10;
                                start = Math.Min(start, total * 8 / 10);
                                end = Math.Min(end, total);
                            }

                            i = start;
                        }
                    }
                }
                finally
                {
                    // Whether the loop stops by the flag or by an exception, the bar is shown full
                    // for 400 ms and then cleared with fInProgress set to 0.
                    statusBar.Progress(ref cookie, 1, _progressLabel, total, total);
                    await Task.Delay(400).ConfigureAwait(false);
                    statusBar.Progress(ref cookie, 0, "", 0, 0);

                }
            });

        }


        private string[] GetPdbs()
        {
            
            // Only PDB paths that are non-null and exist on disk are kept, taken from modules not
            // on the ignore list. A module without a local PDB is simply left out.
            return _debugController.GetCurrentProcess().Modules.Where(NotInIgnoreList).Select(m => m.GetModulePdb()).WhereNotNull().Where(File.Exists).ToArray();
        }

        private bool NotInIgnoreList(IDebugModule2 module)
        {
            return !Path.GetFileNameWithoutExtension(module.GetModulePath()).In(_ignoredModules.Value);
        }

        private OzSnapshot CreateSnapshotInstance(Guid snapshotId,OzDebuggerState currentState)
        {
         
            // The snapshot holds one source entry, keyed by the current stack frame's info and
            // holding the full text of the current syntax tree. Title is the method name when the
            // debugged context is a MethodDeclarationSyntax and null otherwise.
            var sf = _debugController.BreakStateData.VsStackFrame;
            var info = sf.GetFrameInfo();
            var dataRef = _debugController.GetUpdatedParseData();
       
            return new OzSnapshot()
            {
                InitialState = currentState,
                SourceCodeByFilePath = new[]
                {
                    new System.Collections.Generic.KeyValuePair<StackFrameInfo, string>(info.ToStackFrameInfo(),
                        dataRef.SyntaxTree.ToString())
                },
                ID = snapshotId,
                Title =(dataRef.DebuggedCodeContext as MethodDeclarationSyntax)?.Identifier.ToString()
            };
            
        }

        private static async Task SendSnapshotToCloudDebuggerServer(Guid sessionId, OzSnapshot snapshot)
        {
          
              // The session ID goes in the query string and the snapshot goes in the POST body.
              await HttpHelper.HttpPost($"{ServerConsts.GetCloudDebuggerServer()}/api/DebugSession/AddingSnapshotToSession?sessionId={sessionId}",
                        snapshot);
            
        }
        
        private async Task SendSessionToCloudDebuggerServer(OzDebuggingSession session)
        {
            
            await HttpHelper.HttpPost($"{ServerConsts.GetCloudDebuggerServer()}/api/DebugSession/Creation",
                      session);
            
        }

        private async Task OpenSessionInBrowser(Guid sessionId)
        {
            // Email and organization ID are sent only when logged in; otherwise they are null and
            // interpolate as empty strings. The key from AllowTemporaryLogIn is always added to
            // the URL.
            var email = _trialData.LicenseData.IsLoggedIn ? _trialData.LicenseData.LicensedEmail : null;
            var organizationId = _trialData.LicenseData.IsLoggedIn ? _trialData.LicenseData.OrganizationId : null;
            var key = await _trialData.LicenseData.AllowTemporaryLogIn();
            var openSessionInBrowser = $"{ServerConsts.CloudSessionBrowserServer}/?sessionId={sessionId}&email={email}" +
                                       $"&organizationId={organizationId}" +
                                       $"&identityServerKey={key}";
            // Starting a process with a URL hands it to the shell, which opens it in the default
            // browser.
            System.Diagnostics.Process.Start(openSessionInBrowser);
        }

        private OzDebuggerState GetCurrentState()
        {
            // The prediction task is blocked on synchronously through Result, so this call does
            // not return until the prediction finishes.
            var t =_predictOrchestrator.UpdatePrediction(false, true);
            try
            {
                var predictionResult = t.Result;
                return _ozDebuggerStateExtractor.GetCurrentState(predictionResult);
            }
            catch (AggregateException ex) when (ex.InnerExceptions.Count == 1)
            {
                // When exactly one inner exception is wrapped, it is rethrown directly, so the
                // share run logs the real failure instead of an AggregateException.
                throw ex.InnerExceptions.Single();
            }
        }
    }
}
