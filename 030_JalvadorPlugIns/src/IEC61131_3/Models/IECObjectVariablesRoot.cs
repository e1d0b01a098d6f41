
/*
 * Presents a project's task variables group as the Variables item in the project's root folder,
 * and reads both display names from that group.
 */
namespace Jalvador.PlugIns.IEC61131_3.Models
{
	public class IECObjectVariablesRoot : IECObject
	{
		public IECObjectVariablesRoot(IECContainer project)
		: base(project, 0xffffffff, project.RootFolder, VirtualFolderItemType.Variables)
		{
			variablesGroup = project.TaskVariables;
		}

		#region Properties

		public override string DisplayName
		{
			get
			{
				return variablesGroup.DisplayName;
			}
			// The setter discards the value, so the name can only change through the variables
			// group.
			set
			{
				
			}
		}

		public string DisplayNameForUI
		{
			get
			{
				return variablesGroup.DisplayNameForUI;
			}
			set
			{
				
			}
		}

		public override bool IsLocked { get; set; }

		public override string ItemType
		{
			get
			{
				return "Variables";
			}
		}
		#endregion

		private IECObjectGroup variablesGroup;
	}
}
