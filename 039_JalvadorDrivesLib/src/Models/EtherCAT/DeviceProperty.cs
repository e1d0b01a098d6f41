/*
 * Exposes drive and module values as bindable device properties with change notification, lazy
 * background reads and reference-counted disposal. DeviceProperty wraps an IInfoField and an
 * IModuleState. Reading Value queues one refresh delegate on an AsyncActionHelper and returns a
 * status string until that delegate reports success, and state or field changes are re-raised as
 * Value or IsVisible notifications. DeviceStateProperty reads a state property by reflection. The
 * subclasses override Value for drive status, supply a synthetic advanced-mode field, or toggle
 * one bit of a node control word. Every object starts with one reference, and DisposeCore runs
 * only when Dispose brings the count to zero.
 */
using System;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Views;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// Binds one IInfoField to the property view, so all reads, visibility and notifications go
    /// through the shared module state.
    /// </summary>
    public class DeviceProperty : NotifyPropertyChangedBase, IIntelligentDeviceProperty
    {
        /// <summary>
        /// Attempts are counted from -1, so the limit is exceeded only after seven calls of the
        /// refresh delegate (-1 up to 6).
        /// </summary>
        public const int MAX_READ_ATTEMPTS = 5;
        protected IInfoField _value;
        private IValueConverter _converter;
        protected IModuleState _state;
        /// <summary>
        /// Starts at 1 because the creator holds the first reference, and each AddRef needs a
        /// matching Dispose.
        /// </summary>
        private int _refCount = 1;
        /// <summary>
        /// -1 means no read has been attempted yet, so the first two attempts run without the retry
        /// delay.
        /// </summary>
        private int _readAttempts = -1;
        /// <summary>
        /// While true, Value notifications from the field are swallowed, so a refresh raises only
        /// the single notification at its end.
        /// </summary>
        private bool _refreshingValue = false;
        private bool _autoUpdate = true;
        /// <summary>
        /// Shown while a refresh is pending. It is replaced by the exception message when a refresh
        /// throws.
        /// </summary>
        private string _refreshStatus = Localizable.StrUpdating_;
        /// <summary>
        /// Returns true when the read succeeded. Null means the field is shown directly with no
        /// deferred read.
        /// </summary>
        private Func<ICommunicationsContext, bool> _refreshValue;
        /// <summary>
        /// Once the delegate returns true, Value stops queuing reads and shows the field.
        /// </summary>
        private bool _refreshedOnce = false;
        private AsyncActionHelper _dispatcher;
        private bool _showValueWhenDisconnected = true;
        /// <summary>
        /// A 0/1 flag changed only through Interlocked, so at most one refresh is queued at a time.
        /// </summary>
        private int _refreshDispatched = 0;
        private bool _showable = true;

        /// <summary>
        /// The state is dereferenced without a check, so it must be non-null, whereas a null field
        /// is allowed and shown as an empty string. Both subscriptions are removed in DisposeCore.
        /// </summary>
        public DeviceProperty(AsyncActionHelper dispatcher, string id, string displayName, string groupName, IInfoField value, IModuleState state, IValueConverter converter, IIntelligentDevicePropertyEditor editor = null, bool showValueWhenDisconnected = true, Func<ICommunicationsContext, bool> refreshValue = null, bool autoUpdate = true)
        {
            _dispatcher = dispatcher;
            _value = value;
            if (_value != null)
            {
                _value.PropertyChanged += OnValueChanged;
            }
            _autoUpdate = autoUpdate;
            _refreshValue = refreshValue;
            _state = state;
            _converter = converter;
            _showValueWhenDisconnected = showValueWhenDisconnected;
            _state.PropertyChanged += OnStateChanged;

            ID = id;
            DisplayName = displayName;
            GroupName = groupName;
            Editor = editor;
        }

        /// <summary>
        /// Returns true when Value may show the field. Otherwise it returns false, with
        /// refreshStatus holding the text to show instead, and queues a read if none is pending.
        /// </summary>
        private bool DeferredRefreshValue(out string refreshStatus)
        {
            refreshStatus = string.Empty;

            if (_refreshValue == null)
                return true;

            if (_refreshedOnce)
                return true;

            // After the attempt limit the property stays failed and queues no more reads.
            if (_readAttempts > MAX_READ_ATTEMPTS)
            {
                refreshStatus = Jalvador.SharedLibrary.Properties.Localizable.StrFailed;
                return false;
            }

            // CompareExchange sets the flag from 0 to 1 for one caller only, so concurrent Value
            // reads queue a single RefreshValue. RefreshValueCore clears the flag.
            if (!_refreshedOnce && System.Threading.Interlocked.CompareExchange(ref _refreshDispatched, 1, 0) == 0)
            {
                _dispatcher.AddAction(RefreshValue);
            }

            refreshStatus = _refreshStatus;
            return false;
        }

        /// <summary>
        /// Stops any exception, including one from notification handlers, from escaping into the
        /// dispatcher's action.
        /// </summary>
        private void RefreshValue(ICommunicationsContext oc)
        {
            try
            {
                RefreshValueCore(oc);
            }
            catch (Exception x)
            {
                Logger.LogMessage(LogMessageType.Error, x.Message, x);
            }
        }

        private void RefreshValueCore(ICommunicationsContext context)
        {
            // The previous flag is restored in finally rather than set to false, so the
            // suppression state is left as it was found.
            bool oldValue = _refreshingValue;
            try
            {
                _refreshingValue = true;
                // This throw is caught below and puts the failed text into _refreshStatus.
                if (_readAttempts > MAX_READ_ATTEMPTS)
                {
                    throw new Exception(Jalvador.SharedLibrary.Properties.Localizable.StrFailed);
                }

                // From the third attempt on (counter 1 or more), each retry waits 100 ms before
                // reading.
                if (_readAttempts > 0)
                {
                    System.Threading.Thread.Sleep(100);
                }

                if (_refreshValue != null)
                {
                    // The counter is raised before the call, so a delegate that throws still uses
                    // up an attempt.
                    _readAttempts++;
                    _refreshedOnce = _refreshValue(context);
                }
            }
            catch (Exception e)
            {
                // The exception text becomes the status that Value shows until a later read
                // succeeds.
                _refreshStatus = e.Message;
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }
            finally
            {
                _refreshingValue = oldValue;
            }

            // The flag is cleared before the notification, so a listener that re-reads Value in
            // response can queue the next attempt.
            System.Threading.Interlocked.Exchange(ref _refreshDispatched, 0);
            NotifyPropertyChanged("Value");
        }

        /// <summary>
        /// Field changes are forwarded only for Value, and not during a refresh, which raises its
        /// own notification.
        /// </summary>
        protected virtual void OnValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" && !_refreshingValue)
            {
                NotifyPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a CurrentAccessMask change always affects
        /// visibility, while IsHighAuthority matters only for a field with a non-zero AdvancedMask.
        /// Connection changes affect what Value returns.
        /// </summary>
        protected virtual void OnStateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ((_value != null && _value.AdvancedMask != 0 &&
                e.PropertyName == "IsHighAuthority") ||
                e.PropertyName == "CurrentAccessMask")
            {
                NotifyPropertyChanged("IsVisible");
            }
            else if (e.PropertyName == "IsConnected")
            {
                NotifyPropertyChanged("Value");
            }
        }

        public string DisplayName
        {
            get;
            private set;
        }

        public string ID
        {
            get;
            private set;
        }

        public string GroupName
        {
            get;
            private set;
        }

        /// <summary>
        /// Shown when connected, or always if showValueWhenDisconnected is set, since (connected
        /// &amp;&amp; state) || flag is the test. Otherwise Value is "-". While a deferred read is
        /// pending or has failed, the status text is returned instead of the value.
        /// </summary>
        public virtual object Value
        {
            get
            {
                if (_state != null && _state.IsConnected || _showValueWhenDisconnected)
                {
                    string refreshStatus = string.Empty;
                    if (DeferredRefreshValue(out refreshStatus))
                    {
                        if (_value == null)
                        {
                            return string.Empty;
                        }

                        if (_converter == null)
                        {
                            return _value.Value;
                        }

                        // The converter gets the field's formatter as its parameter and the
                        // current UI culture, and its result is turned into a string.
                        return _converter.Convert(_value.Value, typeof(string), _value.Formatter, System.Threading.Thread.CurrentThread.CurrentUICulture).ToString();
                    }

                    return refreshStatus;
                }

                return "-";
            }
            set
            {
                // Always throws, which matches SupportsInPlaceEdit returning false. Changes go
                // through Editor instead.
                throw new NotSupportedException(string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrIn_placeEditOf_0_NotSupported, DisplayName));
            }
        }

        public virtual bool SupportsInPlaceEdit
        {
            get { return false; }
        }

        public virtual bool HasValue
        {
            get { return true; }
        }

        public bool IsVisible
        {
            // Visible only when the current access mask holds every bit of the field's
            // AdvancedMask. For example, AdvancedMask 0x6 with CurrentAccessMask 0x4 gives 0x4 !=
            // 0x6, so the property is hidden, and with 0x7 it is shown. A mask of 0 is always
            // shown.
            get { return Showable && _value != null && (_value.AdvancedMask == 0 || (_state != null && (_value.AdvancedMask & _state.CurrentAccessMask) == _value.AdvancedMask)); }
        }

        public bool Showable
        {
            get { return _showable; }
            // IsVisible is derived from Showable, so both notifications are raised, and only on a
            // real change.
            set
            {
                if (_showable != value)
                {
                    _showable = value;
                    NotifyPropertyChanged("Showable");
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        public IIntelligentDevicePropertyEditor Editor
        {
            get;
            private set;
        }

        public void AddRef()
        {
            System.Threading.Interlocked.Increment(ref _refCount);
        }

        /// <summary>
        /// Detaches from the state and field so their events stop reaching this object, and
        /// disposes the editor. Afterwards Value returns "-", or an empty string when
        /// showValueWhenDisconnected is set.
        /// </summary>
        protected virtual void DisposeCore()
        {
            if (_state != null)
            {
                _state.PropertyChanged -= OnStateChanged;
                _state = null;
            }

            if (_value != null)
            {
                _value.PropertyChanged -= OnValueChanged;
                _value = null;
            }

            if (Editor != null)
            {
                Editor.Dispose();
                Editor = null;
            }

            _refreshValue = null;
        }

        /// <summary>
        /// Only the Dispose that brings the count to exactly zero cleans up. Extra calls push the
        /// count negative and do nothing further.
        /// </summary>
        public void Dispose()
        {
            if (System.Threading.Interlocked.Decrement(ref _refCount) == 0)
            {
                DisposeCore();
            }
        }

        public bool AutoUpdate
        {
            get { return _autoUpdate; }
        }

        /// <summary>
        /// Reads synchronously on the caller's context. It bypasses the attempt limit, the dispatch
        /// flag and exception handling, so exceptions reach the caller.
        /// </summary>
        public void Update(ICommunicationsContext context)
        {
            if (_refreshValue != null)
                _refreshedOnce = _refreshValue(context);
        }
    }

    /// <summary>
    /// Exposes the module-state property whose name equals ID. It has no display name or group, is
    /// never visible, and reads the state directly instead of a field.
    /// </summary>
    public class DeviceStateProperty : NotifyPropertyChangedBase, IIntelligentDeviceProperty
    {
        protected object _value;
        protected IModuleState _state;
        private int _refCount = 1;

        public DeviceStateProperty(string id, object value, IModuleState state, IIntelligentDevicePropertyEditor editor = null)
        {
            _value = value;
            _state = state;
            _state.PropertyChanged += OnStateChanged;

            ID = id;
            Editor = editor;
        }

        /// <summary>
        /// Raises Value only when the state property of the same name changes.
        /// </summary>
        protected virtual void OnStateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ID)
            {
                NotifyPropertyChanged("Value");
            }
        }

        public string DisplayName
        {
            get { return null; }
        }

        public string ID
        {
            get;
            private set;
        }

        public string GroupName
        {
            get { return null; }
        }

        /// <summary>
        /// Connected: looks up the public property named by ID on the state's runtime type and
        /// returns its value, or null if there is none. Disconnected: returns null.
        /// </summary>
        public virtual object Value
        {
            get
            {
                if (_state != null && _state.IsConnected)
                {
                    Type type = _state.GetType();
                    if (type == null)
                    {
                        return null;
                    }

                    System.Reflection.PropertyInfo pi = type.GetProperty(ID);
                    if (pi == null)
                    {
                        return null;
                    }

                    return pi.GetValue(_state);
                }

                return null;
            }
            set
            {
                throw new NotSupportedException(string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrIn_placeEditOf_0_NotSupported, DisplayName));
            }
        }

        public virtual bool SupportsInPlaceEdit
        {
            get { return false; }
        }

        public virtual bool HasValue
        {
            get { return true; }
        }

        public bool IsVisible
        {
            get { return false; }
        }

        public bool Showable
        {
            get { return false; }
        }

        public IIntelligentDevicePropertyEditor Editor
        {
            get;
            private set;
        }

        public void AddRef()
        {
            System.Threading.Interlocked.Increment(ref _refCount);
        }

        /// <summary>
        /// _value needs no unsubscribing here because it is a plain object. Only the state handler
        /// and the editor are released.
        /// </summary>
        protected virtual void DisposeCore()
        {
            if (_state != null)
            {
                _state.PropertyChanged -= OnStateChanged;
                _state = null;
            }

            if (_value != null)
            {
                _value = null;
            }

            if (Editor != null)
            {
                Editor.Dispose();
                Editor = null;
            }
        }

        public void Dispose()
        {
            if (System.Threading.Interlocked.Decrement(ref _refCount) == 0)
            {
                DisposeCore();
            }
        }

        /// <summary>
        /// Always true, and Update does nothing, because Value reads the state live.
        /// </summary>
        public bool AutoUpdate
        {
            get { return true; }
        }

        public void Update(ICommunicationsContext context)
        {
        }
    }

    /// <summary>
    /// Passes no refresh delegate, so the base shows the field through the converter with no
    /// deferred read.
    /// </summary>
    public class DriveStatusProperty : DeviceProperty
    {
        public DriveStatusProperty(AsyncActionHelper dispatcher, string id, string displayName, string groupName, IInfoField value, IModuleState state, IValueConverter converter, IIntelligentDevicePropertyEditor editor = null, bool showValueWhenDisconnected = true)
            : base(dispatcher, id, displayName, groupName, value, state, converter, editor, showValueWhenDisconnected)
        {
        }

        /// <summary>
        /// Bootstrap mode changes the text that Value returns.
        /// </summary>
        protected override void OnStateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnStateChanged(sender, e);

            if (e.PropertyName == "IsBootstrap")
            {
                NotifyPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Disconnected always gives "DISCONNECT", whatever showValueWhenDisconnected says, and
        /// bootstrap gives "BOOT". Only in other cases does the base formatting run.
        /// </summary>
        public override object Value
        {
            get
            {
                if (_state != null && _state.IsConnected)
                {
                    if (_state.IsBootstrap)
                    {
                        return "BOOT";
                    }
                    else
                    {
                        return base.Value;
                    }
                }
                else
                {
                    return "DISCONNECT";
                }
            }
            set
            {
                throw new NotSupportedException(string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrIn_placeEditOf_0_NotSupported, DisplayName));
            }
        }

        public override bool SupportsInPlaceEdit
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Shows whether advanced mode is active, using a field computed from the access mask instead
    /// of a device read.
    /// </summary>
    public class AdvancedModeProperty : DeviceProperty
    {
        /// <summary>
        /// A null field is passed so the base does not subscribe. Values are hidden while
        /// disconnected.
        /// </summary>
        public AdvancedModeProperty(AsyncActionHelper dispatcher, Component_State stateModule, Component_Advanced advancedModule, Module module)
            : base(dispatcher, Jalvador.SharedLibrary.Properties.Localizable.StrAdvancedMode, Localizable.StrAdvanced_mode, "DeviceState", null, module.State, null, new AdvancedModePropertyEditor(advancedModule, module.State), false)
        {
            // The field is created after the base call because it needs module.State, and is then
            // subscribed by hand to match the base behaviour.
            _value = new AdvancedModeInfoField(module.State);
            _value.PropertyChanged += OnValueChanged;
        }

        protected override void DisposeCore()
        {
            // The field is captured first because base.DisposeCore sets _value to null.
            IDisposable disposable = _value as IDisposable;
            base.DisposeCore();
            if (disposable != null)
                disposable.Dispose();
        }

        /// <summary>
        /// Computes the advanced-mode text from the module state, so it never reads the device.
        /// </summary>
        private class AdvancedModeInfoField : NotifyPropertyChangedBase, IInfoField
        {
            private IModuleState _state;
            public AdvancedModeInfoField(IModuleState state)
            {
                _state = state;
                _state.PropertyChanged += OnDriveStateChanged;
            }

            /// <summary>
            /// Only unsubscribes. _state is kept, so Value still works after Dispose.
            /// </summary>
            public void Dispose()
            {
                if (_state != null)
                {
                    _state.PropertyChanged -= OnDriveStateChanged;
                }
            }

            /// <summary>
            /// These are the state properties the mask-derived Value depends on.
            /// </summary>
            private void OnDriveStateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsHighAuthority" ||
                    e.PropertyName == "CurrentAccessMask")
                {
                    NotifyPropertyChanged("Value");
                }
            }

            public uint Id
            {
                get { return 0; }
            }

            public string Value
            {
                get
                {
                    if (_state == null)
                    {
                        return string.Empty;
                    }

                    // x & -1 equals x, so this branch runs for every mask except -1. A mask of -1
                    // gives "JALVADOR", any other non-zero mask gives "ON", and 0 gives "OFF".
                    if ((_state.CurrentAccessMask & -1) != -1)
                    {
                        return _state.CurrentAccessMask != 0 ? "ON" : "OFF";
                    }

                    return "JALVADOR";
                }
            }

            public string DisplayName
            {
                get { return Jalvador.DrivesLib.Properties.Localizable.StrAdvancedMode; }
            }

            public IParameterValueFormatter Formatter
            {
                get { return Singleton<ParameterValueFormatter_ToDecimal>.Instance; }
            }

            /// <summary>
            /// 0 keeps the advanced-mode property visible whatever the access mask is.
            /// </summary>
            public int AdvancedMask
            {
                get { return 0; }
            }

            public void AddToMonitorList(System.Collections.Generic.IList<DriveValue> list)
            {
            }

            /// <summary>
            /// Returns the computed text. No device communication takes place.
            /// </summary>
            public string ReadValue(ICommunicationsContext context)
            {
                return Value;
            }
        }
    }

    /// <summary>
    /// Provides the edit action that opens the advanced-mode dialog, and tracks access changes.
    /// </summary>
    public class AdvancedModePropertyEditor : DevicePropertyEditor
    {
        private Component_Advanced _advancedModule;
        private IModuleState _state;

        public AdvancedModePropertyEditor(Component_Advanced advancedModule, IModuleState state) :
            base(Jalvador.SharedLibrary.Properties.Localizable.StrEnable, Localizable.StrEnableAdvancedMode_, Jalvador.SharedLibrary.Themes.IconSet.UnLocked, null, null)
        {
            _advancedModule = advancedModule;
            _state = state;
            _state.PropertyChanged += OnStatePropertyChanged;

            EditAction = EnableHighAuthority;
        }

        public override void Dispose()
        {
            if (_state != null)
            {
                _state.PropertyChanged -= OnStatePropertyChanged;
                _state = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// After any authority or mask change, the label becomes the modify text, while the action
        /// stays the same dialog.
        /// </summary>
        private void OnStatePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsHighAuthority" ||
                e.PropertyName == "CurrentAccessMask")
            {
                DisplayName = Jalvador.SharedLibrary.Properties.Localizable.StrModify_;
                EditAction = EnableHighAuthority;
            }
        }

        /// <summary>
        /// Opens the dialog through the main window's RunTryCatchBlock, with a view model built on
        /// the advanced component.
        /// </summary>
        private void EnableHighAuthority(IMainWindow mw, System.Windows.FrameworkElement sender)
        {
            mw.RunTryCatchBlock(() =>
            {
                mw.ShowChildDialog(sender, new EnableAdvancedModeWindow(new ViewModels.AdvancedViewModel(_advancedModule)));
            });
        }
    }

    /// <summary>
    /// One bit of a node control word, shown as a DV output channel that can be toggled from the
    /// editor.
    /// </summary>
    public class DvChannelValue : DeviceProperty
    {
        /// <summary>
        /// Builds the property ID, for example channel 3 gives "DV_OUT(3)".
        /// </summary>
        private static string DvChannelName(uint channelIndex)
        {
            return string.Format("DV_OUT({0})", channelIndex);
        }

        /// <summary>
        /// The converter maps 0 to "OFF" and -1 to "ON", with any-value matching on and exact
        /// matching off.
        /// </summary>
        public static IIntelligentDeviceProperty CreateDvChannelValue(AsyncActionHelper dispatcher, IController controller, string displayName, string groupName, uint channelIndex, uint localIndex, int value_mask, int slot, int position,
            IModuleState state, Func<uint, string> canToggleChannel)
        {
            DvChannelValueField value = new DvChannelValueField(controller, channelIndex, slot, position, value_mask);
            Jalvador.DrivesLib.Views.Converters.MaskToStringConverter converter = new DrivesLib.Views.Converters.MaskToStringConverter();
            converter.MaskToStringMap[0] = "OFF";
            converter.MaskToStringMap[-1] = "ON";
            converter.CheckAnyValue = true;
            converter.CheckExactValue = false;

            return new DvChannelValue(dispatcher, controller, displayName, groupName, channelIndex, localIndex, state, converter, value, canToggleChannel);
        }

        /// <summary>
        /// The toggle availability uses localIndex while the ID uses channelIndex. The refresh
        /// reads the control word, and autoUpdate is false.
        /// </summary>
        private DvChannelValue(AsyncActionHelper dispatcher, IController controller, string displayName, string groupName, uint channelIndex, uint localIndex, IModuleState state, IValueConverter converter, DvChannelValueField value, Func<uint, string> canToggleChannel)
            : base(dispatcher,
                   DvChannelName(channelIndex),
                   displayName,
                   groupName,
                   value,
                   state,
                   converter,
                   new DevicePropertyEditor(Localizable.StrToggle, Localizable.StrToggleValueONOFF, null, (mw, fe) => ToggleValue(mw, fe, value), () => canToggleChannel(localIndex)),
                   true,
                   oc => UpdateValue(value, oc),
                   false)
        {
        }

        /// <summary>
        /// Read-modify-write of the mask bit. If the read fails, an exception is thrown before any
        /// write. For example, mask 0x4 with word 5 reads "1", becomes 0 and writes 5 &amp; ~4 = 1.
        /// </summary>
        private static void ToggleValue(IMainWindow mw, System.Windows.FrameworkElement element, DvChannelValueField value)
        {
            CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
            {
                string rawValue;
                // Value is "0" or "1" after a successful read and is parsed as a number. Zero
                // turns on (-1) and non-zero turns off (0).
                int two_state_value = (int)double.Parse(value.ReadValue(oc, out rawValue));
                if (two_state_value == 0)
                {
                    two_state_value = -1;
                }
                else
                {
                    two_state_value = 0;
                }

                if (!value.WriteValue(two_state_value, rawValue, oc))
                {
                    throw new ApplicationException(oc.ErrorStringOrCancelReason());
                }

                string rawValue2;
                // A final read turns _value back into "0"/"1" from the device's actual word and
                // raises Value.
                value.ReadValue(oc, out rawValue2);
            },
                new SimpleCommunicationsContext(),
                500);
        }

        /// <summary>
        /// Counts as success only when a raw control word came back. Exceptions are logged as
        /// warnings and count as failure, so the base retries.
        /// </summary>
        private static bool UpdateValue(DvChannelValueField value, ICommunicationsContext oc)
        {
            try
            {
                string rawValue;
                value.ReadValue(oc, out rawValue);
                return !string.IsNullOrEmpty(rawValue);
            }
            catch (Exception x)
            {
                Logger.LogMessage(LogMessageType.Warning, x.Message, x);
                return false;
            }
        }

        /// <summary>
        /// Holds the masked bit of NODE_CONTROLWORD for one slot and position as "0" or "1", and
        /// keeps the raw word for writes.
        /// </summary>
        private class DvChannelValueField : NotifyPropertyChangedBase, IInfoField
        {
            private IController _controller;
            private string _value;
            private int _slot;
            private int _position;
            private int _value_mask;

            public DvChannelValueField(IController controller, uint channelIndex, int slot, int position, int value_mask)
            {
                Id = channelIndex;
                _controller = controller;
                _slot = slot;
                _position = position;
                _value_mask = value_mask;
            }

            public uint Id
            {
                get;
                private set;
            }

            public string Value
            {
                get { return _value; }
            }

            public string DisplayName
            {
                get { return DvChannelName(Id); }
            }

            public IParameterValueFormatter Formatter
            {
                get { return Singleton<ParameterValueFormatter_ToDecimal>.Instance; }
            }

            public int AdvancedMask
            {
                get { return 0; }
            }

            public void AddToMonitorList(System.Collections.Generic.IList<DriveValue> list)
            {
            }

            /// <summary>
            /// For example, slot 1 and position 2 give "NODE_CONTROLWORD(1,2)".
            /// </summary>
            private static string NodeCtrlWord(int slot, int nodeIndex)
            {
                return string.Format("NODE_CONTROLWORD({0},{1})", slot, nodeIndex);
            }

            public string ReadValue(ICommunicationsContext context)
            {
                string rawValue = string.Empty;
                return ReadValue(context, out rawValue);
            }

            /// <summary>
            /// On a successful get, the word is parsed and reduced by the mask, for example word 12
            /// with mask 0x8 gives 12 &amp; 8 = 8, so "1". On failure, rawValue stays empty and
            /// _value is left unchanged.
            /// </summary>
            public string ReadValue(ICommunicationsContext context, out string rawValue)
            {
                rawValue = string.Empty;
                string tmp = string.Empty;
                if (SystemVariable.ExecuteGet(_controller.CommandQueue, NodeCtrlWord(_slot, _position), out tmp, context))
                {
                    int itmp = int.Parse(tmp);
                    rawValue = tmp;
                    _value = ((itmp & _value_mask) == 0 ? "0" : "1");
                    NotifyPropertyChanged("Value");
                }

                return Value;
            }

            /// <summary>
            /// rawValue must be the word just read, because bits outside the mask are written back
            /// unchanged. For example, word 12, mask 0x8 and value 0 give 12 &amp; ~8 = 4.
            /// </summary>
            public bool WriteValue(int value, string rawValue, ICommunicationsContext context)
            {
                int val = int.Parse(rawValue);
                if (value != 0)
                    val |= _value_mask;
                else
                    val &= ~_value_mask;

                if (SystemVariable.ExecuteSet(_controller.CommandQueue, NodeCtrlWord(_slot, _position), val.ToString(), context))
                {
                    // _value becomes the argument text, such as "-1" or "0", rather than "0"/"1"
                    // until the next ReadValue.
                    _value = value.ToString();
                    NotifyPropertyChanged("Value");
                    return true;
                }

                return false;
            }
        }
    }
}
