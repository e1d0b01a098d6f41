using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Asks an EtherCAT device, through the controller, what its CoE object dictionary holds: the
    /// objects it lists and each object's and entry's description. Answers are kept, so a second
    /// question about the same object is answered without the device.
    /// </summary>
    internal class EtherCAT_CoE_InfoService
    {
        /// <summary>
        /// The object list that holds every object of the dictionary.
        /// </summary>
        private const int _listAllObjects = 1;

        private readonly Dictionary<uint, ObjectInfo> _objectInfos = new Dictionary<uint, ObjectInfo>();
        private readonly Dictionary<Tuple<uint, uint>, EntryInfo> _entryInfos = new Dictionary<Tuple<uint, uint>, EntryInfo>();

        public EtherCAT_CoE_InfoService(EtherCATDevice device)
        {
            Device = device;
        }

        public EtherCATDevice Device
        {
            get;
            private set;
        }

        /// <summary>
        /// Runs <paramref name="action"/> with the given context, or in a cancelable operation with
        /// a context of its own when none is given.
        /// </summary>
        public static void ExecuteInContext(ICommunicationsContext context, Action<ICommunicationsContext> action)
        {
            if (context != null)
                action(context);
            else
                CancelableOperation.ExecuteInThread(oc => action(oc), new SimpleCommunicationsContext(), 500);
        }

        /// <summary>
        /// The description of the object at <paramref name="index"/>; null when the device gives
        /// none. With <paramref name="useCache"/> a description already read is returned.
        /// </summary>
        public ObjectInfo GetObjectInfo(uint index, ICommunicationsContext context, bool useCache)
        {
            lock (_objectInfos)
            {
                if (useCache && _objectInfos.TryGetValue(index, out ObjectInfo cached))
                    return cached;
            }

            if (Device == null || !ExecuteGetCoEObjectInfo(Device.ModuleControl.Module.Controller.CommandQueue, Device.Slot, Device.Position, index, out ObjectInfo info, context))
                return null;

            lock (_objectInfos)
                _objectInfos[index] = info;
            return info;
        }

        /// <summary>
        /// The description of the entry at <paramref name="index"/>:<paramref name="subIndex"/>;
        /// null when the device gives none.
        /// </summary>
        public EntryInfo GetEntryInfo(uint index, uint subIndex, ICommunicationsContext context, bool useCache)
        {
            var key = Tuple.Create(index, subIndex);
            lock (_entryInfos)
            {
                if (useCache && _entryInfos.TryGetValue(key, out EntryInfo cached))
                    return cached;
            }

            if (Device == null || !ExecuteGetCoEObjectEntryInfo(Device.ModuleControl.Module.Controller.CommandQueue, Device.Slot, Device.Position, index, subIndex, out EntryInfo info, context))
                return null;

            lock (_entryInfos)
                _entryInfos[key] = info;
            return info;
        }

        /// <summary>
        /// The indices of the objects the device lists; null when it lists none.
        /// </summary>
        public uint[] GetKnownObjects(ICommunicationsContext context)
        {
            if (Device == null || !ExecuteGetCoEObjectsList(Device.ModuleControl.Module.Controller.CommandQueue, Device.Slot, Device.Position, _listAllObjects, out uint[] objects, context))
                return null;
            return objects;
        }
    }
}
