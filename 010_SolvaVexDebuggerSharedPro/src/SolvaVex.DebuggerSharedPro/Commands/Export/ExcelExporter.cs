using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ClosedXML.Excel;
using DebuggerShared.Extension_Methods;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
    /// <summary>
    /// Writes a collection to an Excel workbook and opens it: a row per item; a column per member of the items
    /// (an item without members, such as a number or a string, fills a "Value" column).
    /// </summary>
    public class ExcelExporter
    {
        private const string ValueColumn = "Value";

        public void ExportToExcel(string path, IDataValue value, SemanticPosition semanticPosition)
        {
            var items = value.DataMembers.LoadAllMembers().ToList();
            var rows = items.Select(item => item.HasDataMembers && !item.IsPrimitive
                    ? item.DataMembers.LoadAllMembers().GroupBy(member => member.DisplayName).ToDictionary(g => g.Key, g => CellText(g.First()))
                    : new Dictionary<string, string> { { ValueColumn, CellText(item) } })
                .ToList();
            var columns = rows.SelectMany(row => row.Keys).Distinct().ToList();

            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.Worksheets.Add(SheetName(value.DisplayName));
                for (var column = 0; column < columns.Count; column++)
                {
                    sheet.Cell(1, column + 1).Value = columns[column];
                    sheet.Cell(1, column + 1).Style.Font.Bold = true;
                }
                for (var row = 0; row < rows.Count; row++)
                {
                    for (var column = 0; column < columns.Count; column++)
                    {
                        if (rows[row].TryGetValue(columns[column], out var text))
                        {
                            sheet.Cell(row + 2, column + 1).Value = text;
                        }
                    }
                }
                sheet.Columns().AdjustToContents();
                workbook.SaveAs(path);
            }
            Process.Start(path);
        }

        private static string CellText(IDataValue value)
        {
            return value.IsPrimitive && value.PrimitiveValue != null ? value.PrimitiveValue.ToString() : value.PrettyPrint(singleLine: true);
        }

        /// <summary>Excel's sheet names hold at most 31 characters, none of : \ / ? * [ ].</summary>
        private static string SheetName(string displayName)
        {
            var name = new string((displayName ?? string.Empty).Where(c => ":\\/?*[]".IndexOf(c) < 0).ToArray());
            name = name.Length > 31 ? name.Substring(0, 31) : name;
            return string.IsNullOrWhiteSpace(name) ? "Sheet1" : name;
        }
    }
}
