/*
 * Edits the TABLE DATA section of a startup program as a text list of integer ranges, and can
 * regenerate that section from values read from the controller. The constructor parses the stored
 * section into `_table` and shows it in `RangeList`. Each later edit of `RangeList` is reparsed
 * into the same `_table`, and the result is reported through `IDataErrorInfo`. `GenerateCode`
 * reparses the ranges, reads their values on a cancelable thread, asks the user once if any value
 * is missing, and replaces the section with the formatted lines. `RemoveCode` clears the section.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.StartupProgram;
using Jalvador.SharedLibrary.StartupProgram.Generators;

using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.StartupProgram
{
    public partial class StartupProgram_TABLEPanel : UserControl, IStartupProgramModifier, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Source of the table values, the TABLE token and the maximum line length used when
        /// generating code.
        /// </summary>
        private Controller _controller;

        /// <summary>
        /// Ranges shared by the constructor, the RangeList callback, `CanGenerateCode` and
        /// `GenerateCode`, all of which refill it through `SetRangesFromString`.
        /// </summary>
        private TABLEDump _table;
        private StartupProgramStandardSectionProxy _proxy;

        private const string SectionName = "TABLE DATA";

        /// <summary>
        /// Default is empty, and every change runs `OnRangeListChanged`, which reparses the text
        /// and sets the validation message.
        /// </summary>
        public static readonly DependencyProperty RangeListProperty = DependencyProperty.Register(
            "RangeList",
            typeof(String),
            typeof(StartupProgram_TABLEPanel),
            new PropertyMetadata(String.Empty, OnRangeListChanged));

        internal StartupProgram_TABLEPanel(Controller c, StartupProgramStandardSectionProxy proxy)
        {
            _controller = c;
            DataContext = this;
            _proxy = proxy;
            _table = new TABLEDump(_proxy.GetSectionContent(SectionName), null);

            // True when the stored section already held at least one range.
            HasExistingCode = _table.Any();

            // Set before `InitializeComponent`, so the change callback parses this text once and
            // starts with a cleared error.
            this.RangeList = IntRange.RangesToString(_table.OfType<IntRange>());

            InitializeComponent();
        }

        internal bool SetRangesFromString(string str)
        {
            // Returns false when the text is not in a valid range format, and the caller treats
            // that as invalid input.
            return IntRange.StringToRanges(str, _table);
        }

        public bool HasExistingCode { get; private set; }

        public bool CanGenerateCode
        {
            get
            {
                // The text box exists only after `InitializeComponent`, so before that code can
                // never be generated. On a parse failure, focus moves to the box so the user can
                // correct it.
                if (__TextBoxRangeList != null)
                {
                    if (!SetRangesFromString(this.RangeList))
                    {
                        __TextBoxRangeList.Focus();
                        return false;
                    }

                    return true;
                }

                return false;
            }
        }

        public void GenerateCode()
        {
            _proxy.GetSectionContent(SectionName);

            // recompute ranges
            if (!SetRangesFromString(this.RangeList))
            {
                // Invalid range text aborts before anything is read, so the section keeps its
                // previous content.
                throw new OperationCanceledException();
            }

            double[] valuesTABLE = null;

            // The loop below indexes `valuesTABLE` as the values of every range laid end to end in
            // `_table` order.
            CancelableOperation.ExecuteInThread(oc =>
            {
                CancelableOperation.Progress.LogMessage(StringTable.StrReadingValues);

                // read the table values
                var paramReader = new ParamBlockReader(_controller);
                paramReader.ReadTable(_table, out valuesTABLE, oc);
            }, new CommunicationsLibrary.SimpleCommunicationsContext());

            bool warn = false;

            List<string> newList = new List<string>();

            var tableToken = _controller.TokenTable.FindToken<CommunicationsLibrary.TOKENTABLE.TokenNormal_t>(tt => (tt as CommunicationsLibrary.TOKENTABLE.TokenBase_t)._name == "TABLE");
            // get the length of the table
            int tableLength = tableToken != null ? (int)tableToken._maxNumeric - 1 : 36;

            int maxCharsPerLine = _controller.StaticData.Programs.MaxCharsPerLine;

            // Offset into the flat value array: with ranges of 4 and 2 entries, the first uses
            // indices 0 to 3 and the second 4 to 5.
            int iValIndex = 0;
            foreach (IntRange range in _table)
            {
                // Once the user has accepted missing values, the later ranges are not checked
                // again, and their NaN entries are passed on to the formatter.
                if (!warn)
                {
                    for (int i = 0; i < range.Count; i++)
                    {
                        if (double.IsNaN(valuesTABLE[iValIndex + i]))
                        {
                            // Declining the warning cancels generation and leaves the section
                            // unchanged.
                            if (!DumpHelper.WarnAboutMissingValues(Window.GetWindow(this)))
                                throw new OperationCanceledException();

                            warn = true;
                            break;
                        }
                    }
                }

                // Each formatted line goes straight into `newList`, wrapped at `maxCharsPerLine`.
                TABLEDump.DumpTableValues(newList.Add, range.Start, valuesTABLE, iValIndex, range.Count, maxCharsPerLine, tableLength);
                iValIndex += range.Count;
            }

            // The generated lines replace the whole section.
            _proxy.SetSectionContent(SectionName, newList);
        }

        public void RemoveCode()
        {
            // Passing null content empties the section.
            _proxy.SetSectionContent(SectionName, null);
        }

        public Control UIPanel
        {
            get { return this; }
        }

        public string UITitle
        {
            get { return SharedLibrary.Properties.Localizable.StrTABLE; }
        }

        /// <summary>
        /// Empty or whitespace text clears the error without reparsing, so `_table` keeps its last
        /// ranges. Any other text is parsed, and a failure stores the format message.
        /// </summary>
        private static void OnRangeListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StartupProgram_TABLEPanel control = d as StartupProgram_TABLEPanel;
            if (d != null)
            {
                string newValue = e.NewValue as string;
                if (!string.IsNullOrWhiteSpace(newValue))
                {
                    if (!control.SetRangesFromString(newValue))
                    {
                        control._error = StringTable.StrTheStringDoesNotRepresentAValidDataPleaseCheckTheFormat;
                    }
                    else
                    {
                        control._error = string.Empty;
                    }
                }
                else
                {
                    control._error = string.Empty;
                }
            }
        }


        public string RangeList
        {
            get
            {
                return (string)GetValue(RangeListProperty);
            }
            set
            {
                SetValue(RangeListProperty, value);
            }
        }

        /// <summary>
        /// Last validation message; an empty string means `RangeList` is valid.
        /// </summary>
        string _error = string.Empty;

        string System.ComponentModel.IDataErrorInfo.Error
        {
            get
            {
                return this._error;
            }
        }

        /// <summary>
        /// Only `RangeList` reports an error; every other property name yields an empty string.
        /// </summary>
        string System.ComponentModel.IDataErrorInfo.this[string sType]
        {
            get
            {
                // if switch on property name
                if (String.CompareOrdinal(sType, "RangeList") == 0)
                {
                    return _error;
                }

                return string.Empty;
            }
        }
    }
}
