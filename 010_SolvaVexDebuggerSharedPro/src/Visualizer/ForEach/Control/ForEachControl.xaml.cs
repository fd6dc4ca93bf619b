/*
 * Hosts the foreach visualizer's WPF view and its view models. ForEachControl is attached to one
 * ForeachStatementData at a time. AssociateWith wraps it in a ForEachStatementDataView, makes that
 * the DataContext and adds a ContentControl bound to WhatToDisplay; Disassociate removes that host
 * and clears the data. The view model chooses between a watch tree of the iterated collection and
 * a fixed user message, and highlights the current iteration in the tree. ForeachVisUserMessage
 * supplies the fixed texts.
 */
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Forms;
using DebuggerShared.Helpers;
using DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;
using JetBrains.Annotations;
using SolvaVex.DebuggerSharedPro.Visualizer.ForEach.WatchTree;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.DataValues;
using PresentationTriggers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DebuggerShared.Roslyn;
using EnvDTE;
using EnvDTE90;
using EnvDTE90a;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.DebuggerSharedPro.Commands.ContextMenus;
using SolvaVex.DebuggerSharedPro.Forms;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Visualizer;
using SolvaVex.InternalInfrastructure.Logging.EventsCaptureTool;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ForEach.Control
{
  /// <summary>
  /// Interaction logic for ForEachControl.xaml
  /// </summary>
  public partial class ForEachControl
  {
    /// <summary>
    /// The loop being shown; null while the control is disassociated.
    /// </summary>
    private ForeachStatementData _foreachData;

    /// <summary>
    /// Host added to MainDockPanel on association; it inherits the DataContext, so its Content
    /// follows WhatToDisplay.
    /// </summary>
    private ContentControl  _gridHolder;

    public ForEachControl()
    {
      InitializeComponent();
      ThemingHack.SetUnthemedScrollbars(this);
    }

    /// <summary>
    /// Raised with null event args when the Load All button is clicked; subscribers do the loading.
    /// </summary>
    public event EventHandler OnLoadAllItemsRequest;

    /// <summary>
    /// Raised with null event args from AssociateWith when the association changes.
    /// </summary>
    public event EventHandler OnAssociationChange;


    public ForeachStatementData ForeachData
    {
      get { return _foreachData; }
      set
      {
        _foreachData = value;
      }
    }

    #region MVC like code

    public void AssociateWith( [NotNull] ForeachStatementData forEachData)
    {
      if (forEachData == null)
        throw new ArgumentNullException("forEachData");

      // Clearing first removes any previous host, so at most one bound ContentControl sits in the
      // dock panel. Because ForeachData is now null, IsAssociatedWith returns false below, so
      // OnAssociationChange is raised on every call that has subscribers.
      Disassociate();

      bool associationWasChanged = !IsAssociatedWith(forEachData);
      ForeachData = forEachData; 
      if (associationWasChanged
        && OnAssociationChange != null )
      {
          OnAssociationChange(this , null);
      }

        var view = new ForEachStatementDataView(forEachData);

      // The host created below inherits this DataContext, so its WhatToDisplay binding reads from
      // the new view.
      DataContext = view;

      _gridHolder = new ContentControl();
      
      var binding = new Binding("WhatToDisplay");
      _gridHolder.SetBinding(ContentControl.ContentProperty,binding);
      MainDockPanel.Children.Add(_gridHolder);
    }

    public bool IsAssociatedWith( [NotNull] ForeachStatementData forEachData)
    {
      if (forEachData == null)
        throw new ArgumentNullException("forEachData");

      // Two data objects count as the same loop when their ForeachStatement values compare equal
      // with ==, whatever their iteration state.
      return ForeachData != null &&
             ForeachData.ForeachStatement == forEachData.ForeachStatement;
    }

    private void LoadAllItemsButton_Click(object sender, RoutedEventArgs e)
    {
      if (OnLoadAllItemsRequest != null)
        OnLoadAllItemsRequest(this, null);
    }

    

    public void Disassociate()
    {
      ForeachData = null;
      DataContext = null;
      if (_gridHolder != null)
      {
        // The content is replaced by the generic message before the host is removed and dropped.
        _gridHolder.Content = ForeachVisUserMessage.CannotBeShown;
        MainDockPanel.Children.Remove(_gridHolder);
        _gridHolder = null;
      }
    }
#endregion

    /// <summary>
    /// Each watch control starts with its search and differences filter cancelled when it loads.
    /// </summary>
    private void GenericWatchControl_OnLoaded(object sender, RoutedEventArgs e)
    {
        (sender as GenericWatchControl).CancelSearchAndDifferencesFilter();
    }
  }

    /// <summary>
    /// Represents a wrapper around SolvaVex DataItem.
    /// Responsible for appending notification when the item is changed,
    /// e.g. the collection is evaluated - and thus the index should be better evaluated.
    /// </summary>
    class ForeachStatementDataItemView : INotifyPropertyChanged
    {
        private readonly IDataValue _item;
        private bool _isHighlighted;
        private Brush _highlightColor;

        private readonly SolidColorBrush _HighlightBrush = Brushes.Yellow;

        public ForeachStatementDataItemView(IDataValue item)
        {
            _item = item;
            // Going through the setter makes HighlightColor start as transparent rather than null.
            IsHighlighted = false;
        }

        public string DisplayText
        {
            get { return _item.ToString(); }
        }

        public IDataValue DataValue
        {
            get { return _item; }
        }

        /// <summary>
        /// Setting this switches HighlightColor between yellow and transparent; only the
        /// HighlightColor change is announced to bindings.
        /// </summary>
        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value;
                if (_isHighlighted)
                {
                    HighlightColor = _HighlightBrush;
                }
                else
                {
                    HighlightColor = Brushes.Transparent;
                }
            }
        }

        public Brush HighlightColor
        {
            get { return _highlightColor; }
            private set
            {
                _highlightColor = value;
                TriggerPropertyChange("HighlightColor");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void TriggerPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// View model for one foreach loop, built on each association; it holds a watch tree of the
    /// collection when the collection was evaluated.
    /// </summary>
    class ForEachStatementDataView : INotifyPropertyChanged
    {
        private readonly ForeachStatementData _data;
        private ForeachStatementDataItemView _highlightenedItem;
        private Visualizer.WatchTree.Model.WatchTree _watchTreeView;

        public Visualizer.WatchTree.Model.WatchTree WatchTreeView
        {
            get { return _watchTreeView; }
            private set
            {
              _watchTreeView = value;
              // Both names are announced because WhatToDisplay depends on WatchTreeView.
              PropertyChanged.Fire(this, GetString.Of(()=>WatchTreeView));
              PropertyChanged.Fire(this, GetString.Of(()=>WhatToDisplay));
            }
        }


        [UsedImplicitly]
        public object WhatToDisplay
        {
            // Example: with no TotalIterations the System.Core message is shown even if a tree
            // exists; with a count but no tree the Load All prompt is shown.
            get
            {
                if (!_data.TotalIterations.HasValue)
                    return ForeachVisUserMessage.CannotBeShownBecaseSystemCodeDllIsMissing;

                return WatchTreeView != null ? (object)WatchTreeView : ForeachVisUserMessage.PressLoadAll;
            }
        }

        public ForEachStatementDataView(ForeachStatementData data)
        {
            _data = data;
            
            if (_data.CollectionBeingIterated != null )
            {
                // The tree is built only when the collection is available; otherwise WatchTreeView
                // stays null. Math.Max below turns a CurrentIteration of -1 into child 0, and an
                // index past the last child makes ElementAt throw.
                var watchTree = ViewModelLocator.ResolveViewModel<Visualizer.WatchTree.Model.WatchTree>();
                watchTree.Context = SolvaVexContext.Foreach;
                watchTree.SetVariablesBeingPresented(_data.CollectionBeingIterated);
                // highlight the current index
                watchTree.Root.Children.ElementAt(Math.Max(0, data.CurrentIteration)).IsHighlighted = true;

                watchTree.Root.IsCollectionFilterOn = true; // apply filter to expose members starting with "[", for the IDataCollection
                // Only the last child is checked with the collection-index parser and marked as
                // matching the filter or not.
                var last = watchTree.Root.Children.LastOrDefault();
                if(last != null)
                    last.MatchesCollectionFilter = global::DebuggerShared.DebuggerNameAndValueStringParser.IsCollectionIndex(last.NodeDisplayText);


                WatchTreeView = watchTree;

                // expand all the nodes in the tree
                watchTree.SetIsExpanded(watchTree.Root, true);
            }
        }

      public bool IsLoadButtonVisible
      {
        // Visible exactly when WhatToDisplay shows the System.Core message, since both test for a
        // missing TotalIterations.
        get { return !_data.TotalIterations.HasValue; }
      }

      public event PropertyChangedEventHandler PropertyChanged;
    }

  /// <summary>
  /// Fixed user-facing messages; the private constructor limits instances to the three fields
  /// below, so they can be compared by reference.
  /// </summary>
  public class ForeachVisUserMessage
  {
    public static readonly ForeachVisUserMessage CannotBeShown = new ForeachVisUserMessage("The collection cannot be displayed.");

    public static readonly ForeachVisUserMessage CannotBeShownBecaseSystemCodeDllIsMissing =
      new ForeachVisUserMessage("The collection cannot be shown because the 'System.Core' dll is not loaded in the debugee.");

    public static readonly ForeachVisUserMessage PressLoadAll = new ForeachVisUserMessage("Press \"Load All\" to see the full collection. This may have side effects.");
    public string Message { get; private set; }

    private ForeachVisUserMessage(string message)
    {
        Message = message;
    }
  }




}
