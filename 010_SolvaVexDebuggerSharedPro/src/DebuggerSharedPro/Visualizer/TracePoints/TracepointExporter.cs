using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Xceed.Wpf.DataGrid;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    /// <summary>Writes the tracepoint messages that the grid shows (after its filters; all of them while the grid is unbound)
    /// to a CSV file the user picks.</summary>
    public static class TracepointExporter
    {
        public static void Export(DataGridControl grid, IEnumerable<TracepointDisplayMessage> messages)
        {
            var dialog = new SaveFileDialog { Filter = "CSV files (*.csv)|*.csv", FileName = "Tracepoints.csv" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            IEnumerable<TracepointDisplayMessage> shown = grid.ItemsSource != null ? grid.Items.OfType<TracepointDisplayMessage>() : messages;
            File.WriteAllText(dialog.FileName, ToCsv(shown), Encoding.UTF8);
        }

        private static string ToCsv(IEnumerable<TracepointDisplayMessage> messages)
        {
            var csv = new StringBuilder("Time,Message,Process,Thread,Call stack\r\n");
            foreach (TracepointDisplayMessage message in messages)
            {
                csv.Append(Quote(message.Time.ToString("O"))).Append(',')
                    .Append(Quote(message.Message.Text)).Append(',')
                    .Append(message.ProcessId).Append(',')
                    .Append(message.ThreadId).Append(',')
                    .Append(Quote(message.StackTrace?.ToString() ?? string.Empty)).Append("\r\n");
            }
            return csv.ToString();
        }

        private static string Quote(string value) => "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
    }
}
