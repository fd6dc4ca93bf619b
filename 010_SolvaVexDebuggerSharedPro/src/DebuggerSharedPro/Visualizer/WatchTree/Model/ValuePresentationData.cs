/*
 * View model for one value cell, shown for a single node in one named column. The name/value pairs
 * for the cell come from the containing node and are cached, along with the concatenated text and
 * the bindable collection built from them. InvalidateValuesToShow clears those caches and raises
 * change notifications so that the bindings refetch them. Editing the text writes a new value into
 * the running program and has the tree re-evaluate and reload. Other properties pick the cell
 * template, magic-wand and magnifier visibility, and menu items from the node's tree.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Windows.Controls;
using DebuggerShared;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Services.DebugVisualizers;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.WatchTree;
using DebuggerShared.Visualizer.WatchTree.Model;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
  public class ValuePresentationData : INotifyPropertyChanged, ISimplifyResultViewModel
  {
    #region Support fields

    /// <summary>
    /// Lazily filled by ObjectText or ValuesToPresent and reset to null by InvalidateValuesToShow.
    /// </summary>
    private NameValuePair[] _valuesToPresent;
    private ObservableCollection<NameValuePair> _bindableValuesToPresent;
    private string _objectText;
    private DebuggerVisualizationSource _visualizationSource;
    private SpecializedDataValue _specializedDataValue;

    #endregion
    #region Public Properties

    public string ColumnName { get; private set; }

    #endregion

    #region .Ctor

    public ValuePresentationData
      (WatchTreeNode containingNode, IDataValue objectToDisplay, string columnName, SpecializedDataValue specializedDataValue)
    {
      ContainingNode = containingNode;
      ObjectValue = objectToDisplay;
      CanBeEdited = CheckCanBeEdited(objectToDisplay);
      ColumnName = columnName;
      _specializedDataValue = specializedDataValue;
    }

    /// <summary>
    /// Only a DebugValue that is not stale can be edited; any other value type, or null, yields
    /// false.
    /// </summary>
    private bool CheckCanBeEdited(IDataValue objectToDisplay)
    {
      var dataValue = objectToDisplay as DebugValue;
      return dataValue != null && !dataValue.IsStale;
    }

    #endregion

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    public string ObjectText
    {
      get
      {
        // Both caches are filled on the first read; later reads return the stored text until the
        // caches are invalidated.
        return _objectText ?? (_objectText =
                 StarredValuesObtainer.CreateConcatenatedObjectText(_valuesToPresent ??
                                                                    (_valuesToPresent =
                                                                      ContainingNode.GetValuesToShowInColumn(
                                                                        ColumnName))));
      }
      set
      {
        ((DebugValue)ObjectValue).ChangeValueAtRuntime(value);
        ContainingNode.Tree.ReevaluateVariablesAndReload(true);
      }
    }

    [UsedImplicitly]
    public DebuggerVisualizationSource VisualizationSource
    {
      get
      {
        try
        {
          // A failed construction is logged and yields null without being cached, so the next read
          // tries again.
          return _visualizationSource ?? (_visualizationSource = new DebuggerVisualizationSource(ObjectValue));
        }
        catch (Exception err)
        {
          ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Can't show visualizers", err);
          return null;
        }
      }
    }

    public void InvalidateValuesToShow()
    {
      _valuesToPresent = null;
      _objectText = null;
      PropertyChanged.Fire(this, nameof(ObjectText));
      // The bindable collection is only cleared and announced if it was ever built.
      if (_bindableValuesToPresent == null) return;
      _bindableValuesToPresent = null;
      PropertyChanged.Fire(this, nameof(ValuesToPresent));
    }

    public ValueCellDisplayTemplate DisplayTemplate
    {
      get
      {
        // Compare mode takes priority, so a boolean shows as an inline diff while comparing.
        if (ContainingNode.IsInCompareMode)
          return ValueCellDisplayTemplate.CompareWithInlineDiff;

        if (_specializedDataValue == SpecializedDataValue.BooleanRedGreen)
          return ValueCellDisplayTemplate.BooleanRedXGreenV;

        return ValueCellDisplayTemplate.Regular;
      }
    }

    public bool DisplayBooleanValueAsSemiTransparent
    {
      get
      {
        return true;
      }
    }

    public bool? BooleanValue
    {
      get
      {
        // Only the exact lowercase strings "true" and "false" map to a value; anything else gives
        // null.
        switch (ObjectValue.ToString())
        {
          case "true":
            return true;
          case "false":
            return false;
          default:
            return null;
        }
      }
    }

    public ObservableCollection<NameValuePair> ValuesToPresent
    {
      get
      {
        _valuesToPresent = _valuesToPresent ?? (_valuesToPresent = ContainingNode.GetValuesToShowInColumn(ColumnName));
        // The collection is a snapshot of the array; the setter replaces it without touching the
        // cached array.
        _bindableValuesToPresent = _bindableValuesToPresent ?? new ObservableCollection<NameValuePair>(_valuesToPresent);

        return _bindableValuesToPresent;
      }
      set
      {
        _bindableValuesToPresent = value;
        PropertyChanged.Fire(this, nameof(ValuesToPresent));
      }
    }

    public bool ShouldShowWand
    {
      get
      {
        // The wand is shown only when the node allows it and no value is blank or a type that
        // cannot be instantiated as a reference type; it reads the cached array directly, so
        // ObjectText or ValuesToPresent must have filled it first.
        return ContainingNode.ShowMagicWandVisible &&
               _valuesToPresent.None(vp => vp.VariableShown is BlankDataValue || vp.VariableShown != null && vp.VariableShown.RepresentsType &&
                                                              !vp.VariableShown.GetConcreteType().IsInstantiableReferenceType());
      }
    }

    public WatchTreeNode ContainingNode { get; private set; }

    public bool LeaveSpaceForMagnifyingGlass
    {
      // False only for a depth-1 node in a tree that shows a collection at its root, when the
      // value has no visualizers.
      get { return VisualizationSource?.HasVisualizers == true || ContainingNode.Tree.IsShowingCollectionAtRoot == false || ContainingNode.Depth != 1; }
    }

    #region Public Properties

    public bool CanBeEdited { get; private set; }

    public IDataValue ObjectValue { get; internal set; }

    #endregion

    [UsedImplicitly]
    public ObservableCollection<Control> ContextMenuItems =>
      new ObservableCollection<Control>(
        ContainingNode.Tree.WatchControlMenuFactory.GetMenuItems(ContainingNode.GetContextData()).Select(vm =>
          vm.CreateControl(14, 14)));

    [UsedImplicitly]
    public ObservableCollection<Control> MagicWandMenuItems =>
      new ObservableCollection<Control>(
        ContainingNode.Tree.WatchControlMenuFactory.GetWandMenuItems(ContainingNode.GetContextData()).Select(vm =>
          vm.CreateControl(14, 14)));

    [UsedImplicitly]
    public bool ContextMenuVisible => ContainingNode.IsInCompareMode;

    public void UpdateRefreshButton(bool forceLoad)
    {
      // Iterates the cached array, which has to have been loaded beforehand.
      foreach (var variable in _valuesToPresent)
      {
        variable.UpdateRefreshButton(forceLoad);
      }
    }

    /// <summary>
    /// Empty when the values have not yet been loaded; null entries are skipped.
    /// </summary>
    public IEnumerable<ITypeSymbol> GetTypesOfStarredValues() =>
      _valuesToPresent?.Where(value => value.VariableShown != null)
        .Select(value => value.VariableShown.GetDeterminingType()) ?? Enumerable.Empty<ITypeSymbol>();
  }
}
