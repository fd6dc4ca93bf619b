using DebuggerShared.Services;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    // One piece of a watch value cell: the value itself, or one of its starred members (name, value and the path to it).
    public class NameValuePair : ObservableObject
    {
        private IDataValue _variableShown;

        public NameValuePair(string name, IDataValue variableShown, ObjectPath path, bool isStarred)
        {
            Name = name;
            _variableShown = variableShown;
            Path = path;
            IsStarred = isStarred;
        }

        public string Name { get; }

        public ObjectPath Path { get; }

        public bool IsStarred { get; }

        public IDataValue VariableShown
        {
            get => _variableShown;
            private set => Set(ref _variableShown, value);
        }

        public void UpdateRefreshButton(bool forceLoad)
        {
            if (VariableShown is RefreshButtonDataValue refresh)
                VariableShown = refresh.GetValue(forceLoad);
        }
    }
}
