using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Windows.Native;

namespace Jalvador.MotionPerfect.PredefinedObjects
{
	/// <summary>
	/// Base of the objects kept in a folder of their own with an info XML file beside their content
	/// (project templates, item packages). The info file holds the name, description, icon, author,
	/// version, help file, supported product IDs, minimum firmware version, tags, per-language names
	/// and the display order; the derived classes add their own elements (LoadFromXml/SaveToXml).
	/// </summary>
	public abstract class PredefinedObject : NotifyPropertyChangedBase, IPredefinedObject
	{
		/// <summary>
		/// Installed objects come with the program; user objects are the ones the user made.
		/// </summary>
		public enum PredefinedObjectType
		{
			INSTALLED,
			USER
		}

		/// <summary>
		/// The name, description and help file of one language.
		/// </summary>
		public class LocalizedInfo
		{
			public string Name { get; set; }
			public string Description { get; set; }
			public string HelpFile { get; set; }
		}

		#region Constants
		private const string s_keyName = "Name";
		private const string s_keyDescription = "Description";
		private const string s_keyIcon = "Icon";
		private const string s_keyAuthor = "Author";
		private const string s_keyVersion = "Version";
		private const string s_keyHelpFile = "HelpFile";
		private const string s_keyProductIds = "ProductIds";
		private const string s_keyProductId = "ProductId";
		private const string s_keyMinFwVersion = "MinFwVersion";
		private const string s_keyTags = "Tags";
		private const string s_keyTag = "Tag";
		private const string s_keyLocales = "Locales";
		private const string s_keyLocale = "Locale";
		private const string s_keyCulture = "Culture";
		private const string s_keyOrder = "Order";
		#endregion

		protected string _path;
		private string _displayName;
		private string _description;
		private string _iconName;
		private ImageSource _icon;
		private string _author;
		private string _version;
		private string _helpFile;
		private List<int> _productIds;
		private double? _minFwVersion;
		private List<string> _tags = new List<string>();
		private Dictionary<string, LocalizedInfo> _locales = new Dictionary<string, LocalizedInfo>(StringComparer.OrdinalIgnoreCase);
		private readonly bool _isUserObject;
		private int _order;

		protected PredefinedObject(	string path,
									string name,
									string description,
									string icon,
									string author,
									string version,
									string helpFile,
									IEnumerable<int> productIds,
									double? minFwVersion,
									IEnumerable<string> tags,
									Dictionary<string, LocalizedInfo> locales,
									bool isUserObject,
									int order)
		{
			_path = path;
			_displayName = name;
			_description = description;
			_author = author;
			_version = version;
			_helpFile = helpFile;
			_productIds = productIds != null ? productIds.ToList() : null;
			_minFwVersion = minFwVersion;
			if (tags != null)
				_tags.AddRange(tags);
			if (locales != null)
			{
				foreach (var locale in locales)
					_locales[locale.Key] = locale.Value;
			}
			_isUserObject = isUserObject;
			_order = order;
			LoadIcon(icon);
		}

		protected PredefinedObject(string path, bool isUserObject)
		{
			_path = path;
			_isUserObject = isUserObject;
		}

		/// <summary>
		/// The icon shown when the object has none of its own.
		/// </summary>
		protected abstract ComponentResourceKey DefaultIconKey { get; }

		#region IPredefinedObject

		public string DisplayName
		{
			get { return _displayName; }
			set { if (_displayName != value) { _displayName = value; NotifyPropertyChanged("DisplayName"); NotifyPropertyChanged("LocalizedName"); } }
		}

		public ImageSource Icon
		{
			get
			{
				if (_icon != null)
					return _icon;
				return Application.Current != null ? Application.Current.TryFindResource(DefaultIconKey) as ImageSource : null;
			}
		}

		/// <summary>
		/// Absolute path of the icon file, empty when the object has no icon of its own.
		/// </summary>
		public string IconPath
		{
			get { return string.IsNullOrEmpty(_iconName) ? string.Empty : Path.Combine(_path, _iconName); }
		}

		public string VersionString
		{
			get { return _version; }
			set { if (_version != value) { _version = value; NotifyPropertyChanged("VersionString"); } }
		}

		public string Author
		{
			get { return _author; }
			set { if (_author != value) { _author = value; NotifyPropertyChanged("Author"); } }
		}

