/*
 * Builds from an ESI slot description the list of modules allowed in a slot, its translated name,
 * its minimum and maximum instance counts and its default module. Dispose disposes those modules
 * and drops the list.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Jalvador.EtherCATLib.ESI;

namespace Jalvador.EtherCATLib.Models
{
    public class SlotTemplate : IDisposable
    {
        public string DisplayName { get; private set; }

        public uint MinOccurrences { get; private set; }

        public uint MaxOccurrences { get; private set; }

        public IEnumerable<Module> Modules { get; private set; }

        public Module DefaultModule { get; private set; }

        /// <summary>
        /// A module is allowed when its Id equals one of the slot's module idents, both converted
        /// and parsed as numbers, or else when its Class equals one of the slot's module classes;
        /// each module is added at most once, in the order given.
        /// </summary>
        public SlotTemplate(SlotType slot, IEnumerable<Module> modules)
        {
            DisplayName = Device.SelectTranslatedName(slot.Name);
            MinOccurrences = Device.ParseHexDecValue(slot.MinInstances);
            MaxOccurrences = Device.ParseHexDecValue(slot.MaxInstances);

            var _modules = new List<Module>();
            var idents = slot.Items.OfType<SlotTypeModuleIdent>();
            var classes = slot.Items.OfType<SlotTypeModuleClass>();
            if (modules != null)
            {
                foreach (var module in modules)
                {
                    if (idents.FirstOrDefault(i => Device.ParseHexDecValue(Device.EsiHexToEcHex(i.Value, false)) == Device.ParseHexDecValue(module.Id)) != null)
                    {
                        _modules.Add(module);
                    }
                    else if (classes.FirstOrDefault(i => i.Class == module.Class) != null)
                    {
                        _modules.Add(module);
                    }
                }
            }

            Modules = _modules;

            // The default is the first ident marked as default that names an allowed module; when
            // none qualifies the first allowed module is taken, and with no allowed modules
            // DefaultModule stays null.
            foreach (var defaults in idents)
            {
                if (PDOMapping.IsEnabledValue(defaults.Default))
                {
                    DefaultModule = Modules.FirstOrDefault(m => Device.ParseHexDecValue(m.Id) == Device.ParseHexDecValue(Device.EsiHexToEcHex(defaults.Value, false)));
                    if (DefaultModule != null)
                        break;
                }
            }

            if (DefaultModule == null)
                DefaultModule = Modules.FirstOrDefault();
        }

        /// <summary>
        /// The modules are the same objects passed to the constructor, so disposing the template
        /// disposes them too; a second call does nothing because Modules is then null.
        /// </summary>
        public void Dispose()
        {
            if (Modules != null)
            {
                foreach (var module in Modules)
                    module.Dispose();

                Modules = null;
            }
        }
    }
}
