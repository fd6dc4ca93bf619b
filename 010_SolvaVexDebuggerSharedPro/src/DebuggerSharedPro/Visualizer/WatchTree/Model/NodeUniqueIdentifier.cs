/*
 * Identifies a watch-tree node by the unique IDs of the node and its ancestors, so the same node
 * can be found again after the tree is rebuilt. Create records the ID chain, and Matches walks a
 * candidate's parents against it.
 */
using System;
using System.Linq;
using DebuggerShared.Visualizer.WatchTree;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
  public struct NodeUniqueIdentifier : IEquatable<NodeUniqueIdentifier>
  {
    private readonly string[] _uniqueIdentifiers;

    private NodeUniqueIdentifier(string[] uniqueIdentifiers)
    {
      _uniqueIdentifiers = uniqueIdentifiers;
    }

    public static NodeUniqueIdentifier Create(WatchTreeNode node)
    {
      return new NodeUniqueIdentifier(node.Generate(n => n.Parent).Select(n => n.GetUniqueIdentfier()).ToArray());
    }

    /// <summary>
    /// Compares IDs from the candidate upward; with IDs ["x", "r"], a node "x" whose parent "r" has
    /// no parent matches, while a chain that is shorter or longer fails.
    /// </summary>
    public bool Matches(WatchTreeNode node)
    {
      foreach (var id in _uniqueIdentifiers)
      {
        if (node == null || id != node.GetUniqueIdentfier())
          return false;

        node = node.Parent;
      }

      return node == null;
    }

    public bool Equals(NodeUniqueIdentifier other)
    {
      // Two identifiers are equal when their ID sequences are equal in order and length.
      return _uniqueIdentifiers.SequenceEqual(other._uniqueIdentifiers);
    }
  }
}
