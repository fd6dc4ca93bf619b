using DebuggerShared.Visualizer.ExpressionEvaluation;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    // An expression the user wrote for a type ("[obj].Items.Count" ...), shown as a child of every value of that type
    // and of the types derived from it. "[obj]" stands for the parent value.
    public class CustomExpressionObjectPath : ObjectPath
    {
        public const string ObjPlaceholder = "[obj]";

        private string _internalName;

        public CustomExpressionObjectPath(string relatedToType, string internalName)
            : base(relatedToType)
        {
            _internalName = internalName;
            HasntBeenSavedYet = true;
        }

        /// <summary>True from creation until the user's text is saved (the tree opens a new expression for editing).</summary>
        public bool HasntBeenSavedYet { get; private set; }

        public override string DisplayName => _internalName;

        public override string UniqueID
        {
            get => _internalName;
            set => _internalName = value;
        }

        public override string InternalName
        {
            get => _internalName;
            set => _internalName = value;
        }

        public void Save()
        {
            CustomExpressionFinder.Add(this);
            HasntBeenSavedYet = false;
        }

        public void Delete()
        {
            CustomExpressionFinder.Remove(this);
        }

        /// <summary>The expression's value for the given parent value: the one saved with a snapshot, else evaluated by
        /// the debugger; where evaluating could change the program (askUserPermission...), a button that evaluates it.</summary>
        public override IDataValue EvaluateFor(IDataValue variable, bool askUserPermissionForCustomExpressions)
        {
            if (variable == null || variable is BlankDataValue || variable.IsNull)
                return MissingDataValue.Instance;

            if (variable.SavedCustomExpressions != null && variable.SavedCustomExpressions.TryGetValue(InternalName, out IDataValue saved))
                return saved;

            if (!(variable is DebugValue debugValue) || debugValue.IsStale)
                return MissingDataValue.Instance;

            if (askUserPermissionForCustomExpressions)
                return new RefreshButtonDataValue(DisplayName, () => Evaluate(debugValue));

            return Evaluate(debugValue);
        }

        private IDataValue Evaluate(DebugValue parent)
        {
            string expression = InternalName.Replace(ObjPlaceholder, "(" + parent.InternalName + ")");
            DebugValue value = new VsSDKExpressionEvaluator().EvaluateExpression(expression);
            return value == null ? MissingDataValue.Instance : value.ChangeDisplayName(DisplayName);
        }
    }
}