		public string Description
		{
			get { return _description; }
			set { if (_description != value) { _description = value; NotifyPropertyChanged("Description"); NotifyPropertyChanged("LocalizedDescription"); } }
		}

		public double? MinFwVersion
		{
			get { return _minFwVersion; }
		}

		/// <summary>
		/// Null when the object suits every product.
		/// </summary>
		public IEnumerable<int> SupportedProductIDs
		{
			get { return _productIds; }
		}

		public IEnumerable<string> Tags
		{
			get { return _tags; }
		}

		public string Location
		{
			get { return _path; }
		}

		public string HelpFile
		{
			get { return _helpFile; }
		}

		public bool IsUserObject
		{
			get { return _isUserObject; }
		}

		public string LocalizedName
		{
			get
			{
				LocalizedInfo info = GetLocalizedInfo();
				return info != null && !string.IsNullOrEmpty(info.Name) ? info.Name : DisplayName;
			}
		}

		public string LocalizedDescription
		{
			get
			{
				LocalizedInfo info = GetLocalizedInfo();
				return info != null && !string.IsNullOrEmpty(info.Description) ? info.Description : Description;
			}
		}

		public string LocalizedHelpFile
		{
			get
			{
				LocalizedInfo info = GetLocalizedInfo();
				return info != null && !string.IsNullOrEmpty(info.HelpFile) ? info.HelpFile : HelpFile;
			}
		}

		public int Order
		{
			get { return _order; }
		}

		/// <summary>
		/// Copies the object's folder into a subfolder of <paramref name="targetFolder"/> named like
		/// the object's folder; returns the path of the copy.
		/// </summary>
		public virtual string CopyTo(string targetFolder)
		{
			string destination = Path.Combine(targetFolder, new DirectoryInfo(_path).Name);
			DirectoryCopy.CopyDirectory(_path, destination);
			return destination;
		}

		#endregion

		public abstract void ExportToFile(string fileName, bool rawContentsOnly);

		/// <summary>
		/// Opens the help file of the user's language (or the default one) of the object; nothing
		/// happens when it has none.
		/// </summary>
		public static void DisplayLocalizedHelpFile(IPredefinedObject obj)
		{
			if (obj == null || string.IsNullOrWhiteSpace(obj.LocalizedHelpFile))
				return;
			string helpFile = obj.LocalizedHelpFile;
			if (!Path.IsPathRooted(helpFile) && !string.IsNullOrEmpty(obj.Location))
				helpFile = Path.Combine(obj.Location, helpFile);
			Process.Start(helpFile);
		}

		/// <summary>
		/// An icon file name relative to the object's folder; empty or missing gives the default icon.
		/// </summary>
		protected void LoadIcon(string iconName)
		{
			_iconName = iconName;
			_icon = null;
			string iconPath = IconPath;
			if (!string.IsNullOrEmpty(iconPath) && File.Exists(iconPath))
			{
				try
				{
					BitmapImage image = new BitmapImage();
					image.BeginInit();
					image.CacheOption = BitmapCacheOption.OnLoad;	// the file is not kept open
					image.UriSource = new Uri(iconPath);
					image.EndInit();
					image.Freeze();
					_icon = image;
				}
				catch (Exception exc)
				{
					Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
				}
			}
			NotifyPropertyChanged("Icon");
			NotifyPropertyChanged("IconPath");
		}

		private LocalizedInfo GetLocalizedInfo()
		{
			CultureInfo culture = CultureInfo.CurrentUICulture;
			LocalizedInfo info;
			if (_locales.TryGetValue(culture.Name, out info) || _locales.TryGetValue(culture.TwoLetterISOLanguageName, out info))
				return info;
			return null;
		}

		#region Info file

		protected void LoadFromXmlFile(string fileName, string rootName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			XmlElement root = doc.DocumentElement;
			if (root == null || string.Compare(root.Name, rootName, true) != 0)
				throw new ApplicationException(string.Format("{0}: <{1}> expected", fileName, rootName));
			LoadFromXml(root);
		}

		protected void SaveToXmlFile(string fileName, string rootName)
		{
			XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
			using (XmlWriter sw = XmlWriter.Create(fileName, settings))
			{
				sw.WriteStartDocument();
				sw.WriteStartElement(rootName);
				SaveToXml(sw);
				sw.WriteEndElement();
				sw.WriteEndDocument();
			}
		}

