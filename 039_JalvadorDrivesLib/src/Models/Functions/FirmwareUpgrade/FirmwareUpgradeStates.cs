/*
 * Provides two firmware-upgrade states: one for choosing devices and one for sending firmware to a
 * single target. State_ChooseDevices subscribes to each device's PropertyChanged so that selection
 * changes re-raise CanMoveNext, and it unsubscribes in Dispose. When entered on a non-DSP
 * multi-device network, it refreshes every device's info in a background operation. State_Send
 * runs in the background: it puts its target into bootstrap and then sends to it, checking for
 * cancellation before each step.
 */
using System.ComponentModel;
using System.Linq;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Functions.FirmwareUpgrade
{
    class State_ChooseDevices : FunctionState<FirmwareUpgrade>
    {
        public State_ChooseDevices(FirmwareUpgrade owner)
            : base(owner)
        {
            foreach (var node in owner.Devices)
            {
                // Each subscription made here is removed by the matching loop in Dispose.
                node.PropertyChanged += OnOwnerPropertyChanged;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (Owner != null && Owner.Devices != null)
            {
                foreach (var node in Owner.Devices)
                {
                    node.PropertyChanged -= OnOwnerPropertyChanged;
                }
            }

            base.Dispose(disposing);
        }

        public override bool CanMoveNext
        {
            // Next is allowed as soon as at least one device is selected.
            get => Owner.Devices.FirstOrDefault(d => d.IsSelected) != null;
        }

        public override void OnEnter(bool movingBack)
        {
            base.OnEnter(movingBack);

            if (!Owner.IsDSP && Owner.IsMultiDeviceNetwork)
            {
                try
                {
                    CancelableOperation.ExecuteInThread((oc) =>
                    {
                        CancelableOperation.Progress.LogMessage(Properties.Localizable.StrUpdatingDeviceInformation_);

                        // Makes up to three passes over all devices. A pass in which any device
                        // returns false or throws causes another pass after 500 ms. A pass where
                        // every device succeeds ends the loop early. After the third failed pass
                        // the state is entered anyway, because errors are only logged.
                        for (int retry = 0; retry < 3; ++retry)
                        {
                            bool retryRequired = false;
                            foreach (var node in Owner.Devices)
                            {
                                var info = node.Device.GetComponent<Component_Info>();
                                if (info != null)
                                {
                                    try
                                    {
                                        if (!info.UpdateOnce())
                                        {
                                            retryRequired = true;
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);

                                        retryRequired = true;
                                    }
                                }
                            }

                            if (!retryRequired)
                            {
                                break;
                            }

                            System.Threading.Thread.Sleep(500);
                        }
                    }, new SimpleCommunicationsContext(), 500);
                }
                catch (System.Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        public override void OnLeave(bool movingBack)
        {
            // The check is repeated here rather than trusting CanMoveNext, so a forward move with
            // nothing selected fails loudly.
            bool validSelection = Owner.Devices.FirstOrDefault(d => d.IsSelected) != null;

            // Only applies when moving forward without an abort; going back or aborting may leave
            // with nothing selected.
            if (!movingBack && !validSelection && !Owner.WasAborted)
            {
                // This should never happen.
                throw new System.ApplicationException("Please select at least one device to update.");
            }

            base.OnLeave(movingBack);
        }

        protected override void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                // Re-raising CanMoveNext lets bound controls re-read whether Next is enabled.
                NotifyPropertyChanged("CanMoveNext");
            }
        }
    }

    class State_Send : AutoBackgroundFunctionState<FirmwareUpgrade>
    {
        private FirmwareUpgrade.Target _target;

        public State_Send(FirmwareUpgrade owner, FirmwareUpgrade.Target target)
            : base(owner)
        {
            _target = target;
        }

        protected override void BackgroundProcedure(ICommunicationsContext context)
        {
            // Only upgrade the target when it's selected or this is not a multi-device network.
            if (!Owner.IsMultiDeviceNetwork || _target.IsSelected)
            {
                context.CheckForCancelAndThrow();

                // Bootstrap comes first; a cancel between the two steps stops before SendToDevice
                // is called.
                Owner.SetDeviceToBootstrap(_target.Device, context);

                context.CheckForCancelAndThrow();

                Owner.SendToDevice(_target.Device, context);
            }
        }
    }
}
