/*
 * Writes a drive's configuration tree into an XML element by visiting the components of each
 * module. Serialize stores the target element in CurrentContent and walks the modules recursively.
 * A module with a non-empty ModuleID gets its own Module child element, which becomes the target
 * while that module's components and sub-modules are written; the previous target is restored
 * afterwards. Each component is handed this visitor, and the explicit Visit implementations
 * forward to overridable Write methods. Only the parameter, monitor, tuning, jog, PJog and scope
 * writers add content; the rest just return true.
 */
using System.Xml.Linq;
using static Jalvador.DrivesLib.Models.Monitor;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Configuration
{
    public class XmlWriter : IComponentVisitor<bool>
    {
        /// <summary>
        /// Element that the Write methods append to. It moves down into a Module element while that
        /// module is written and is restored on the way back up, so it only points where output
        /// belongs during a Serialize call.
        /// </summary>
        public XElement CurrentContent { get; private set; }

        public XmlWriter() { }

        /// <summary>
        /// xeContent receives the output and is again CurrentContent once the call returns. The
        /// result is true when every top-level component of the drive reports success.
        /// </summary>
        public bool Serialize(Drive drive, XElement xeContent)
        {
            CurrentContent = xeContent;
            return SerializeCore(drive);
        }

        /// <summary>
        /// Saving oldContent and restoring it at the end keeps sibling modules apart. Without the
        /// restore, the next sibling would be added inside this module's element instead of the
        /// parent's.
        /// </summary>
        private bool SerializeCore(Module module)
        {
            var oldContent = CurrentContent;

            // A module with a null or empty ID adds no wrapper, so its output lands in the
            // parent's element. For example, a module "A" holding a sub-module with an empty ID
            // yields one Module ModuleID="A" element containing the output of both.
            if (!string.IsNullOrEmpty(module.ModuleID))
            {
                XElement xeModule = new XElement("Module", new XAttribute("ModuleID", module.ModuleID));
                oldContent.Add(xeModule);
                CurrentContent = xeModule;
            }

            bool result = true;
            foreach (var item in module.Components)
            {
                // &= rather than && so that every component is still visited after one returns
                // false.
                result &= item.AcceptModuleVisitor(this);
            }

            if (module.Modules != null)
                foreach (var subModule in module.Modules)
                {
                    // The sub-module's return value is not used, so the value returned here
                    // depends only on this module's own components.
                    SerializeCore(subModule);
                }

            CurrentContent = oldContent;
            return result;
        }

        bool IComponentVisitor<bool>.Visit(Component_Parameters module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_Parameters module)
        {
            // The only element built by the writer itself; every other writer adds an element
            // supplied by its component.
            XElement xeParameters = new XElement("Parameters", new XAttribute("ShowSubParameters", module.ShowSubParams));
            CurrentContent.Add(xeParameters);
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Monitor module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_Monitor module)
        {
            // Any exception while building or adding the settings is logged as Fatal and
            // swallowed. The method still returns true, so a failure here does not change what
            // Serialize returns.
            try
            {
                CurrentContent.Add(module.GetMonitorsSettings());
            }
            catch (System.Exception ex)
            {
                Logger.LogMessage(LogMessageType.Fatal, ex.Message, ex);
            }
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Alarms module)
        {
            return Write(module);
        }

        /// <summary>
        /// Writes nothing; a subclass can override this to add alarm content.
        /// </summary>
        protected virtual bool Write(Component_Alarms module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Advanced module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_Advanced module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Tuning module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_Tuning module)
        {
            try
            {
                CurrentContent.Add(module.GetTuningSettings());
            }
            catch (System.Exception ex)
            {
                Logger.LogMessage(LogMessageType.Fatal, ex.Message, ex);
            }
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Jog module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_Jog module)
        {
            try
            {
                CurrentContent.Add(module.SaveSettings());
            }
            catch (System.Exception ex)
            {
                Logger.LogMessage(LogMessageType.Fatal, ex.Message, ex);
            }
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_PJog module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_PJog module)
        {
            try
            {
                CurrentContent.Add(module.SaveSettings());
            }
            catch (System.Exception ex)
            {
                Logger.LogMessage(LogMessageType.Fatal, ex.Message, ex);
            }
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Encoder module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_Encoder module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Info module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_Info module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_State module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_State module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Setup module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_Setup module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Scope module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_Scope module)
        {
            try
            {
                // Unlike the other writers, a null configuration is checked for and skipped, so a
                // scope with nothing stored adds no element.
                XElement settings = module.StoreConfiguration();
                if (settings != null)
                    CurrentContent.Add(settings);
            }
            catch (System.Exception ex)
            {
                Logger.LogMessage(LogMessageType.Fatal, ex.Message, ex);
            }
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_CableBreakProtection module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_CableBreakProtection module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_LED module)
        {
            return Write(module);
        }

        protected virtual bool Write(Component_LED module)
        {
            return true;
        }
    }
}
