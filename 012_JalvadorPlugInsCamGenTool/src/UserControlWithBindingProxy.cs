using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// A user control whose content binds to a <see cref="BindingTargetProxy"/> instead of the
    /// control's own DataContext. The derived controls register one channel per bound property
    /// before InitializeComponent; the proxy forwards each channel to the DataContext when that is
    /// of the channel's owner type, so the bindings stay quiet while another type is shown.
    /// </summary>
    public class UserControlWithBindingProxy : UserControl, INotifyPropertyChanged, IDisposable, IHelp
    {
        private readonly BindingTargetProxy _proxy = new BindingTargetProxy();
        private bool _isModified;

        public UserControlWithBindingProxy()
        {
            DataContextChanged += OnOwnDataContextChanged;
        }

        public BindingTargetProxy Proxy => _proxy;

        public virtual string HelpKeyword => null;

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified != value)
                {
                    _isModified = value;
                    NotifyPropertyChanged(nameof(IsModified));
                }
            }
        }

        private void OnOwnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _proxy.Source = e.NewValue;
        }

        /// <summary>
        /// The content (set by InitializeComponent) gets the proxy as its DataContext.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent is FrameworkElement element)
                element.DataContext = _proxy;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Dispose()
        {
            DataContextChanged -= OnOwnDataContextChanged;
            _proxy.Source = null;
        }
    }
}
