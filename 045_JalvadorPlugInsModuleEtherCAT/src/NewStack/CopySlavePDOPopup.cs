/*
 * Popup that copies one slave's process-data configuration to every slave the user selects in
 * `__list`. For each target it copies module slots (only when the source device is modular),
 * matching PDO assignments, user-origin init commands and the DC mode, then closes. An exception
 * shows a tooltip and leaves the popup open. Targets handled before the failure keep their
 * changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Jalvador.EtherCATLib.Models;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

using Slave = Jalvador.EtherCATLib.Models.EniWrapper.Slave;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public partial class CopySlavePDOPopup : EditorPopup
    {
        Slave _source;
        public CopySlavePDOPopup(IEnumerable<Slave> devices, Slave source)
        {
            _source = source;
            Devices = devices;

            Title = Localizable.StrCopyConfigurationTo_;
            DataContext = this;
            SetDefaultLockedState(true, true);
            InitializeComponent();
        }

        public IEnumerable<Slave> Devices { get; }

        public override void ApplyAndClose()
        {
            try
            {
                foreach (var target in __list.SelectedItems.OfType<Slave>())
                {
                    // The target's slots are rebuilt from the source's slot templates, and each
                    // new Slot is created for the target device. A non-modular source leaves the
                    // target's slots untouched.
                    if (_source.Device.IsModular)
                    {
                        target.Device.Slots.Clear();
                        foreach (var slot in _source.Device.Slots)
                            target.Device.Slots.Add(new Slot(slot.Template, target.Device));
                    }

                    foreach (var sourcePdo in _source.PDOAssignments)
                    {
                        // PDOs are matched by Address. A source PDO with no matching address on
                        // the target is skipped, and target PDOs without a source counterpart keep
                        // their settings.
                        var targetPdo = target.PDOAssignments.FirstOrDefault(pdo => pdo.Address == sourcePdo.Address);
                        if (targetPdo != null)
                            sourcePdo.CopyTo(targetPdo);
                    }

                    // ToArray takes a snapshot so commands can be removed while looping. Only
                    // user-origin commands are replaced; commands of any other origin on the
                    // target stay.
                    foreach (var cmd in target.Device.InitCmds.ToArray())
                        if (cmd.Origin == InitCmdOrigin.User)
                            target.Device.InitCmds.Remove(cmd);
                    foreach (var cmd in _source.Device.InitCmds)
                        if (cmd.Origin == InitCmdOrigin.User)
                            target.Device.InitCmds.Add(cmd);

                    if (target.Device.DCSettings != null && _source.Device.DCSettings != null)
                    {
                        // The mode is looked up by Name among the target's own Modes. A null
                        // source mode, or no match, sets null. The step is skipped when either
                        // device has no DC settings.
                        target.Device.DCSettings.SelectedMode = _source.Device.DCSettings.SelectedMode != null ?
                            target.Device.DCSettings.Modes.FirstOrDefault(m => m.Name == _source.Device.DCSettings.SelectedMode.Name) : null;
                    }
                }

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
            get { return __list; }
        }
    }
}
