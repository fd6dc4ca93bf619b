/*
 * Coordinates which visualization controllers may decorate which syntax nodes, so that a
 * controller that depends on others stays out of spans those others already show. Initialize
 * builds the rules once through a fluent chain of nested helpers: each dependent type gets source
 * types, a per-pair predicate and a per-pair update action, all stored in the shared dictionaries.
 * At run time a controller asks CanVisualize before drawing and calls MarkAsVisualized after.
 * Marking a source node re-checks every dependent's current nodes and runs the dependent's action
 * when any of them now conflicts; disposing the returned handle unmarks the node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ApprovalUtilities.Utilities;
using DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify.Interline;
using DebuggerShared.Hud.Implementation.Simplify.Joystick;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.FluentExceptions;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Parts;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.PostException;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Controller
{
    [Export(typeof(IVisualizationCoordinatorInitializer))]
    [Export(typeof(IVisualizationCoordinator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class VisualizationCoordinator : IVisualizationCoordinator, IVisualizationCoordinatorInitializer
    {
        private PredictOrchestrator _predictOrchestrator;

        /// <summary>
        /// Nodes currently shown, keyed by the controller's runtime type. CanVisualize and
        /// AllDependentTypeNodesCanVisualized read this with the indexer, so a type needs an entry
        /// before it is queried; the dependency helper adds one per controller during Initialize.
        /// </summary>
        private readonly Dictionary<Type, HashSet<SyntaxNodeOrToken>> _visualizedNodes = new Dictionary<Type, HashSet<SyntaxNodeOrToken>>();

        /// <summary>
        /// Maps each dependent controller type to the source types it yields to; filled by
        /// DependOn.
        /// </summary>
        private readonly Dictionary<Type, HashSet<Type>> _dependentableToSourceMapping= new Dictionary<Type, HashSet<Type>>();
        /// <summary>
        /// Action run on a dependent when a source mark conflicts with its nodes, keyed (dependent,
        /// source).
        /// </summary>
        private readonly Dictionary<Tuple<Type,Type>, Action> _dependentableUpdateActions = new Dictionary<Tuple<Type,Type>, Action>();
        /// <summary>
        /// Decides whether a node intersecting a source blocks the dependent, keyed in the reverse
        /// order (source, dependent); set by InCase or Always.
        /// </summary>
        private readonly Dictionary<Tuple<Type, Type>, Func<SyntaxNodeOrToken, bool>> _affectedBySourcePredicate = new Dictionary<Tuple<Type, Type>, Func<SyntaxNodeOrToken, bool>>();

       [ImportingConstructor]
        public VisualizationCoordinator(PredictOrchestrator predictOrchestrator)
        {
            // Any exception is logged without showing the error notification UI instead of failing
            // MEF composition.
            try
            {


                _predictOrchestrator = predictOrchestrator;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Must run before CanVisualize or MarkAsVisualized is used for configured types. A second
        /// call, or two controllers of the same runtime type, throws from Dictionary.Add because
        /// the entries already exist.
        /// </summary>
        public void Initialize(IEnumerable<IVisualizationController> visualizationControllerCollection)
        {
            new VisualizationControllerDependencyObjectHelper(this, visualizationControllerCollection.ToList()).ConfigureVisualizationControllerDependencies();

        }
        /// <summary>
        /// Returns false only when the node's span intersects a node already shown by one of the
        /// type's sources and that pair's predicate holds; a type with no sources always gets true.
        /// Example: a FluentExpressionPartController node at 10..20 and a
        /// SimplifyJoystickController node at 15..25 intersect, so the joystick is refused while
        /// the fluent part is Active.
        /// </summary>
        public bool CanVisualize(Type visualizationType, SyntaxNodeOrToken nodeToVisualize)
        {
            //is this visualizationType dependent with others
            if (_dependentableToSourceMapping.TryGetValue(visualizationType,out var sources))
            {
                //check with which source is need to be checked the current node
                foreach (var sourceType in sources)
                {
                    // all visualized nodes from specific type

                    var visualizedNodes = _visualizedNodes[sourceType];
                    //checks if one of the visualized node intersect with the node to visualize
                    var isIntersectsWithSource = IntersectWithSource(nodeToVisualize, visualizedNodes);


                    if (isIntersectsWithSource)
                    {
                        // reverse tuple because the source as to do with the dependent
                        var tuple = Tuple.Create(sourceType, visualizationType);
                        // A pair with no stored predicate does not block.
                        if (_affectedBySourcePredicate.TryGetValue(tuple, out var func) && func(nodeToVisualize))
                        {
                            return false;
                        }
                    }

                }
            }


            return true;
        }

        /// <summary>
        /// An exception while reading spans counts as no intersection, so the node is allowed.
        /// </summary>
        private bool IntersectWithSource(SyntaxNodeOrToken nodeToVisualize, IEnumerable<SyntaxNodeOrToken> sourceNodes)
        {
            try
            {
                return sourceNodes.Any(n => n.Span.IntersectsWith(nodeToVisualize.Span));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The set is created on demand, so a type not registered at Initialize can still be
        /// marked. Dependents are re-evaluated right after the add, because the new node may
        /// overlap nodes they already show.
        /// </summary>
        public IDisposable MarkAsVisualized(Type visualizationType, SyntaxNodeOrToken nodeToVisualize)
        {
            if (! _visualizedNodes.TryGetValue(visualizationType, out var visualizedNodes))
            {
                visualizedNodes = new HashSet<SyntaxNodeOrToken>();
                _visualizedNodes.Add(visualizationType, visualizedNodes);
            }

            visualizedNodes.Add(nodeToVisualize);
            UpdateDependents(visualizationType);
            // The handle removes the node from the same set instance; removal does not call
            // UpdateDependents, so dependents are not told the span is free.
            return new ActionExecuterOnDispose(() => visualizedNodes.Remove(nodeToVisualize));
        }

        /// <summary>
        /// For each dependent of sourceType, runs that pair's action once if at least one of its
        /// shown nodes now fails CanVisualize. CanVisualize re-checks all of the dependent's
        /// sources, so the conflicting node may belong to another source while the action run is
        /// the one stored for sourceType. The indexer lookup requires every configured pair to have
        /// called OnDependency.
        /// </summary>
        private void UpdateDependents(Type sourceType)
        {
           GetDependentTypes(sourceType)
                  .Where(dependentType => !AllDependentTypeNodesCanVisualized(dependentType))
                  .Select(dependentType => _dependentableUpdateActions[Tuple.Create(dependentType, sourceType)])
                  .ForEach(action => action());
        }

        private IEnumerable<Type> GetDependentTypes(Type sourceType)
        {
            return _dependentableToSourceMapping.Where(p => p.Value.Contains(sourceType)).Select(p => p.Key).Distinct();
        }

        /// <summary>
        /// All is true on an empty set, so a dependent showing nothing is never updated.
        /// </summary>
        private bool AllDependentTypeNodesCanVisualized(Type dependentType)
        {
            return _visualizedNodes[dependentType].All(n => CanVisualize(dependentType, n));
        }

        /// <summary>
        /// Builds the dependency rules by writing directly into the coordinator's private
        /// dictionaries.
        /// </summary>
        private class VisualizationControllerDependencyObjectHelper
        {

            private readonly VisualizationCoordinator _visualizationCoordinator;
            private readonly IList<IVisualizationController> _visualizationControllerCollection;

            public VisualizationControllerDependencyObjectHelper(VisualizationCoordinator visualizationCoordinator, IList<IVisualizationController> visualizationControllerCollection)
            {
                _visualizationCoordinator = visualizationCoordinator;

                _visualizationControllerCollection = visualizationControllerCollection;
                foreach (var visualizationController in visualizationControllerCollection)
                {
                    // Keyed by runtime type, the same key the helpers use later to find
                    // controllers, so each registered source and dependent has a node set for the
                    // indexer lookups.
                    _visualizationCoordinator._visualizedNodes.Add(visualizationController.GetType(), new HashSet<SyntaxNodeOrToken>());
                }
            }

            /// <summary>
            /// Each rule reads dependent, source, blocking condition, reaction. Only the joystick
            /// rule is conditional; the others block on any span intersection.
            /// FluentExceptionHudController is both a dependent of PostExceptionHudController and a
            /// source for SimplifyInterlineController, but nodes removed through a MarkAsVisualized
            /// handle trigger no further updates.
            /// </summary>
            public void ConfigureVisualizationControllerDependencies()
            {
                Configure<SimplifyJoystickController>()
                    .DependOn<FluentExpressionPartController>()
                    .InCase((fluentPart, joystick, node) => fluentPart.Active)
                    .OnDependency(joystick =>
                    {
                        joystick.ClearAll();
                    });

                Configure<ExceptionPrecognitionHudController>()
                    .DependOn<FluentExpressionPartController>()
                    .Always()
                    .OnDependency(precognition =>
                    {
                        precognition.ClearAll();
                    });

                Configure<SimplifyInterlineController>()
                    .DependOn<FluentExceptionHudController>()
                    .Always()
                    .OnDependency(classifier =>
                    {
                        classifier.Reevaluate();
                    });

                Configure<FluentExceptionHudController>()
                    .DependOn<PostExceptionHudController>()
                    .Always()
                    .OnDependency(fluentException =>
                    {
                        fluentException.ClearAll();
                    });

                Configure<ExceptionPrecognitionClassifierHudController>()
                    .DependOn<FluentExpressionPartController>()
                    .Always()
                    .OnDependency(classifier =>
                    {
                        classifier.ClearAll();
                    });

            }

            /// <summary>
            /// Starts one rule chain for the dependent type; the chain has to end with
            /// OnDependency.
            /// </summary>
            private DependOnHelper<TDependable> Configure<TDependable>() where TDependable : class, IVisualizationController
            {
                return new DependOnHelper<TDependable>(_visualizationCoordinator, _visualizationControllerCollection);
            }
        }

        private struct DependOnHelper<TDependable> where TDependable : class, IVisualizationController
        {
            private readonly VisualizationCoordinator _visualizationCoordinator;
            private readonly IList<IVisualizationController> _visualizationControllerCollection;

            public DependOnHelper(VisualizationCoordinator visualizationCoordinator, IList<IVisualizationController> visualizationControllerCollection)
            {
                _visualizationCoordinator = visualizationCoordinator;
                _visualizationControllerCollection = visualizationControllerCollection;
            }

            /// <summary>
            /// Adds TSource to the dependent's source set, creating the set on first use. A
            /// repeated pair is absorbed by the HashSet, but the following InCase or Always call
            /// throws on the duplicate predicate key.
            /// </summary>
            public InCaseHelper<TDependable, TSource> DependOn<TSource>() where TSource : class, IVisualizationController
            {
                if (!_visualizationCoordinator._dependentableToSourceMapping.TryGetValue(typeof(TDependable), out var sources))
                {
                    sources = new HashSet<Type>();
                    _visualizationCoordinator._dependentableToSourceMapping.Add(typeof(TDependable), sources);
                }

                sources.Add(typeof(TSource));
                return new InCaseHelper<TDependable, TSource>(_visualizationCoordinator, _visualizationControllerCollection);
            }
        }

        private class InCaseHelper<TDependable, TSource> where TDependable : class, IVisualizationController where TSource : class, IVisualizationController
        {
            private readonly VisualizationCoordinator _visualizationCoordinator;
            private readonly IList<IVisualizationController> _visualizationControllerCollection;

            public InCaseHelper(VisualizationCoordinator visualizationCoordinator, IList<IVisualizationController> visualizationControllerCollection)
            {
                _visualizationCoordinator = visualizationCoordinator;
                _visualizationControllerCollection = visualizationControllerCollection;
            }

            public DependencyHelper<TDependable, TSource> InCase(Func<TSource, TDependable, SyntaxNodeOrToken,bool> hasDependencyFunc)
            {

                // Controllers are resolved on each evaluation by exact runtime type, so a subclass
                // of TSource or TDependable does not match, and First throws when none is present.
                Func<SyntaxNodeOrToken, bool> affectedBySourcePredicate = node =>
                {
                    var source =
                        _visualizationControllerCollection
                            .First(c => c.GetType() == typeof(TSource)) as TSource;
                    var dependent =
                        _visualizationControllerCollection
                            .First(c => c.GetType() == typeof(TDependable)) as TDependable;
                    return hasDependencyFunc(source, dependent, node);

                };
                var tuple = Tuple.Create(typeof(TSource), typeof(TDependable));
                _visualizationCoordinator._affectedBySourcePredicate.Add(tuple, affectedBySourcePredicate);
                return new DependencyHelper<TDependable, TSource>(_visualizationCoordinator, _visualizationControllerCollection);
            }

            public DependencyHelper<TDependable, TSource> Always()
            {
                // Blocks whenever any source node intersects, regardless of controller state.
                Func<SyntaxNodeOrToken, bool> affectedBySourcePredicate = node => true;
                var tuple = Tuple.Create(typeof(TSource), typeof(TDependable));
                _visualizationCoordinator._affectedBySourcePredicate.Add(tuple, affectedBySourcePredicate);
                return new DependencyHelper<TDependable, TSource>(_visualizationCoordinator, _visualizationControllerCollection);

            }
        }

        private class DependencyHelper<TDependable, TSource> where TDependable : class, IVisualizationController where TSource : class, IVisualizationController
        {
            private readonly VisualizationCoordinator _visualizationCoordinator;
            private readonly IList<IVisualizationController> _visualizationControllerCollection;

            public DependencyHelper(VisualizationCoordinator visualizationCoordinator, IList<IVisualizationController> visualizationControllerCollection)
            {
                _visualizationCoordinator = visualizationCoordinator;
                _visualizationControllerCollection = visualizationControllerCollection;
            }
            public void OnDependency(Action<TDependable> onContentionAction)
            {
                // The dependent controller is looked up each time the action runs, not when the
                // rule is configured.
                Action action = () =>
                  {
                      var dependent =
                      _visualizationControllerCollection
                          .First(c => c.GetType() == typeof(TDependable)) as TDependable;

                      onContentionAction(dependent);
                  };
                // Keyed (dependent, source), the order UpdateDependents uses for its lookup.
                _visualizationCoordinator._dependentableUpdateActions.Add(Tuple.Create(typeof(TDependable), typeof(TSource)), action);
            }
        }

        private class ActionExecuterOnDispose : IDisposable
        {
            private bool _disposed;
            private readonly Action _action;

            public ActionExecuterOnDispose(Action action)
            {
                _action = action;
            }

            public void Dispose()
            {
                if (_disposed)
                    return;

                _action();

                // Set only after the action returns, so if the action throws, a later Dispose runs
                // it again.
                _disposed = true;


            }
        }
    }
}
