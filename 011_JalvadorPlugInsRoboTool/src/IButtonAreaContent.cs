namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>
	/// A page that offers buttons for the button area of the window or tab panel that shows it.
	/// </summary>
	public interface IButtonAreaContent
	{
		/// <summary>
		/// Creates new content for the host's button area; each call gives a new element.
		/// </summary>
		object CreateButtonAreaContent();
	}
}
