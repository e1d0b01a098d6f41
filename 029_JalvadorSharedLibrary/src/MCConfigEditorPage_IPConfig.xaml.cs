/*
 * A WPF user control that edits three IP-address configuration parameters (address, netmask and
 * gateway) and registers itself with a UI factory so a host can create it. Install registers the
 * static PageFactory, whose creator maps a key to a shared MyFactory. That factory's CreatePage
 * builds each page. The constructor creates the three parameter objects and sets the control as
 * its own DataContext before InitializeComponent, so the XAML bindings find them. Initialize must
 * then bind each parameter to an editor context. The editing state is simply the control's
 * IsEnabled.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for MCConfigEditorPage_IPConfig.xaml
    /// </summary>
    public partial class MCConfigEditorPage_IPConfig : UserControl, IMCConfigEditorPage, IXmlSerializable, INotifyPropertyChanged
    {
        public static void Install(IComponentHost host)
        {
            // Calls Register on the one static PageFactory instance that Factory exposes.
            Factory.Register();
        }

        public static UIFactory Factory => _instance;

        private static UIFactory _instance = new PageFactory();
        class PageFactory : UIFactory
        {
            const string McConfigPageKey = "McConfigPageKey";
            public PageFactory()
            {
                // The creator returns the shared MyFactory rather than a page, so pages come from
                // that factory's CreatePage.
                AddUICreator("App.McConfigPage", McConfigPageKey, () => Singleton<MyFactory>.Instance);
            }
        }
        class MyFactory : IMCConfigEditorPageFactory
        {
            public IMCConfigEditorPage CreatePage(IController controller)
            {
                // Each call returns a new, separate page, and the controller is not passed to it.
                return new MCConfigEditorPage_IPConfig();
            }
        }
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public MCConfigEditorPage_IPConfig()
        {
            // These objects are created before InitializeComponent, so bindings to IPAddress,
            // SubNet and Gateway see non-null values.
            _ipAddress = new TypedMCConfigParameter_IPAddress("IP_ADDRESS");
            _subNet = new TypedMCConfigParameter_IPAddress("IP_NETMASK");
            _gateway = new TypedMCConfigParameter_IPAddress("IP_GATEWAY");

            // Set context:
            this.DataContext = this;

            // Initialize the UI:
            InitializeComponent();
        }
        public TypedMCConfigParameter_IPAddress IPAddress
        {
            get
            {
                return _ipAddress;
            }
        }
        public TypedMCConfigParameter_IPAddress Gateway
        {
            get
            {
                return _gateway;
            }
        }
        public TypedMCConfigParameter_IPAddress SubNet
        {
            get
            {
                return _subNet;
            }
        }

        /// <summary>
        /// Call this after construction; until it runs, the three parameters have no editor
        /// context.
        /// </summary>
        public void Initialize(IMCConfigParameterEditor context)
        {
            IPAddress.BindToContext(context);
            Gateway.BindToContext(context);
            SubNet.BindToContext(context);
        }

        public bool IsEditing
        {
            get
            {
                return IsEnabled;
            }
            set
            {
                // The comparison skips the assignment when the requested state already matches
                // IsEnabled.
                if (value != IsEnabled)
                {
                    IsEnabled = value;
                }
            }
        }

        private TypedMCConfigParameter_IPAddress _ipAddress;
        private TypedMCConfigParameter_IPAddress _gateway;
        private TypedMCConfigParameter_IPAddress _subNet;

        public string Category => Localizable.StrIPConfiguration;

        public UIElement UI => this;

        public void FillToolBar(ToolBar control)
        {
        }

        public void ClearToolBar(ToolBar control)
        {
        }

        public void FromXml(XElement element)
        {
        }

        public XElement ToXml(string elementName)
        {
           return null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
