/*
 * Tree-node view model that wraps one model object. It supplies a display name via a callback, an
 * icon key that switches to error or warning icons when the object is an IErrorLog, a lazily built
 * view, and child nodes. Children start from the given list. After that, the handler callback
 * maintains them whenever the observed source collection raises CollectionChanged, and it receives
 * the child collection and resource dictionary to change. Dispose removes both subscriptions,
 * disposes children recursively and removes the icon this node registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public class ENIElementViewModel : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Computes the node's display name from its data context.
        /// </summary>
        public delegate string ENIElementNameProvider(object dataContext);
        /// <summary>
        /// Called for each change of the observed source, including the initial Reset raised in the
        /// constructor. It adds, removes or rebuilds entries in the given child collection.
        /// </summary>
        public delegate void ENIElementViewModelHandler(object source, NotifyCollectionChangedEventArgs e, ObservableCollection<ENIElementViewModel> collection, ResourceDictionary resources);

        ObservableCollection<ENIElementViewModel> _children = new ObservableCollection<ENIElementViewModel>();
        object _dataContext;
        INotifyCollectionChanged _source;
        ENIElementViewModelHandler _handler;
        ENIElementNameProvider _nameProvider;
        Func<FrameworkElement> _viewFactory;
        FrameworkElement _view;
        ResourceKey _iconKey;
        ImageSource _image;
        ResourceDictionary _resources;
        IErrorLog _errorLog;

        public ENIElementViewModel(ENIElementNameProvider nameProvider, object dataContext, IEnumerable childrenSource,
            IEnumerable<ENIElementViewModel> children, ENIElementViewModelHandler handler,
            Func<FrameworkElement> viewFactory, ResourceKey iconKey, ImageSource imageSource = null, ResourceDictionary resources = null)
        {
            _nameProvider = nameProvider;
            _dataContext = dataContext;
            _handler = handler;
            _viewFactory = viewFactory;
            _iconKey = iconKey;
            _image = imageSource;
            _resources = resources;

            _errorLog = _dataContext as IErrorLog;
            if (_errorLog != null)
            {
                _errorLog.PropertyChanged += OnErrorLogPropertyChanged;
            }

            // A supplied image is registered in `_resources` under a key built from the display
            // name, replacing the iconKey argument. For example, the name "Drive1" gives
            // "Icon_Drive1". An existing entry under that key is kept, so nodes with the same name
            // share the first image. This path needs `_resources` to be non-null.
            if (_image != null)
            {
                var name = string.Format("Icon_{0}", DisplayName);
                _iconKey = new ComponentResourceKey(typeof(ENIElementNameProvider), name);
                if (!_resources.Contains(_iconKey))
                    _resources.Add(_iconKey, _image);
            }

            if (children != null)
                foreach (var child in children)
                    _children.Add(child);

            // childrenSource takes precedence, and a data context that is itself observable is the
            // fallback. The synthetic Reset lets the handler fill the children from the current
            // contents right away.
            _source = childrenSource as INotifyCollectionChanged ?? _dataContext as INotifyCollectionChanged;
            if (_source != null)
            {
                _source.CollectionChanged += OnSourceCollectionChanged;
                OnSourceCollectionChanged(_source, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void OnErrorLogPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to error or warning state affect the icon and tooltip text; other
            // property changes are ignored.
            if (e.PropertyName == nameof(IErrorLog.IsInError) ||
                e.PropertyName == nameof(IErrorLog.HasWarning))
            {
                NotifyPropertyChanged(nameof(IconKey));
                NotifyPropertyChanged(nameof(ErrorDescription));
            }
        }

        public void Dispose()
        {
            if (_errorLog != null)
            {
                _errorLog.PropertyChanged -= OnErrorLogPropertyChanged;
                _errorLog = null;
            }

            if (_source != null)
            {
                _source.CollectionChanged -= OnSourceCollectionChanged;
                _source = null;
            }

            foreach (var child in _children)
                child.Dispose();

            // `_errorLog` was cleared above, so IconKey here returns the key stored in the
            // constructor rather than an error or warning icon. Without that order, the wrong
            // resource would be removed.
            if (_image != null && _resources != null && IconKey != null)
            {
                _resources.Remove(IconKey);
                _resources = null;
            }

            _children.Clear();
            _nameProvider = null;
            _dataContext = null;
            _handler = null;
            _viewFactory = null;
            _view = null;
            _iconKey = null;
            _image = null;
        }

        public FrameworkElement View
        {
            get
            {
                // Built on first access only, then cached. Its DataContext is the wrapped object,
                // not this view model. Returns null when no factory was given.
                if(_view == null && _viewFactory != null)
                {
                    _view = _viewFactory();
                    _view.DataContext = DataContext;
                }

                return _view;
            }
        }

        public ResourceKey IconKey
        {
            get
            {
                // Error outranks warning; with neither, the node's own icon key is returned.
                if(_errorLog != null)
                {
                    if (_errorLog.IsInError)
                        return IconSet.CompileError;
                    if (_errorLog.HasWarning)
                        return IconSet.Warning_16;
                }

                return _iconKey;
            }
        }

        public string ErrorDescription
        {
            get
            {
                // Objects without an error log show their name; otherwise the log's messages are
                // joined with newlines.
                if(_errorLog == null)
                    return DisplayName;

                return _errorLog.ErrorLog.Format(System.Environment.NewLine, e => e.Message);
            }
        }

        public object DataContext
        {
            get { return _dataContext; }
        }

        public string DisplayName
        {
            // Not cached; the provider runs on every read.
            get { return _nameProvider(_dataContext); }
        }

        public IEnumerable<ENIElementViewModel> Children
        {
            get { return _children; }
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Does nothing when no handler was given.
            if (_handler != null)
                _handler(sender, e, _children, _resources);
        }
    }
}
