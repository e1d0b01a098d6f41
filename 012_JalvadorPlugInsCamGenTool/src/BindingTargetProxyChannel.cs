using System;
using System.ComponentModel;
using System.Reflection;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// One property of a <see cref="BindingTargetProxy"/>: the property <c>name</c> of type
    /// <typeparamref name="T"/> declared by <c>ownerType</c>, taken from the proxy's source when
    /// the source is an <c>ownerType</c>.
    /// </summary>
    public class BindingTargetProxyChannel<T> : PropertyDescriptor
    {
        private readonly Type _ownerType;
        private readonly PropertyInfo _property;

        public BindingTargetProxyChannel(string name, Type ownerType)
            : base(name, null)
        {
            _ownerType = ownerType ?? throw new ArgumentNullException(nameof(ownerType));
            // null when the owner has no such property: the channel then shows the default value
            _property = ownerType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        }

        public Type OwnerType => _ownerType;

        public override Type ComponentType => typeof(BindingTargetProxy);
        public override Type PropertyType => typeof(T);
        public override bool IsReadOnly => _property == null || !_property.CanWrite;

        private object SourceOf(object component)
        {
            object source = (component as BindingTargetProxy)?.Source;
            return _ownerType.IsInstanceOfType(source) ? source : null;
        }

        public override object GetValue(object component)
        {
            object source = SourceOf(component);
            return source == null || _property == null ? default(T) : _property.GetValue(source);
        }

        public override void SetValue(object component, object value)
        {
            object source = SourceOf(component);
            if (source == null || IsReadOnly)
                return;
            _property.SetValue(source, value);
            OnValueChanged(component, EventArgs.Empty);
        }

        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) => false;
    }
}
