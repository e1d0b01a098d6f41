/*
 * Loads saved settings from an XML tree back into a drive's module tree, using the visitor pattern
 * over the components of each module. Deserialize stores the root element in CurrentContent, and
 * DeserializeCore then walks the drive and its sub-modules recursively. For each module that has a
 * ModuleID, it narrows CurrentContent to the child Module element whose ModuleID attribute
 * matches, and restores it once that module is done. Each component is visited through
 * AcceptModuleVisitor, which lands in an explicit Visit method and then in a protected virtual
 * Read overload for that component kind. Each Read loads from CurrentContent, so Read is only
 * meaningful while the walk has it set.
 */
using System.Xml.Linq;
using Jalvador.SharedLibrary;


namespace Jalvador.DrivesLib.Models.Configuration
{
    public class XmlReader : IComponentVisitor<bool>
    {
        /// <summary>
        /// The element the Read methods load from. Deserialize sets it, DeserializeCore narrows it
        /// per module and puts it back afterwards, so its value between calls is the root element
        /// last passed in.
        /// </summary>
        public XElement CurrentContent { get; private set; }

        public XmlReader()
        {
        }

        /// <summary>
        /// xeContent must be the element whose Module children describe the drive. The result
        /// combines only the drive's own components; sub-modules are walked but their results are
        /// dropped.
        /// </summary>
        public bool Deserialize(Drive drive, XElement xeContent)
        {
            CurrentContent = xeContent;
            return DeserializeCore(drive);
        }

        private bool DeserializeCore(Module module)
        {
            // Saved so that once this module and its sub-modules are done, sibling modules and the
            // caller look up their Module elements in the parent element again.
            var prevContent = CurrentContent;
            // A module without a ModuleID reads from the parent's element. So does a module whose
            // ID matches no Module child, because CurrentContent is left unchanged.
            if (!string.IsNullOrEmpty(module.ModuleID))
            {
                var xeModStates = prevContent.Elements("Module");
                if (xeModStates != null)
                {
                    foreach (var xeModState in xeModStates)
                    {
                        var attribute = xeModState.Attribute("ModuleID");
                        // Only the first matching element is used, and the attribute must equal
                        // the ModuleID exactly, with an ordinal, case-sensitive comparison.
                        if ((attribute != null) && (attribute.Value == module.ModuleID))
                        {
                            CurrentContent = xeModState;
                            break;
                        }
                    }
                }
            }

            var result = true;
            foreach (var component in module.Components)
            {
                // The non-short-circuit &= visits every component even after one returns false.
                // Every Read here returns true, so a false can only come from an override.
                result &= component.AcceptModuleVisitor(this);
            }

            if (module.Modules != null)
            {
                foreach (var subModule in module.Modules)
                {
                    // The sub-module searches for its Module element inside this module's element,
                    // because CurrentContent is still narrowed at this point.
                    DeserializeCore(subModule);
                }
            }

            CurrentContent = prevContent;
            return result;
        }
        
        /// <summary>
        /// Each Visit forwards to a protected virtual Read, so a derived reader can change how one
        /// component kind loads without touching the walk.
        /// </summary>
        bool IComponentVisitor<bool>.Visit(Component_Parameters module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_Parameters module)
        {
            try
            {
                // Sub-params
                var xeSubParameters = CurrentContent.Element("Parameters");
                var registry = new XmlRegistry();
                if (xeSubParameters != null)
                {
                    registry.SetXmlContent("Parameters", xeSubParameters);
                }
                // The ShowSubParameters attribute of the Parameters element sets the flag, and the
                // component's current value is the default.
                module.ShowSubParams = xeSubParameters.GetAttributeValueOrDefault("ShowSubParameters", module.ShowSubParams);
            }
            catch (System.Exception e)
            {
                // The exception is logged and swallowed, so this method still returns true and the
                // walk carries on with the next component.
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }

            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Monitor module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_Monitor module)
        {
            try
            {
                // The whole current module element is passed on; the component chooses which
                // children it reads.
                module.LoadMonitorsSettings(CurrentContent);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }

            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Alarms module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_Alarms module)
        {
            // Nothing is read for this kind unless a derived reader overrides this method.
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Advanced module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_Advanced module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Tuning module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_Tuning module)
        {
            try
            {
                module.LoadTuningSettings(CurrentContent);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }

            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Jog module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_Jog module)
        {
            try
            {
                module.LoadSettings(CurrentContent);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }

            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_PJog module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_PJog module)
        {
            try
            {
                module.LoadSettings(CurrentContent);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }

            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Encoder module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_Encoder module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Info module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_Info module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_State module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_State module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Setup module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_Setup module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_Scope module)
        {
            return Read(module);                
        }

        protected virtual bool Read(Component_Scope component)
        {
            try
            {
                component.LoadConfiguration(CurrentContent);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_CableBreakProtection module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_CableBreakProtection module)
        {
            return true;
        }

        bool IComponentVisitor<bool>.Visit(Component_LED module)
        {
            return Read(module);
        }
        protected virtual bool Read(Component_LED module)
        {
            return true;
        }
    }
}
