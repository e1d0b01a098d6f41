using System.Windows.Forms;


namespace SimulatorForm
{
	/// <summary>
	/// This class contains the data about a single element in the table of communications parameters
	/// </summary>
	public class parameter_tag
	{
		/// <summary>
		/// Construct the common core of the tag
		/// </summary>
		public void initialise()
		{
			xml_tag = null;
			registry_key = null;
			registry_tag = null;
			command_tag = null;
			default_value = null;
		}
		/// <summary>
		/// The tag as seen in XML symulator configuration file
		/// </summary>
		public string xml_tag;
		/// <summary>
		/// The tag as seen in the registry
		/// </summary>
		public string registry_key;
		/// <summary>
		/// The tag as seen in the win32 registry
		/// </summary>
		public string registry_tag;
		/// <summary>
		/// The tag as seen in the simulator command line switch
		/// </summary>
		public string command_tag;
		/// <summary>
		/// The value when no other value has been determined
		/// </summary>
		public string default_value;
		/// <summary>
		/// A constructor with 5 pointers to startup tags
		/// </summary>
		unsafe public parameter_tag(char *xml_tag,
		char *registry_key,char *registry_tag,char *command_tag,
		char *default_value)
		{
			// Clearing first means a null pointer leaves its field null rather than empty.
			initialise();
			// Each pointer must address a null-terminated string; the text is copied up to the
			// first null character.
			if (xml_tag != null)			this.xml_tag = new string(xml_tag);
			if (registry_key != null)		this.registry_key = new string(registry_key);
			if (registry_tag != null)		this.registry_tag = new string(registry_tag);
			if (command_tag != null)		this.command_tag = new string(command_tag);
			// With a null default_value, no fallback value is defined for this parameter.
			if (default_value != null)		this.default_value = new string(default_value);
		}
	}

}
