/*
 * Creates a blank project without any template archive: it checks that a given controller is
 * connected and in channel mode, prepares the project folder, copies the controller's values into
 * a new Project and saves only its application component.
 */
using System;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect.Templates
{
	class EmptyProjectTemplate : ProjectTemplate
	{
		public EmptyProjectTemplate()
			: base(	string.Empty,
				Localizable.StrEmpty,
				StringTable.StrNewEmptyProject,
				null,
				string.Empty,
				string.Empty,
				string.Empty,
				null,
				null,
				null,
				null,
				false,
				1073742823)
		{
		}
		
		public override void CreateProject(string projectFileName, FolderCleanupMode cleanUpMode, Controller controller)
		{
			// A null controller skips both the check and the value copy, so the saved project
			// keeps its default values.
			if (controller != null)
			{
				if ((!controller.IsConnected) || (!controller.IsInChannelMode))
				{
					throw new ApplicationException(StringTable.ErrControllerNotConnectedInChannelMode);
				}
			}
			Project.CreateProjectFolder(projectFileName, cleanUpMode);
			Project prj = new Project();
			if (controller != null)
			{
				prj.ControllerToProjectValues(controller);
			}
			prj.SaveContentToFile(projectFileName, ProjectComponent.Application, cleanUpMode, true);
			prj.Dispose();
		}
	}
}
