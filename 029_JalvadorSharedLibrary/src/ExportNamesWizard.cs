/*
 * Builds a three-page export wizard (select, format, file) for analogue or digital IO banks and
 * writes the chosen line columns to a CSV file. Each CreateWizard overload makes a context for its
 * line type, sets it as the wizard's DataContext and passes the wizard to each page. The context
 * holds the output FileName, the columns offered for its line type and the ordered columns picked
 * for export. DoExport walks every visible bank, turns each line into one comma-joined row through
 * FormatLine and hands the rows to CSVFile. Each column class pairs a localized header name with a
 * per-line text getter.
 */
using System;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Jalvador.BaseLib;
using System.Text;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    public class ExportNamesWizard
    {
        /// <summary>
        /// The context is created and assigned as DataContext before any page is built, so it is
        /// already set when each page constructor receives the wizard. Pages are added in the order
        /// select, format, file.
        /// </summary>
        public static WizardDialog CreateWizard(AnalogueIOBankInfo[] analogueIOBanks, IController controller)
        {
            ExportNamesContext_AnalogueIO exportNamesContext = new ExportNamesContext_AnalogueIO(analogueIOBanks);
            WizardDialog wizard = new WizardDialog(null);
            wizard.DataContext = exportNamesContext;
            wizard.Title = Jalvador.SharedLibrary.Properties.Localizable.TitleExportDescriptions;
            //Get Values
            ExportNamesPage_Select page_Select = new ExportNamesPage_Select(wizard, analogueIOBanks, controller);
            wizard.AddPage(page_Select);
            //Select Format
            ExportNamesPage_Format page_Format = new ExportNamesPage_Format(wizard);
            wizard.AddPage(page_Format);
            //Select File
            ExportNamesPage_File page_File = new ExportNamesPage_File(wizard);
            wizard.AddPage(page_File);

            return wizard;
        }

        /// <summary>
        /// Same construction as the analogue overload; only the context type and the bank array
        /// handed to the select page differ.
        /// </summary>
        public static WizardDialog CreateWizard(DigitalIOBank[] digitalIOBanks, IController controller)
        {
            ExportNamesContext_DigitalIO exportNamesContext = new ExportNamesContext_DigitalIO(digitalIOBanks);
            WizardDialog wizard = new WizardDialog(null);
            wizard.DataContext = exportNamesContext;
            wizard.Title = Jalvador.SharedLibrary.Properties.Localizable.TitleExportDescriptions;
            //Get Values
            ExportNamesPage_Select page_Select = new ExportNamesPage_Select(wizard, digitalIOBanks, controller);
            wizard.AddPage(page_Select);
            //Select Format
            ExportNamesPage_Format page_Format = new ExportNamesPage_Format(wizard);
            wizard.AddPage(page_Format);
            //Select File
            ExportNamesPage_File page_File = new ExportNamesPage_File(wizard);
            wizard.AddPage(page_File);

            return wizard;
        }

        #region AnalogueIO

        /// <summary>
        /// Column that writes the line's Index as plain text.
        /// </summary>
        private class ExportProperty_AnalogueIO_LineIndex : ExportProperty<AnalogueIOLine>
        {
            public override string DisplayName
            {
                get { return Jalvador.SharedLibrary.Properties.Localizable.StrLineIndeces; }
            }

            public override string GetFormattedText(AnalogueIOLine line)
            {
                return line.Index.ToString();
            }
        }

        private class ExportProperty_AnalogueIO_Description : ExportProperty<AnalogueIOLine>
        {
            public override string DisplayName
            {
                get { return Jalvador.SharedLibrary.Properties.Localizable.StrDescription; }
            }

            public override string GetFormattedText(AnalogueIOLine line)
            {
                return line.IOLine.FriendlyName;
            }
        }

        private class ExportProperty_AnalogueIO_HwBank : ExportProperty<AnalogueIOLine>
        {
            public override string DisplayName
            {
                get { return Jalvador.SharedLibrary.Properties.Localizable.StrHwBankName; }
            }

            /// <summary>
            /// Converts the bank through the shared converter singleton using the UI culture. If
            /// the converter returns anything other than a string, the as cast makes the cell text
            /// null.
            /// </summary>
            public override string GetFormattedText(AnalogueIOLine line)
            {
                return (Singleton<IOHardwareToStringConverter>.Instance.Convert(line.IOLine.Bank, typeof(string), null,
                    System.Threading.Thread.CurrentThread.CurrentUICulture)) as string;
            }
        }

        /// <summary>
        /// Analogue context that offers the index, description and hardware bank columns, in that
        /// order, as AvailableProperties.
        /// </summary>
        public class ExportNamesContext_AnalogueIO : ExportNamesContext<AnalogueIOLine>
        {
            public AnalogueIOBankInfo[] Banks { get; private set; }

            public ExportNamesContext_AnalogueIO(AnalogueIOBankInfo[] banks)
                : base()
            {
                Banks = banks;

                _availableProperties.Add(new ExportProperty_AnalogueIO_LineIndex());
                _availableProperties.Add(new ExportProperty_AnalogueIO_Description());
                _availableProperties.Add(new ExportProperty_AnalogueIO_HwBank());
            }

            /// <summary>
            /// FileName must be set before this runs, because StreamWriter creates or overwrites
            /// that file. Banks whose IsVisible is false are skipped entirely, and the remaining
            /// rows keep bank order and then line order. Disposing the writer at the end of the
            /// using block flushes what ExportCSV wrote.
            /// </summary>
            public override void DoExport()
            {
                using (StreamWriter writer = new StreamWriter(FileName))
                {
                    List<string> exportLines = new List<string>();
                    foreach (var bank in Banks)
                    {
                        if (bank.IsVisible)
                        {
                            exportLines.AddRange(
                                bank.Lines.Select(line => FormatLine(line)));
                        }
                    }

                    CSVFile.ExportCSV(exportLines, writer);
                }
            }
        }

        #endregion

        #region DigitalIO

        private class ExportProperty_DigitalIO_LineIndex : ExportProperty<DigitalIOLine>
        {
            public override string DisplayName
            {
                get { return Jalvador.SharedLibrary.Properties.Localizable.StrLineIndeces; }
            }

            public override string GetFormattedText(DigitalIOLine line)
            {
                return line.Index.ToString();
            }
        }

        private class ExportProperty_DigitalIO_Description : ExportProperty<DigitalIOLine>
        {
            public override string DisplayName
            {
                get { return Jalvador.SharedLibrary.Properties.Localizable.StrDescription; }
            }

            public override string GetFormattedText(DigitalIOLine line)
            {
                return line.IOLine.FriendlyName;
            }
        }

        private class ExportProperty_DigitalIO_HwBank : ExportProperty<DigitalIOLine>
        {
            public override string DisplayName
            {
                get { return Jalvador.SharedLibrary.Properties.Localizable.StrHwBankName; }
            }

            public override string GetFormattedText(DigitalIOLine line)
            {
                return (Singleton<IOHardwareToStringConverter>.Instance.Convert(line.IOLine.Bank, typeof(string), null,
                    System.Threading.Thread.CurrentThread.CurrentUICulture)) as string;
            }
        }

        /// <summary>
        /// Digital counterpart of the analogue context, with the same three columns and the same
        /// export flow.
        /// </summary>
        public class ExportNamesContext_DigitalIO : ExportNamesContext<DigitalIOLine>
        {
            public DigitalIOBank[] Banks { get; private set; }

            public ExportNamesContext_DigitalIO(DigitalIOBank[] banks)
                : base()
            {
                Banks = banks;

                _availableProperties.Add(new ExportProperty_DigitalIO_LineIndex());
                _availableProperties.Add(new ExportProperty_DigitalIO_Description());
                _availableProperties.Add(new ExportProperty_DigitalIO_HwBank());
            }

            public override void DoExport()
            {
                using (StreamWriter writer = new StreamWriter(FileName))
                {
                    List<string> exportLines = new List<string>();
                    foreach (var bank in Banks)
                    {
                        if (bank.IsVisible)
                        {
                            exportLines.AddRange(
                                bank.Lines.Select(line => FormatLine(line)));
                        }
                    }

                    CSVFile.ExportCSV(exportLines, writer);
                }
            }
        }

        #endregion

        #region Export

        /// <summary>
        /// The non-generic base lets one collection hold columns of any line type. FormatLine later
        /// filters them by casting each one to the generic form.
        /// </summary>
        public abstract class ExportProperty
        {
            public abstract string DisplayName
            {
                get;
            }
        }

        public abstract class ExportProperty<T> : ExportProperty
            where T : class
        {
            public abstract string GetFormattedText(T line);
            
        }

        /// <summary>
        /// Shared state for the wizard: the output file, the available columns and the chosen
        /// columns. Subclasses fill _availableProperties in their constructors and implement
        /// DoExport.
        /// </summary>
        public abstract class ExportNamesContext : NotifyPropertyChangedBase
        {

            public abstract void DoExport();

            private string _fileName;
            public string FileName
            {
                get { return _fileName; }
                set
                {
                    // Raises PropertyChanged only on an actual change, so assigning the same name
                    // again notifies nothing.
                    if (_fileName != value)
                    {
                        _fileName = value;
                        NotifyPropertyChanged("FileName");
                    }
                }
            }

            /// <summary>
            /// Returned as a mutable list so callers can add, remove or reorder columns directly.
            /// The list order is the column order in every exported row.
            /// </summary>
            public IList<ExportProperty> PropertiesToExport
            {
                get { return _propertiesToExport; }
            }

            protected ObservableCollection<ExportProperty> _propertiesToExport = new ObservableCollection<ExportProperty>();

            protected ObservableCollection<ExportProperty> _availableProperties = new ObservableCollection<ExportProperty>();
            public IEnumerable<ExportProperty> AvailableProperties
            {
                get { return _availableProperties; }
            }
            
        }

        public abstract class ExportNamesContext<T> : ExportNamesContext
            where T : class
        {


            /// <summary>
            /// Joins the chosen columns with commas. For example, Index and Description give
            /// "3,Input A". A field holding a comma or a quote is wrapped in quotes, with inner
            /// quotes doubled. A column of a different line type leaves its field empty but keeps the comma,
            /// which preserves the column count. With no columns chosen the result is an empty
            /// string.
            /// </summary>
            public string FormatLine(T line)
            {
                // The flag suppresses the separator before the first column, so two columns yield
                // exactly one comma.
                bool first = true;
                StringBuilder sb = new StringBuilder();
                foreach (var prop in _propertiesToExport)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sb.Append(",");
                    }
                    var exportProp = prop as ExportProperty<T>;
                    if (exportProp != null)
                    {
                        sb.Append(CSVFile.Encode(exportProp.GetFormattedText(line), ','));
                    }
                }

                return sb.ToString();
            }
           


        }
        #endregion Export
    }
}
