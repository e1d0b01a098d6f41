using System.Collections.Specialized;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Delegate for an action that is invoked when a set of additional
	/// project file inclusions are added or removed.
	/// </summary>
	/// <param name="project">The project container</param>
	/// <param name="args">Notification arguments</param>
	public delegate void IncludesChangedEventHandler(IProject project, NotifyCollectionChangedEventArgs args);

}
