/*
 * Represents one member across one or more selected objects for display in the property grid.
 * MemberItemDescriptor pairs the instances with per-instance descriptors and takes name, display
 * name, description and category from the first descriptor. PropertyItemDescriptor reads and
 * writes through a value service: it merges values from a multi-selection and resets values. It
 * also subscribes to each descriptor's value-change events so Value and CanResetValue raise change
 * notifications, and Dispose removes those subscriptions. PropertyItemDescriptorWithMetadata lets
 * an attached metadata object override presentation and value handling, and keeps metadata and
 * descriptor paired one to one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public abstract class MemberItemDescriptor 
        : NotifyPropertyChangedBase, IMemberItemDescriptor
    {
        /// <summary>
        /// Index i of this array goes with index i of the descriptor array.
        /// </summary>
        protected readonly object[] _instances;
        private MemberDescriptor[] _descriptors;

        public IEnumerable<object> Instances { get => this._instances; }
        public IEnumerable<MemberDescriptor> MemberDescriptors 
        { 
            get => _descriptors; 
        }
        /// <summary>
        /// Every text and category property comes from the first descriptor, so an empty descriptor
        /// array fails here.
        /// </summary>
        public virtual string Name { get => _descriptors[0].Name; }
        public virtual string DisplayName { get => _descriptors[0].DisplayName; }
        public virtual DataTemplate DisplayNameTemplate { get => null; }
        public virtual string Description { get => _descriptors[0].Description; }
        public virtual string Category { get => _descriptors[0].Category; }
        public virtual DataTemplate EditorTemplate { get => null; }
        public abstract Type Type { get; }

        public virtual void Dispose() { }

        protected MemberItemDescriptor(
            object[] objects, 
            MemberDescriptor[] descriptors)
        {
            _instances = objects;
            _descriptors = descriptors;
        }

        public bool HasSingleInstance
        {
            get 
            {
                // True only for exactly one instance; false for null or an empty array.
                return this._instances != null && _instances.Length == 1;
            }
        }
    }

    public partial class PropertyItemDescriptor 
        : MemberItemDescriptor, IPropertyItemDescriptor
    {
        /// <summary>
        /// The same array the base class stores, held here with its property-descriptor type for
        /// value access.
        /// </summary>
        private PropertyDescriptor[] _descriptors;
        private PropertyValueThroughDescriptor _propertyValueService;
        private bool _notificationsAdded;

        /// <summary>
        /// Instances and descriptors are matched by index; values are read and written through
        /// propertyValueService, and each instance's value changes refresh Value.
        /// </summary>
        public PropertyItemDescriptor(
            object[] objects,
            PropertyDescriptor[] descriptors,
            PropertyValueThroughDescriptor propertyValueService)
            : base(objects, descriptors)
        {
            _descriptors = descriptors;
            _propertyValueService = propertyValueService;
            if (objects != null && descriptors != null)
            {
                AddValueChangeNotifications(PropertyChangedHandler);
            }
        }

        public IEnumerable<PropertyDescriptor> PropertyDescriptors 
        {
            get => _descriptors;
        }

        /// <summary>
        /// Gets/sets the value of the property represented by the descriptor.
        /// For muli-selection, when gets the value, a DependencyProperty.UnsetValue
        /// is returned if instances have different values; when sets the value
        /// applies the new value to all targeting instances similtaneously.
        /// </summary>
        public virtual object Value
        {
            get
            {
                if (_instances == null || _instances.Length == 0)
                {
                    return DependencyProperty.UnsetValue;
                }

                // The first value is compared to each later one with Equals. Values 5 and 5 give
                // 5, while 5 and 7 give UnsetValue, as do null and 3. Two nulls give null.
                object val = _propertyValueService.GetValue(_instances[0], _descriptors[0]);
                for (int i = 1, iend = _instances.Length; i < iend; i++)
                {
                    object o = _propertyValueService.GetValue(_instances[i], _descriptors[i]);
                    if ((val == null && o != null) || (val != null && (o == null || !val.Equals(o))))
                    {
                        return DependencyProperty.UnsetValue;
                    }
                }

                return val;
            }

            set
            {
                if (_instances == null || _instances.Length == 0)
                {
                    return;
                }

                // Each instance is written through its own descriptor. Only CanResetValue is
                // raised here. Value's notification comes from the per-instance handlers, when the
                // descriptors report the change.
                for (int i = 0, iend = _instances.Length; i < iend; i++)
                {
                    _propertyValueService.SetValue(_instances[i], value, _descriptors[i]);
                }

                NotifyPropertyChanged(nameof(CanResetValue));
            }
        }

        /// <summary>
        /// Checks whether the property can be rest to default value
        /// in the multi-selection situation, this property returns
        /// true if one of the intercepted instances can be rest.
        /// The actual action is performaned by ResetValue() method.
        /// </summary>
        public virtual bool CanResetValue
        {
            get
            {
                // Loops over descriptors but indexes instances, so both arrays need matching
                // lengths.
                for (int i = 0, iend = _descriptors.Length; i < iend; i++)
                {
                    if (_descriptors[i].CanResetValue(_instances[i]))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Apply default values to all intercepted instances
        /// for the property represented by the descriptor.
        /// </summary>
        public virtual void ResetValue()
        {
            // Instances that cannot reset are skipped rather than failing the whole reset.
            for (int i = 0, iend = _descriptors.Length; i < iend; i++)
            {
                if (_descriptors[i].CanResetValue(_instances[i]))
                {
                    _descriptors[i].ResetValue(_instances[i]);
                }
            }

            NotifyPropertyChanged(nameof(CanResetValue));
        }

        /// <summary>
        /// Applies the same comparison as the Value getter. It returns false with no instances and
        /// true for a single instance without reading any value.
        /// </summary>
        public virtual bool AllValuesAreSame
        {
            get
            {
                if (_instances == null || _instances.Length == 0)
                {
                    return false;
                }

                if (_instances.Length == 1)
                {
                    return true;
                }

                var firstValue = _propertyValueService.GetValue(_instances[0], _descriptors[0]);
                var bFirstNull = firstValue == null;

                for (int i = 1, iend = _instances.Length; i < iend; i++)
                {
                    var value = _propertyValueService.GetValue(_instances[i], _descriptors[i]);
                    if (bFirstNull && value != null)
                    {
                        return false;
                    }

                    if (!bFirstNull)
                    {
                        if (value == null || !firstValue.Equals(value))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        public virtual bool IsReadOnly
        {
            // Read-only status and Type come from the first descriptor only.
            get { return this._descriptors[0].IsReadOnly; }
        }

        public override Type Type
        {
            get { return this._descriptors[0].PropertyType; }
        }

        public override void Dispose()
        {
            RemoveValueChangeNotifications(PropertyChangedHandler);
        }

        /// <summary>
        /// The finalizer also unsubscribes through Dispose.
        /// </summary>
        ~PropertyItemDescriptor()
        {
            Dispose();
        }

        private void AddValueChangeNotifications(EventHandler handler)
        {
            // The flag lets RemoveValueChangeNotifications run its removal only once, whether
            // called from Dispose or the finalizer.
            _notificationsAdded = true;
            for (int i = 0, iend = _instances.Length; i < iend; i++)
            {
                _descriptors[i].AddValueChanged(_instances[i], handler);
            }
        }

        private void RemoveValueChangeNotifications(EventHandler handler)
        {
            if (_notificationsAdded)
            {
                _notificationsAdded = false;
                for (int i = 0, iend = _instances.Length; i < iend; i++)
                {
                    _descriptors[i].RemoveValueChanged(_instances[i], handler);
                }
            }
        }

        /// <summary>
        /// Any instance's change refreshes both the merged Value and CanResetValue.
        /// </summary>
        protected void PropertyChangedHandler(object o, EventArgs e)
        {
            NotifyValueChanged();
        }

        public void NotifyValueChanged()
        {
            NotifyPropertyChanged(nameof(Value));
            NotifyPropertyChanged(nameof(CanResetValue));
        }
    }

    public class PropertyItemDescriptorWithMetadata : PropertyItemDescriptor
    {
        public PropertyGridDescriptorMetadata Metadata
        {
            get { return _metadata; }
            // Keeps a one-to-one link. The old metadata loses its back-reference. Metadata already
            // attached elsewhere is first detached from that descriptor, whose setter clears the
            // back-reference, and then pointed here. For example, if M belongs to D1 and
            // D2.Metadata = M, D1 ends with null and M.Descriptor is D2. The equality check at the
            // top stops that nested call from recursing.
            set
            {
                if (_metadata == value)
                {
                    return;
                }
                if (_metadata != null)
                {
                    _metadata.Descriptor = null;
                }
                _metadata = value;
                NotifyPropertyChanged(nameof(Metadata));
                if (_metadata != null)
                {
                    if (_metadata.Descriptor != null)
                    {
                        _metadata.Descriptor.Metadata = null;
                    }
                    _metadata.Descriptor = this;
                }
            }
        }

        /// <summary>
        /// Name, DisplayName, Description and Type fall back to the base only when the metadata
        /// value is null; Category also falls back when it is empty.
        /// </summary>
        public override string Name
        {
            get
            {
                if (Metadata != null && Metadata.Name != null)
                {
                    return Metadata.Name;
                }
                return base.Name;
            }
        }

        public override string DisplayName
        {
            get
            {
                if (Metadata != null && Metadata.DisplayName != null)
                {
                    return Metadata.DisplayName;
                }
                return base.DisplayName;
            }
        }

        /// <summary>
        /// Unlike the text overrides, both templates come from the metadata whenever one is
        /// attached, even when the metadata's template is null.
        /// </summary>
        public override DataTemplate DisplayNameTemplate
        {
            get
            {
                if (Metadata != null)
                {
                    return Metadata.DisplayNameTemplate;
                }
                return base.DisplayNameTemplate;
            }
        }

        public override string Description
        {
            get
            {
                if (Metadata != null && Metadata.Description != null)
                {
                    return Metadata.Description;
                }
                return base.Description;
            }
        }

        public override string Category
        {
            get
            {
                if (Metadata != null && !string.IsNullOrEmpty(Metadata.Category))
                {
                    return Metadata.Category;
                }
                return base.Category;
            }
        }

        public override DataTemplate EditorTemplate
        {
            get
            {
                if (Metadata != null)
                {
                    return Metadata.EditorTemplate;
                }
                return base.EditorTemplate;
            }
        }

        public override Type Type
        {
            get
            {
                if (Metadata != null && Metadata.Type != null)
                {
                    return Metadata.Type;
                }
                return base.Type;
            }
        }

        /// <summary>
        /// With metadata attached, reading and writing go through its helpers instead of the value
        /// service.
        /// </summary>
        public override object /*override for sub class*/Value
        {
            get
            {
                if (Metadata != null)
                {
                    return Metadata.GetHelper();
                }
                return base.Value;
            }
            set
            {
                if (Metadata != null)
                {
                    Metadata.SetHelper(value);
                }
                else
                {
                    base.Value = value;
                }
            }
        }

        /// <summary>
        /// Gives direct access to the inherited value logic, bypassing the metadata;
        /// BaseCanResetValue and BaseResetValue do the same.
        /// </summary>
        public object BaseValue
        {
            get { return base.Value; }
            set { base.Value = value; }
        }

        public override bool CanResetValue
        {
            get
            {
                if (Metadata != null)
                {
                    return Metadata.CanResetValue;
                }
                return base.CanResetValue;
            }
        }

        public bool BaseCanResetValue
        {
            get { return base.CanResetValue; }
        }

        public override void ResetValue()
        {
            if (Metadata != null)
            {
                Metadata.ResetValue();
            }
            else
            {
                base.ResetValue();
            }
        }

        public void BaseResetValue()
        {
            base.ResetValue();
        }

        /// <summary>
        /// Uses the shared PropertyValueThroughDescriptor.Instance value service, then attaches the
        /// metadata through the pairing setter.
        /// </summary>
        public PropertyItemDescriptorWithMetadata(
            object[] objects,
            PropertyDescriptor[] descriptors,
            PropertyGridDescriptorMetadata metadata)
            : base(objects, descriptors, PropertyValueThroughDescriptor.Instance)
        {
            this.Metadata = metadata;
        }

        /// <summary>
        /// Unsubscribes first, then detaches the metadata so its back-reference is cleared.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.Metadata = null;
        }

        private PropertyGridDescriptorMetadata _metadata;
    }
}
