using System;
using System.Text;
using System.Linq;
using System.Windows;

using Jalvador.SharedLibrary.XSD;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public class ControllerModule: IDisposable
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ControllerModule(IController ctrl, int id, string versionFPGA, int slot, int position)
        {
            if (ctrl == null)
            {
                throw new ArgumentNullException("ctrl");
            }

            Controller = ctrl;
            // The lookup does not return null for an unknown id, so the code compares IDs. A
            // mismatched ID is only logged and construction continues with that static data.
            StaticData = XSD.moduleDataHelper.GetModuleByType(ctrl.ProductId, id);
            if (StaticData.ID != id)
            {
                Logger.LogMessage(LogMessageType.Message,
                    string.Format(Localizable.StrNoStaticModuleInfoForModuleWithID_0_, id));
            }
            Id = id;
            Slot = slot;
            VersionFPGA = versionFPGA;
            Position = position;

            // Resource strings take priority over static XML data, which in turn takes priority
            // over the "unknown" text. The keys are "module_{id}" and "module_{id}_s".
            Name = ControllerModules.ResourceManager.GetString(string.Format("module_{0}", id));
            if (Name == null)
            {
                if (StaticData.DescriptionSpecified)
                    Name = StaticData.Description;
                else
                   Name = ControllerModules.ResourceManager.GetString("module_Unknown");
            }

            ShortName = ControllerModules.ResourceManager.GetString(string.Format("module_{0}_s", id));
            if (ShortName == null)
            {
                if(StaticData.ShortDescriptionSpecified)
                    ShortName = StaticData.ShortDescription;
                else
                    ShortName = ControllerModules.ResourceManager.GetString("module_Unknown_s");
            }

            // This is zero-padded to three digits, so product number 7 becomes "P007". A missing
            // or non-positive number gives null.
            ProductNumber = StaticData.ProductNumberSpecified && StaticData.ProductNumber > 0 ? string.Format("P{0:d3}", StaticData.ProductNumber) : null;
            // The control is created last, because it receives the fully initialized module.
            Control = ModuleDescriptorRegistry.SafeCreateModuleControl(this);
        }

        /// <summary>
        /// Parent controller.
        /// </summary>
        public IController Controller{ get; private set; }

        /// <summary>
        /// Full module name from resources.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Short module name from resources.
        /// </summary>
        public string ShortName { get; private set; }

        /// <summary>
        /// Module product number from static data.
        /// </summary>
        public string ProductNumber { get; private set; }

        /// <summary>
        /// Module ID.
        /// Zero for embedded, positive values for base/ex modules.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Module load slot.
        /// </summary>
        public int Slot { get; private set; }

        /// <summary>
        /// Module position on expansion bus.
        /// </summary>
        public int Position { get; private set; }

        /// <summary>
        /// Indicates that module is located on expansion bus - not embedded in controller.
        /// </summary>
        public bool IsExternal
        {
            get
            {
                // A negative Position marks an embedded module.
                return Position >= 0; 
            }
        }

        /// <summary>
        /// Module FPGA version.
        /// </summary>
        public string VersionFPGA { get; private set; }

        /// <summary>
        /// Static information from XML.
        /// </summary>
        public XSD.Modules_t.Module_t StaticData { get; private set; }

        /// <summary>
        /// ModuleView, it's used to access module specific controller member when online:
        /// e.g: ctrlModule.Control.axis[0].aoFcmdOut.FShortCircuit
        /// </summary>
        public IControllerModuleControl Control { get; private set; }

        /// <summary>
        /// SetSlot Update.
        /// </summary>
        public void SetSlot(int slot)
        {
            Slot = slot;
        }

        public void Dispose()
        {
            // The property is cleared before disposing, so a second Dispose does nothing.
            var c = Control;
            Control = null; 
            if (c != null)
                c.Dispose();
        }


    }
}
