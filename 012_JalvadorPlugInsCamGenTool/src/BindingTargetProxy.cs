using System;
using System.ComponentModel;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// The binding target of a <see cref="UserControlWithBindingProxy"/>'s content. It shows the
    /// registered channels as its properties: each reads and writes the property of the same name
    /// on <see cref="Source"/> when the source is of the channel's owner type, and gives the
    /// channel type's default otherwise. Changes of the source are passed on by name.
    /// </summary>
    public class BindingTargetProxy : CustomTypeDescriptor, INotifyPropertyChanged
    {
        private readonly PropertyDescriptorCollection _channels = new PropertyDescriptorCollection(null);
        private object _source;

        public object Source
        {
            get { return _source; }
            set
            {
                if (_source == value)
                    return;
                if (_source is INotifyPropertyChanged oldSource)
                    oldSource.PropertyChanged -= OnSourcePropertyChanged;
                _source = value;
                if (_source is INotifyPropertyChanged newSource)
                    newSource.PropertyChanged += OnSourcePropertyChanged;
                // every channel may have changed
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        public BindingTargetProxyChannel<T> AddChannel<T>(BindingTargetProxyChannel<T> channel)
        {
            if (channel == null)
                throw new ArgumentNullException(nameof(channel));
            if (_channels.Find(channel.Name, false) != null)
                throw new ArgumentException("A channel of this name is already registered: " + channel.Name, nameof(channel));
            _channels.Add(channel);
            return channel;
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || _channels.Find(e.PropertyName, false) != null)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
        }

        public override PropertyDescriptorCollection GetProperties() => _channels;
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes) => _channels;
        public override object GetPropertyOwner(PropertyDescriptor pd) => this;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
