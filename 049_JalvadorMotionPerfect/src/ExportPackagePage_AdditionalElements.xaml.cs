/*
 * Wizard page that moves tag, minimum firmware and controller type settings between its text box
 * and the shared export context. On activation the tag list is shown as comma-separated text. On
 * deactivation the text is parsed back into tags, and the edited firmware version and product IDs
 * are copied into the context only when their include flags are set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Binding = System.Windows.Data.Binding;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ListBox = System.Windows.Controls.ListBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MessageBox = System.Windows.MessageBox;
using MenuItem = System.Windows.Controls.MenuItem;
using System.Windows.Controls.Primitives;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ExportPackagePage_AdditionalElements.xaml
    /// </summary>
    public partial class ExportPackagePage_AdditionalElements : ExportPackagePage_Base
    {
        public ExportPackagePage_AdditionalElements(WizardDialog dlg)
            : base(StringTable.StrAdditionalElements, StringTable.StrSpecifyPackageAdditionalProperties, dlg)
        {
            InitializeComponent();
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            //Update the page to match the state of context.
            __tags.Text = EnumerableToStringFormatter.Format(Context.Tags, ", ");
        }

        public override void OnDeactivatePage()
        {
            if (String.IsNullOrWhiteSpace(__tags.Text))
            {
                Context.Tags = null;
            }
            else
            {
                // Splits on commas and line breaks and drops empty pieces, so "a, b\r\nc" gives a,
                // b, c; a whitespace-only piece such as " " is not dropped and becomes an empty
                // tag after trimming.
                Context.Tags = __tags.Text.Split(new char[] { '\n', '\r', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())
                    .ToArray();
            }

            // Setting null when the flag is off keeps the edited value out of the package while
            // leaving the editing copy intact.
            Context.MinFwVersion = Context.SpecifyMinFwVersion ? Context.MinFwVersionForEditing : null;
            Context.SupportedProductIDs = Context.IncludeControllerType ? Context.SupportedProductIDsForEditing : null;

            base.OnDeactivatePage();
        }

        public override bool CanMoveToNextPage
        {
            get { return true; }
        }
    }
}
