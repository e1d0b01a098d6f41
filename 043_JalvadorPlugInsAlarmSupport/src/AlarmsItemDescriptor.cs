/*
 * Describes the alarm-definitions item type to the host: its fixed name, file extension, icon,
 * capabilities and grouping. It creates AlarmsItem instances, checking firmware compatibility
 * first when a controller is connected. It also converts between display names and file names that
 * always end in the alarms extension, and it lets AlarmsItem compute the item's file CRC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.AlarmSupport
{
    public class AlarmsItemDescriptor : FixedNameItemDescriptor
    {
        /// <summary>
        /// The extension of the alarms program type, with its dot; the second field holds the same
        /// text without the dot.
        /// </summary>
        private static readonly string _fileExtWDot = ProgramType_t.alarms.GetFileExtension();
        private static readonly string _fileExtNoDot = _fileExtWDot.TrimStart('.');

        public override IEnumerable<string> Tags => new string[] { "ALARM" };
        public override bool IsUnknown => false;
        public AlarmsItemDescriptor() : base(AlarmsItem.FixedName,
            _fileExtWDot,
            IconSet.ProgramAlarms,
            SharedLibrary.Properties.Localizable.StrAlarmDefinitions,
            itemNameIsFileName: false,
            itemType: AlarmsItem._itemType,
            remoteType: ProgramType_t.alarms,
            remoteStorage: 0,
            capabilities: (ProjectItemTypeCapabilities)4071,
            fileExtensions: new string[] { _fileExtWDot },
            uiGroup: FileTypeDescriptor.UIGroupFromProgramType(ProgramType_t.alarms))
        { }

        public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
        {
            // Falls back to the global controller when the project has none. The firmware check
            // runs only when the controller is beyond Disconnected, so offline creation is never
            // blocked.
            var controller = project.Controller ?? MPSingletons.Controller;
            if (controller != null && (controller.ConnectionState > ConnectionState.Disconnected))
            {
                string error = AlarmsSupportPlugIn.CheckFirmwareCompatibility(controller);
                if (error != null)
                {
                    throw new ApplicationException(error);
                }
            }
            return new AlarmsItem(project, name, storage, this);
        }

        public override string GetDisplayName(string name)
        {
            string displayName = name;
            string ext = Path.GetExtension(name);
            // Strips the extension only when it is the alarms extension, compared without regard
            // to case. Other extensions stay in the display name.
            if (!string.IsNullOrWhiteSpace(ext) && string.Equals(ext, _fileExtWDot, StringComparison.OrdinalIgnoreCase))
            {   // Filename is PROGRAMNAME plus the alarms extension. Display PROGRAMNAME
                displayName = Path.GetFileNameWithoutExtension(name);
            }
            return displayName;
        }
        public override string GetFileName(string name)
        {
            // Descriptor.Type _must_ match the extension end result (used for grouping)
            string fileName = name;
            // Null or whitespace names are returned unchanged.
            if (!string.IsNullOrWhiteSpace(name))
            {
                if (Path.HasExtension(fileName))    // Enforce always the same extension
                {
                    // A name ending in a different extension keeps it and gets the alarms
                    // extension added after it. A matching extension is kept in its original case.
                    if (!string.Equals(Path.GetExtension(fileName), _fileExtWDot, StringComparison.OrdinalIgnoreCase))
                    {
                        fileName += _fileExtWDot.ToUpper();
                    }
                }
                else
                {
                    // Path.HasExtension is false for a trailing dot, so "NAME." gets only the
                    // extension letters and not a second dot.
                    if (fileName.EndsWith("."))
                    {
                        fileName += _fileExtNoDot.ToUpper();
                    }
                    else
                    {
                        fileName += _fileExtWDot.ToUpper();
                    }
                }
            }
            return fileName;
        }

        public override byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            return AlarmsItem.GetItemCRC(itemName, serializedItem, projectFolder);
        }
        /// <summary>
        /// Only empty or whitespace names are rejected.
        /// </summary>
        public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                error = SharedLibrary.Properties.Localizable.ErrEmptyName;
                return false;
            }
            error = string.Empty;
            return true;
        }

        public override bool CanImport(IProject project, string itemFile, out string error)
        {
            error = null;
            return true;
        }
        public override void OnProjectSynchronized(IProject p) { }

        public override bool IsDescriptorOfItem(string name, ProgramType_t? type, ProgramStorage_t? storage)
        {
            return base.IsDescriptorOfItem(name, type, storage);
        }

        public override CheckOnUpload ActionOnUpload => 0;
    }
}
