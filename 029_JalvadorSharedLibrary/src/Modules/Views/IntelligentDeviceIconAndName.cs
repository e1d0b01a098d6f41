/*
 * Chooses the icon and display name that represent an intelligent device in the configuration
 * tree. A plain device shows the drive icon. An axis shows the motor icon, or the encoder icon
 * when its IAxis is an encoder type. For an axis with an IAxis, the name is a localized motor or
 * encoder format filled with FriendlyNameWithIndex and rebuilt on every PropertyChanged from that
 * IAxis. Dispose removes that subscription.
 */
using System.ComponentModel;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary.Modules.Views
{
    public class IntelligentDeviceIconAndName : NameAndIconInfoProviderBase
    {
        IIntelligentDevice _device;

        public IntelligentDeviceIconAndName(IIntelligentDevice device)
             : base(string.Empty, null)
        {
            _device = device;

            // This is the default; the axis checks below may replace it.
            Icon = IconSet.ServoDrive_24;

            IIntelligentAxis axis = _device as IIntelligentAxis;
            if (axis != null)
            {
                Icon = IconSet.ServoMotor_24;

                IAxis maxAxis = axis.Axis;
                if (maxAxis != null)
                {
                    if (maxAxis.IsEncoderType)
                    {
                        Icon = IconSet.Encoder_24;
                    }
                        
                    maxAxis.PropertyChanged += OnAxisPropertyChanged;
                    // Running the handler once with a synthetic event sets the name right away
                    // instead of waiting for the first change.
                    OnAxisPropertyChanged(maxAxis, new PropertyChangedEventArgs("FriendlyNameWithIndex"));
                }
                else
                {
                    // An axis with no IAxis is shown as an unassigned motor.
                    DisplayName = string.Format(Properties.Localizable.StrConfigGroupMotor_0_, Properties.Localizable.StrUnassigned);
                }
            }
            else
            {
                // A non-axis device is labelled as a drive when it implements IIntelligentDrive,
                // and as a generic device otherwise.
                DisplayName = _device is IIntelligentDrive ? Properties.Localizable.StrConfigurationGroupDrive :  Properties.Localizable.StrConfigurationGroupDevice;
            }
        }

        public override void Dispose()
        {
            if (_device != null)
            {
                IIntelligentAxis axis = _device as IIntelligentAxis;
                if (axis != null && axis.Axis != null)
                {
                    // The handler is removed from whatever axis.Axis returns at disposal time.
                    axis.Axis.PropertyChanged -= OnAxisPropertyChanged;
                }

                _device = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Every property change rebuilds the name, whatever e.PropertyName holds; only DisplayName
        /// is updated here, not Icon.
        /// </summary>
        void OnAxisPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IAxis axis = sender as IAxis;
            if (axis != null)
            {
                DisplayName = string.Format(axis.IsEncoderType ? Properties.Localizable.StrConfigGroupEncoder_0_ : Properties.Localizable.StrConfigGroupMotor_0_,
                    axis.FriendlyNameWithIndex);
            }
        }
    }
}
