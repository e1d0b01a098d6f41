namespace Jalvador.PlugIns.HMIDesigner.ComponentLib
{
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.Reflection;
	using System.Resources;

	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[DebuggerNonUserCode]
	internal class HMIComponentLibraryStandard
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal HMIComponentLibraryStandard()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new ResourceManager("Jalvador.PlugIns.HMIDesigner.ComponentLib.HMIComponentLibraryStandard", typeof(HMIComponentLibraryStandard).Assembly);
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static string name_27E21B2D_5D7D_42CC_9560_C6607C4E8148_ =>
			ResourceManager.GetString("name{27E21B2D-5D7D-42CC-9560-C6607C4E8148}", resourceCulture);

		internal static string name_4F538804_8CDB_44D6_B8F8_11286FFE8580_ =>
			ResourceManager.GetString("name{4F538804-8CDB-44D6-B8F8-11286FFE8580}", resourceCulture);

		internal static string name_9BB07384_60FD_4431_84BB_F04F5C250ACC_ =>
			ResourceManager.GetString("name{9BB07384-60FD-4431-84BB-F04F5C250ACC}", resourceCulture);

		internal static string name_9CE3AD87_4E31_4B4F_8E82_6BC3DBAEE740_ =>
			ResourceManager.GetString("name{9CE3AD87-4E31-4B4F-8E82-6BC3DBAEE740}", resourceCulture);

		internal static string name_FD2F8880_6CBF_4C72_9EEB_34B088822446_ =>
			ResourceManager.GetString("name{FD2F8880-6CBF-4C72-9EEB-34B088822446}", resourceCulture);
	}
}
