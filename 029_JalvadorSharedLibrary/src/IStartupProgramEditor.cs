using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.CommunicationsLibrary;
using System.Collections.Generic;
using System;

using Jalvador.SharedLibrary.Interfaces;
namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Provides a program editor for startup.xml
	/// </summary>
	public interface IStartupProgramEditor
	{
		/// <summary>
		/// The program part of this startup program
		/// </summary>
		int ModuleId
		{
			get;
		}

		/// <summary>
		/// The global variables. Needed to create defines for DEVICE_x and AXIS_y
		/// </summary>
		IEnumerable<VarNameAndType> Variables
		{
			get;
		}

		/// <summary>
		/// The user should be able to assign
		/// free axes or devices to the program
		/// </summary>
		bool AssignDevicesForProcessing(IEnumerable<Tuple<IIntelligentDevice, IIntelligentAxis>> devices);


		/// <summary>
		/// True if the program text was changed
		/// </summary>
		bool HasChanges
		{
			get;
		}

		/// <summary>
		/// Apply the user changes
		/// </summary>
		void ApplyChanges();

		/// <summary>
		/// The wizard page of this program controller
		/// </summary>
		WizardPageBase WizardPage
		{
			get;
		}
	}
}
