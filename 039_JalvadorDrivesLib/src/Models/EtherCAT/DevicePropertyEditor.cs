/*
 * Defines two property objects for intelligent devices, both with change notification.
 * DevicePropertyEditor is a changeable description of an editor, holding its label, icon and the
 * delegates that edit and that check whether editing is allowed, and it notifies only when a value
 * really changes. DeviceExtensionProperty is a read-only property whose lifetime is reference
 * counted, so its cleanup hook runs only when the last holder disposes it.
 */
using System;
using Jalvador.SharedLibrary;
using System.Windows;
using Jalvador.BaseLib;
using System.ComponentModel;
using System.Threading;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    public class DevicePropertyEditor : NotifyPropertyChangedBase, IIntelligentDevicePropertyEditor
    {
        string _displayName;
        string _description;        
        ResourceKey _iconKey;
        Action<IMainWindow, FrameworkElement> _editor;
        Func<string> _canEdit;

        /// <summary>
        /// canEdit is optional and stays null when omitted. Arguments go through the property
        /// setters, so each one that differs from the field's default calls NotifyPropertyChanged
        /// during construction.
        /// </summary>
        public DevicePropertyEditor(string displayName, string description, ResourceKey iconResourceKey, Action<IMainWindow, FrameworkElement> editor, Func<string> canEdit = null)
        {
            DisplayName = displayName;
            Description = description;
            IconKey = iconResourceKey;
            EditAction = editor;
            CanEditAction = canEdit;
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }

            }
        }

        public ResourceKey IconKey
        {
            get
            {
                return _iconKey;
            }
            set
            {
                if (_iconKey != value)
                {
                    _iconKey = value;
                    NotifyPropertyChanged("IconKey");
                }
            }
        }

        public Action<IMainWindow, FrameworkElement> EditAction
        {
            get
            {
                return _editor;
            }
            set
            {
                if (_editor != value)
                {
                    _editor = value;
                    NotifyPropertyChanged("EditAction");
                }
            }
        }
        public Func<string> CanEditAction
        {
            get
            {
                return _canEdit;
            }
            set
            {
                if (_canEdit != value)
                {
                    _canEdit = value;
                    NotifyPropertyChanged("CanEditAction");
                }
            }
        }

        /// <summary>
        /// Clears the icon key, edit action and display name fields directly, so no change
        /// notifications are raised; the description and the can-edit delegate are left as they
        /// are.
        /// </summary>
        public virtual void Dispose()
        {
            _iconKey = null;
            _editor = null;
            _displayName = null;
        }
    }

    public class DeviceExtensionProperty : NotifyPropertyChangedBase, IIntelligentDeviceProperty
    {
        private object _value;
        /// <summary>
        /// Starts at 1 because the creator holds the first reference; each AddRef must be balanced
        /// by one Dispose.
        /// </summary>
        private int _refCount = 1;
        public DeviceExtensionProperty(string id, string displayName, string groupName, object value, bool isVisible, bool isShowable)
        {
            ID = id;
            DisplayName = displayName;
            GroupName = groupName;
            _value = value;
            IsVisible = isVisible;
            Showable = isShowable;
        }
        public string DisplayName { get; }
        public string ID { get; }
        public string GroupName { get; }
        /// <summary>
        /// Value is fixed at construction; setting it always throws NotSupportedException with a
        /// localized message naming the property.
        /// </summary>
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                throw new NotSupportedException(string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrIn_placeEditOf_0_NotSupported, DisplayName));                
            }
        }

        /// <summary>
        /// In-place editing is reported as off and Editor is null, consistent with the throwing
        /// Value setter.
        /// </summary>
        public virtual bool SupportsInPlaceEdit { get { return false; } }

        public virtual bool HasValue { get { return true; } }
        public bool IsVisible { get; }
        public bool Showable { get; }

        public IIntelligentDevicePropertyEditor Editor
        {
            get { return null; }
        }

        #region IDisposable

        public void AddRef()
        {
            Interlocked.Increment(ref _refCount);
        }

        protected virtual void DisposeCore()
        { }

        /// <summary>
        /// DisposeCore runs only on the call that brings the count to exactly zero. Interlocked
        /// operations keep the count correct across threads, and further calls push it below zero
        /// without running DisposeCore again.
        /// </summary>
        public void Dispose()
        {
            if (Interlocked.Decrement(ref _refCount) == 0)
            {
                DisposeCore();
            }
        }
        #endregion


        /// <summary>
        /// AutoUpdate reports true, but Update does nothing, so Value stays the object supplied at
        /// construction.
        /// </summary>
        public bool AutoUpdate
        {
            get { return true; }
        }

        public void Update(CommunicationsLibrary.ICommunicationsContext context)
        {
        }
    }
}
