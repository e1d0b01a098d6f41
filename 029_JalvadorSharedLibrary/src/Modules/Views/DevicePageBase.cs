/*
 * Implements a device configuration page around a UI element that is built in advance. CreateView
 * ignores the host and returns that same element on every call. QueryDataInterface exposes the
 * element through whatever interface T it implements.
 */
using System.Windows;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary.Modules.Views
{
    public class DevicePageBase : NameAndIconAggregate, IBaseDeviceConfigPage
    {
        readonly UIElement _view;

        public DevicePageBase(INameAndIconInfoProvider nameAndIcon, IBaseDevice device, bool isAdvanced,
            UIElement uiElement, string helpKeyword,
            IBaseDeviceConfigPage parent)
            : base(nameAndIcon)
        {
            Device = device;
            IsAdvanced = isAdvanced;
            HelpKeyword = helpKeyword;
            _view = uiElement;
            Parent = parent;
        }

        public IBaseDevice Device { get; }
        public bool IsAdvanced { get; }
        public string HelpKeyword { get; }

        public UIElement CreateView(IDevicePageHostControl host)
        {
            return _view;
        }

        public bool QueryDataInterface<T>(out T desiredInterface) where T : class
        {
            // The view itself is queried, so a page offers exactly the interfaces its element
            // implements, and a null view yields false.
            desiredInterface = _view as T;
            return desiredInterface != null;
        }

        public IBaseDeviceConfigPage Parent { get; }
    }
}
