using System;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.ToolBox;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    /// <summary>
    /// One toolbox entry per device description. Dragging it hands over only the Id string under
    /// CLIPBOARD_FORMAT.
    /// </summary>
    class ENIToolBoxComponentDevice : NotifyPropertyChangedBase, IToolBoxComponent, IDragDropSource, IDisposable
    {
        #region Field

        private Device _device;
        private Boolean _isSelected;
        private IFindReplaceTextParams _filter;
        private Boolean _isVisible = true;
        private Boolean _matchesFilter = true;
        private ResourceDictionary _resources;
        private ResourceKey _iconKey;

        public static readonly String CLIPBOARD_FORMAT = "ENI.Toolbox.Device";

        #endregion

        #region Contructors

        /// <summary>
        /// Constructs the ENIToolBoxComponentDevice.
        /// </summary>
        /// <param name="device">device shown by the toolbox item</param>
        /// <param name="resources">resource dictionary holding the device image</param>
        public ENIToolBoxComponentDevice(Device device, ResourceDictionary resources)
        {
            _device = device;
            _resources = resources;
        }

        #endregion

        #region Destructor

        /// <summary>
        /// After Dispose, _device is null, so Name, Keyword, Comment, Description and Id throw
        /// NullReferenceException. IconKey falls back to the generic icon.
        /// </summary>
        public void Dispose()
        {
            // Because some of the content is async loaded the lifetime of this object in a Resource Dictionary
            // is not a suitable way to know when the item is no longer needed.  And Since this toolbox item then
            // indirectly references Resources causing the assembly to never get unloaded we need to clear the 
            // Resource Dictionary.
            if ( _resources != null && _iconKey != null )
                _resources.Remove( _iconKey );
            _resources = null;
            _iconKey = null;
            _device = null;
        }
        #endregion

        #region Properties

        #region IToolBoxItem Members

        public string Keyword
        {
            get { return Name; }
        }

        /// <summary>
        /// Item is selected or not.
        /// </summary>
        public Boolean IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if ( _isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Item is visible or not.
        /// </summary>
        public Boolean IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if(_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// Item is enabled or not.
        /// </summary>
        public Boolean IsEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Comment of the item.
        /// </summary>
        public string Comment 
        {
            get { return _device.DisplayName; }
        }

        /// <summary>
        /// Description of the item.
        /// </summary>
        public string Description 
        {
            get { return _device.DisplayName; }
        }

        /// <summary>
        /// Filter of the item.
        /// </summary>
        public IFindReplaceTextParams Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                if ( _filter == value )
                    return;
                _filter = value;
                NotifyPropertyChanged( "Filter" );
                // Only a null filter matches everything; an empty or whitespace search string
                // matches nothing. && binds tighter than ||, so a null filter returns before
                // SearchString is read. Case is ignored, e.g. "servo" matches "Servo Drive".
                _matchesFilter = _filter == null || !string.IsNullOrWhiteSpace( _filter.SearchString ) && Name.ToUpperInvariant().Contains( _filter.SearchString.ToUpperInvariant() ); 
                NotifyPropertyChanged( "MatchesFilter" );
            }
        }

        public bool MatchesFilter
        {
            get
            {
                return _matchesFilter;
            }
        }

        #endregion

        #region Icon

        public ResourceKey IconKey
        {
            get
            {
                if ( _device != null && _device.ProductImage != null )
                {
                    if(_iconKey == null)
                    {
                        // The key is derived from Id, so devices with equal vendor, product code
                        // and revision share one resource entry. The first image added stays, and
                        // disposing any one of them removes the shared entry.
                        var keyName = Id + "_image";
                        _iconKey = new ComponentResourceKey(typeof(ENIElementViewModel.ENIElementNameProvider), keyName);
                        if ( _resources.Contains( _iconKey ) == false)
                        {
                            // The image is added on first read of IconKey, not in the constructor,
                            // so Dispose has something to remove only after the icon was
                            // requested.
                            _resources.Add(_iconKey, _device.ProductImage);
                        }
                    }
                    return _iconKey;
                }

                // Devices without a product image use the generic servo drive icon.
                return IconSet.ServoDrive_16;
            }
        }
        #endregion

        #region IDragDropSource Members

        public string Id
        {
            // Formats as "vendor:product:revision"; for example VendorID 2, ProductCode 100 and
            // Revision 1 give "2:100:1".
            get { return string.Format( "{0}:{1}:{2}", _device.VendorID, _device.ProductCode, _device.Revision ); }
        }

        public string Name
        {
            get { return _device.DisplayName; }
        }

        public string HelpKeyword
        {
            get { return string.Empty; }
        }
        #endregion
        #endregion

        #region Methods

        public void DoDragDrop( DependencyObject source )
        {
            // Drop targets receive only the Id text and must look the device up from it.
            DragDropHelper.DoDragDropText(source, Id, CLIPBOARD_FORMAT);
        }
        #endregion
    }
}
