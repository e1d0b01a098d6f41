/*
 * Serves as the one shared factory for EtherCAT online tuning windows: each window gets an
 * OnlineTuningControl bound to an OnlineTuningTool_EtherCAT for the combined address it is given.
 * The factory registers the tool under the drives' tools functionality path, and each applied
 * configuration sets whether the tool can be opened.
 */
using Jalvador.DrivesLib.Views.Tools;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// Represents the tool factory to deal with the EtherCAT online tuning tools.
    /// </summary>
    public class OnlineTuningControlToolFactory_EtherCAT : ToolFactoryWithParam<OnlineTuningControl, uint>
    {
        /// <summary>
        /// Windows open at a manually sized 900 by 600 unless another position is supplied.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(System.Windows.SizeToContent.Manual)
        {
            fwidth = 900, fheight = 600
        };

        /// <summary>
        /// The factory lambda receives the combined address and passes it to each tool the control
        /// creates.
        /// </summary>
        private OnlineTuningControlToolFactory_EtherCAT() : base(
            _defaultPosition, 
            (combAddr) => new OnlineTuningControl((c) => new OnlineTuningTool_EtherCAT(c, combAddr)),
            KnownFunctionalities.RestrictedAccess)
        {
            var path = FunctionalityPath.Tools.Clone(FunctionalityPath.IntelligentDrives.Clone(FunctionalityPath.EtherCATDevices.Clone(
                new FunctionalityPath(Properties.Localizable.FunctionalityPathJalvadorDrives,null,null))));
            
            base.RegisterFunctionality(
                CreateToolName(),
                Properties.Localizable.StrOnlineTuningTool, 
                Properties.Localizable.StrOnlineTuningTool, 
                null, path);
        }
        
        /// <summary>
        /// The first read of Instance creates this value and later reads return it.
        /// </summary>
        private static OnlineTuningControlToolFactory_EtherCAT _instance = null;
        
        /// <summary>
        /// Gets the only instance the EtherCAT online tuning tool factory.
        /// </summary>
        public static OnlineTuningControlToolFactory_EtherCAT Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                _instance = new OnlineTuningControlToolFactory_EtherCAT();
                return _instance;
            }
        }
        
        /// <summary>
        /// The base handling runs first, then both open flags follow the Enabled value in the first
        /// item of this key's functionality settings.
        /// </summary>
        protected override void OnApplyConfiguration(string key)
        {
            base.OnApplyConfiguration(key);
            var config = GetFunctionalitySettings(key);
            CanOpen = config.Item1.Enabled;
            CanOpenOnLayoutRestore = config.Item1.Enabled;
        }
    }
}
