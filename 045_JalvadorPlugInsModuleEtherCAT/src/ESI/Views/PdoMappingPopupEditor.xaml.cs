/*
 * Lets the user choose what a single PDO slot maps to (an axis, digital or analogue I/O, VR, DV, a
 * system value, or the default) and writes the choice back to the Pdo only when applied. The
 * constructor puts a working mapping in DataContext: the result of Clone() on the existing
 * mapping, or a factory default. Each kind handler replaces DataContext with a fresh factory
 * mapping of that kind, and axis collection changes can reset an axis mapping whose axis is gone.
 * A converter and two template selectors at the end choose icons and templates from the mask value
 * or the mapping object's type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvador.EtherCATLib.Models;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.PlugIns.ModuleEtherCAT.NewStack;
using Jalvador.SharedLibrary;
using MenuItem = System.Windows.Controls.MenuItem;
using IconSet = Jalvador.SharedLibrary.Themes.IconSet;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    /// <summary>
    /// Interaction logic for PdoMappingPopupEditor.xaml
    /// </summary>
    public partial class PdoMappingPopupEditor : EditorPopup
    {
        /// <summary>
        /// The PDO being edited. It supplies the configuration, the device axes, the bit length and
        /// the direction, and its Mapping is reassigned only in ApplyAndClose.
        /// </summary>
        private readonly Pdo _pdo;

        /// <summary>
        /// DataContext is set before InitializeComponent so that bindings created while the XAML
        /// loads already see a mapping.
        /// </summary>
        public PdoMappingPopupEditor(Pdo pdo)
        {
            _pdo = pdo;

            // Ensure we are refreshed if we have axes
            if (_pdo.Config.Device.Axes is INotifyCollectionChanged axese)
            {
                // Only an axes collection that raises change notifications is watched; with any
                // other collection type, removed axes are not noticed while the popup is open.
                axese.CollectionChanged += OnAxesCollectionChanged;
            } // if

            // The title is formatted from the PDO's effective address and its remote bit length.
            Title = string.Format(Properties.Localizable.Str_0_1_Bits, pdo.AddressEffective, pdo.BitLenRemote);
            
            // A PDO without a mapping gets the factory default for its bit length and direction,
            // so DataContext holds a mapping from the start. Edits go to this object, and
            // _pdo.Mapping is reassigned only on apply.
            DataContext = _pdo.Mapping?.Clone() ??
                          _pdo.Config.MappingFactory.CreateDefaultMapping(_pdo, Pdo.DefaultMapping(_pdo.BitLenRemote, _pdo.Config.IsRxPdo), _pdo.Config.IsRxPdo);

            // we need to lock so we they have a chance to bind.
            SetDefaultLockedState(true);
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every kind of collection change, including additions. A reset happens only when
        /// the current mapping is an axis mapping and its axis is no longer in the device's
        /// collection; other mapping kinds are left alone.
        /// </summary>
        private void OnAxesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // If our mapping is attached to an axes that no longer exists, then replace the mapping.
            if (DataContext is ProcessVariableMappingAXIS mapping && !_pdo.Config.Device.Axes.Contains(mapping.Axis))
            {
                // Effectively drops the known axes to every other reference. 
                DataContext = _pdo.Config.MappingFactory.CreateDefaultMapping(_pdo, Pdo.DefaultMapping(_pdo.BitLenRemote, _pdo.Config.IsRxPdo), _pdo.Config.IsRxPdo);
            } // if
        } // method


        /// <summary>
        /// Returns the device's own axes collection rather than a snapshot, so each enumeration
        /// reflects later additions and removals.
        /// </summary>
        public IEnumerable<Axis> Axes => _pdo.Config.Device.Axes;

        /// <summary>Verifies, applies, and closes the editor</summary>
        public override void ApplyAndClose()
        {
            // If the assignment or ForceClose throws, the popup stays open and the exception
            // message is shown as a tooltip on the content. The as-cast turns any DataContext that
            // is not a ProcessVariableMapping into null.
            try
            {
                _pdo.Mapping = DataContext as ProcessVariableMapping;
                ForceClose(false);
            }
            catch (Exception e)
            {
                ShowErrorTooltipFor(__content, e.Message);
            } // Try
        }


        /// <summary>
        /// Enter commits like the apply action, and marking the event handled stops the key from
        /// being processed further.
        /// </summary>
        protected override void OnEnterPressed(KeyEventArgs e)
        {
            ApplyAndClose();
            e.Handled = true;
        }

        /// <summary>
        /// Keyboard focus goes to the content element, which is also where apply errors are shown.
        /// </summary>
        public override IInputElement FocusTarget => __content;

        /// <summary>
        /// Every kind handler below follows this pattern. If DataContext already has the chosen
        /// type, nothing changes and the current settings are kept. Otherwise the kind mask is
        /// combined with RxPdo or TxPdo according to direction, and the first listed target is
        /// passed to the factory. For example, an Rx PDO yields Axis | RxPdo. When no target
        /// matches, FirstOrDefault passes null.
        /// </summary>
        private void OnAxisMapping_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ProcessVariableMappingAXIS))
            {
                DataContext = _pdo.Config.MappingFactory.CreateDefaultMapping(_pdo,
                    ProcessVariableMappingFactory.ListTargets(ProcessVariableMappingFactory.Mask.Axis |
                                                              (_pdo.Config.IsRxPdo
                                                                  ? ProcessVariableMappingFactory.Mask.RxPdo
                                                                  : ProcessVariableMappingFactory.Mask.TxPdo))
                        .FirstOrDefault(), _pdo.Config.IsRxPdo);
            } // If
        }

        /// <summary>
        /// Same pattern, using the DigitalInput mask.
        /// </summary>
        private void OnDINMapping_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ProcessVariableMappingDigitalInput))
            {
                DataContext = _pdo.Config.MappingFactory.CreateDefaultMapping(_pdo,
                    ProcessVariableMappingFactory.ListTargets(ProcessVariableMappingFactory.Mask.DigitalInput | (_pdo.Config.IsRxPdo
                        ? ProcessVariableMappingFactory.Mask.RxPdo
                        : ProcessVariableMappingFactory.Mask.TxPdo))
                        .FirstOrDefault(), _pdo.Config.IsRxPdo);
            } // If
        }

        /// <summary>
        /// Same pattern, using the DigitalOutput mask.
        /// </summary>
        private void OnDOUTMapping_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ProcessVariableMappingDigitalOutput))
            {
                DataContext = _pdo.Config.MappingFactory.CreateDefaultMapping(_pdo,
                    ProcessVariableMappingFactory.ListTargets(ProcessVariableMappingFactory.Mask.DigitalOutput | (_pdo.Config.IsRxPdo
                        ? ProcessVariableMappingFactory.Mask.RxPdo
                        : ProcessVariableMappingFactory.Mask.TxPdo))
                        .FirstOrDefault(), _pdo.Config.IsRxPdo);
            } // If
        }

        /// <summary>
        /// Same pattern, using the AnalogueInput mask.
        /// </summary>
        private void OnAINMapping_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ProcessVariableMappingAnalogueInput))
            {
                DataContext = _pdo.Config.MappingFactory.CreateDefaultMapping(_pdo,
                    ProcessVariableMappingFactory.ListTargets(ProcessVariableMappingFactory.Mask.AnalogueInput | (_pdo.Config.IsRxPdo
                            ? ProcessVariableMappingFactory.Mask.RxPdo
                            : ProcessVariableMappingFactory.Mask.TxPdo))
                        .FirstOrDefault(), _pdo.Config.IsRxPdo);
            } // If
        }

        /// <summary>
        /// Same pattern, using the AnalogueOutput mask.
        /// </summary>
        private void OnAOUTMapping_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ProcessVariableMappingAnalogueOutput))
            {
                DataContext = _pdo.Config.MappingFactory.CreateDefaultMapping(_pdo,
                    ProcessVariableMappingFactory.ListTargets(ProcessVariableMappingFactory.Mask.AnalogueOutput | (_pdo.Config.IsRxPdo
                            ? ProcessVariableMappingFactory.Mask.RxPdo
                            : ProcessVariableMappingFactory.Mask.TxPdo))
                        .FirstOrDefault(), _pdo.Config.IsRxPdo);
            } // If
        }

        /// <summary>
        /// Same pattern, using the SN_VR mask.
        /// </summary>
        private void OnVRMapping_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ProcessVariableMappingVR))
            {
                DataContext = _pdo.Config.MappingFactory.CreateDefaultMapping(_pdo,
                    ProcessVariableMappingFactory.ListTargets(ProcessVariableMappingFactory.Mask.SN_VR | (_pdo.Config.IsRxPdo
                            ? ProcessVariableMappingFactory.Mask.RxPdo
                            : ProcessVariableMappingFactory.Mask.TxPdo))
                        .FirstOrDefault(), _pdo.Config.IsRxPdo);
            } // If
        }

        /// <summary>
        /// Same pattern, using the SN_DV mask.
        /// </summary>
        private void OnDVMapping_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ProcessVariableMappingDV))
            {
                DataContext = _pdo.Config.MappingFactory.CreateDefaultMapping(_pdo,
                    ProcessVariableMappingFactory.ListTargets(ProcessVariableMappingFactory.Mask.SN_DV | (_pdo.Config.IsRxPdo
                            ? ProcessVariableMappingFactory.Mask.RxPdo
                            : ProcessVariableMappingFactory.Mask.TxPdo))
                        .FirstOrDefault(), _pdo.Config.IsRxPdo);
            } // If
        }

        /// <summary>
        /// Same pattern, using the System mask.
        /// </summary>
        private void OnSysMapping_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ProcessVariableMappingSys))
            {
                DataContext = _pdo.Config.MappingFactory.CreateDefaultMapping(_pdo,
                    ProcessVariableMappingFactory.ListTargets(ProcessVariableMappingFactory.Mask.System | (_pdo.Config.IsRxPdo
                            ? ProcessVariableMappingFactory.Mask.RxPdo
                            : ProcessVariableMappingFactory.Mask.TxPdo))
                        .FirstOrDefault(), _pdo.Config.IsRxPdo);
            } // If
        }

        /// <summary>
        /// Unlike the kind handlers, this always replaces DataContext, with the same default the
        /// constructor and the axis reset use.
        /// </summary>
        private void OnClearMapping_Click(object sender, RoutedEventArgs e)
        {
            DataContext = _pdo.Config.MappingFactory.CreateDefaultMapping(_pdo,
                Pdo.DefaultMapping(_pdo.BitLenRemote, _pdo.Config.IsRxPdo), _pdo.Config.IsRxPdo);
        }


        /// <summary>
        /// Zero and positive values pass, and negative values fail. errorString is never written,
        /// so the caller keeps whatever text it passed in.
        /// </summary>
        private bool InPlaceIntEditorControl_VerifyValue(object sender, int value, ref string errorString)
        {
            return value >= 0;
        }

        /// <summary>
        /// Acts only when an axis mapping is being edited and the clicked element's DataContext is
        /// a KnownEntry. The entry's Name is written directly to the mapped Axis object's
        /// ControlMode.
        /// </summary>
        private void OnControlMode_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ProcessVariableMappingAXIS a)
            {
                if (((sender as System.Windows.FrameworkElement)?.DataContext as EC_EXTENDContentModel.KnownEntry) is EC_EXTENDContentModel.KnownEntry knowOptn)
                {
                    a.Axis.ControlMode = knowOptn.Name;
                } // if
            } // if
        } // method

        /// <summary>
        /// Menu items whose DataContext is an Axis assign that axis to the mapping. Any other item,
        /// such as the configure entry chosen by AxisSelector, opens the axes popup at the mouse
        /// position instead.
        /// </summary>
        private void OnAxis_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ProcessVariableMappingAXIS axis)
            {
                if ((sender as System.Windows.FrameworkElement)?.DataContext is Axis sel)
                {
                    // Assign the existing axis to the mapping
                    axis.Axis = sel;
                } // if
                else
                {
                    // Open the axes editor
                    var pop = new AxesConfigPopup(_pdo.Config.Device);
                    pop.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                    pop.IsOpen = true;
                } // Else
            } // if
        } // method
    } // class

    /// <summary>
    /// Converts a ProcessVariableMappingFactory.Mask into an icon. Each test needs all bits of one
    /// kind flag, and the tests run in a fixed order, so a mask holding several kinds gets the
    /// first match. For example, Axis | DigitalInput gives ServoMotor16. A value that is not a
    /// Mask, or has no kind bit, returns DoNothing, which leaves the target unchanged.
    /// </summary>
    internal class BindingImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (!(value is ProcessVariableMappingFactory.Mask mapping))
            {
                return Binding.DoNothing;
            } // If

            if ((mapping & ProcessVariableMappingFactory.Mask.Axis) == ProcessVariableMappingFactory.Mask.Axis)
            {
                return IconSet.ServoMotor16;
            } // If

            if ((mapping & ProcessVariableMappingFactory.Mask.DigitalInput) ==
                ProcessVariableMappingFactory.Mask.DigitalInput)
            {
                // Digital input and output share one icon.
                return IconSet.DigitalIO_16;
            } // If

            if ((mapping & ProcessVariableMappingFactory.Mask.DigitalOutput) ==
                ProcessVariableMappingFactory.Mask.DigitalOutput)
            {
                return IconSet.DigitalIO_16;
            } // If

            if ((mapping & ProcessVariableMappingFactory.Mask.AnalogueInput) ==
                ProcessVariableMappingFactory.Mask.AnalogueInput)
            {
                // Analogue input and output share one icon.
                return IconSet.AnalogueIO_16;
            } // If

            if ((mapping & ProcessVariableMappingFactory.Mask.AnalogueOutput) ==
                ProcessVariableMappingFactory.Mask.AnalogueOutput)
            {
                return IconSet.AnalogueIO_16;
            } // If

            if ((mapping & ProcessVariableMappingFactory.Mask.SN_VR) ==
                ProcessVariableMappingFactory.Mask.SN_VR)
            {
                return IconSet.VR16;
            } // If

            if ((mapping & ProcessVariableMappingFactory.Mask.SN_DV) ==
                ProcessVariableMappingFactory.Mask.SN_DV)
            {
                return IconSet.UnderConstruction16;
            } // If

            if ((mapping & ProcessVariableMappingFactory.Mask.System) ==
                ProcessVariableMappingFactory.Mask.System)
            {
                return IconSet.ProgramSystem_16;
            } // If

            // Do Nothing
            return Binding.DoNothing;
        } // method

        /// <summary>
        /// The binding works one way only, so nothing flows back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Do Nothing
            return Binding.DoNothing;
        } // method
    } // class

    /// <summary>
    /// Chooses templates for the axis menu: Axis items get AxisTemplate, and anything else, null
    /// included, gets ConfigureTemplate. OnAxis_Click tells the two apart in the same way.
    /// </summary>
    internal class AxisSelector : DataTemplateSelector
    {
        public System.Windows.DataTemplate AxisTemplate { get; set; }
        public System.Windows.DataTemplate ConfigureTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            if (item is Axis)
            {
                return AxisTemplate;
            } // if
            return ConfigureTemplate;
        } // method
    } // class


    /// <summary>
    /// Picks the popup body from the mapping type. Null, padding and any non-mapping item show
    /// NoMapping. The checks run from most specific to most general, so padding and axis mappings
    /// are caught before the general ProcessVariableMapping test would give them GenericTemplate.
    /// </summary>
    internal class PdoMappingContentSelector : DataTemplateSelector
    {
        public System.Windows.DataTemplate NoMapping { get; set; }
        public System.Windows.DataTemplate AxisMapping { get; set; }
        public System.Windows.DataTemplate GenericTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            if (item == null)
            {
                return NoMapping;
            } // If

            if (item is ProcessVariableMappingPadding)
            {
                return NoMapping;
            } // if

            if (item is ProcessVariableMappingAXIS)
            {
                return AxisMapping;
            } // if

            if (item is ProcessVariableMapping)
            {
                return GenericTemplate;
            } // if
            return NoMapping;
        } // method
    } // class
} // Namespace
