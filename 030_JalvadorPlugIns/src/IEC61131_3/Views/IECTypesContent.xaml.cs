/*
 * Hosts the structure, enumeration and bit-field editors for one container in tabs and keeps their
 * grid-line setting in step. A ShowGridLines change in any editor is relayed through
 * OnEditorPropertyChanged to this control's ShowGridLines. That property pushes the value to all
 * three editors, saves it in the plugin settings and propagates those settings across domains.
 * Select switches to the tab matching a type's kind and selects the type there.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

#endregion

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public partial class IECTypesContent : UserControl, INotifyPropertyChanged, IHelp
    {
        CommandBinding Cmd_Help_Binding;

        private IECContainer _project;
        private VariablesEditorContent _structuresEditor;
        private EnumEditor _enumsEditor;
        private BitFieldEditor _bitFieldsEditor;
        private bool _showGridLines;


        void AddHelpCommandBinding()
        {
            // The binding is created once and added only if missing, so repeated calls do not
            // register it twice.
            if (Cmd_Help_Binding == null)
                Cmd_Help_Binding = new CommandBinding(StaticCommands.Cmd_ShowHelp);

            if (!this.CommandBindings.Contains(Cmd_Help_Binding))
                CommandBindings.Add(Cmd_Help_Binding);
        }
        
        public IECTypesContent(IECContainer project)
        {           
            _project = project;
            InitializeComponent();

            // Structures
            __itemStructures.Content = _structuresEditor = new VariablesEditorContent(_project);
            _structuresEditor.PropertyChanged += OnEditorPropertyChanged;

            // Enumerated
            __itemEnumerated.Content = _enumsEditor = new EnumEditor(_project);
            _enumsEditor.PropertyChanged += OnEditorPropertyChanged;

            // BitFields
            __itemBitFields.Content = _bitFieldsEditor = new BitFieldEditor(_project);
            _bitFieldsEditor.PropertyChanged += OnEditorPropertyChanged;

            AddHelpCommandBinding();
            // _showGridLines starts false, so a stored false changes nothing and is neither pushed
            // to the editors nor saved again.
            ShowGridLines = Settings.Default.ShowGridLinesTypes;
        }
        
        void OnEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowGridLines")
            {
                // The value is read from whichever editor raised the event; an unknown sender
                // yields false.
                ShowGridLines = sender == _structuresEditor ? _structuresEditor.ShowGridLines :
                                sender == _enumsEditor ? _enumsEditor.ShowGridLines :
                                sender == _bitFieldsEditor ? _bitFieldsEditor.ShowGridLines : false;
            }
        }

        public void Select(IECObjectType type)
        {
            // A null type, or one of another kind, leaves the tab and selection unchanged.
            if (type != null)
            {
                if (type is IECObjectStruct)
                {
                    __tab.SelectedItem = __itemStructures;
                    // A structure is selected through the group whose name equals the type's
                    // DisplayName rather than through the type object itself.
                    _structuresEditor.SelectedGroups = new List<IECObjectGroup>() { _project.FindGroup(type.DisplayName) };
                }
                else if(type is IECObjectEnum)
                {
                    __tab.SelectedItem = __itemEnumerated;
                    _enumsEditor.SelectedType = type as IECObjectEnum;
                }
                else if(type is IECObjectBitField)
                {
                    __tab.SelectedItem = __itemBitFields;
                    _bitFieldsEditor.SelectedType = type as IECObjectBitField;
                }
            }
        }

        public bool ShowGridLines
        {
            get { return _showGridLines; }
            set
            {
                // The equality check ends the round trip: if setting the editors raises their own
                // change events, these come back here with the same value and stop.
                if (_showGridLines != value)
                {
                    _showGridLines = value;
                    NotifyPropertyChanged();
                    _structuresEditor.ShowGridLines = _enumsEditor.ShowGridLines = _bitFieldsEditor.ShowGridLines = value;
                    Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.ShowGridLinesTypes = value;
                    Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.Save();
                    MPSingletons.App.PropagateSettingsChangesCrossDomains<Jalvador.PlugIns.IEC61131_3.Properties.Settings>();
                }
            }
        }

        #region IHelp

        public string HelpKeyword
        {
            get { return "IEC/IEC_Types_Editor"; }
        }

        #endregion //IHelp

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
