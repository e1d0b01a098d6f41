/*
 * Tool window that shows the EtherCAT profiles known for one vendor and product pair. The two
 * 32-bit IDs are packed into one 64-bit key, which the factory uses to name the tool and which the
 * nested tool unpacks again. When the tool wakes, a queued background action looks up the vendor,
 * product and profiles. It publishes them through change-notifying properties to the
 * ProfileDisplayControl placed in the wrapper panel. A count of queued actions decides when the
 * progress log is cleared.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for EtherCATDisplayProfileInfoControl.xaml
    /// </summary>
	public partial class EtherCATDisplayProfileInfoControl : UserControl, IToolControl, IHelp
    {
        /// <summary>
        /// Holds the state shown by ProfileDisplayControl. Each setter raises change notifications
        /// only when the value really changes, and it also notifies the derived flags that depend
        /// on it.
        /// </summary>
        internal class MyTool : Tool<EtherCATDisplayProfileInfoControl>, IEtherCATDisplayProfileInfo
        {
            private NameAndId _vendor;
            private NameAndId _product;
            private ProfileInfo _profileInfo;
            private ProfileInfo[] _profileInfos;

            private AsyncActionHelper _actionHelper = new AsyncActionHelper();

            private readonly UInt32 _vid;
            private readonly UInt32 _pid;
            private int _actionsCount;

            public NameAndId Vendor { get { return _vendor; } set { if (_vendor != value) { _vendor = value; NotifyPropertyChanged("Vendor"); } } }
            public NameAndId Product { get { return _product; } set { if (_product != value) { _product = value; NotifyPropertyChanged("Product"); } } }
            /// <summary>
            /// Checks only the first entry. After the sort in OnWakeUp, that is the entry with the
            /// lowest first axis type.
            /// </summary>
            public bool IsImplemented { get { return _profileInfos != null && _profileInfos.Length != 0 && !(_profileInfos[0].Info.ProfileNo < 0); } }
            public bool HasMultipleProfiles { get { return _profileInfos != null && _profileInfo != null && _profileInfos.Length > 1; } }
            public bool HasMultipleProfilesForMode
            {
                get
                {
                    // Counts the profiles that match this vendor, product and the selected
                    // profile's axis type, with the other two criteria passed as null. The value
                    // is true only when that axis type has alternatives.
                    return _profileInfos != null && _profileInfo != null && _profileInfos.Count(p => p.Info.Match(Vendor.Id, Product.Id, null, _profileInfo.Info.AxisType, null)) > 1;
                }
            }

            public ProfileInfo ProfileInfo { get { return _profileInfo; } set { if (_profileInfo != value) { _profileInfo = value; NotifyPropertyChanged("ProfileInfo"); NotifyPropertyChanged("HasMultipleProfilesForMode"); } } }
            public ProfileInfo[] ProfileInfos { get { return _profileInfos; } set { if (_profileInfos != value) { _profileInfos = value; NotifyPropertyChanged("ProfileInfos"); NotifyPropertyChanged("IsImplemented"); NotifyPropertyChanged("HasMultipleProfiles"); NotifyPropertyChanged("HasMultipleProfilesForMode"); } } }

            /// <summary>
            /// Priorities passed to the action helper; OnWakeUp queues its lookup with
            /// priorityVendors.
            /// </summary>
            const int priorityVendors = 0;
            const int priorityProducts = 1;
            const int priorityProfiles = 2;

            /// <summary>
            /// The reference name is built from the same combined key that OpenToolWindow uses, so
            /// both refer to the same tool.
            /// </summary>
            public MyTool(EtherCATDisplayProfileInfoControl control, ulong combinedId)
                : base(control, _factory, _factory.CreateRefName(combinedId))
            {
                ParseVID_PID(combinedId, out _vid, out _pid);
                Title = Localizable.StrEtherCATProfileDisplay;
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                // The helper is started before any action is queued and stopped again in
                // OnHibernate.
                _actionHelper.Start();

                AsyncExecute((c) =>
                {
                    Vendor = EtherCATStaticData.GetVendor(_vid, c);
                    Product = EtherCATStaticData.GetProduct(_vid, _pid, c);
                    
                    // The import context is used only to look up profile titles and is disposed
                    // once the array is built.
                    using (var esi = new ESIImportContext(null, true, false, string.Empty, _vid, _pid, null, null, true))
                    {
                        var profiles = EtherCATStaticData.GetProfiles(_vid, _pid, c);
                        // The second OrderBy becomes the main sort key, and because LINQ ordering
                        // is stable, ProfileNo breaks ties. For example, (No 2, axis B), (No 1,
                        // axis B) and (No 5, axis A) end up ordered as 5, 1, 2. FirstOrDefault
                        // yields null when there are no profiles.
                        ProfileInfos = profiles.OrderBy(profile => profile.ProfileNo).OrderBy(profile => profile.AxisType[0]).Select(profile => new ProfileInfo(Vendor, Product, profile, null, null, esi.GetProfileTitle(profile), -1)).ToArray();
                        ProfileInfo = ProfileInfos.FirstOrDefault();
                    }
                }, priorityVendors);
            }

            protected override void OnHibernate()
            {
                _actionHelper.Stop();
                // Actions still pending at hibernation would never bring the count to zero, so the
                // log is cleared here instead.
                if (_actionsCount > 0)
                {
                    CancelableOperation.Progress.ClearLog();
                }
                base.OnHibernate();
            }

            public void AsyncExecute(Action<ICommunicationsContext> action, int priority)
            {
                // Incremented before queuing so that the decrement in ExecuteAction balances it.
                _actionsCount++;
                _actionHelper.AddAction<Action<ICommunicationsContext>>(ExecuteAction, action, priority);
            }

            private void ExecuteAction(ICommunicationsContext context, Action<ICommunicationsContext> action)
            {
                action(context);
                // The log is cleared once the last queued action finishes.
                if (--_actionsCount <= 0)
                {
                    CancelableOperation.Progress.ClearLog();
                }
            }
        }

        /// <summary>
        /// Default floating size of the tool window: 380 by 500.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 380, fheight = 500 };
        private static ToolFactoryWithParam<EtherCATDisplayProfileInfoControl, UInt64> _factory = new ToolFactoryWithParam<EtherCATDisplayProfileInfoControl, UInt64>(_defaultPosition, (combId) => new EtherCATDisplayProfileInfoControl(combId));

        public static ToolFactoryWithParam<EtherCATDisplayProfileInfoControl, UInt64> Factory
        {
            get { return _factory; }
        }

        private MyTool _tool;

        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }

        public string HelpKeyword
        {
            get { return "MotionPerfect/EtherCAT_Device_Profile_Info"; }
        }

        public EtherCATDisplayProfileInfoControl(ulong combinedId)
        {
            // The tool must exist before the display control is built, because it is passed in as
            // that control's data source.
            _tool = new MyTool(this, combinedId);

            InitializeComponent();

            var profileDisplayControl = new ProfileDisplayControl(_tool, Visibility.Visible);

            EtherCATDeviceControl_ProfileInfo_Wrapper.Children.Add(profileDisplayControl);
        }

        #region Static Methods

        private static UInt64 CombineVID_PID(uint vid, uint pid)
        {
            // The vendor ID fills the high 32 bits and the product ID the low 32 bits. For
            // example, vid 0x2 and pid 0x10 give 0x0000000200000010.
            return ((UInt64)vid << 32) | (UInt64)pid;
        }

        private static void ParseVID_PID(UInt64 combinedId, out UInt32 vid, out UInt32 pid)
        {
            // Reverses CombineVID_PID: the shift recovers the vendor, and the truncating cast
            // keeps only the low 32 bits as the product.
            vid = (UInt32)(combinedId >> 32);
            pid = (UInt32)combinedId;
        }

        public static void OpenToolWindow(UInt32 vid, UInt32 pid)
        {
            MPSingletons.MainWindow.OpenToolWindow(_factory.CreateRefName(CombineVID_PID(vid, pid)), true);
        }
        #endregion
    }
}
