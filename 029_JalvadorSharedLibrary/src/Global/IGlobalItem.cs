using System.Collections;
using System.ComponentModel;

namespace Jalvador.SharedLibrary.Global
{
	/// <summary>
	/// Interface for Items in Metadoc Dialog
	/// </summary>
	public interface IGlobalItem : IErrorLog, INotifyPropertyChanged, IDragDropSource, IDragDropTarget
	{
		/// <summary>
		/// An item in the metadata dialog with a name, a comment and members. It supports drag and
		/// drop.
		/// </summary>
		string Name { get; set; }
		string Comment { get; set; }
		IEnumerable Members { get; }
	}
}
