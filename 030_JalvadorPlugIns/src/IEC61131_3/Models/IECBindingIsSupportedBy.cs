/*
 * Decides whether an IEC profile name fits a controller and an optional binding target, using one
 * shared instance whose controller and target are overwritten on each factory call. Names
 * containing "Auto" are judged by the target's retain and API access settings; other names by the
 * function block filter service.
 */
using System;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class IECBindingIsSupportedBy : ISupportedBy
    {
        private static IECBindingIsSupportedBy _instance;
        private IController _controller;
        private IBindingTarget _bindingTarget;

        public IECBindingIsSupportedBy()
        {

        }
        public IECBindingIsSupportedBy(IBindingTarget bindingTarget)
        {
            _bindingTarget = bindingTarget;
        }

        public static IECBindingIsSupportedBy GetIECBindingIsSupportedBy(IController controller, IBindingTarget bindingTarget = null)
        {
            if (_instance == null)
            {
                _instance = new IECBindingIsSupportedBy(bindingTarget);
            }
            // Both fields are replaced on every call, so earlier holders of the instance see the
            // new controller and target.
            _instance._controller = controller;
            _instance._bindingTarget = bindingTarget;
            return _instance;
        }

        public bool IsSupportedBy(string profileName)
        {
            // A null controller skips the filter check. A non-"Auto" name that fails the filter
            // returns false.
            if (_controller == null || ServiceManager.GetService<SupportedFunctionBlocksFilter>().SupportsIECProfile(_controller, profileName))
            {
                if (!profileName.Contains("Auto"))
                {
                    return true;
                }
            }
            if (profileName.Contains("Auto"))
            {
                if (_bindingTarget == null)
                {
                    return true;
                }
                if (_bindingTarget.IsRetain)
                {
                    return profileName.Contains("VR");
                }
                // Example: a non-retain target with API access enabled accepts "AutoTABLE" but not
                // "AutoVR".
                return _bindingTarget.APIAccess != apiaccess_t.disable && profileName.Contains("TABLE");
            }
            return false;
        }
    }
}
