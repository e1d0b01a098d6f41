/*
 * Metadata for a TVBEditor that, after the normal binding refresh from source to control, also
 * runs the editor's LineFetchPump with the same cancel flag.
 */
using System;
using System.Windows.Forms;
using Jalvador.HMI.Controls;

namespace Jalvador.HMI.Support
{
    internal class TextEditorMetadata : ControlMetadata
    {
        public TextEditorMetadata(TVBEditor control, Page page)
            : base(control, page)
        { }

        public override void BindingsSourceToControl(ref Boolean cancelFlag)
        {
            base.BindingsSourceToControl(ref cancelFlag);
            TVBEditor tc = Control as TVBEditor;
            if (tc != null)
                tc.LineFetchPump(ref cancelFlag);
        }
    }

}
