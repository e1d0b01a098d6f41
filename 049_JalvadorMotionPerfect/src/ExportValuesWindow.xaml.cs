/*
 * Dialog that reads a range of VR or TABLE values from a controller and saves them as BASIC, CSV
 * or semicolon-separated lines. The window is its own DataContext, and its bound properties raise
 * PropertyChanged. Text-change handlers keep EndIndex and ValueCount in step with StartIndex.
 * Apply validates the range, reads the values through a cancelable operation and writes the file
 * in the format its extension selects. Only after success does it store the settings in a static
 * Params, which later instances of the window load; RestoreRange reloads them on request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Jalvador.SharedLibrary.StartupProgram.Generators;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.Themes;
using System.Runtime.CompilerServices;
using Application = System.Windows.Application;

namespace Jalvador.MotionPerfect
{
    public partial class ExportValuesWindow : TWindow, INotifyPropertyChanged,IHelp
    {
        public string HelpKeyword => "MotionPerfect";
        /// <summary>
        /// Shows validation messages next to the offending control.
        /// </summary>
        private ErrorTooltip _tooltipFieldError;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills the name when a caller passes none; the setters here pass it
        /// explicitly.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Selects which controller memory is exported; NotSelected blocks export in VerifyData and
        /// makes MaxIndex 0.
        /// </summary>
        public enum ControllerObject
        {
            NotSelected,
            VR,
            TABLE
        }

        /// <summary>
        /// LoadFieldData runs before InitializeComponent, so the remembered settings are in the
        /// properties before the XAML creates its bindings and hooks the TextChanged handlers.
        /// </summary>
        public ExportValuesWindow(Controller c)
        {
            _controller = c;
            DataContext = this;
            _tooltipFieldError = new ErrorTooltip();
            LoadFieldData(_params);
            InitializeComponent();
        }

        public string FileName { 
            get { return _fileName; }
            set {
                if (_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }

        /// <summary>
        /// Also raises MaxIndex, because that value is derived from the selected object.
        /// </summary>
        public ControllerObject MCObject {
            get { return _mcObject; }
            set {
                if (_mcObject != value)
                {
                    _mcObject = value;
                    NotifyPropertyChanged("MCObject");
                    NotifyPropertyChanged("MaxIndex");
                }
            }
        }


        public int StartIndex {
            get { return _startIndex; }
            set {
                if (_startIndex != value)
                {
                    _startIndex = value;
                    NotifyPropertyChanged("StartIndex");
                }
            }
        }
        public int ValueCount {
            get { return _valueCount; }
            set {
                if (_valueCount != value)
                {
                    _valueCount = value;
                    NotifyPropertyChanged("ValueCount");
                }
            }
        }
        /// <summary>
        /// Chooses which field defines the end of the range: true uses ValueCount, false uses
        /// EndIndex.
        /// </summary>
        public bool UseValueCount {
            get { return _useCount; }
            set {
                if (_useCount != value)
                {
                    _useCount = value;
                    NotifyPropertyChanged("UseValueCount");
                }
            }
        }

        /// <summary>
        /// Highest valid index for the selected object, its entry count minus one: for example,
        /// 1000 VRs give 999.
        /// </summary>
        public int MaxIndex
        {
            get
            {
                if(_mcObject == ControllerObject.TABLE)
                {
                    return (int)_controller.StaticData.Memory.MaxTableEntries - 1;
                }
                else if (_mcObject == ControllerObject.VR)
                {
                    return _controller.StaticData.Memory.MaxVRs - 1;
                }
                return 0;
            }
        }
        public int EndIndex {
            get { return _endIndex; }
            set {
                if (_endIndex != value)
                {
                    _endIndex = value;
                    NotifyPropertyChanged("EndIndex");
                }
            }
        }



        #region "Save as"
        /// <summary>
        /// Checks the fields in order and stops at the first problem, showing a tooltip on that
        /// field. Only the field chosen by UseValueCount is checked for the end of the range.
        /// </summary>
        private bool VerifyData()
        {
            /// Check MC Object
            if (MCObject == ControllerObject.NotSelected)
            {
                _tooltipFieldError.Show(__MCSourcePanel, StringTable.ErrMCObjectNotSeletced, isOpen: false, useMouse: true, toggled: 0);
                return false;
            }
            /// Check the validity of StartIndex
            if(StartIndex < 0 || StartIndex > MaxIndex)
            {
                _tooltipFieldError.Show(__StartAt, string.Format(StringTable.ErrValueOutOfRange0_1, 0, MaxIndex), isOpen: false, useMouse: true, toggled: 0);
                return false;
            }
            /// Check the value of Value count or End index
            if (UseValueCount)
            {
                if(ValueCount <= 0)
                {
                    _tooltipFieldError.Show(__Count, StringTable.ErrCountCannotBeLessOrEqualToZero, isOpen: false, useMouse: true, toggled: 0);
                    return false;
                }
                else if(StartIndex + ValueCount - 1 > MaxIndex)
                {
                    _tooltipFieldError.Show(__Count, string.Format(StringTable.ErrCountTooBigExceeds0, MaxIndex), isOpen: false, useMouse: true, toggled: 0);
                    return false;
                }
            }else
            {
                if(EndIndex < StartIndex)
                {
                    _tooltipFieldError.Show(__EndAt, StringTable.MsgInvalidValue, isOpen: false, useMouse: true, toggled: 0);
                    return false;
                }
                else if(EndIndex > MaxIndex)
                {
                    _tooltipFieldError.Show(__EndAt, string.Format(StringTable.MsgValueExceeds0, MaxIndex), isOpen: false, useMouse: true, toggled: 0);
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Settings are stored only when DoExport returns without an exception; a validation
        /// failure or an error leaves _params untouched. A cancelled save dialog also counts as
        /// success here, because DoExport then returns normally.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (!VerifyData())
            {
                return;
            }
            try
            {
                DoExport();
                // The window stays open after an export, so the Cancel button now reads Close.
                __Cancel.Content = StringTable.StrClose;
            }catch(Exception ex)
            {
                MPErrorReport.ReportError(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
                return;
            }
            StoreFieldData(_params);
        }

        #endregion

        #region "File name"
        /// <summary>
        /// Static, so every later window in the process offers the folder of the last saved file
        /// again.
        /// </summary>
        private static string _lastFolder = null;

        #endregion
        #region "fields"
        /// <summary>
        /// Snapshot of the fields, kept across window instances; EndIndex is not stored and is
        /// rebuilt from start and count.
        /// </summary>
        private class Params
        {
            public int _startIndex;
            public int _count;
            public bool _isCountEnabled;
            public ControllerObject _mcObject;
        }

        private Controller _controller;
        private string _fileName;
        /// <summary>
        /// Initial settings: start 0, count 0, count mode off, no object selected.
        /// </summary>
        private static Params _params = new Params {
            _startIndex = 0,
            _count = 0,
            _isCountEnabled = false,
            _mcObject = ControllerObject.NotSelected
        };
        private ControllerObject _mcObject;
        private int _startIndex;
        private int _valueCount;
        private bool _useCount;
        private int _endIndex;

        #endregion

        #region "Data model"
        /// <summary>
        /// EndIndex is derived as start + count - 1 before the mode flag is set: start 10 and count
        /// 5 give 14, and the default count of 0 gives start - 1.
        /// </summary>
        private void LoadFieldData(Params data)
        {
            StartIndex = data._startIndex;
            ValueCount = data._count;
            EndIndex = StartIndex + ValueCount - 1;
            MCObject = data._mcObject;
            UseValueCount = data._isCountEnabled;
        }
        private void StoreFieldData(Params data)
        {
            data._startIndex = StartIndex;
            data._count = ValueCount;
            data._mcObject = MCObject;
            data._isCountEnabled = UseValueCount;
        }
        /// <summary>
        /// Recomputes the dependent range field from the one the user edits. In count mode, start
        /// 10 and count 5 give end 14; otherwise start 10 and end 19 give count 10.
        /// </summary>
        private void UpdateRangeFileds()
        {
            if (UseValueCount)
            {
                EndIndex = StartIndex + ValueCount - 1;
            }
            else
            {
                ValueCount = EndIndex - StartIndex + 1;
            }
        }

        /// <summary>
        /// Only an enabled TextBox triggers a recalculation, so text changes while the count box is
        /// disabled do not feed back into the range.
        /// </summary>
        private void Count_TextChanged(object sender, TextChangedEventArgs e)
        {
            var sen = sender as TextBox;
            if (sen != null && sen.IsEnabled)
            {
                UpdateRangeFileds();
            }
        }

        private void StartIndex_Changed(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                UpdateRangeFileds();
            }
        }
        #endregion

        #region "Backend"
        /// <summary>
        /// Asks for the target file first, and nothing is read if the dialog is cancelled. The read
        /// runs through CancelableOperation against the controller. The lower-cased file extension
        /// then picks the writer: .bas, .csv, or the semicolon list for anything else.
        /// </summary>
        private void DoExport()
        {
            var sd = new FileSaveDialog(_lastFolder);
            sd.Filter = StringTable.FilterImportExportValues;
            sd.InitialDirectory = _lastFolder;
            sd.RestoreDirectory = true;
            sd.Title = StringTable.StrSave;
            if (!(sd.ShowDialog() ?? false)) return;
            _lastFolder = Path.GetDirectoryName(sd.FileName);
            var reader = new ParamBlockReader(_controller);
            // The range always uses ValueCount; in end-index mode, UpdateRangeFileds has set it
            // from EndIndex.
            List<IntRange> range = new List<IntRange> { new IntRange(StartIndex, ValueCount) };
            double[] values = null;
            // values is filled inside the callback and read by the writers after ExecuteInThread
            // returns.
            CancelableOperation.ExecuteInThread(oc =>
            {
                CancelableOperation.Progress.LogMessage(Jalvador.MotionPerfect.LocalResources.StringTable.StrReadingValues);
                switch (MCObject)
                {
                    case ControllerObject.VR:
                        reader.ReadVR(range, out values, oc);
                        break;
                    case ControllerObject.TABLE:
                        reader.ReadTable(range, out values, oc);
                        break;
                }
            },
            new SimpleCommunicationsContext());
            switch (Path.GetExtension(sd.FileName).ToLower())
            {
                case ".bas":
                    SaveBAS(range[0], values, sd.FileName, MCObject);
                    break;
                case ".csv":
                    SaveCSV(range[0], values, sd.FileName);
                    break;
                default:
                    SaveLST(range[0], values, sd.FileName);
                    break;
            }
        }

        /// <summary>
        /// Writes one line per value, numbered from range.Start: start 100 with values 1.5 and 2 in
        /// CSV gives "100,1.5" and "101,2".
        /// </summary>
        private void SaveInSimpleFormat(IntRange range, double[] values, string file, string format)
        {
            using (var fs = new StreamWriter(file))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    fs.WriteLine(format, i + range.Start, values[i]);
                }
                fs.Close();
            }
        }
        private void SaveCSV(IntRange range, double[] values, string file)
        {
            SaveInSimpleFormat(range, values, file, "{0},{1}");
        }
        private void SaveLST(IntRange range, double[] values, string file)
        {
            SaveInSimpleFormat(range, values, file, "{0};{1}");
        }
        /// <summary>
        /// TABLE values go through TABLEDump in a single call, with line numbers and limited to the
        /// controller's maximum program line length; VR values are dumped one variable per index.
        /// </summary>
        private void SaveBAS(IntRange range, double[] values, string file, ControllerObject objType)
        {
            using (var tw = new StreamWriter(file))
            {
                switch (objType)
                {
                    case ControllerObject.TABLE:
                        TABLEDump.DumpTableValues(l => tw.WriteLine(l), range.Start, values, 0, range.Count, _controller.StaticData.Programs.MaxCharsPerLine, TABLEDump.Options.LineNumber);
                        break;
                    case ControllerObject.VR:
                        for (int i = 0; i < values.Length; i++)
                        {
                            VRDump.DumpVariable(l => tw.WriteLine(l), i + range.Start, values[i]);
                        }
                        break;
                }
            }
        }
        #endregion

        private void RestoreRange_Click(object sender, RoutedEventArgs e)
        {
            LoadFieldData(_params);
        }
    }

    /// <summary>
    /// Binds an enum property to a bool option: true when the value equals the converter parameter.
    /// </summary>
    public class ControllerObjectToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(parameter);
        }

        /// <summary>
        /// Returns the parameter only for true; false becomes Binding.DoNothing, so unchecking one
        /// option does not overwrite the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? parameter : Binding.DoNothing;
        }
    }
}
