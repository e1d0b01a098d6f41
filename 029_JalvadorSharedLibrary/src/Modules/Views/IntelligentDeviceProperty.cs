/*
 * Shows one device value as a string. The provideValue delegate is read, passed through the
 * optional converter, and cached in _value. The cache refreshes only when the source raises
 * PropertyChanged with the matching property name, and Value and IsVisible are then raised.
 * Instances are reference counted: the count starts at 1, AddRef adds one, and each Dispose
 * removes one. When the count reaches zero, DisposeCore unhooks the source.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Modules.Views
{
    public class IntelligentDeviceProperty : NotifyPropertyChangedBase, IIntelligentDeviceProperty
    {
        private INotifyPropertyChanged _source;
        private readonly string _propertyName;
        private readonly Func<object> _provideValue;
        protected string _value;
        protected IValueConverter _converter;
        /// <summary>
        /// One reference belongs to the creator. For example, create (1), AddRef (2), Dispose (1),
        /// Dispose (0) runs DisposeCore once; further Dispose calls go below zero and never run it
        /// again.
        /// </summary>
        private int _refCount = 1;

        public IntelligentDeviceProperty(string id, string displayName, string groupName,
                                  string propertyName, Func<object> provideValue, INotifyPropertyChanged source = null,
                                  IValueConverter converter = null)
        {
            ID = id;
            DisplayName = displayName;
            GroupName = groupName;
            _source = source;
            _converter = converter;
            _propertyName = propertyName;
            _provideValue = provideValue;

            if (_source != null)
            {
                _source.PropertyChanged += OnDevicePropertyChanged;
            }

            try
            {
                _value = ReadValue();
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogMessageType.Warning, exception.Message, exception);
            }
        }

        void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to other properties of the source are ignored.
            if (e.PropertyName == _propertyName)
            {
                try
                {
                    _value = ReadValue();
                }
                catch (Exception exception)
                {
                    Logger.LogMessage(LogMessageType.Warning, exception.Message, exception);
                }

                // Both notifications are raised after every matching change, even when the text is
                // unchanged.
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("IsVisible");
            }
        }

        public string DisplayName { get; private set; }
        public string ID { get; private set; }
        public string GroupName { get; private set; }

        public virtual object Value
        {
            get => _value;
            // The base property is read-only; in-place editing needs an override such as
            // IntelligentDeviceInPlaceProperty.
            set =>
                throw new NotSupportedException(
                    string.Format(Localizable.StrIn_placeEditOf_0_NotSupported,
                        DisplayName));
        }

        public virtual bool SupportsInPlaceEdit => false;

        public virtual bool HasValue => true;

        /// <summary>
        /// A failed read caches an empty string, which hides the property.
        /// </summary>
        public virtual bool IsVisible => !string.IsNullOrWhiteSpace(_value);

        public virtual bool Showable => true;

        /// <summary>
        /// Always null, so the Cmd_Editor handlers in DevicePropertyGroupControl find no editor for
        /// these properties.
        /// </summary>
        public IIntelligentDevicePropertyEditor Editor => null;

        string ReadValue()
        {
            try
            {
                // A null from provideValue or from the converter makes ToString throw, and the
                // catch turns that into an empty string.
                return _converter != null
                    ? _converter.Convert(_provideValue(), typeof(string), null, Thread.CurrentThread.CurrentUICulture)
                        .ToString()
                    : _provideValue().ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        protected virtual void DisposeCore()
        {
            if (_source != null)
            {
                _source.PropertyChanged -= OnDevicePropertyChanged;
                _source = null;
            }
        }

        public void AddRef()
        {
            // Atomic increment, so concurrent AddRef and Dispose calls do not lose counts.
            Interlocked.Increment(ref _refCount);
        }

        public void Dispose()
        {
            if (Interlocked.Decrement(ref _refCount) == 0)
            {
                DisposeCore();
            }
        }

        public bool AutoUpdate => true;

        public void Update(ICommunicationsContext context)
        {
            ReadValue();
        }
    }
}
