/*
 * Wraps a digital and an analogue IO context so that they only list the lines the current device
 * reports. The nested subclasses override GetLines and send the base line set through the outer
 * GetLines, which returns nothing without a device. Otherwise the outer GetLines asks the device
 * to pick its lines. Changing the device with Clear or InitFromDevice makes both contexts rebuild
 * their lines. Periodic updates reach only contexts that have lines to show.
 */
using System;
using System.Collections.Generic;

using Jalvador.BaseLib;
using System.Windows.Controls;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using System.Runtime.CompilerServices;
using Jalvador.MathLib;

namespace Jalvador.SharedLibrary
{
    public class IntelligentDeviceIOContext : IDisposable
    {
        public IController _controller;
        private IIntelligentIODevice _device;
        private DeviceDigitalIOContext _digital;
        private DeviceAnalogueIOContext _analog;

        public DigitalIOContext Digital { get { return _digital; } }

        public AnalogIOContext Analog { get { return _analog; } }

        public IntelligentDeviceIOContext(IController controller, AsyncActionHelper asyncHelper)
        {
            _controller = controller;
            _digital = new DeviceDigitalIOContext(controller, asyncHelper, this);
            // Description visibility is switched off for both device views.
            _digital.IsDescriptionVisibilityEnabled = false;
            _analog = new DeviceAnalogueIOContext(controller, asyncHelper, this);
            _analog.IsDescriptionVisibilityEnabled = false;
        }

        public void Clear()
        {
            _device = null;
            // With no device, GetLines yields no lines, so InitLines shows an empty list.
            _digital.InitLines();
            _analog.InitLines();
        }

        public void InitFromDevice(IIntelligentIODevice device)
        {
            // The device is stored before the InitLines calls, because rebuilding reads it back
            // through GetLines.
            _device = device;
            _digital.InitLines();
            _analog.InitLines();
        }

        private IEnumerable<IIOLine> GetLines(IEnumerable<IIOLine> all)
        {
            if (_device == null)
                return new IIOLine[0];
            // The device receives the full base line set and returns its own subset.
            return _device.GetDeviceIO(all);
        }

        public void SyncUpdate(ICommunicationsContext context, bool fullUpdate)
        {
            // A context with no displayable lines is skipped entirely for this update.
            if (_digital.HasAnyLinesToDisplay)
                _digital.SyncUpdate(context, fullUpdate);
            if (_analog.HasAnyLinesToDisplay)
                _analog.SyncUpdate(context, fullUpdate);
        }

        public void Dispose()
        {
            // Each field is nulled before disposing, so a repeated Dispose sees null and skips
            // that context. The analogue context is disposed first.
            DeviceAnalogueIOContext analog = _analog;
            _analog = null;
            analog?.Dispose();
            DeviceDigitalIOContext digital = _digital;
            _digital = null;
            digital?.Dispose();
        }

        /// <summary>
        /// The base class still supplies the full line list. This subclass only narrows it through
        /// the owning context's current device.
        /// </summary>
        private class DeviceDigitalIOContext : DigitalIOContext
        {
            private IntelligentDeviceIOContext _context;
            public DeviceDigitalIOContext(IController controller, AsyncActionHelper asyncHelper, IntelligentDeviceIOContext context)
                : base(controller, asyncHelper)
            {
                _context = context;
            }

            protected override IEnumerable<IIOLine> GetLines()
            {
                return _context.GetLines(base.GetLines());
            }
        }

        private class DeviceAnalogueIOContext : AnalogIOContext
        {
            private IntelligentDeviceIOContext _context;
            public DeviceAnalogueIOContext(IController controller, AsyncActionHelper asyncHelper, IntelligentDeviceIOContext context)
                : base(controller, asyncHelper)
            {
                _context = context;
            }

            protected override IEnumerable<IIOLine> GetLines()
            {
                // Same narrowing as the digital view, through the same owning context and device.
                return _context.GetLines(base.GetLines());
            }
        }
    }
}
