/*
 * Records which expressions the user has starred for each related type, keeps that list in the
 * default settings object and notifies observers of each change. It is a shared MEF part, also
 * exported as the stars-changed observer. Its settings field is assigned only in Start, so
 * StarOrUnstarExpression must not run before Start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Services;
using DebuggerShared.SettingsStore;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Services
{
    #region revealmanager

    [Export]
    [Export(typeof(IStarsChangedObserver))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RevealManager : IStarsChangedObserver, IStartable
    {
        private BugAidSettings _settings;
        public event EventHandler<StarsChangedEventArgs> StarsChanged = (_, __) => { };
        public bool CanWaitForIdle { get; } = true;

        [ImportingConstructor]
        public RevealManager()
        {
        }

        public void StarOrUnstarExpression(ObjectPath expression, bool newStarStatus, WatchTree originatingTree)
        {
            // Starred IDs are kept per related type, so an expression without one cannot be
            // recorded; the exception is marked not to be reported.
            if (expression.RelatedToType == null)
            {
                throw new SolvaVexException("User should not be able to star a value when RelatedToType is null",
                    null, SolvaVexException.ReportingSettingEnum.DontReport);
            }

            List<string> starredItemsUniqueIDs = _settings.GetStarredItemsUniqueIDs(expression.RelatedToType);
            if (newStarStatus)
            {
                starredItemsUniqueIDs.Add(expression.GetStarID());
                SafeDebuggerShared.Services.Telemetries.CompositeTelemetryService.Instance.TrackAction(SafeDebuggerShared.Services.Telemetries.TelemetryAction.StarValue);
            }
            else
            {
                // Removing an ID that is not in the list does nothing; adding does not check for
                // duplicates, so starring twice stores the ID twice.
                starredItemsUniqueIDs.Remove(expression.GetStarID());
            }

            // Observers are notified first, and the settings are saved afterwards.
            StarsChanged.RaiseEventSafely(new StarsChangedEventArgs(expression, newStarStatus, originatingTree));
            _settings.Save();
        }

        public void Start()
        {
            _settings = BugAidSettings.Default;
        }
    }
    #endregion revealmanager
}
