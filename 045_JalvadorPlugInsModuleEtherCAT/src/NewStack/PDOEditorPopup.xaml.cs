/*
 * Popup titled with a PDO assignment's display name whose XAML binds directly to that assignment,
 * with no working copy. ApplyAndClose only closes and shows any exception as a tooltip below the
 * popup. Pressing Enter runs the same path and is marked handled.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Jalvador.EtherCATLib.Models;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public partial class PDOEditorPopup : EditorPopup
    {
        public PDOEditorPopup(PDOAssignment pdoAssignment)
        {
            DataContext = pdoAssignment;
            Title = pdoAssignment.DisplayName;
            SetDefaultLockedState(true, true);
            InitializeComponent();
        }

        public override void ApplyAndClose()
        {
            try
            {
                ForceClose(false);
            }
            catch (System.Exception ex)
            {
                ShowErrorTooltipFor(this, ex.Message, PlacementMode.Bottom);
            }
        }

        protected override void OnEnterPressed(KeyEventArgs e)
        {
            ApplyAndClose();
            e.Handled = true;
        }

        public override IInputElement FocusTarget
        {
            get { return null; }
        }
    }
}
