/*
 * Holds one shared instance of the guided editor's resource dictionary, exposing its templates by
 * key for code-behind use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	public partial class EC_EXTENDGuidedEditor_ResourceDictionary : ResourceDictionary
	{
		static EC_EXTENDGuidedEditor_ResourceDictionary _instance = new EC_EXTENDGuidedEditor_ResourceDictionary();
		public static EC_EXTENDGuidedEditor_ResourceDictionary Instance { get { return _instance; } }
		EC_EXTENDGuidedEditor_ResourceDictionary()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Yields null if the key is absent or the resource is not a DataTemplate.
        /// </summary>
        public static DataTemplate SearchResultLocationTemplate { get { return Instance["dtSearchResultLocationTemplate"] as DataTemplate; } }
        public static DataTemplate CommentTooltipTemplate { get { return Instance["dtToolTipComments"] as DataTemplate; } }

        void TextDataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Single-click handling applies only to text-column cells.
            if (sender is DataGridCell dgc && dgc.Column is DataGridTextColumn)
                Jalvador.SharedLibrary.DataGridSingleClickExtensions.DataGridCell_PreviewMouseLeftButtonDown(null, sender, e);
        }
    }
}
