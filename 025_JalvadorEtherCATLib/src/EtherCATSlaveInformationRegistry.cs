#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Jalvador.EtherCATLib.Interfaces;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;

#endregion Using Directives

namespace Jalvador.EtherCATLib
{
    /// <summary>
    /// Provides a known locations for other libraries
    /// interrogate to determine the EtherCAT devices.
    /// </summary>
    public static class EtherCATSlaveInformationRegistry
    {
        #region Static Private Fields

        /// <summary>
        /// These four stay null until SetKnownObjects is called; they are passed to every EsiFile
        /// built afterwards, so call it before registering files.
        /// </summary>
        static private IEnumerable<ObjectInfo> _knownRxPdoObjects;
        static private IEnumerable<ObjectInfo> _knownTxPdoObjects;
        static private IEnumerable<PDOMappingTemplate> _knownRxPDO;
        static private IEnumerable<PDOMappingTemplate> _knownTxPDO;
        /// <summary>
        /// One shared list for the whole process; every repository instance adds to it and removes
        /// from it.
        /// </summary>
        static private ObservableCollection<EsiFile> _files = new ObservableCollection<EsiFile>();
        /// <summary>
        /// This same list is handed to every EsiFile, so groups gathered from all files collect in
        /// one place.
        /// </summary>
        static private List<Group> _groups = new List<Group>();

        #endregion Static Private Fields

        #region Static Public Methods

        /// <summary>
        /// Sets the known objects.
        /// </summary>
        /// <param name="knownRxPdoObjects">The known rx pdo objects.</param>
        /// <param name="knownTxPdoObjects">The known tx pdo objects.</param>
        static public void SetKnownObjects(IEnumerable<ObjectInfo> knownRxPdoObjects,
                                           IEnumerable<ObjectInfo> knownTxPdoObjects,
                                           IEnumerable<PDOMappingTemplate> knownRxPDO,
                                           IEnumerable<PDOMappingTemplate> knownTxPDO)
        {
            _knownRxPDO = knownRxPDO;
            _knownTxPDO = knownTxPDO;
            _knownRxPdoObjects = knownRxPdoObjects;
            _knownTxPdoObjects = knownTxPdoObjects;
        }

        #endregion Static Public Methods

        #region Static Events

        /// <summary>
        /// Occurs when a <see cref="T:Jalvador.EtherCATLib.Interfaces.IEtherCATSlaveInformation"/> device is added.
        /// </summary>
        static public event EventHandler<IEtherCATSlaveInformation> DeviceAdded;

        static private void RaiseDeviceAdded(IEtherCATSlaveInformation device)
        {
            // A single check of the field; the handler list is copied to no local before the call.
            if (DeviceAdded != null)
            {
                DeviceAdded(null, device);
            }
        }

        /// <summary>
        /// Occurs when a <see cref="T:Jalvador.EtherCATLib.Interfaces.IEtherCATSlaveInformation"/> device is removed.
        /// </summary>
        static public event EventHandler<IEtherCATSlaveInformation> DeviceRemoved;

        static private void RaiseDeviceRemoved(IEtherCATSlaveInformation device)
        {
            if (DeviceRemoved != null)
            {
                DeviceRemoved(null, device);
            }
        }

        #endregion Static Events

        #region Slave Information Files

        /// <summary>
        /// Registers a new ESI file representing an EtherCAT device.
        /// </summary>
        /// <param name="file">The ESI file to add.</param>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        /// <returns>A token which on <see cref="UnregisterSlaveInformation"/> will remove the registration.</returns>
        static public IEtherCATSlaveInformation RegisterSlaveInformation(string file, bool isReadOnly)
        {
            // The EsiFile constructor may throw on a bad file; it is then neither added nor
            // announced.
            EsiFile esiFile = new EsiFile(file, isReadOnly, _knownRxPdoObjects, _knownTxPdoObjects, _knownRxPDO, _knownTxPDO, _groups);

            // Added before the event is raised, so handlers already find the device in
            // SlaveInformation.
            _files.Add(esiFile);

            RaiseDeviceAdded(esiFile);

            return esiFile;
        }

        /// <summary>
        /// Removes a file from the registry.
        /// </summary>
        /// <param name="token">The token.</param>
        static public void UnregisterSlaveInformation(IEtherCATSlaveInformation token)
        {
            // Removes by reference; a token that is not an EsiFile does nothing here, but the
            // event still fires and the token is still disposed.
            _files.Remove(token as EsiFile);
            RaiseDeviceRemoved(token);

            // Disposed only after the event, so DeviceRemoved handlers still receive a usable
            // object.
            if (token is IDisposable)
            {
                ((IDisposable)token).Dispose();
            }
        }

        /// <summary>
        /// Gets the slave information related to all known EtherCAT devices.
        /// </summary>
        /// <value>The slave information.</value>
        static public IEnumerable<IEtherCATSlaveInformation> SlaveInformation
        {
            // Returns the live collection, not a copy; enumerating it while files are added or
            // removed throws.
            get { return _files; }
        }

        /// <summary>
        /// Gets the groups.
        /// </summary>
        /// <value>The groups.</value>
        static public IEnumerable<Group> Groups
        {
            get { return _groups; }
        }

        #endregion Slave Information Files
    }
}
