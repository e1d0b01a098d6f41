using System;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ProgramProtocol;

namespace Jalvador.SharedLibrary
{

	/// <summary>
	/// Defines the event handler that is called on events like
	/// running programs and making remote changes to 'breakpoints'
	/// </summary>
	public delegate void ProgramRemoteStateEventHandler(Object sender, IProjectItemRemoteState p);
}
