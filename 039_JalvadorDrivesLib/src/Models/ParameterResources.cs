/*
 * Looks up localized parameter names, descriptions and group names by building a resource key and
 * asking each ResourceManager in turn for a non-empty string. When no manager has the key, or none
 * were given, it falls back to the text already in the parameter's Info, or to a numbered group
 * label. A found name or description is written back into the parameter's Info, so later fallbacks
 * return the localized text. An exception from one manager is ignored and the next manager is
 * tried.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    public class ParameterResources: IDriveResources
    {
        List<ResourceManager> _resourceManagers = new List<ResourceManager>();
        /// <summary>
        /// A null or empty array leaves the list empty, so every lookup returns its fallback
        /// without querying anything.
        /// </summary>
        public ParameterResources(bool useModuleName,params ResourceManager[] resourceManagers)
        {
            _useModuleName = useModuleName;
            if (resourceManagers !=null)
            {
                if (resourceManagers.Length > 0)
                {
                    _resourceManagers.AddRange(resourceManagers);
                }
            }
        }

        #region IDriveResources explicit

        /// <summary>
        /// Group numbers are zero-based, but the label is one-based: group 0 is shown with "1" in
        /// the Localizable.StrPnGroup_0_ format.
        /// </summary>
        public string GroupNumber(int number) => string.Format(Localizable.StrPnGroup_0_, (number + 1));

        public string GroupName(int group)
        {
            string str = string.Format("StrPnGroup_{0}_Name", group);

            if (_resourceManagers.Count == 0)
            {
                return GroupNumber(group);
            }

            // Managers are asked in constructor order, and the first non-empty result wins, so
            // earlier managers take priority over later ones.
            foreach (ResourceManager rm in _resourceManagers)
            {
                try
                {
                    string name = rm.GetString(str);
                    if (!string.IsNullOrEmpty(name))
                    {
                        return name;
                    }
                }
                catch (Exception )
                {
                    // do nothing  
                }
            } 

            return GroupNumber(group);
        }

        #endregion

        /// <summary>
        /// Returns a "module_" prefix only when the flag is on and the module is non-empty; for
        /// example, module "M1" gives "M1_".
        /// </summary>
        private string OptionalModuleName(Parameter pn) => (_useModuleName && !string.IsNullOrEmpty(pn?.Info?.module) ) ? string.Format("{0}_", pn.Info.module) : string.Empty;

        #region IDriveResources
        public string LoadDriveValueName(DriveValue driveValue)
        {
            var pn = driveValue as Parameter;
            if (pn == null)
            {
                return null;
            }

            // D3 pads the index to three digits. A sub-parameter with Index 5 and SubIndex 2, with
            // no prefix, gives "Str_Pn005_2_Name". A top-level Index 305 with the prefix "M1_"
            // gives "Str_M1_Pn305_Name".
            string str = pn.Info.isSubParameter ? string.Format("Str_{2}Pn{0,3:D3}_{1}_Name", pn.Index, pn.SubIndex,OptionalModuleName(pn)) : string.Format("Str_{1}Pn{0,3:D3}_Name", pn.Index, OptionalModuleName(pn)); 
            if (_resourceManagers.Count == 0)
            {
                return pn.Info.name;
            }
            foreach (ResourceManager rm in _resourceManagers)
            {
                try
                {
                    string name = rm.GetString(str);
                    if (!string.IsNullOrEmpty(name))
                    {
                        // Overwrites Info.name, so the localized name stays on the parameter.
                        pn.Info.name = name;
                        return pn.Info.name;
                    }
                }
                catch (Exception )
                {
                    // do nothing
                }
            }

            return pn.Info.name;
        }

        public anyDescription_t LoadDriveValueDescription(DriveValue driveValue)
        {
            var pn = driveValue as Parameter;
            if (pn == null)
            {
                return null;
            }

            string str = pn.Info.isSubParameter ? string.Format("Str_{2}Pn{0,3:D3}_{1}_Description", pn.Index, pn.SubIndex, OptionalModuleName(pn)) : string.Format("Str_{1}Pn{0,3:D3}_Description", pn.Index , OptionalModuleName(pn));
            if (_resourceManagers.Count == 0)
            {
                return pn.Info.description;
            }
            foreach (ResourceManager rm in _resourceManagers)
            {
                try
                {
                    string description = rm.GetString(str);
                    if (!string.IsNullOrEmpty(description))
                    {
                        // Replaces Info.description with a new anyDescription_t that wraps the
                        // found text, then returns it.
                        return ((pn.Info.description = new anyDescription_t { Item = description }));
                    }
                }
                catch (Exception )
                {
                    // do nothing
                }
            }
            return pn.Info.description;
        }
        #endregion

        #region private members
        private bool _useModuleName = false;
        #endregion

        #region public properties

        public IEnumerable<ResourceManager> Resources
        {
            get { return _resourceManagers; }
        }
        #endregion
    }
}
