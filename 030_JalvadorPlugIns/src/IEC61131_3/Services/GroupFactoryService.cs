/*
 * Registers the IEC task and library item groups together. The _isRegistered flag makes a repeated
 * Register or Unregister do nothing until the opposite call has run.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    internal class GroupFactoryService : IFactoryBase
    {
        private bool _isRegistered;
        public bool IsRegistered { get => _isRegistered; }

        public void Register()
        {
            if (!IsRegistered)
            {
                ItemGroupIecTasks.Register();
                ItemGroupIecLibraries.Register();
                _isRegistered = true;
            }
        }

        public void Unregister()
        {
            if (IsRegistered)
            {
                ItemGroupIecTasks.Unregister();
                ItemGroupIecLibraries.Unregister();
                _isRegistered = false;
            }
        }
    }
}
