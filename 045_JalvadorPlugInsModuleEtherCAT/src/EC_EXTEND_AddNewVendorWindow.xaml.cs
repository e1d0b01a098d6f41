/*
 * Provides a dialog for entering a new vendor's name and hex vendor ID, with inline validation.
 * The nested Model is the data context and checks both fields through IDataErrorInfo. It rejects
 * an ID that already exists either in the project's vendor list or among the content model's known
 * vendors. The OK button only sets the dialog result, so the caller reads Name and Vid from
 * MyModel afterwards.
 */
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using System.ComponentModel;

using StrKey = Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable;
using System.Linq;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for EC_EXTEND_AddNewVendorWindow.xaml
    /// </summary>
    public partial class EC_EXTEND_AddNewVendorWindow : Jalvador.Themes.TWindow, IHelp
    {
        public string HelpKeyword => "MotionPerfect/EtherCAT_Device_Network_Configuration";
        public EC_EXTEND_AddNewVendorWindow.Model MyModel => _myModel;
        Model _myModel;

        public EC_EXTEND_AddNewVendorWindow(EC_EXTENDContentModel model)
        {
            // The model must be set as DataContext before InitializeComponent so bindings resolve
            // against it when the XAML is built.
            this.DataContext = _myModel = new Model(model);
            InitializeComponent();
        }

        void OnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes a window shown with ShowDialog and returns true
            // to the caller.
            DialogResult = true;
        }


        public class Model : NotifyPropertyChangedBase, IDataErrorInfo
        {
            private EC_EXTENDContentModel _mainModel;

            public EC_EXTENDContentModel MainModel
            {
                get { return _mainModel; }
            }

            string _name;

            public string Name
            {
                get { return _name; }
                // Each setter also raises a change for "Error", so a bound summary of all errors
                // is re-read whenever either field changes.
                set { if (_name != value) { _name = value; NotifyPropertyChanged("Name"); NotifyPropertyChanged("Error"); } }
            }

            string _vid;

            public string Vid
            {
                get { return _vid; }
                set { if (_vid != value) { _vid = value; NotifyPropertyChanged("Vid"); NotifyPropertyChanged("Error"); } }
            }

            public Model(EC_EXTENDContentModel mainModel)
            {
                _mainModel = mainModel;
            }

            public string Error
            {
                // Passing null checks every field and returns the first failing message, or an
                // empty string when both are valid.
                get { return this[null]; }
            }

            public string this[string columnName]
            {
                get
                {
                    // An empty or null column name means "check all"; the Name check runs before
                    // Vid, so only the first failure is reported.
                    bool all = string.IsNullOrEmpty(columnName);

                    if (all || columnName == "Name")
                    {
                        if (string.IsNullOrEmpty(_name))
                        {
                            return Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrEnterVendorName;
                        }
                    }

                    if (all || columnName == "Vid")
                    {
                        if (string.IsNullOrEmpty(_vid))
                        {
                            return Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrEnterVendorID;
                        }
                        else
                        {
                            int vid;
                            // Text that TryParseHexId rejects gets the "1 to 8 hex digits" message
                            // before any duplicate check.
                            if (!EC_EXTENDContentModel.TryParseHexId(_vid, out vid))
                                return Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrVendorIDShouldBe1To8DigitsHexadecimalNumber;

                            // Duplicates are found by comparing parsed numbers, not text, so two
                            // spellings that parse to the same value clash; vendors whose own Vid
                            // does not parse are never counted as matches.
                            if (_mainModel.Root.Vendors.Entries.Any(v =>
                            {
                                int vid2;
                                return EC_EXTENDContentModel.TryParseHexId(v.Vid, out vid2) && vid == vid2;
                            })
                            || _mainModel.KnownVendors.Any(v =>
                            {
                                int vid2;
                                return EC_EXTENDContentModel.TryParseHexId(v.Vid, out vid2) && vid == vid2;
                            }))
                            {
                                return Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrVendorIDAlreadyExists;
                            }
                        }
                    }

                    return string.Empty;
                }
            }
        }
    }
}
