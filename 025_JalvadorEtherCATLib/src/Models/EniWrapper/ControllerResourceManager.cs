/*
 * Keeps the axes of each slave device in one observable collection per device, with axis indexes
 * treated as unique across all devices. AddAxis either reuses an axis with the requested index,
 * creates one with that index, or, for a negative index, creates one just past the current highest
 * index. GetAxesFor creates an empty collection on first request, so callers and later AddAxis
 * calls share it. DeleteAxis removes the axis and then gives every process data entry of that
 * device still mapped to it a default mapping. Each Axis gets its device's collection as owner,
 * which is where its offset comes from.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Properties;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class ControllerResourceManager
    {
        /// <summary>
        /// The collections stored here are the same objects returned by GetAxesFor and passed to
        /// each Axis as owner, so listeners on a returned collection see later additions and
        /// removals.
        /// </summary>
        private Dictionary<Device, ObservableCollection<Axis>> _axes = new Dictionary<Device, ObservableCollection<Axis>>();

        /// <summary>
        /// Returns the live collection, registering a new empty one for a device seen for the first
        /// time.
        /// </summary>
        public IEnumerable<Axis> GetAxesFor(Device slave)
        {
            ObservableCollection<Axis> axes = null;
            if (_axes.TryGetValue(slave, out axes))
                return axes;

            axes = new ObservableCollection<Axis>();
            _axes[slave] = axes;
            return axes;
        }

        /// <summary>
        /// Does nothing when the device has no collection registered. Mappings are reset by
        /// reference to the axis, whether or not Remove found it.
        /// </summary>
        public void DeleteAxis(Axis axis, Device slave)
        {
            ObservableCollection<Axis> axes = null;
            if (_axes.TryGetValue(slave, out axes))
            {
                axes.Remove(axis);
                SetDefaultMappingsForDeletedAxis(axis, slave);
            }            
        }

        /// <summary>
        /// Walks the Tx and then the Rx process data channels. Each entry whose mapping is an axis
        /// mapping for this very axis gets a new default mapping from its configuration's factory,
        /// built for the entry's remote bit length and direction; with no configuration or factory
        /// the mapping becomes null.
        /// </summary>
        private void SetDefaultMappingsForDeletedAxis(Axis axis, Device slave)
        {
            //find all process variables linked to this axis such that they become unlinked
            if (slave.TxPDO != null)
            {
                foreach (var channel in slave.TxPDO.Channels)
                {
                    foreach (var entry in channel.Entries)
                    {
                        if (entry.Mapping != null)
                        {
                            var axisVar = entry.Mapping as ProcessVariableMappingAXIS;
                            if (axisVar != null)
                            {
                                if (axisVar.Axis == axis)
                                {
                                    if (entry.Config?.MappingFactory != null)
                                    {
                                        entry.Mapping = entry.Config.MappingFactory.CreateDefaultMapping(entry, Pdo.DefaultMapping(entry.BitLenRemote, entry.Config.IsRxPdo), entry.Config.IsRxPdo);
                                    }
                                    else
                                    {
                                        entry.Mapping = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (slave.RxPDO != null)
            {
                foreach (var channel in slave.RxPDO.Channels)
                {
                    foreach (var entry in channel.Entries)
                    {
                        if (entry.Mapping != null)
                        {
                            var axisVar = entry.Mapping as ProcessVariableMappingAXIS;
                            if (axisVar != null)
                            {
                                if (axisVar.Axis == axis)
                                {
                                    if (entry.Config?.MappingFactory != null)
                                    {
                                        entry.Mapping = entry.Config.MappingFactory.CreateDefaultMapping(entry, Pdo.DefaultMapping(entry.BitLenRemote, entry.Config.IsRxPdo), entry.Config.IsRxPdo);
                                    }
                                    else
                                    {
                                        entry.Mapping = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search over all devices; returns the first axis with the given index together
        /// with its device, or null with owner null when no device has it.
        /// </summary>
        public Axis FindAxis(int index, out Device owner)
        {
            owner = null;
            foreach (var slave in _axes.Keys)
            {
                foreach(var axis in _axes[slave])
                {
                    if (axis.AxisIndex == index)
                    {
                        owner = slave;
                        return axis;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A non-negative index already used on another device throws ArgumentException; on the
        /// same device the existing axis is returned. A new non-negative index creates an axis on
        /// this device. A negative index picks one: with axes 0, 1 and 4 on any devices, the new
        /// axis gets 5.
        /// </summary>
        public Axis AddAxis(int index, string controlMode, Device slave)
        {
            Axis preExistingAxis = null;
            if (index >= 0)
            {
                Device owner = null;
                preExistingAxis = FindAxis(index, out owner);
                if (preExistingAxis != null)
                {
                    if (slave != owner)
                        throw new ArgumentException(string.Format(Localizable.StrRequestedAxisIndex_0_AlreadyUsedByAnotherDevice_, index));
                }
            }

            ObservableCollection<Axis> axes = null;
            if (!_axes.TryGetValue(slave, out axes))
            {
                // Registers the device on first use, as GetAxesFor would.
                _axes[slave] = axes = new ObservableCollection<Axis>();
            }

            Axis axis = null;

            if (index >= 0)
            {
                if (preExistingAxis == null)
                {
                    axis = new Axis(index, axes);
                    axes.Add(axis);
                }
                else
                {
                    axis = preExistingAxis;
                }
            }
            else
            {
                //Find the next free index over all devices
                axis = new Axis(NextFreeAxisIndex, axes);
                axes.Add(axis);
            }

            // Also applied to a reused axis, so its earlier control mode is overwritten.
            axis.ControlMode = controlMode;

            return axis;
        }

        /// <summary>
        /// One past the highest index on any device, so 0 when there are no axes; read before the
        /// new axis is added, and gaps left by deleted axes are not filled.
        /// </summary>
        public int NextFreeAxisIndex
        {
            get
            {
                int maxIndex = -1;
                foreach (var slave in _axes.Keys)
                {
                    foreach (var axis in _axes[slave])
                    {
                        if (axis.AxisIndex > maxIndex)
                            maxIndex = axis.AxisIndex;
                    }
                }

                return maxIndex + 1;
            }
        }
    }
    
}
