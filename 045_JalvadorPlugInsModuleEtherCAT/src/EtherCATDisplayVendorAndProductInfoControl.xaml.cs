using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// The tool window that browses the EtherCAT device database of the controller (its EC_EXTEND
    /// and built-in devices): the known vendors, the products of the vendor picked and, for a
    /// product, its profiles in <see cref="EtherCATDisplayProfileInfoControl"/>.
    /// </summary>
    public partial class EtherCATDisplayVendorAndProductInfoControl : UserControl, IToolControl
    {
        /// <summary>
        /// Reads the vendors when the window wakes and the products of each vendor picked, in the
        /// background through the controller's communications.
        /// </summary>
        internal class MyTool : Tool<EtherCATDisplayVendorAndProductInfoControl>
        {
            private readonly AsyncActionHelper _actionHelper = new AsyncActionHelper();
            private IEnumerable<NameAndId> _vendors = Enumerable.Empty<NameAndId>();
            private IEnumerable<NameAndId> _products = Enumerable.Empty<NameAndId>();
            private NameAndId _vendor;
            private NameAndId _product;

            public MyTool(EtherCATDisplayVendorAndProductInfoControl control)
                : base(control, _factory)
            {
                Title = "EtherCAT devices";
            }

            public IEnumerable<NameAndId> Vendors
            {
                get { return _vendors; }
                private set { _vendors = value; NotifyPropertyChanged(nameof(Vendors)); }
            }

            public IEnumerable<NameAndId> Products
            {
                get { return _products; }
                private set { _products = value; NotifyPropertyChanged(nameof(Products)); }
            }

            /// <summary>
            /// The vendor picked; picking one reads its products.
            /// </summary>
            public NameAndId Vendor
            {
                get { return _vendor; }
                set
                {
                    if (_vendor != value)
                    {
                        _vendor = value;
                        NotifyPropertyChanged(nameof(Vendor));
                        Product = null;
                        Products = Enumerable.Empty<NameAndId>();
                        if (value != null)
                        {
                            uint vid = value.Id;
                            _actionHelper.AddAction(c => ReadProducts(c, vid), 1);
                        }
                    }
                }
            }

            public NameAndId Product
            {
                get { return _product; }
                set
                {
                    if (_product != value)
                    {
                        _product = value;
                        NotifyPropertyChanged(nameof(Product));
                    }
                }
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                _actionHelper.Start();
                _actionHelper.AddAction(c => Vendors = EtherCATStaticData.GetVendors(c).OrderBy(v => v.Name).ToList(), 0);
            }

            protected override void OnHibernate()
            {
                _actionHelper.Stop();
                base.OnHibernate();
            }

            private void ReadProducts(ICommunicationsContext context, uint vid)
            {
                var products = EtherCATStaticData.GetProducts(vid, context).OrderBy(p => p.Name).ToList();
                // Another vendor may have been picked meanwhile.
                if (_vendor != null && _vendor.Id == vid)
                    Products = products;
            }

            /// <summary>
            /// Opens the profiles of the product picked.
            /// </summary>
            public void ShowProfiles()
            {
                if (_vendor != null && _product != null)
                    EtherCATDisplayProfileInfoControl.OpenToolWindow(_vendor.Id, _product.Id);
            }
        }

        private static readonly ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 480, fheight = 400 };
        private static readonly ToolFactory<EtherCATDisplayVendorAndProductInfoControl> _factory = new ToolFactory<EtherCATDisplayVendorAndProductInfoControl>(_defaultPosition);

        public static ToolFactory<EtherCATDisplayVendorAndProductInfoControl> Factory => _factory;

        private readonly MyTool _tool;

        public EtherCATDisplayVendorAndProductInfoControl()
        {
            _tool = new MyTool(this);
            InitializeComponent();
        }

        public ITool Tool => _tool;

        public IInputElement DefaultFocusedElement => null;

        public string HelpKeyword => "MotionPerfect/EtherCAT_Device_Profile_Info";

        private void OnShowProfilesClick(object sender, RoutedEventArgs e)
        {
            _tool.ShowProfiles();
        }

        private void OnProductDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _tool.ShowProfiles();
        }
    }
}
