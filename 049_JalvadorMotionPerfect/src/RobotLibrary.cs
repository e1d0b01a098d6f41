/*
 * Project item for a robot BASIC library. It always reports the robot programs group. When saved
 * into a project, it copies its source file to the target path and can first fetch the file from
 * the controller.
 */
using System; 
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using System.IO;

namespace Jalvador.MotionPerfect
{
	internal class RobotLibrary : Program_BASIC_Library
	{
		public RobotLibrary(IProject urp, FixedSuffixItemDescriptor descriptor, string name)
			: base(urp, descriptor, name)
		{
		}

		/// <summary>
		/// Always resolves to the project's robot programs group; assigned values are ignored.
		/// </summary>
		public override IItemGroup Group
		{
			get
			{
				return ItemGroupRobotPrograms.GetOrCreate(this.Project, null, null);
			}
			set
			{
			}
		}

		public override void SaveContentTo(string path, bool contentsOnly = false)
		{
			var itemPathName = GetItemFilePathName(path);
			var sourcePathName = this.FileNameAndPath;

			// if the local file is missing, fetch the library from the controller
			if (Controller != null && Project.IsProject && !File.Exists(sourcePathName))
			{
				SimpleCommunicationsContext context = new SimpleCommunicationsContext();
				// The transfer runs through a cancelable operation with its own communications
				// context.
				CancelableOperation.ExecuteInThread((_) =>
				{
					Controller.TransferFromController(this);
				},
							context, 500);
			}
			// The names are compared without regard to case, so a file is never copied onto
			// itself.
			if (string.Compare(itemPathName, sourcePathName, true) != 0)
				if (File.Exists(sourcePathName))
					File.Copy(sourcePathName, itemPathName, true);
			// Creates an empty file when no source could be copied, so the item file exists after
			// saving.
			if (!File.Exists( itemPathName))
			{
				try
				{
					using (FileStream fs = new FileStream(itemPathName, FileMode.Create, FileAccess.ReadWrite))
					{
					}
				}
				catch (Exception e)
				{
					Logger.LogMessage(LogMessageType.Error, e.Message, e);
				}
			}
			// With contentsOnly set, only the file is written and the metadata is left untouched.
			if (!contentsOnly)
				base.SaveMetadata(path);
		}
	}
}
