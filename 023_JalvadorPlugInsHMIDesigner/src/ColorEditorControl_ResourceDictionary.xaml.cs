/*
 * Code-behind for a resource dictionary whose loaded handler fills a color editor's recent colors
 * with the colors in use in the design's root item.
 */
using System;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class ColorEditorControl_ResourceDictionary : ResourceDictionary
    {
        public ColorEditorControl_ResourceDictionary()
        {
            this.InitializeComponent();
        }

        private void OnColorEditorControlLoaded(object sender, EventArgs e)
        {
            // The handler does nothing unless the sender, its data context and the descriptor's
            // root item all have the expected types.
            if (sender is ColorEditorControl cec)
            {
                if (cec.DataContext is IHmiPropertyItemDescriptor hmiPid)
                {
                    if (hmiPid.RootItem is RootItem ri)
                    {
                        cec.RecentColors = ri.ColorsInUse;
                    }
                }
            }
        }
    }
}
