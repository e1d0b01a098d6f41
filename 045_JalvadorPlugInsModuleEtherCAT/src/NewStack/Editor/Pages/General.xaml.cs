/*
 * Code-behind for the general page, which edits three device settings through pop-up editors:
 * physical address, slave type and serial number. Each hyperlink click wraps the clicked tree node
 * in its own ValueModel subclass, which is seeded with the current value and validated at once.
 * The pop-up is opened below the link. The page's Apply method for that setting casts the model
 * back and calls ApplyValue, which writes the raw text to the node's device. Only the physical
 * address is checked against other slaves of the same master.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Jalvador.CustomControlsLib;
using Jalvador.CustomControlsLib.ViewModels;
using Jalvador.SharedLibrary;
using Jalvador.EtherCATLib.Models.EniWrapper;
using static Jalvador.PlugIns.ModuleEtherCAT.NewStack.TopologyTreeViewModel;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack.Editor.Pages
{
    /// <summary>
    /// Interaction logic for General.xaml
    /// </summary>
    public partial class General : UserControl
    {
        public General()
        {
            InitializeComponent();
        }

        #region Module Settings

        #region Physical Address

        /// <summary>
        /// Valid input is a non-negative decimal integer that no other slave under the same master
        /// already uses.
        /// </summary>
        class PhysAddressValueModel : ValueModel
        {
            TopologyTreeViewModel.TreeNodeComponentViewModel _node;

            public PhysAddressValueModel(TopologyTreeViewModel.TreeNodeComponentViewModel node) : base(node.Parent.Device.PhysAddr)
            {
                _node = node;
                // _node is assigned before this call, so the duplicate check also runs on the
                // starting value. An address that already clashes shows its error as soon as the
                // pop-up opens.
                ValidateValue(this);
            }

            public void ApplyValue()
            {
                _node.Parent.Device.PhysAddr = int.Parse(RawValue);
            }

            public override void ValidateValue(IRawValueModel value)
            {
                // Base validation runs first. The checks below only add errors on top of it.
                base.ValidateValue(value);

                int current = 0;
                // Text that does not parse as a decimal integer (such as hex text the base
                // validation accepts) gets an error here, so ApplyValue never parses it.
                if (int.TryParse(value.RawValue, out current))
                {
                    // Example: -5 gets the negative-value error, while 0 goes on to the duplicate
                    // check.
                    if (current < 0)
                        value.SetValueError(Properties.Localizable.StrValueCanNotBeNegative_, 0);
                    else if (_node != null)
                    {
                        // Example: if another slave holds 1001 and 1001 is typed, the in-use error
                        // names 1001. The node's own device is skipped, so keeping its current
                        // address is allowed. The break stops the scan at the first conflict.
                        foreach (var slave in _node.Parent.Device.Master.Slaves)
                        {
                            if (slave != _node.Parent.Device && slave.PhysAddr == current)
                            {
                                value.SetValueError(string.Format(Properties.Localizable.StrAddress_0_IsAlreadyInUse_, current), 0);
                                break;
                            }
                        }
                    }
                }
                else
                    value.SetValueError(Jalvador.SharedLibrary.Properties.Localizable.StrInvalidFormat, 0);
            }
        }

        /// <summary>
        /// The pop-up calls this with its model. Models of any other type are ignored.
        /// </summary>
        private void ApplyPhysicalAddress(IRawValueModel model)
        {
            var pa = model as PhysAddressValueModel;
            if (pa != null)
                pa.ApplyValue();
        }

        private void OnPhysAddressClick(object sender, RoutedEventArgs e)
        {
            var hl = sender as Hyperlink;
            if (hl != null)
            {
                var node = hl.DataContext as TreeNodeComponentViewModel;
                if (node != null)
                {
                    // The pop-up receives the label, a fresh model for this node and the callback
                    // that writes the value back.
                    var popup = new ValueEditorPopup(Properties.Localizable.StrPhysicalAddress, new PhysAddressValueModel(node), ApplyPhysicalAddress,
                        ValuePresenterMask.CustomValueList, ValuePresenterMask.CustomValueList);
                    popup.Placement = PlacementMode.Bottom;
                    // The pop-up is anchored to the hyperlink's parent. The anchor is null if that
                    // parent is not a FrameworkElement.
                    popup.PlacementTarget = hl.Parent as FrameworkElement;
                    popup.IsOpen = true;
                }
            }
        }

        #endregion

        #region Slave Type

        /// <summary>
        /// There is no ValidateValue override, so only base validation applies. ApplyValue stores
        /// the raw text unchanged as the slave type.
        /// </summary>
        class SlaveTypeValueModel : ValueModel
        {
            TopologyTreeViewModel.TreeNodeComponentViewModel _node;

            public SlaveTypeValueModel(TopologyTreeViewModel.TreeNodeComponentViewModel node) : base(node.Parent.Device.Device.SlaveType)
            {
                _node = node;
                ValidateValue(this);
            }

            public void ApplyValue()
            {
                _node.Parent.Device.Device.SlaveType = RawValue;
            }
        }

        private void ApplySlaveType(IRawValueModel model)
        {
            var st = model as SlaveTypeValueModel;
            if (st != null)
                st.ApplyValue();
        }

        private void OnSlaveTypeClick(object sender, RoutedEventArgs e)
        {
            var hl = sender as Hyperlink;
            if (hl != null)
            {
                var node = hl.DataContext as TreeNodeComponentViewModel;
                if (node != null)
                {
                    // The names of all known slave types are passed to the pop-up as its list of
                    // values.
                    var popup = new ValueEditorPopup(Properties.Localizable.StrDeviceType, new SlaveTypeValueModel(node),
                        ApplySlaveType, ValuePresenterMask.AllValues, ValuePresenterMask.CustomValueList, null, null, 
                        EC_EXTENDContentModel.KnownSlaveTypes.Select(st => st.Name).ToList());
                    popup.Placement = PlacementMode.Bottom;
                    popup.PlacementTarget = hl.Parent as FrameworkElement;
                    popup.IsOpen = true;
                }
            }
        }

        #endregion

        #region Serial

        /// <summary>
        /// Serial input only has to parse as a decimal int. There is no range or uniqueness check,
        /// unlike the physical address.
        /// </summary>
        class SerialNoValueModel : ValueModel
        {
            TopologyTreeViewModel.TreeNodeComponentViewModel _node;

            public SerialNoValueModel(TopologyTreeViewModel.TreeNodeComponentViewModel node) : base(node.Parent.Device.SerialNo)
            {
                _node = node;
                ValidateValue(this);
            }

            public void ApplyValue()
            {
                _node.Parent.Device.SerialNo = int.Parse(RawValue);
            }

            public override void ValidateValue(IRawValueModel value)
            {
                base.ValidateValue(value);

                int current = 0;
                if (!int.TryParse(value.RawValue, out current))
                    value.SetValueError(Properties.Localizable.StrInvalidSerialNumberSpecified_, 0);
            }
        }

        private void ApplySerialNo(IRawValueModel model)
        {
            var st = model as SerialNoValueModel;
            if (st != null)
                st.ApplyValue();
        }

        /// <summary>
        /// Follows the same open-below-the-link pattern as the physical address editor.
        /// </summary>
        private void OnSerialNoClick(object sender, RoutedEventArgs e)
        {
            var hl = sender as Hyperlink;
            if (hl != null)
            {
                var node = hl.DataContext as TreeNodeComponentViewModel;
                if (node != null)
                {
                    var popup = new ValueEditorPopup(Properties.Localizable.StrSerial__, new SerialNoValueModel(node),
                        ApplySerialNo, ValuePresenterMask.CustomValueList, ValuePresenterMask.UnsignedInts);
                    popup.Placement = PlacementMode.Bottom;
                    popup.PlacementTarget = hl.Parent as FrameworkElement;
                    popup.IsOpen = true;
                }
            }
        }

        #endregion

        #endregion
    }
}
