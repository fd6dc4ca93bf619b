using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.DebuggerSharedPro.Commands.Export;
using SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI
{
    /// <summary>
    /// The snapshots the user saved to compare with later: a value's object graph serialized to a file by the debugger
    /// shim, kept by name in the settings (<see cref="ElviRioSettings.SavedValues"/>), where the comparison candidates
    /// are found.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class SavedSnapshotsManager
    {
        private readonly DebugController _debugController;

        [ImportingConstructor]
        public SavedSnapshotsManager(DebugController debugController)
        {
            _debugController = debugController;
        }

        public event EventHandler<ValueSavedEventArgs> ValueSaved = (sender, args) => { };

        public event EventHandler<ValueDeletedEventArgs> ValueDeleted = (sender, args) => { };

        /// <summary>Asks for a name and a depth and saves a snapshot of the value (see <see cref="SaveSnapshot"/>).</summary>
        public void ShowSaveValueWindow(DebugValue value, ComparisonOrchestrator comparisonOrchestrator)
        {
            SaveVariableSnapshotWindow.Show(value, this, comparisonOrchestrator);
        }

        /// <summary>Serializes the value <paramref name="depth"/> levels deep in the debugged program and keeps it under the name.</summary>
        public void SaveSnapshot(DebugValue value, int depth, string name)
        {
            var engine = new JsonSerializationEngine(_debugController.GetUpdatedParseData()?.SemanticPosition);
            var expression = DebugCollectionProxyNameConverter.GetProxtWithCastedCollection(DebugCollectionProxyNameConverter.GetHirarchyOfNameAndTypeInValue(value));
            if (!engine.Serialize(expression, depth, out var filePath, useDefaultJsonSerialization: false))
            {
                return;
            }

            var settings = ElviRioSettings.Default;
            settings.SavedValues.RemoveAll(saved => saved.Name == name);
            settings.SavedValues.Add(new SavedValueUniques { Name = name, Type = value.ConcreteTypeReference, FilePath = filePath });
            settings.Save();

            var snapshot = new Lazy<IDataValue>(() => engine.DeserializeInDebugger(filePath, name, null));
            ValueSaved(this, new ValueSavedEventArgs(new ComparisonCandidate(ComparisonCandidateType.Saved, name, value.GetConcreteType(), snapshot)));
        }

        /// <summary>Deletes the saved snapshot and its file.</summary>
        public void RemoveValue(string name)
        {
            var settings = ElviRioSettings.Default;
            var removed = settings.SavedValues.Where(saved => saved.Name == name).ToList();
            if (removed.Count == 0)
            {
                return;
            }
            foreach (var saved in removed)
            {
                settings.SavedValues.Remove(saved);
                ObjectExporter.TryDeleteFile(saved.FilePath);
            }
            settings.Save();
            ValueDeleted(this, new ValueDeletedEventArgs(name));
        }

        /// <summary>
        /// Forgets the snapshots whose files are gone (they are kept in the temporary folder, which is cleaned between
        /// sessions), before the comparison window offers the saved snapshots of the compared value's type.
        /// </summary>
        public void ClearOldSnapshots(DebuggerBreakParseData parseData, ITypeSymbol subjectType)
        {
            var settings = ElviRioSettings.Default;
            var gone = settings.SavedValues.Where(saved => string.IsNullOrEmpty(saved.FilePath) || !File.Exists(saved.FilePath)).ToList();
            if (gone.Count == 0)
            {
                return;
            }
            foreach (var saved in gone)
            {
                settings.SavedValues.Remove(saved);
            }
            settings.Save();
            foreach (var saved in gone)
            {
                ValueDeleted(this, new ValueDeletedEventArgs(saved.Name));
            }
        }
    }
}
