/*
 * Represents one slot of a modular device: a SlotTemplate lists the modules allowed in it, and
 * assigning a module stores a clone, points that clone back at this slot, exposes its Rx and Tx
 * PDO templates and asks the device to update its SDOs. The slot's index and offsets come from its
 * position in the device's Slots collection, so the slot listens to that collection and announces
 * those values again whenever it changes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;

using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Properties;
using Jalvador.EtherCATLib.Interfaces;

namespace Jalvador.EtherCATLib.Models
{
    public class Slot : NotifyPropertyChangedBase
    {
        Module _module;

        /// <summary>
        /// The device must be non-null, since its Slots collection is subscribed to first. The
        /// template's default module, when there is one, is assigned at once, which also asks the
        /// device to update its SDOs.
        /// </summary>
        public Slot(SlotTemplate template,Device device)
        {
            this.Device = device;
            this.Device.Slots.CollectionChanged += OnDeviceSlotsChanged;
            Template = template;            

            //By default choose the first module associated
            if(Template.DefaultModule != null)
                this.Module = Template.DefaultModule;
        }

        void OnDeviceSlotsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("SlotIndex");
            NotifyPropertyChanged("SlotIndexOffset");
            NotifyPropertyChanged("SlotPdoEntryOffset");
        }

        public SlotTemplate Template { get; private set; }       

        /// <summary>
        /// The setter accepts only one of the template's modules, or null to empty the slot. The
        /// old clone is released from this slot and the new value is cloned, so each slot owns its
        /// own copy and the getter returns that clone, not the object passed in.
        /// </summary>
        public Module Module
        {
            get
            {
                return _module;
            }
            set
            {
                if (_module != value)
                {
                    if (value != null && !this.Template.Modules.Contains(value))
                        throw new ArgumentException("Invalid module specified");

                    if (_module != null)
                    { 
                        _module.AssignSlot(null);
                    }

                    _module = value != null ? value.Clone() : null;

                    if (_module != null)
                    {
                        _module.AssignSlot(this);
                    }

                    RxPDOMappings = _module != null ? _module.RxPDO : null;
                    TxPDOMappings = _module != null ? _module.TxPDO : null;

                    NotifyPropertyChanged("Module");
                    NotifyPropertyChanged("ModuleId");

                    UpdateSDO();
                }
            }
        }

        /// <summary>
        /// The setter does nothing when the text equals the current id; otherwise it compares ids
        /// after parsing both with Device.ParseHexDecValue rather than as text, and throws
        /// ArgumentException when no template module matches.
        /// </summary>
        public string ModuleId
        {
            get
            {
                if (_module == null)
                    return String.Empty;

                return _module.Id;
            }
            set
            {
                if (ModuleId != value)
                {
                    var module = Template.Modules.FirstOrDefault(m => Device.ParseHexDecValue(m.Id) == Device.ParseHexDecValue(value));
                    if (module == null)
                        throw new ArgumentException(string.Format(Localizable.StrModuleWithID_0_NotFound, value));

                    this.Module = module;
                }
            }
        }

        /// <summary>
        /// A slot not in the collection gets IndexOf -1, which the cast turns into uint.MaxValue.
        /// </summary>
        public uint SlotIndex
        {
            get
            {
                return (uint)this.Device.Slots.IndexOf(this);
            }
        }

        /// <summary>
        /// Example: slot 2 with a SlotPdoIncrement of 16 gives 32.
        /// </summary>
        public uint SlotIndexOffset
        {
            get
            {
                return this.SlotIndex * this.Device.SlotPdoIncrement;
            }
        }

        /// <summary>
        /// Example: slot 3 with a SlotIndexIncrement of 16 gives 48.
        /// </summary>
        public uint SlotPdoEntryOffset
        {
            get
            {
                return this.SlotIndex * this.Device.SlotIndexIncrement;
            }
        }

        public uint SlotPdoEntryOffsetBase
        {
            get
            {
                return this.Device.SlotIndexIncrement;
            }
        }

        public Device Device { get; private set; }
        public IEnumerable<PDOMappingTemplate> RxPDOMappings { get; private set; }
        public IEnumerable<PDOMappingTemplate> TxPDOMappings { get; private set; }

        void UpdateSDO()
        {
            this.Device.UpdateSDO();
        }
    }
}
