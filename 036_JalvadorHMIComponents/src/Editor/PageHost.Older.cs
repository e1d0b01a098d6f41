/*
 * Hosts the editor's page itself: its children are all the content hosts placed directly on the
 * editor. Initialize loads a page's data in order. It first sets up the member hosts and defaults,
 * then the editor's color, refresh period and size, then the styles, variables and component
 * hosts. Only after that does it apply the descriptor values, using a context built from the hosts
 * just created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jalvador.HMI.Controls;
using Jalvador.TGDLib;
using System.Drawing;
using Jalvador.BaseLib;
using Windows.Native;

namespace Jalvador.HMIComponents.Editor
{
    public class PageHost : ContentHost, INamed
    {
        public PageHost(HMIEditorControl editor, Control content) :
            base(editor, content, "Page_host{3FA02AE3-65F9-4E17-9023-2375AEA47AF8}", null, content.GetType().FullName)
        {
        }

        public override string ContentName
        {
            get { return "Page"; }
            set { /* read-only */ }
        }

        public override IEnumerable<ContentHost> Children
        {
            get { return _editor.Controls.OfType<ContentHost>(); }
        }

        public override ComponentDescriptor CreateDescriptor()
        {
            return CreateDescriptor<TGDData>();
        }

        internal void Initialize(PrivateTGT tgt, TGDData tgd)
        {
            InitMemberHosts(tgt);
            _editor.ApplyTGTDefaults(this);

            _editor.BackColor = Color.FromArgb(0xFF, tgd.BackColor);
            _editor.BindingRefreshPeriod = tgd.BindingRefreshPeriod;

            // Chained assignment: the editor is sized to the page size, and that size then becomes
            // both this host's maximum size and the editor's minimum size.
            _editor.MinimumSize = MaximumSize = _editor.Size = tgd.Size;
            this.Styles = tgd.Styles;

            foreach (var v in tgd.Variables)
            {
                CreateVariable(v,_editor.Environment);
            }

            _editor.CreateAndInitControlHosts(tgd.Components, false, false);

            HMIEditorControl.ApplyDescriptorValues(tgd, this, new SimpleControlContext(_editor.Hosts.Select(h => h.Control), _editor.Environment), true);

            _editor.Name = "Page";
        }


        string INamed.Name
        {
            get { return _editor.Page.Name + ":"; }
        }
    }
}
