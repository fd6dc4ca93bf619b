/*
 * Keeps a set of editor margin items in step with a breakpoint manager and hands them out by
 * document and line range. The shared base fills its dictionary from the manager's current items.
 * It then follows the manager's add, delete, update and location-change events, adding, dropping
 * or moving entries keyed by breakpoint Guid and raising MarginItemsChanged with the lines
 * affected. Each concrete provider picks which breakpoints it shows, how the menu context object
 * is built and which icon name the item carries. The three providers are shared MEF exports that
 * receive their manager and menu item builders by import.
 */
using DebuggerShared.Commands.Menus;
using DebuggerShared.Controls.MethodParameterEdit;
using DebuggerShared.Misc;
using DebuggerShared.Services;
using DebuggerShared.Snapshots;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.Tracepoints;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Misc;
using SolvaVex.Infrastructure.ProfileInfo.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Components.MethodParameterEdit;
using DebuggerShared.Components.MethodParameterEdit.Tracepoints;
using DebuggerShared.Diagnostics;
using DebuggerShared.Exceptions;
using DebuggerShared.MethodTracing;
using DebuggerShared.PerformanceData;
using DebuggerShared.Points;
using DebuggerShared.Spies;
using DebuggerShared.TracePoints.Clauses;
using DebuggerShared.Visualizer.BreakPoints;
using DebuggerShared.Points.Picker;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.ContextActions
{

  /// <summary>
  /// TBreakpointInfo is the manager's item type and TBreakpointContext the object the menu item
  /// builders act on; subclasses supply the context factory and the icon name, and may narrow
  /// FilterBreakpoint.
  /// </summary>
  public abstract class BreakpointMarginItemsProviderBase<TBreakpointInfo, TBreakpointContext> : global::DebuggerShared.ContextActions.ContextActionsProvider<TBreakpointContext>, global::DebuggerShared.QuickActions.IMarginItemsProvider
    where TBreakpointInfo : BreakpointInfoBase
    where TBreakpointContext : SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.BreakpointContextBase<TBreakpointInfo>
  {
    /// <summary>
    /// Starts with an empty handler, so the invocation in OnLocationChanged never meets a null
    /// delegate even when nobody has subscribed.
    /// </summary>
    public event EventHandler<global::DebuggerShared.ContextActions.MarginItemsChangedEventArgs> MarginItemsChanged = (s, e) => { };

    /// <summary>
    /// Priority passed to every margin item this class creates.
    /// </summary>
    private const int Priority = 3000;
    protected abstract TBreakpointContext CreateBreakpointContext(TBreakpointInfo value);
    internal abstract string GetContextActionIconUri(TBreakpointInfo value);
    /// <summary>
    /// One margin item per tracked breakpoint, keyed by its identifier Guid; a breakpoint without
    /// an actual location, or one the filter rejects, has no entry.
    /// </summary>
    private readonly IDictionary<Guid, global::DebuggerShared.QuickActions.MarginItem> _contextActions = new Dictionary<Guid, global::DebuggerShared.QuickActions.MarginItem>();

    protected BreakpointMarginItemsProviderBase(SolvaVex.DebuggerSharedPro.Services.BreakpointsManagerBase<TBreakpointInfo> manager, IEnumerable<IMenuItemBuilder<TBreakpointContext>> menuItemBuilders)
      : base(menuItemBuilders)
    {
      // Items the manager already holds get entries here; every later change arrives only through
      // the four handlers subscribed next.
      manager.Items.Where(FilterBreakpoint).ForEach(item => CreateContextAction(item));
      manager.Added += OnAdded;
      manager.Deleted += OnDeleted;
      manager.Updated += OnUpdated;
      manager.LocationChanged += OnLocationChanged;
    }

    /// <summary>
    /// The default accepts every breakpoint; the tracepoint provider keeps it, while the two
    /// breakpoint providers narrow it.
    /// </summary>
    protected virtual bool FilterBreakpoint(TBreakpointInfo breakpoint) { return true; }

    #region Event Handlers
    private void OnAdded(object sender, BreakpointAddedEventArgs<TBreakpointInfo> e)
    {
      // Known Guids are ignored, which also keeps the Dictionary.Add in CreateContextAction from
      // throwing on a duplicate key.
      if (!_contextActions.ContainsKey(e.BreakpointInfo.Identifier.Guid))
      {
        if (!FilterBreakpoint(e.BreakpointInfo)) return;
        // A change is raised only when an entry was really stored; a breakpoint with no actual
        // location yields false and no event.
        if (CreateContextAction(e.BreakpointInfo))
          RaiseMarginItemsChanged(e.BreakpointInfo.Location, e.BreakpointInfo.ActualLocation);
      }
    }

    private void OnDeleted(object sender, BreakpointDeletedEventArgs<TBreakpointInfo> e)
    {
      // Breakpoints that were never tracked (filtered out or without an actual location) raise
      // nothing.
      if (_contextActions.TryGetValue(e.BreakpointInfo.Identifier.Guid, out global::DebuggerShared.QuickActions.MarginItem contextAction))
      {
        _contextActions.Remove(e.BreakpointInfo.Identifier.Guid);
        RaiseMarginItemsChanged(e.BreakpointInfo.Location, e.BreakpointInfo.ActualLocation);
      }
    }

    private void OnUpdated(object sender, BreakpointUpdatedEventArgs<TBreakpointInfo> e)
    {
      // The old entry is removed first so the new one can be added even when the Guid is
      // unchanged; if the new info fails the filter, the breakpoint simply has no item afterwards.
      _contextActions.Remove(e.OldBreakpointInfo.Identifier.Guid);
      if (!FilterBreakpoint(e.NewBreakpointInfo)) return;
      if (CreateContextAction(e.NewBreakpointInfo))
        // The context action wrapper is new. Remove the old breakpoint and requests that the new context action be added.
        RaiseMarginItemsChanged(e.NewBreakpointInfo.Location, e.NewBreakpointInfo.ActualLocation);
    }

    private void OnLocationChanged(object sender, BreakpointLocationChangedEventArgs e)
    {
      if (e.ActualLocation != null && _contextActions.TryGetValue(e.Identifier.Guid, out global::DebuggerShared.QuickActions.MarginItem contextAction))
      {
        var oldLine = contextAction.LineNumber;
        contextAction.LineNumber = e.ActualLocation.Location.Line;
        NormalizedLineSpanCollection lineCollection = new NormalizedLineSpanCollection(new[] { new Microsoft.VisualStudio.Text.Span(oldLine, 1),
                                                                                       new Microsoft.VisualStudio.Text.Span(e.ActualLocation.Location.Line, 1) });
        MarginItemsChanged(this, new global::DebuggerShared.ContextActions.MarginItemsChangedEventArgs(e.ActualLocation.FilePath, lineCollection));
      }
    }

    #endregion

    #region IMarginItemsProvider
    public IEnumerable<global::DebuggerShared.QuickActions.MarginItem> GetMarginItems(string documentFullPath, Microsoft.VisualStudio.Text.Span lines)
    {
      return from mi in _contextActions.Values
             where mi.DocumentFullPath.IsSameFileName(documentFullPath) && lines.Contains(mi.LineNumber)
             select mi;
    }
    /// <summary>
    /// Buffer edits change nothing here; item lines move only through OnLocationChanged.
    /// </summary>
    public void NotifyBufferChanged(string documentFullPath, NormalizedLineSpanCollection lineCollection)
    {
    }
    #endregion

    /// <summary>
    /// Returns true only after an entry is stored. Null input throws, and a missing ActualLocation
    /// returns false before the subclass hooks are called. Dictionary.Add throws on a duplicate
    /// Guid, so OnAdded checks for the key and OnUpdated removes it first.
    /// </summary>
    private bool CreateContextAction(TBreakpointInfo value)
    {
      if (value == null)
        throw new ArgumentNullException(nameof(value));

      if (value.ActualLocation == null)
        return false;

      var contextActionWrapper = CreateBreakpointContext(value);
      // The item's line and path come from ActualLocation, the same values OnLocationChanged later
      // updates and GetMarginItems filters on.
      var marginItem = CreateMarginItem(contextActionWrapper, Priority, value.ActualLocation.Location.Line, value.ActualLocation.FilePath, GetContextActionIconUri(value));
      _contextActions.Add(value.Identifier.Guid, marginItem);

      return true;
    }

    /// <summary>
    /// Announces a single line, the actual location's line, in that location's file.
    /// </summary>
    private void RaiseMarginItemsChanged(BreakpointLocation location, FileLocation actuaLocation)
    {
      if (MarginItemsChanged != null)
      {
        NormalizedLineSpanCollection lineCollection = new NormalizedLineSpanCollection(new Microsoft.VisualStudio.Text.Span(actuaLocation.Location.Line, 1));
        MarginItemsChanged(this, new global::DebuggerShared.ContextActions.MarginItemsChangedEventArgs(actuaLocation.FilePath, lineCollection));
      }
    }

  }

  #region ConditionalBreakpointMarginItemsProvider
  /// <summary>
  /// Shows only breakpoints whose AdditionalData is ConditionalBreakpointAdditionalData.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public class ConditionalBreakpointMarginItemsProvider : BreakpointMarginItemsProviderBase<BreakpointInfo, SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.BreakpointContext>
  {
    [ImportingConstructor]
    public ConditionalBreakpointMarginItemsProvider(BreakpointsManager manager, [ImportMany] IEnumerable<IMenuItemBuilder<SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.BreakpointContext>> menuItemBuilders)
      : base(manager, menuItemBuilders)
    {
    }

    protected override bool FilterBreakpoint(BreakpointInfo breakpoint)
      => breakpoint.AdditionalData is ConditionalBreakpointAdditionalData;

    protected override SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.BreakpointContext CreateBreakpointContext(BreakpointInfo value)
    => new SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.BreakpointContext(value);

    internal override string GetContextActionIconUri(BreakpointInfo value)
    {
      // Setter-kind breakpoints get the plain breakpoint icon name, and every other kind gets the
      // add-condition one.
      return value.AdditionalData.BreakpointKind.Equals(BreakpointInfoKind.Setter)
        ? "QuickActions_Breakpoint"
        : "QuickActionsAddBreakpointCondition";
    }
  }
  #endregion

  #region SetterBreakpointMarginItemsProvider
  /// <summary>
  /// Shows only setter-kind breakpoints. Every path into CreateContextAction passes
  /// FilterBreakpoint first, so GetContextActionIconUri here always takes its first branch.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public class SetterBreakpointMarginItemsProvider : BreakpointMarginItemsProviderBase<BreakpointInfo, SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.BreakpointContext>
  {
    [ImportingConstructor]
    public SetterBreakpointMarginItemsProvider(BreakpointsManager manager, [ImportMany] IEnumerable<IMenuItemBuilder<SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.BreakpointContext>> menuItemBuilders)
      : base(manager, menuItemBuilders)
    {
    }

    protected override SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.BreakpointContext CreateBreakpointContext(BreakpointInfo value)
    => new SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.BreakpointContext(value);

    protected override bool FilterBreakpoint(BreakpointInfo breakpoint)
    {
      return breakpoint.AdditionalData.BreakpointKind.Equals(BreakpointInfoKind.Setter);
    }
    internal override string GetContextActionIconUri(BreakpointInfo value)
    {
      return value.AdditionalData.BreakpointKind.Equals(BreakpointInfoKind.Setter)
        ? "QuickActions_Breakpoint"
        : "QuickActionsAddBreakpointCondition";
    }
  }
  #endregion

  #region TracepointMarginItemsProvider
  /// <summary>
  /// Keeps the default filter, so every tracepoint with an actual location gets an item, each with
  /// the same icon name.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public class TracepointMarginItemsProvider : BreakpointMarginItemsProviderBase<TracepointInfo, SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.TracepointContext>
  {
    [ImportingConstructor]
    public TracepointMarginItemsProvider(TracepointsManager manager, [ImportMany] IEnumerable<IMenuItemBuilder<SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.TracepointContext>> menuItemBuilders)
      : base(manager, menuItemBuilders)
    {
    }

    protected override SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.TracepointContext CreateBreakpointContext(TracepointInfo value)
      => new SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint.TracepointContext(value);

    internal override string GetContextActionIconUri(TracepointInfo value) => "QuickActions_Tracepoint";
  }
  #endregion
}
