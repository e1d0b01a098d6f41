/*
 * Keeps a named profile together with its XML settings element and raises change notifications for
 * Name and IsSelectedProfile. The Name property and the element's Name attribute are kept equal by
 * the constructor and Rename, while SaveProfileInfoSettings takes the name from a new element.
 */
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool {
	public class ProfileInfo : NotifyPropertyChangedBase {
		/// <summary>
		/// Internal so that other code can match this property's change-notification name.
		/// </summary>
		internal const string _isSelectedProfile = nameof(IsSelectedProfile);
		const string _keyProfile = "Profile";
		const string _keyProfileName = "Name";
		string _name;
		bool isSelectedProfile;
		//============================================================================
		public string Name {
			get { return _name; }
			set {
				if (_name != value) {
					_name = value;
					NotifyPropertyChanged(_keyProfileName);
				}
			}
		}

		public bool IsSelectedProfile {
			get { return isSelectedProfile; }
			set {
				if (isSelectedProfile != value) {
					isSelectedProfile = value;
					NotifyPropertyChanged(_isSelectedProfile);
				}
			}
		}

		public XElement Settings { get; private set; }

		//============================================================================
		public ProfileInfo(XElement settings, string name) {
			// A null settings element gives a new empty "Profile" element. Otherwise the element
			// is copied, so later attribute edits don't reach the caller's element.
			this.Settings = (settings == null) ? new XElement(_keyProfile, new XAttribute(_keyProfileName, name)) : new XElement(settings);
			// The Name attribute is only rewritten when it differs from the requested name,
			// including when it is missing.
			if (Settings.GetAttributeValueOrDefault(_keyProfileName, string.Empty) != name) {
				Settings.SetAttributeValue(_keyProfileName, name);
			}
			this.Name = name;
		}

		//============================================================================
		public void Rename(string name) {
			this.Name = name;
			Settings.SetAttributeValue(_keyProfileName, name);
		}

		//============================================================================
		public void SaveProfileInfoSettings(XElement settings) {
			// The passed element itself is stored, not a copy. A missing Name attribute gives an
			// empty Name.
			this.Name = settings.GetAttributeValueOrDefault(_keyProfileName, string.Empty);
			this.Settings = settings;
		}
	}
}
