/*
 * Decides whether a binding profile name is allowed for a binding target; callers get a single
 * shared instance whose controller and target are overwritten on every call to the static getter.
 */
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary.Global
{
    public class GlobalBindingsSupportedBy : ISupportedBy
    {
        public GlobalBindingsSupportedBy()
        {

        }
        #region Public Methods        
        /// <summary>
        /// Each call replaces the target on the one shared instance, so an earlier returned
        /// reference then answers for the newest target.
        /// </summary>
        public static GlobalBindingsSupportedBy GetGlobalBindingIsSupportedBy(IController controller, IBindingTarget target)
        {
            if(_instance == null)
            {
                _instance = new GlobalBindingsSupportedBy();
            }
            _instance._controller = controller;
            _instance._target = target;
            return _instance;
        }
        #endregion

        #region ISupportedBy Members
        /// <summary>
        /// Profiles without "Auto" always pass; for a retain target an "Auto" profile must contain
        /// "VR", otherwise it must contain "TABLE" and have nonzero APIAccess. E.g. "AutoVR" passes
        /// for a retain target and fails for any other target.
        /// </summary>
        public bool IsSupportedBy(string profileName)
        {
            if(!profileName.Contains("Auto")) { return true; }
            if(_target == null) { return true; }
            if(_target.IsRetain) { return profileName.Contains("VR"); }
            if(_target.APIAccess != 0u && profileName.Contains("TABLE")) { return true; }
            return false;
        }
        #endregion
        #region Private Attributes
        private IController _controller;
        private IBindingTarget _target;
        private static GlobalBindingsSupportedBy _instance;
        #endregion
    }
}
