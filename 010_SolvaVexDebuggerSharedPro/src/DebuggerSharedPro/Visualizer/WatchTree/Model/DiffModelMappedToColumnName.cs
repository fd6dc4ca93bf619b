/*
 * Ties a side-by-side diff model to the name of a watch column, and exposes the line list for one
 * side: the old text when the column is on the left, the new text otherwise.
 */
using System.Collections.Generic;
using DiffPlex.DiffBuilder.Model;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
  public class DiffModelMappedToColumnName
  {
    public DiffModelMappedToColumnName(string columnName,SideBySideDiffModel model, bool isLeftColumn)
    {
      ColumnName = columnName;
      IsLeft = isLeftColumn;
      Model = model;
      // The side is fixed at construction, so IsLeft and Text always refer to the same half of
      // Model.
      Text = isLeftColumn ? model.OldText.Lines : model.NewText.Lines;
    }

    public string ColumnName { get; private set; }

    public bool IsLeft { get; private set; }

    public SideBySideDiffModel Model { get; private set; }
    public List<DiffPiece> Text { get; private set; }
  }
}
