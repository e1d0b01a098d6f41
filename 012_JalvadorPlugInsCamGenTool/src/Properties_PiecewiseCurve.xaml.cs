/*
 * Code-behind for the piecewise-curve property panel, which edits the control points of the
 * PiecewiseCurve held in DataContext. Insert and Delete find their point through the DataContext
 * of the element that raised them. They change the curve through its Interpolator inside a
 * SuppressEvents scope and an EditableObjectScopeHelper scope. CSV import hands a file's text to
 * PasteFromText, which either inserts one point or replaces every point. CSV export writes each
 * control point as one comma-separated line.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.PlugIns.CamGenTool.Properties;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;


namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// Interaktionslogik für "Properties_PiecewiseCurve.xaml"
    /// </summary>
    public partial class Properties_PiecewiseCurve : UserControlWithBindingProxy
    {

        #region RoutedCommands

        // declare our routed commands
        public static RoutedUICommand Cmd_Insert = new RoutedUICommand(Localizable.ttInsertNewPoint, "Cmd_Insert", typeof(Properties_PiecewiseCurve));
        public static RoutedUICommand Cmd_Delete = new RoutedUICommand(Localizable.ttDeleteSelectedPoint, "Cmd_Delete", typeof(Properties_PiecewiseCurve));

        public static readonly RoutedCommand Cmd_ImportFromCSV = new RoutedUICommand(Localizable.StrImportFromCSV___, "Cmd_ImportFromCSV", typeof(Properties_PiecewiseCurve));
        public static readonly RoutedCommand Cmd_ExportToCSV = new RoutedUICommand(Localizable.StrSaveToCSVFile___, "Cmd_ExportToCSV", typeof(Properties_PiecewiseCurve));

        #endregion

        #region Overridden

        public override string HelpKeyword => "CamGen/Profile_Types_Piecewise";

        #endregion

        public Properties_PiecewiseCurve()
        {
            Proxy.AddChannel(new BindingTargetProxyReadOnlyChannel<OutputType>(@"OutputType", typeof(Curve)));

            // CamLinkInput, TableStart and TableLength are unsigned. ProfileType holds one of the
            // SegmentType values that PolynomialDegreeConverter maps to integer codes, and
            // SupportedProfileTypes is a sequence of SegmentType values.
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>(@"CamLinkInput", typeof(PiecewiseCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>(@"TableStart", typeof(PiecewiseCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>(@"TableLength", typeof(PiecewiseCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<System.Collections.Generic.IEnumerable<PiecewiseCurve.SegmentType>>(@"SupportedProfileTypes", typeof(PiecewiseCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<PiecewiseCurve.SegmentType>(@"ProfileType", typeof(PiecewiseCurve)));

            InitializeComponent();
        }

        private void Cmd_Insert_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Insert looks at OriginalSource, so the point comes from the innermost element
            // clicked. When that element is not bound to a PiecewiseProfileControlPoint,
            // CanExecute keeps its default of false. The last point is excluded.
            if (e.OriginalSource is FrameworkElement control && control.DataContext is PiecewiseProfileControlPoint point)
            {
                e.CanExecute = !point.IsLast;
            }
        }

        private void Cmd_Insert_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                PiecewiseProfileControlPoint point = (e.OriginalSource as FrameworkElement)?.DataContext as PiecewiseProfileControlPoint;
                if (point != null && !point.IsLast)
                {
                    // The new point goes after the clicked one. If IndexOf returns -1 for a point
                    // missing from the list, index becomes 0, which the check below skips.
                    int index = point.Owner.ControlPoints.IndexOf(point) + 1;
                    if (index > 0)
                    {
                        double newX    = 0;
                        double newPosX = 0;
                        int    count   = point.Owner.ControlPoints.Count();
                        // With a following point, the new one lies at the midpoint of both
                        // coordinates: p0 at X 10, Position 2 and p1 at X 20, Position 6 give X
                        // 15, Position 4.
                        if (index < count)
                        {
                            ProfileControlPoint p0 = point.Owner.ControlPoints.ElementAt(index - 1);
                            ProfileControlPoint p1 = point.Owner.ControlPoints.ElementAt(index);
                            newX    = (p0.X + p1.X) * 0.5;
                            newPosX = (p0.Position + p1.Position) * 0.5;
                        }
                        else
                        {
                            // Without a following point, the new point copies the clicked point's
                            // X and Position.
                            ProfileControlPoint p = point.Owner.ControlPoints.ElementAt(index - 1);
                            if (p != null)
                            {
                                newX    = p.X;
                                newPosX = p.Position;
                            }
                        }
                        // The SuppressEvents scope encloses the helper scope. The helper is a
                        // using declaration, so it is disposed at the end of the inner block,
                        // before the SuppressEvents scope ends.
                        using (point.Owner.SuppressEvents(true))
                        {
                            using EditableObjectScopeHelper helper = new EditableObjectScopeHelper(point.Owner);
                            // The inserted point always gets type Point, and the interpolator
                            // receives only coordinates, not an index.
                            point.Owner.Interpolator.InsertControlPoint(newX, newPosX, ProfilePointType.Point);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Any failure is reported against the main window instead of escaping the command
                // handler.
                MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.TitleCanNotInsertPoint, x);
            }
        }

        private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unlike Insert, this checks sender rather than OriginalSource and accepts any
            // BasePiecewiseProfileControlPoint. The first and last points, and points locked in X
            // or Y, cannot be deleted here.
            e.CanExecute = sender is FrameworkElement control && control.DataContext is BasePiecewiseProfileControlPoint point && !point.IsXLocked && !point.IsYLocked && !point.IsFirst && !point.IsLast;
        }

        /// <summary>
        /// Removes the point bound to sender from the curve in DataContext, optionally copying it
        /// to the clipboard first. The only caller here passes false.
        /// </summary>
        private void DeleteSelectedCore(bool putToClipboard, object sender)
        {
            try
            {
                // get our curve object
                if (DataContext is PiecewiseCurve curve)
                {
                    // Repeats the conditions of Cmd_Delete_CanExecute, so an ineligible point is
                    // left alone even if this code is reached.
                    if (sender is FrameworkElement control && control.DataContext is BasePiecewiseProfileControlPoint cpoint && !cpoint.IsXLocked && !cpoint.IsYLocked && !cpoint.IsFirst && !cpoint.IsLast)
                    {
                        int idx = curve.ControlPoints.IndexOf(cpoint);

                        using (curve.SuppressEvents(true))
                        {
                            using EditableObjectScopeHelper curveHelper = new EditableObjectScopeHelper(curve);
                            // With putToClipboard set, a failed clipboard write returns before
                            // removal, so the point is kept. The point is written with a comma
                            // separator, the same form the CSV export uses.
                            if (putToClipboard && ClipboardHelper.SafeSetText(cpoint.ToString(",")) != OperationResult.OK)
                            {
                                return;
                            }
                            curve.Interpolator.RemoveControlPoint(cpoint);
                        }

                        if (idx > (curve.ControlPoints.Count - 1))
                        {
                            idx--;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.TitleCanNotDeletePoint, x);
            }
        }

        private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            DeleteSelectedCore(false, sender);
        }


        private void Cmd_ImportFromCSV_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Cmd_ImportFromCSV_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Exceptions from the dialog, the file read or PasteFromText, including the no-points
            // error, are left to RunTryCatchBlock.
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                FileOpenDialog dialog = new FileOpenDialog(@"csv")
                {
                    DefaultExt = @"csv",
                    Filter     = Jalvador.SharedLibrary.Properties.Localizable.FilterTextCSVFiles
                };
                if (dialog.ShowDialog(this) == true)
                {
                    using StreamReader sr = new StreamReader(dialog.FileName);
                    PasteFromText(sr.ReadToEnd());
                }
            });
        }

        /// <summary>
        /// Parses CSV text into points and applies them to the PiecewiseCurve in DataContext; with
        /// any other DataContext nothing happens. All changes run inside one SuppressEvents scope
        /// and one EditableObjectScopeHelper scope.
        /// </summary>
        private void PasteFromText(string text)
        {
            // get our curve object
            if (DataContext is PiecewiseCurve curve)
            {
                using (curve.SuppressEvents(true))
                {
                    using EditableObjectScopeHelper curveHelper = new EditableObjectScopeHelper(curve);
                    // Comma, semicolon, space, tab and colon are all passed as field separators.
                    string[][] csv = CSVFile.ImportCSV(text, new char[] { ',', ';', ' ', '\t', ':' });
                    var importPoints = new System.Collections.Generic.List<ImportPoint>();
                    foreach (string[] line in csv)
                    {
                        // Lines with fewer than two fields are skipped without a log entry.
                        if (line.Length >= 2)
                        {
                            double           x            = 0;
                            double           posx         = 0;
                            double           speed        = 0;
                            double           acceleration = 0;
                            ProfilePointType lineType     = ProfilePointType.Point;
                            // X and Position are required. If either fails to parse, the error is
                            // logged and the line is dropped.
                            try
                            {
                                x    = SectorReader.ReadDouble(line[0]);
                                posx = SectorReader.ReadDouble(line[1]);
                            }
                            catch (Exception x2)
                            {
                                Logger.LogMessage(LogMessageType.Error, x2.Message, x2);
                                continue;
                            }
                            // Speed, acceleration and point type are optional columns three to
                            // five. A bad value is logged and the default 0 or Point is kept, so a
                            // line with text in the speed column still imports with speed 0.
                            if (line.Length >= 3)
                            {
                                try
                                {
                                    speed = SectorReader.ReadDouble(line[2]);
                                }
                                catch (Exception x2)
                                {
                                    Logger.LogMessage(LogMessageType.Error, x2.Message, x2);
                                }
                            }
                            if (line.Length >= 4)
                            {
                                try
                                {
                                    acceleration = SectorReader.ReadDouble(line[3]);
                                }
                                catch (Exception x2)
                                {
                                    Logger.LogMessage(LogMessageType.Error, x2.Message, x2);
                                }
                            }
                            if (line.Length >= 5)
                            {
                                try
                                {
                                    lineType = SectorReader.ReadEnum<ProfilePointType>(line[4]);
                                }
                                catch (Exception x2)
                                {
                                    Logger.LogMessage(LogMessageType.Error, x2.Message, x2);
                                }
                            }
                            // DisplayName and ShowNameInGraph are not set here, so they keep
                            // ImportPoint's initial values.
                            importPoints.Add(new ImportPoint() { X = x, Position = posx, Speed = speed, Acceleration = acceleration, Type = lineType });
                        }
                    }
                    // Throwing when there are no points aborts the import, and the scopes are
                    // disposed as the exception leaves the using blocks.
                    if (importPoints.Count == 0)
                        throw new ApplicationException(Localizable.StrNoPointsImported);
                    else if (importPoints.Count == 1)
                    {
                        // A single point is added to the existing curve rather than replacing it.
                        // Its other fields are copied onto the inserted point afterwards.
                        if (curve.Interpolator.InsertControlPoint(importPoints[0].X, importPoints[0].Position, importPoints[0].Type) is BasePiecewiseProfileControlPoint cp)
                        {
                            ProfilePointType type = cp.Type;
                            // A LineStart or LineEnd type that the inserted point cannot take
                            // falls back to Point.
                            if (type == ProfilePointType.LineStart && !cp.CanBeLineStart)
                                type = ProfilePointType.Point;
                            if (type == ProfilePointType.LineEnd && !cp.CanBeLineEnd)
                                type = ProfilePointType.Point;
                            cp.Speed                  = importPoints[0].Speed;
                            cp.Acceleration           = importPoints[0].Acceleration;
                            cp.Type                   = type;
                            cp.DisplayName            = importPoints[0].DisplayName;
                            cp.ShowNameInGraph        = importPoints[0].ShowNameInGraph;
                            return;
                        }
                    }
                    else
                    {
                        // Two or more points replace every existing control point.
                        curve.Interpolator.ReplaceControlPoints(importPoints);
                    }
                }
            }
        }

        private void Cmd_ExportToCSV_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Cmd_ExportToCSV_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                FileSaveDialog dialog = new FileSaveDialog(@"csv")
                {
                    DefaultExt = @"csv",
                    Filter     = Jalvador.SharedLibrary.Properties.Localizable.FilterTextCSVFiles
                };
                if (dialog.ShowDialog(this) == true)
                {
                    // The file is only created when DataContext is a PiecewiseCurve. Each control
                    // point becomes one line of its comma-separated text.
                    if (DataContext is PiecewiseCurve curve)
                    {
                        using StreamWriter sw = new StreamWriter(dialog.FileName);
                        CSVFile.ExportCSV(curve.ControlPoints.Select(point => point.ToString(",")).ToArray(), sw);
                    }
                }
            });
        }
    }

}