		/// <summary>
		/// Reads the common elements; unknown elements are left to the derived classes.
		/// </summary>
		protected virtual void LoadFromXml(XmlElement root)
		{
			string icon = string.Empty;
			_productIds = null;
			_minFwVersion = null;
			_tags.Clear();
			_locales.Clear();
			foreach (XmlElement xmlElement in root.ChildNodes.OfType<XmlElement>())
			{
				switch (xmlElement.Name)
				{
					case s_keyName: _displayName = xmlElement.InnerText; break;
					case s_keyDescription: _description = xmlElement.InnerText; break;
					case s_keyIcon: icon = xmlElement.InnerText; break;
					case s_keyAuthor: _author = xmlElement.InnerText; break;
					case s_keyVersion: _version = xmlElement.InnerText; break;
					case s_keyHelpFile: _helpFile = xmlElement.InnerText; break;
					case s_keyOrder:
						int.TryParse(xmlElement.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out _order);
						break;
					case s_keyMinFwVersion:
						double minFw;
						if (double.TryParse(xmlElement.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out minFw))
							_minFwVersion = minFw;
						break;
					case s_keyProductIds:
						_productIds = new List<int>();
						foreach (XmlElement id in xmlElement.ChildNodes.OfType<XmlElement>().Where(x => x.Name == s_keyProductId))
						{
							int productId;
							if (int.TryParse(id.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out productId))
								_productIds.Add(productId);
						}
						break;
					case s_keyTags:
						_tags.AddRange(xmlElement.ChildNodes.OfType<XmlElement>().Where(x => x.Name == s_keyTag).Select(x => x.InnerText));
						break;
					case s_keyLocales:
						foreach (XmlElement locale in xmlElement.ChildNodes.OfType<XmlElement>().Where(x => x.Name == s_keyLocale))
						{
							string culture = locale.GetAttribute(s_keyCulture);
							if (string.IsNullOrEmpty(culture))
								continue;
							_locales[culture] = new LocalizedInfo
							{
								Name = locale[s_keyName] != null ? locale[s_keyName].InnerText : null,
								Description = locale[s_keyDescription] != null ? locale[s_keyDescription].InnerText : null,
								HelpFile = locale[s_keyHelpFile] != null ? locale[s_keyHelpFile].InnerText : null
							};
						}
						break;
				}
			}
			LoadIcon(icon);
		}

		protected virtual void SaveToXml(XmlWriter sw)
		{
			sw.WriteElementString(s_keyName, _displayName ?? string.Empty);
			sw.WriteElementString(s_keyDescription, _description ?? string.Empty);
			sw.WriteElementString(s_keyIcon, _iconName ?? string.Empty);
			sw.WriteElementString(s_keyAuthor, _author ?? string.Empty);
			sw.WriteElementString(s_keyVersion, _version ?? string.Empty);
			sw.WriteElementString(s_keyHelpFile, _helpFile ?? string.Empty);
			sw.WriteElementString(s_keyOrder, _order.ToString(CultureInfo.InvariantCulture));
			if (_minFwVersion.HasValue)
				sw.WriteElementString(s_keyMinFwVersion, _minFwVersion.Value.ToString(CultureInfo.InvariantCulture));
			if (_productIds != null)
			{
				sw.WriteStartElement(s_keyProductIds);
				foreach (int productId in _productIds)
					sw.WriteElementString(s_keyProductId, productId.ToString(CultureInfo.InvariantCulture));
				sw.WriteEndElement();
			}
			if (_tags.Count > 0)
			{
				sw.WriteStartElement(s_keyTags);
				foreach (string tag in _tags)
					sw.WriteElementString(s_keyTag, tag);
				sw.WriteEndElement();
			}
			if (_locales.Count > 0)
			{
				sw.WriteStartElement(s_keyLocales);
				foreach (var locale in _locales)
				{
					sw.WriteStartElement(s_keyLocale);
					sw.WriteAttributeString(s_keyCulture, locale.Key);
					sw.WriteElementString(s_keyName, locale.Value.Name ?? string.Empty);
					sw.WriteElementString(s_keyDescription, locale.Value.Description ?? string.Empty);
					sw.WriteElementString(s_keyHelpFile, locale.Value.HelpFile ?? string.Empty);
					sw.WriteEndElement();
				}
				sw.WriteEndElement();
			}
		}

		#endregion
	}
}
