/*
 * Records the software and controller version information stored with a project and writes it back
 * out on save. On load, LoadFromXml copies the Controller element and reads the software version
 * string. On save, SaveAsXml writes the controller data from the project's live controller if
 * there is one. If there is none, it replays the copied Controller element. Changing Project
 * clears that stored element, and changing SoftwareVersionStr clears the cached parsed Version.
 */
using System;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Localizable_SharedLibrary = Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.MotionPerfect
{
    /// <summary>Class <c>ProjectEnvironment</c> is a class to store the software and and controller versions for an individual project. It writes these information as an xml node and embeded in the saved project file.</summary>
    public class ProjectEnvironment : NotifyPropertyChangedBase
    {
        internal const string _keySoftware = "Software";
        internal const string _keySoftwareVersion = "SoftwareVersion";
        internal const string _keyController = "Controller";
        internal const string _keyControllerVersion = "ControllerVersion";
        /// <summary>
        /// These constants are the XML element and attribute names. _keySoftwareVersion also serves
        /// as the change-notification name for the SoftwareVersion property.
        /// </summary>
        internal const string _keyControllerFPGAVersion = "ControllerFPGAVersion";
        internal const string _keyModules = "Modules";
        internal const string _keyModule = "Module";
        internal const string _keyModuleId = "ModuleId";
        internal const string _keyFPGAVersion = "FPGAVersion";

        Project _project;
        /// <summary>
        /// Holds a deep copy of the Controller element read at load time. It is written back when
        /// no live controller is available.
        /// </summary>
        XmlElement _xmlNode;
        string _softwareVersionStr;
        Version _softwareVersion;

        public Project Project
        {
            get { return _project; }
            private set
            {
                if (_project != value)
                {
                    _project = value;
                    NotifyPropertyChanged("Project");
                    // A new project drops the Controller element saved from a previous load, so it
                    // cannot be written out with a different project.
                    InvalidateInfo();
                }
            }
        }

        private XmlElement XmlNode
        {
            get { return _xmlNode; }
            set
            {
                if (_xmlNode != value)
                {
                    _xmlNode = value;
                    NotifyPropertyChanged("XmlNode");
                }
            }
        }

        public string SoftwareVersionStr
        {
            get { return _softwareVersionStr; }
            set
            {
                if (_softwareVersionStr != value)
                {
                    _softwareVersionStr = value;
                    NotifyPropertyChanged("SoftwareVersionStr");
                    // Clearing the cached Version makes the next SoftwareVersion read parse the
                    // new string. The second notification tells bindings on SoftwareVersion to
                    // refresh.
                    _softwareVersion = null;
                    NotifyPropertyChanged(_keySoftwareVersion);
                }
            }
        }

        public Version SoftwareVersion
        {
            get
            {
                if (_softwareVersion == null)
                {
                    Version v = new Version();
                    // A null, missing or unparsable string yields version 3.1: "abc" gives 3.1,
                    // while "5.6" parses to 5.6. The result is cached until SoftwareVersionStr
                    // changes.
                    if (string.IsNullOrEmpty(_softwareVersionStr) || !Version.TryParse(_softwareVersionStr, out v))
                        v = new Version(3, 1);
                    _softwareVersion = v;
                }

                return _softwareVersion;
            }
        }

        public ProjectEnvironment(Project project)
        {
            this.Project = project;
        }

        private void InvalidateInfo()
        {
            this.XmlNode = null;
        }

		/// <summary>This function saves ProjectEnvironment as XML file.</summary>
		public void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement(_keySoftware);
            // The software version attribute is always written as this fixed string, whatever
            // SoftwareVersionStr holds.
            sw.WriteAttributeString(_keySoftwareVersion, "5.6.1.32404");
            sw.WriteEndElement();

            // Writes only if the project points to an existing controller otherwise it writes what has been embeded when the project was loaded.
            if (Project != null && Project.Controller != null)
            {
                sw.WriteStartElement(_keyController);
                sw.WriteAttributeString(_keyControllerVersion, Project.Controller.FullVersionString);
                sw.WriteAttributeString(_keyControllerFPGAVersion, Project.Controller.VersionFPGA);
                var modules = Project.Controller.Modules;
                // The Modules element is written only when the module collection is non-null. An
                // empty collection gives an empty Modules element.
                if (modules != null)
                {
                    sw.WriteStartElement(_keyModules);
                    foreach (var m in modules)
                    {
                        sw.WriteStartElement(_keyModule);
                        sw.WriteAttributeString(_keyModuleId, m.Id.ToString());
                        sw.WriteAttributeString(_keyFPGAVersion, m.VersionFPGA);
                        sw.WriteEndElement();
                    }
                    sw.WriteEndElement();
                }
                sw.WriteEndElement();
            }
            else if (XmlNode != null)
                XmlNode.WriteTo(sw);
        }

        public void LoadFromXml(XmlElement element)
        {
            InvalidateInfo();
            XmlNode node = element.SelectSingleNode(_keyController);
            // The Controller node is deep-cloned so the stored copy stays usable apart from the
            // document it came from.
            this.XmlNode = (node == null) ? null : node.CloneNode(true) as XmlElement;

            XmlElement swElem = element.SelectSingleNode(_keySoftware) as XmlElement;
            // A missing Software element sets the string to null. A missing attribute gives an
            // empty string from GetAttribute. Either way SoftwareVersion falls back to 3.1.
            this.SoftwareVersionStr = swElem == null ? null : swElem.GetAttribute(_keySoftwareVersion);
        }

		/// <summary> This fuction loads ProjectEnvironment from file.</summary>
		public void LoadFromFile(string fileName)
        {
            InvalidateInfo();
            XmlDocument doc = new XmlDocument();
            // A null XmlResolver means external resources named in the document are not fetched
            // while it loads.
            doc.XmlResolver = null;
            doc.Load(fileName);

            // Only an Environment element directly under the root is read. If it is absent, just
            // the stored Controller element is cleared, and SoftwareVersionStr keeps its previous
            // value.
            XmlElement env = doc.DocumentElement.SelectSingleNode("Environment") as XmlElement;
            if (env != null)
            {
                LoadFromXml(env);
            }
        }
    }
}
