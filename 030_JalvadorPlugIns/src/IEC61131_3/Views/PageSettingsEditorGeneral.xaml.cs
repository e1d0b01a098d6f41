using System;
using System.Collections.Generic;
using System.Globalization;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The IEC editors' general settings: the editor settings that the fonts-and-colours and the
    /// variables pages leave out. The page holds a copy of them, which SaveValues stores.
    /// </summary>
    public partial class PageSettingsEditorGeneral : PageSettingsBase
    {
        private static readonly string[] s_settingNames =
        {
            "ShowLineNumbers", "NewTabSize", "EnableSnippets", "DetectNewVariable", "DefineVariablesOnStatementEnd", "EnableAdvancedST",
            "UseJalvadorLadderEditor", "EnableLDFontZooming", "Font_LD_Max", "ShowContactCoilToolTip", "FBD_DefaultFBSize", "DefaultCellSize_SFC"
        };

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public PageSettingsEditorGeneral()
        {
            TreePath = Localizable.TreePathIECSettingsEditor;
            InitializeComponent();
            ReloadValues();
            this.DataContext = this;
        }

        /// <summary>
        /// No help topic is known for this page.
        /// </summary>
        public override string HelpKeyword => string.Empty;

        /// <summary>
        /// The page's value of an editor setting. A value given as text (a text box) is converted
        /// to the setting's type; text that does not convert leaves the value as it was.
        /// </summary>
        public object this[string name]
        {
            get { return _values[name]; }
            set
            {
                _values[name] = Convert.ChangeType(value, EditorSettings.Default.Properties[name].PropertyType, CultureInfo.CurrentCulture);
                NotifyPropertyChanged("Item[]");
            }
        }

        public override void SaveValues()
        {
            foreach (string name in s_settingNames)
                EditorSettings.Default[name] = _values[name];
            EditorSettings.Default.Save();
            IECEditorSettings.ApplyEditorSettings();
        }

        public override void ReloadValues()
        {
            EditorSettings.Default.Reload();
            ReadValues();
        }

        public override void ResetValues()
        {
            EditorSettings.Default.Reset();
            ReadValues();
        }

        private void ReadValues()
        {
            foreach (string name in s_settingNames)
                _values[name] = EditorSettings.Default[name];
            NotifyPropertyChanged("Item[]");
        }
    }
}
