/*
 * A singleton descriptor for the robot definitions item, a fixed-name BASIC program with the .bas
 * extension. It creates the project item, delegates CRC computation to it, and accepts only the
 * fixed name. It checks the CRC and syncs from the controller on upload. Once per type, it also
 * looks up the default text descriptor of the same program type, which the factory links to this
 * descriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.PlugIns.RoboTool
{
    internal class ROBOT_DEFINITIONS_ProjectItemDescriptor : FixedNameItemDescriptor
    {
        private const string _extBAS = ".bas";

        public const string nameROBOT_DEFINITIONS = "ROBOT_DEFINITIONS";
        public const ProgramType_t RemoteType = ProgramType_t.basic;

        /// <summary>
        /// The name the robot definitions program goes by in messages and compile-check entries.
        /// </summary>
        public const string SystemTaskName = nameROBOT_DEFINITIONS;

        /// <summary>
        /// Created before the static constructor body runs, because static field initializers
        /// execute first.
        /// </summary>
        private static ROBOT_DEFINITIONS_ProjectItemDescriptor _instance = new ROBOT_DEFINITIONS_ProjectItemDescriptor();

        /// <see cref="IProjectItemDescriptor.Tags"/>
        public override IEnumerable<String> Tags => new string[] { "ROBOTICS" };

        public static ROBOT_DEFINITIONS_ProjectItemDescriptor Instance => _instance;

        public static IProjectItemDescriptor DefaultTextDescriptor { get; private set; }

        private ROBOT_DEFINITIONS_ProjectItemDescriptor() : base(nameROBOT_DEFINITIONS, _extBAS, Jalvador.SharedLibrary.Themes.IconSet.ProgramROBOT_DEFINITIONS, Properties.Localizable.StrRobotDefinitionsFile, false, RemoteType.ToString(), RemoteType, ProgramStorage_t.internalStorage, ProjectItemTypeCapabilities._Default_IappProgram, new string[] { _extBAS, }, "102_0001")
        {
            // Fixes the item name and registers the editor context creator for this descriptor.
            FixedItemName = GetNameNoSuffix(nameROBOT_DEFINITIONS);
            ProgramEditorContextFactory.AssignCreator(this, ProgramEditorContext_ROBOT_DEFINITIONS.Creator);
        }

        static ROBOT_DEFINITIONS_ProjectItemDescriptor()
        {
            // Runs once, on first use of the type. It picks the registered descriptor with the
            // same program type and item type string and the lowest SearchOrder, or null if none
            // is registered yet.
            DefaultTextDescriptor = RegistryProjectItemDescriptors.Descriptors
                                    .Where(d => d.Type == RemoteType && d.ItemType == RemoteType.ToString())
                                    .OrderBy(d => d.SearchOrder)
                                    .FirstOrDefault();
        }

        public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
        {
            return new ROBOT_DEFINITIONS_ProjectItem(project, name);
        }

        public override byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            return ROBOT_DEFINITIONS_ProjectItem.GetItemCRC(itemName, serializedItem, projectFolder);
        }

        public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error)
        {
            error = String.Empty;

            // Accepts only FixedItemName, compared case-insensitively; any other name fails with a
            // message naming the required name.
            if (String.Compare(name, FixedItemName, true) == 0)
                return true;

            error = String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrNameShouldBeFixedTo_0_, nameROBOT_DEFINITIONS);

            return false;
        }

        public override bool CanImport(IProject project, string itemFile, out string error)
        {
            // Import is never refused.
            error = null;
            return true;
        }

        protected override string GetItemTypeFunctionalityPrefix()
        {
            return nameROBOT_DEFINITIONS;
        }

        /// <summary>
        /// On upload the CRC is checked and the item is synced from the controller.
        /// </summary>
        public override CheckOnUpload ActionOnUpload => CheckOnUpload.CheckCRCAndSyncFromController;
    }
}
