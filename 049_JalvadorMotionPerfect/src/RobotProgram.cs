/*
 * Represents a robot program item that always reports its project's robot-programs group and saves
 * its file by first making sure a local copy exists. SaveContentTo may fetch the file from the
 * controller, copy it to the requested location, create an empty file if none is there, and then
 * write metadata unless only contents are wanted.
 */
using System;
using System.IO;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Used for items residing in the <see cref="ItemGroupRobotPrograms"/>
    /// </summary>
    class RobotProgram : Program_BASIC
    {
        public RobotProgram(IProject urp, FixedSuffixItemDescriptor descriptor, string name)
            : base(urp, descriptor, name) { }

        public override IItemGroup Group
        {
            get => ItemGroupRobotPrograms.GetOrCreate(Project, null, null);
            // Assignments are ignored, because the getter always looks the group up from the
            // project.
            set { }
        }

        public override void SaveContentTo(string path, bool contentsOnly = false)
        {
            string SourcePath = GetItemFilePathName(path), TargetPath = FileNameAndPath;

            // The program is pulled from the controller, in a cancelable background operation,
            // only when there is a controller, the item is in a real project and no file exists at
            // FileNameAndPath.
            if (Controller != null && Project.IsProject && !File.Exists(TargetPath))
                CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) => Controller.TransferFromController(this), new SimpleCommunicationsContext(), 500);

            // Check to ensure the local source file exists before copying
            if (string.Compare(SourcePath, TargetPath, true) != 0 && File.Exists(TargetPath))
                File.Copy(TargetPath, SourcePath, true);

            // Ensure the target file exists before saving meta data
            if (!File.Exists(SourcePath))
            {
                try { using (new FileStream(SourcePath, FileMode.Create, FileAccess.ReadWrite)) { } }
                catch (Exception ex) { Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.AllNonSensitive); }

            }

            if (!contentsOnly) SaveMetadata(path);
        }
    }
}
