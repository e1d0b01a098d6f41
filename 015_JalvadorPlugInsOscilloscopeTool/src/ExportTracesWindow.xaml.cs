using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// Exports the samples of the chosen traces to a CSV text file: one column per trace, one row
    /// per sample, the last capture only or the whole history, with a header row if asked.
    /// </summary>
    public partial class ExportTracesWindow : TWindow
    {
        const string _extCsv = "csv";

        readonly List<TraceInfo> _traces;

        public ExportTracesWindow(IList<TraceInfo> traceInfos)
        {
            InitializeComponent();
            Title = Localizable.StrExportTraces___;
            __Export.Content = Localizable.StrSave___;
            __Cancel.Content = Localizable.StrCancel;
            __AddHeaders.Content = Localizable.StrAddHeaders;
            __ExportHistory.Content = Localizable.StrExportTraceHistory;
            _traces = traceInfos.Where(ti => ti != null && ti.Trace != null && ti.Trace.Values.HasValidPoints).ToList();
            __Traces.ItemsSource = _traces.Select(TraceName).ToList();
            __Traces.SelectAll();
        }

        static string TraceName(TraceInfo ti)
        {
            return string.Format(Localizable.StrTrace_0_1_, ti.Trace.Index + 1, ti.ParamName);
        }

        void Export_Click(object sender, RoutedEventArgs e)
        {
            var selected = __Traces.SelectedItems.Cast<string>().Select(name => _traces.First(ti => TraceName(ti) == name)).ToList();
            if (selected.Count == 0)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Localizable.StrNoTracesSelectedForExport, Localizable.StrPleaseSelectAtLeastOneTraceToBeExported, true);
                return;
            }

            var dlgSave = new FileSaveDialog(_extCsv) { Filter = Localizable.FilterTextCSVFiles + "|*.csv", DefaultExt = _extCsv };
            if (dlgSave.ShowDialog(this) != true)
                return;

            File.WriteAllText(dlgSave.FileName, ToCsv(selected, __AddHeaders.IsChecked == true, __ExportHistory.IsChecked == true));
            DialogResult = true;
        }

        /// <summary>
        /// The columns of the traces, side by side; a trace shorter than the others leaves its cells
        /// empty, as does a missing sample.
        /// </summary>
        internal static string ToCsv(IList<TraceInfo> traces, bool addHeaders, bool withHistory)
        {
            var columns = traces.Select(ti =>
            {
                var values = ti.Trace.Values;
                if (withHistory)
                    return values.ToArray();
                double?[] last = null;
                int buffers = values.NumBuffersWithData;
                if (buffers > 0)
                    values.CopyTo(ref last, buffers - 1);
                return last ?? new double?[0];
            }).ToList();

            var sb = new StringBuilder();
            if (addHeaders)
                sb.AppendLine(string.Join(",", traces.Select(TraceName)));
            int rows = columns.Max(c => c.Length);
            for (int r = 0; r < rows; r++)
                sb.AppendLine(string.Join(",", columns.Select(c => r < c.Length && c[r].HasValue ? c[r].Value.ToString("R", CultureInfo.InvariantCulture) : string.Empty)));
            return sb.ToString();
        }
    }
}
