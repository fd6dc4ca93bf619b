/*
 * Mirrors the Visual Studio debugger's tagged breakpoints in a dictionary keyed by identifier and
 * routes add, delete, update and location-change notifications to subscribers. The subscriber for
 * a breakpoint is the one whose tag is a prefix of the identifier's marker. Callers change
 * breakpoints through this service, which writes to the DTE debugger first, then updates the
 * dictionary, refreshes the cached breakpoint count and notifies. Start must run once to do the
 * first sync and attach the debugger event handlers. After that, changes made outside the service
 * are picked up through a count check, text edits move tracked locations, and breakpoints flagged
 * as temporary are removed when debugging stops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using EnvDTE;
using EnvDTE90a;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.ExtensionMethods;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using EventArgs = DebuggerShared.Services.EventArgs;
using EventArgs1 = System.EventArgs;

namespace SolvaVex.DebuggerSharedPro.Services
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class BreakpointsService : IStartable
    {
        /// <summary>
        /// Subscribers keyed by tag. Each tag is matched as a prefix of breakpoint markers.
        /// </summary>
        private readonly IDictionary<string, IRespondToBreakpointChanges> _subscribers;

        /// <summary>
        /// Breakpoints known to this service, each keyed by the identifier parsed from its DTE tag.
        /// </summary>
        private readonly Dictionary<BreakpointIdentifier, DebuggerBreakpointInfo> _solvaVexBreakpoints;

        /// <summary>
        /// Debugger breakpoint count seen at the last sync. Every method here that adds or deletes
        /// DTE breakpoints refreshes it, so the service's own edits do not trigger a full resync in
        /// OnBreakpointsChanged.
        /// </summary>
        private int _debuggerBreakpointsCount;

        private readonly BreakpointLocator _breakpointLocator;
        private readonly IRoslynServices _roslyn;
        /// <summary>
        /// Set by DeleteBreakpoint when the deleted breakpoint was the debugger's last hit, and
        /// cleared again when the debugger enters run mode.
        /// </summary>
        private DebuggerBreakpointInfo _breakpointLastHit;

        [ImportingConstructor]
        public BreakpointsService(BreakpointLocator breakpointLocator, BufferChangedListener bufferChangedListener, IRoslynServices roslyn)
        {
            // Exceptions are logged without showing the error UI instead of being thrown out of
            // MEF composition.
            try
            {
                _breakpointLocator = breakpointLocator;
                _subscribers = new Dictionary<string, IRespondToBreakpointChanges>();
                _solvaVexBreakpoints = new Dictionary<BreakpointIdentifier, DebuggerBreakpointInfo>();
                _debuggerBreakpointsCount = 0;
                _roslyn = roslyn;

                // Every buffer change is reduced to its file path, and tracked breakpoints in that
                // file are relocated.
                bufferChangedListener.BufferChanged += (s, args) => OnTextBufferChanged(args.FilePath);
                VisualStudioEvents.DebuggerEnterRunMode += OnEnterRunMode;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        private void OnEnterRunMode(object sender, EventArgs.DebugModeChangedEventArgs e)
        {
            /* If breakpoint was hit, do not keep any object state */ 
            _breakpointLastHit = null;
        }


        /// <summary>
        /// Syncs once right away, then resyncs on breakpoint changes and after background solution
        /// load. Both events go to the same handler, whose parameters have defaults so it can be
        /// called here without arguments.
        /// </summary>
        public void Start()
        {
            OnBreakpointsChanged();
            VisualStudioEvents.BreakpointsChanged += OnBreakpointsChanged;
            VisualStudioEvents.AfterBackgroundSolutionLoadComplete += OnBreakpointsChanged;
            VisualStudioEvents.DebuggerEnterDesignMode += OnEnterDesignMode;
            VisualStudioEvents.BeginShutdown += OnVisualStudioBeginShutdown;
        }


        public bool CanWaitForIdle => false;

        /// <summary>
        /// Tags must be unique and non-blank. No registered tag should be a prefix of another,
        /// because FindSubscriber uses SingleOrDefault, which throws when two tags match one
        /// marker.
        /// </summary>
        public void Subscribe([NotNull] IRespondToBreakpointChanges subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }
            if (string.IsNullOrWhiteSpace(subscriber.Tag))
            {
                throw new ArgumentException($"No tag was specified for this subscriber! (Subscriber type = {subscriber.GetType()})", nameof(subscriber));
            }

            if (_subscribers.TryGetValue(subscriber.Tag, out var registered))
            {
                throw new InvalidOperationException($"A subscriber with the same tag is already registered (Tag = {subscriber.Tag}, Subscriber Type = {registered.GetType()})");
            }
            _subscribers[subscriber.Tag] = subscriber;
        }

        /// <summary>
        /// Null or blank-tag subscribers are ignored rather than rejected. Their breakpoints stay
        /// in the dictionary.
        /// </summary>
        public void Unsubscribe(IRespondToBreakpointChanges subscriber)
        {
            if (subscriber == null || string.IsNullOrWhiteSpace(subscriber.Tag))
            {
                return;
            }
            _subscribers.Remove(subscriber.Tag);
        }

        public IEnumerable<DebuggerBreakpointInfo> GetBreakpointsForSubscriber(IRespondToBreakpointChanges subscriber)
        {
            // Prefix match on the marker. For example, tag "X" picks up markers "X1" and "X.foo".
            // ToArray returns a snapshot, so later changes to the dictionary do not affect the
            // result.
            return _solvaVexBreakpoints.Where(entry => entry.Key.Marker.StartsWith(subscriber.Tag)).Select(entry => entry.Value).ToArray();
        }

        public DebuggerBreakpointInfo GetBreakpointLastHit()
        {
            return _breakpointLastHit;
        }

        /// <summary>
        /// Existing breakpoints at the same location are deleted first, so subscribers get
        /// OnBreakpointDeleted for them before OnBreakpointAdded for the new one.
        /// </summary>
        public DebuggerBreakpointInfo AddOrUpdateBreakpoint([NotNull] DebuggerBreakpointInfo bp)
        {
            if (bp == null)
            {
                throw new ArgumentNullException(nameof(bp));
            }

            /* Check if a breakpoint exists and setting all its properties accordingly */
            DeleteBreakpoint(bp);
            var debuggerBreakpoint = AddBreakpointToDebugger(bp);
            // The info is rebuilt from the created DTE breakpoint, so its identifier comes from
            // the tag AddBreakpointToDebugger just wrote.
            var breakpointInfo = BreakpointInfoHelper.FromBreakpoint3(debuggerBreakpoint);
            // ActualLocation is where the locator resolves the requested location to, and it can
            // differ from Location.
            breakpointInfo.ActualLocation = _breakpointLocator.LocateBreakpoint(breakpointInfo.Location);
            _debuggerBreakpointsCount = VisualStudioServices.DteDebugger.Breakpoints.Count;
            _solvaVexBreakpoints[breakpointInfo.Identifier] = breakpointInfo;
            /* Ok, finally tell us that a breakpoint was added */
            BreakpointAdded(breakpointInfo);
            return breakpointInfo;
        }

        public void DeleteBreakpoint(BreakpointIdentifier identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            var dteDebugger = VisualStudioServices.DteDebugger;
            // Breakpoints whose tag does not parse are not owned by this service and are left
            // alone. Every DTE breakpoint carrying this identifier is deleted.
            foreach (var dteBreakpoint in dteDebugger.Breakpoints.Cast<Breakpoint3>())
            {
                if (!BreakpointTagHelper.TryParse(dteBreakpoint.Tag, out var bpIdentifier, out var bpAdditionalData))
                {
                    continue;
                }

                if (!bpIdentifier.Equals(identifier))
                {
                    continue;
                }
                dteBreakpoint.Delete();
            }
            _debuggerBreakpointsCount = dteDebugger.Breakpoints.Count;


            // Subscribers are notified only if the identifier was tracked. Removing DTE
            // breakpoints alone sends no notification.
            if (_solvaVexBreakpoints.TryGetValue(identifier, out var bpInfo))
            {
                _solvaVexBreakpoints.Remove(identifier);
                BreakpointDeleted(bpInfo);
            }
        }

        /// <summary>
        /// Deletes by location instead of identifier, so every DTE breakpoint and every tracked
        /// entry at that location goes, whatever its tag.
        /// </summary>
        public void DeleteBreakpoint(DebuggerBreakpointInfo bp)
        {
            var location = bp.Location ?? throw new ArgumentNullException(nameof(bp));

            var dteDebugger = VisualStudioServices.DteDebugger;
            foreach (var dteBreakpoint in dteDebugger.Breakpoints.Cast<Breakpoint3>())
            {
                var dteBreakpointLocation = BreakpointLocationHelper.FromBreakpoint3(dteBreakpoint);
                BreakpointLocation breakpointLastHitLocation = null;
                if (dteDebugger.BreakpointLastHit != null)
                {
                    breakpointLastHitLocation = BreakpointLocationHelper.FromBreakpoint(dteDebugger.BreakpointLastHit.Parent);
                }

                if (dteBreakpointLocation != null && dteBreakpointLocation.Equals(location))
                {
                    // If the debugger's last-hit breakpoint is at this location, bp is kept so
                    // GetBreakpointLastHit can still return it until the next run mode.
                    if (breakpointLastHitLocation != null && breakpointLastHitLocation.Equals(location))
                    {
                        _breakpointLastHit = bp;
                    }
                    dteBreakpoint.Delete();
                }
            }
            _debuggerBreakpointsCount = dteDebugger.Breakpoints.Count;


            // ToArray materialises the matches so the dictionary can be changed in the loop below.
            // The Where clause notifies only the entries whose Remove actually succeeded.
            var breakpointsToRemove = _solvaVexBreakpoints.Where(entry => entry.Value.Location.Equals(location)).Select(entry => entry.Value).ToArray();
            foreach (var breakpointToRemove in breakpointsToRemove.Where(breakpointToRemove => _solvaVexBreakpoints.Remove(breakpointToRemove.Identifier)))
            {
                BreakpointDeleted(breakpointToRemove);
            }
        }

        public void EnableBreakpoint(BreakpointIdentifier identifier, bool enabled)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            var dteDebugger = VisualStudioServices.DteDebugger;
            // Every DTE breakpoint with a matching parsed identifier gets the new Enabled flag.
            // The tracked info is updated afterwards so subscribers see the new state.
            foreach (var dteBreakpoint in dteDebugger.Breakpoints.Cast<Breakpoint3>())
            {
                if (!BreakpointTagHelper.TryParse(dteBreakpoint.Tag, out var bpIdentifier, out var bpAdditionalData))
                {
                    continue;
                }

                if (bpIdentifier != identifier)
                {
                    continue;
                }
                dteBreakpoint.Enabled = enabled;
            }
            _debuggerBreakpointsCount = dteDebugger.Breakpoints.Count;

            if (_solvaVexBreakpoints.TryGetValue(identifier, out var bpInfo))
            {
                bpInfo.Enabled = enabled;
                BreakpointUpdated(bpInfo);
            }
        }

        /// <summary>
        /// These notify helpers do nothing when no subscriber tag is a prefix of the breakpoint's
        /// marker.
        /// </summary>
        private void BreakpointAdded(DebuggerBreakpointInfo bp)
        {
            var subscriber = FindSubscriber(bp.Identifier);
            subscriber?.OnBreakpointAdded(bp);
        }

        private void BreakpointDeleted(DebuggerBreakpointInfo bp)
        {
            var subscriber = FindSubscriber(bp.Identifier);
            subscriber?.OnBreakpointDeleted(bp);
        }

        private void BreakpointUpdated(DebuggerBreakpointInfo bp)
        {
            var subscriber = FindSubscriber(bp.Identifier);
            subscriber?.OnBreakpointUpdated(bp);
        }

        private void BreakpointLocationChanged(DebuggerBreakpointInfo breakpointInfo)
        {
            var subscriber = FindSubscriber(breakpointInfo.Identifier);
            subscriber?.OnBreakpointLocationChanged(breakpointInfo);

        }

        private IRespondToBreakpointChanges FindSubscriber(BreakpointIdentifier identifier)
        {
            // Returns null when no tag matches and throws when more than one tag matches.
            return _subscribers.Where(entry => identifier.Marker.StartsWith(entry.Key)).Select(entry => entry.Value).SingleOrDefault();
        }


        /// <summary>
        /// If the C# library is unavailable or the debugger has no breakpoint collection, every
        /// tracked breakpoint is dropped with delete notifications. Otherwise a full sync runs only
        /// when the count differs from the cached one. For example, a cached 5 and a current 6
        /// means the user added one.
        /// </summary>
        private void OnBreakpointsChanged(object sender = null, EventArgs1 e = null)
        {
            var dteDebugger = VisualStudioServices.DteDebugger;
            if (LibraryGetter.GetCSharpLibrary() == null || dteDebugger.Breakpoints == null)
            {
                ClearSolvaVexBreakpoints();
                return;
            }

            if (_debuggerBreakpointsCount == dteDebugger.Breakpoints.Count)
            {
                return;
            }

            SynchronizeWithDebuggerBreakpoints();

            _debuggerBreakpointsCount = dteDebugger.Breakpoints.Count;
        }

        /// <summary>
        /// Handles edits to a file: tracked breakpoints whose actual location is in that file get
        /// their locations recomputed.
        /// </summary>
        private void OnTextBufferChanged(string filePath)
        {
            var breakpoints = VisualStudioServices.DteDebugger.Breakpoints;
            if (breakpoints == null)
            {
                return;
            }

            // Cheap early exit when no tracked breakpoint has an actual location in the edited
            // file, which avoids walking the debugger collection.
            if (GetBreakpointsInFile(filePath).Count == 0)
            {
                return;
            }

            foreach (Breakpoint3 dteBreakpoint in VisualStudioServices.DteDebugger.Breakpoints)
            {
                if (!BreakpointTagHelper.TryParse(dteBreakpoint.Tag, out var bpIdentifier, out var bpAdditionalData))
                {
                    continue;
                }

                if (!_solvaVexBreakpoints.TryGetValue(bpIdentifier, out var bpInfo))
                {
                    continue;
                }

                if (bpInfo.ActualLocation == null)
                {
                    continue;
                }

                // Only breakpoints whose resolved location lies in the edited file are recomputed.
                if (!PathExtensions.IsSameFileName(bpInfo.ActualLocation.FilePath, filePath))
                {
                    continue;
                }

                var dteBreakpointLocation = BreakpointLocationHelper.FromBreakpoint3(dteBreakpoint);
                if (dteBreakpointLocation == null)
                {
                    continue;
                }

                // The file is parsed here, once per matching breakpoint, so the syntax tree
                // reflects the edit.
                var syntaxTree = _roslyn.ParseCodeFromFile(filePath);

                var newActualLocation = GetUpdatedActualLocation(dteBreakpointLocation, syntaxTree);

                // Nothing changed, so no notification is sent.
                if (bpInfo.Location == dteBreakpointLocation && bpInfo.ActualLocation == newActualLocation)
                {
                    continue;
                }

                bpInfo.Location = dteBreakpointLocation;
                // A null result keeps the previous ActualLocation, but the updated Location is
                // still stored and subscribers are still notified.
                if (newActualLocation != null)
                {
                    bpInfo.ActualLocation = newActualLocation;
                }

                BreakpointLocationChanged(bpInfo);
            }
        }

        /// <summary>
        /// Function breakpoints are resolved by member name against the fresh syntax tree. Every
        /// other kind goes back to the locator.
        /// </summary>
        private FileLocation GetUpdatedActualLocation(BreakpointLocation currentLocation, SyntaxTree syntaxTree)
        {
            var functionLocation = currentLocation as FunctionBreakpointLocation;
            FileLocation newActualLocation;
            if (functionLocation != null)
            {
                BreakpointLocator.ParseMemberName(functionLocation.FunctionName, out var memberName);
                newActualLocation = FileLocationFinder.GetMethodOrSetterLocation(syntaxTree,  memberName);
            }
            else
            {
                newActualLocation = _breakpointLocator.LocateBreakpoint(currentLocation);
            }

            return newActualLocation;
        }

        /// <summary>
        /// Only these two handlers are detached here.
        /// </summary>
        private void OnVisualStudioBeginShutdown(object sender, EventArgs1 e)
        {
            VisualStudioEvents.BreakpointsChanged -= OnBreakpointsChanged;
            VisualStudioEvents.BeginShutdown -= OnVisualStudioBeginShutdown;
        }

        /// <summary>
        /// Runs when debugging stops and removes breakpoints whose tag data marks them for removal
        /// on entering design mode.
        /// </summary>
        private void OnEnterDesignMode(object sender, EventArgs.DebugModeChangedEventArgs e)
        {
            /* Delete temporary breakpoints, if exist */
            var identifiersToDelete = new HashSet<BreakpointIdentifier>();
            var dteDebugger = VisualStudioServices.DteDebugger;
            foreach (var dteBreakpoint in dteDebugger.Breakpoints.Cast<Breakpoint3>())
            {
                if (!BreakpointTagHelper.TryParse(dteBreakpoint.Tag, out var bpIdentifier, out var bpAdditionalData))
                {
                    continue;
                }

                if (!bpAdditionalData.RemoveOnEnterDesignMode)
                {
                    continue;
                }
                // The HashSet collapses several DTE breakpoints that share one identifier, so each
                // identifier is notified once.
                identifiersToDelete.Add(bpIdentifier);
                dteBreakpoint.Delete();
            }
            _debuggerBreakpointsCount = dteDebugger.Breakpoints.Count;

            /* Delete from private collection and signal subscribers */
            foreach (var identifierToDelete in identifiersToDelete)
            {
                // DTE breakpoints are deleted first, then the dictionary entries, and only
                // identifiers that were tracked produce a delete notification.
                if (_solvaVexBreakpoints.TryGetValue(identifierToDelete, out var info))
                {
                    _solvaVexBreakpoints.Remove(identifierToDelete);
                    BreakpointDeleted(info);
                }
            }


        }

        /// <summary>
        /// Reconciles the dictionary with the debugger by identifier using IdentifierComparer.
        /// Entries reported as removed are deleted and notified, and entries reported as added are
        /// located, stored and notified.
        /// </summary>
        private void SynchronizeWithDebuggerBreakpoints()
        {
            var bpsFromDebugger = GetSolvaVexBreakpointsFromDebugger();
            var diff = _solvaVexBreakpoints.Values.Diff(bpsFromDebugger, DebuggerBreakpointInfo.IdentifierComparer);
            foreach (var bpToRemove in diff.Removed.Where(bpi => _solvaVexBreakpoints.Remove(bpi.Identifier)))
            {
                BreakpointDeleted(bpToRemove);
            }

            // The ContainsKey filter keeps a second debugger breakpoint with an already-added
            // identifier from making Dictionary.Add throw.
            foreach (var bpToAdd in diff.Added.Where(bpi => !_solvaVexBreakpoints.ContainsKey(bpi.Identifier)))
            {
                bpToAdd.ActualLocation = _breakpointLocator.LocateBreakpoint(bpToAdd.Location);
                _solvaVexBreakpoints.Add(bpToAdd.Identifier, bpToAdd);
                BreakpointAdded(bpToAdd);
            }
        }

        /// <summary>
        /// Yields lazily, so the debugger collection is read while Diff enumerates it. Only
        /// breakpoints with a parseable tag and a marker claimed by some registered subscriber are
        /// returned.
        /// </summary>
        private IEnumerable<DebuggerBreakpointInfo> GetSolvaVexBreakpointsFromDebugger()
        {
            foreach (Breakpoint3 dteBreakpoint in VisualStudioServices.DteDebugger.Breakpoints)
            {
                if (!BreakpointTagHelper.TryParse(dteBreakpoint.Tag, out var bpIdentifier, out var bpAdditionalData))
                {
                    continue;
                }

                if (_subscribers.Keys.None(key => bpIdentifier.Marker.StartsWith(key)))
                {
                    continue;
                }

                yield return BreakpointInfoHelper
                    .FromBreakpoint3Internal(dteBreakpoint, bpIdentifier, bpAdditionalData);
            }
        }

        /// <summary>
        /// Subscribers are notified before the dictionary is cleared. Resetting the count to 0
        /// makes the next change event resync whenever the debugger holds any breakpoints.
        /// </summary>
        private void ClearSolvaVexBreakpoints()
        {
            foreach (var info in _solvaVexBreakpoints)
            {
                BreakpointDeleted(info.Value);
            }

            _solvaVexBreakpoints.Clear();
            _debuggerBreakpointsCount = 0;
        }

        private Breakpoint3 AddBreakpointToDebugger(DebuggerBreakpointInfo bp)
        {
            // The call is dispatched on the runtime type of the location. Function breakpoints are
            // added by name with line and column 1 and no hit count. File breakpoints use Add
            // below. Single requires the DTE call to return exactly one breakpoint.
            var result = new SwitchOnType<BreakpointLocation, Breakpoints>(bp.Location)
                .Case<FunctionBreakpointLocation>(location =>
                    VisualStudioServices.DteDebugger.Breakpoints.Add(location.FunctionName, "", 1, 1, bp.Condition, dbgBreakpointConditionType.dbgBreakpointConditionTypeWhenTrue, "", "", 1, "", 0, dbgHitCountType.dbgHitCountTypeNone)).Case<FileBreakpointLocation>(location => Add(bp, location)).Default(location =>
                    {
                        throw new InvalidOperationException("Breakpoint of this type are currently not supported!");
                    }).Cast<Breakpoint3>().Single();
            if (result.BreakWhenHit != bp.BreakWhenHit)
            {
                result.BreakWhenHit = bp.BreakWhenHit;
            }

            if (bp.FilterBy != null)
            {
                result.FilterBy = bp.FilterBy;
            }
            result.Enabled = bp.Enabled;
            result.Message = bp.Message;
            // The tag encodes the identifier and additional data. That is how every other method
            // recognises the breakpoints this service owns.
            result.Tag = BreakpointTagHelper.ToString(bp.Identifier, bp.AdditionalData);
            return result;
        }

        /// <summary>
        /// The cast to dbgHitCountType only works if the values of bp.HitCountType match that
        /// enum's values.
        /// </summary>
        private Breakpoints Add(DebuggerBreakpointInfo bp, FileBreakpointLocation location)
        {
            return VisualStudioServices.DteDebugger.Breakpoints.Add("",
                location.File,
                location.FileLine,
                location.FileColumn,
                bp.Condition,
                dbgBreakpointConditionType.dbgBreakpointConditionTypeWhenTrue,
                "",
                "",
                1,
                "",
                bp.HitCountTarget,
                (dbgHitCountType)bp.HitCountType);
        }

        private Dictionary<BreakpointIdentifier, DebuggerBreakpointInfo> GetBreakpointsInFile(string filePath)
        {
            // Selects tracked breakpoints whose resolved file matches filePath according to
            // IsSameFileName. Entries with no ActualLocation are left out.
            return this._solvaVexBreakpoints.Where(entry => entry.Value.ActualLocation != null && SolvaVex.Infrastructure.ExtensionMethods.PathExtensions.IsSameFileName(entry.Value.ActualLocation.FilePath, filePath)).ToDictionary(entry => entry.Key, entry => entry.Value);
        }
    }
}
