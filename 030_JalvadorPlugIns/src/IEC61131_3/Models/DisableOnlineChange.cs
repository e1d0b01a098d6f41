/*
 * Turns online change off on a ContainerTask's settings for the span of a using block. The
 * constructor switches it off and applies only if it was on, and Dispose switches it back on and
 * applies only in that case. Clearing the container makes a second Dispose do nothing.
 */
using System;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class DisableOnlineChange : IDisposable
    {
        private bool _wasEnabled = false;
        private ContainerTask _container;
        public DisableOnlineChange(IECContainer container)
        {
            _container = container as ContainerTask;
            if (_container != null)
            {
                _wasEnabled = _container.Settings.IsOnlineChangeEnabled;
                if (_wasEnabled)
                {
                    _container.Settings.IsOnlineChangeEnabled = false;
                    _container.Settings.Apply();
                }
            }
        }

        public void Dispose()
        {
            if (_wasEnabled && _container is not null)
            {
                _container.Settings.IsOnlineChangeEnabled = true;
                _container.Settings.Apply();
                _container = null;
            }
        }
    }
}
