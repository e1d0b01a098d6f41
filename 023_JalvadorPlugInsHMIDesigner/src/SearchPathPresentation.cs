/*
 * Turns a SearchPath into the forms shown in a search result list. These are a flat
 * arrow-separated string and a chain of icon and text pairs drawn by a shared data template. A
 * static name map supplies format strings for known node names, and a nested converter maps node
 * names to icon keys. DocumentLocation builds the chain once and caches it. Select opens the page
 * editor at the path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.TGDLib;
using Jalvador.SharedLibrary.Themes;
using System.Windows.Data;

namespace Jalvador.PlugIns.HMIDesigner
{
	public class SearchPathPresentation : ILocationPresentation
	{
		static SearchPathPresentation ()
		{
			// Mapped values are format strings that receive the node's Selected value through
			// string.Format or AppendFormat.
			s_NameMap ["action"] = Localizable.StrActionX;
			s_NameMap ["@DownEvent"] = Localizable.StrDown;
			s_NameMap ["@UpEvent"] = Localizable.StrUp;
			s_NameMap ["keyhooklist"] = Localizable.StrKeyCodeX;
			s_LocationTemplate = HMIResourceDictionary.Instance ["dtIconAndStringChain"] as DataTemplate;
		}

		protected static string PathToUIString (SearchPath path, bool includeDesign)
		{
			// Capacity is an estimate of about ten characters per node; the builder grows if that
			// is too small.
			StringBuilder sb = new StringBuilder (path.ValuePath.Count * 10);

			if (includeDesign)
				if (path.DesignName != null)
				{
					sb.Append (path.DesignName).Append (UIPathSeparator);
				}

			sb.Append (path.PageName).Append (UIPathSeparator);

			for (int i = 0 ; i < path.ValuePath.Count ; i++)
			{
				SearchPath.Node node = path.ValuePath [i];
				// 'Value' and 'action' nodes with nothing selected add no text to the path.
				if (string.Compare (node.NodeName, "Value", StringComparison.OrdinalIgnoreCase) == 0 || node.NodeName == "action")
					if (node.Selected == null)
					{
						continue;
					}

				string uiNodeName = null;
				if (!s_NameMap.TryGetValue (node.NodeName, out uiNodeName))
				{
					// Unmapped names are shown as the selected value's text, or the node name if
					// none is selected. Braces are doubled so that AppendFormat prints them
					// literally instead of reading them as placeholders.
					uiNodeName = (node.Selected != null ? node.Selected.ToString () : node.NodeName).Replace ("{", "{{").Replace ("}", "}}");
				}
				sb.AppendFormat (uiNodeName, node.Selected);
				sb.Append (UIPathSeparator);
			}

			// The page name and a separator are always appended, so the trailing separator is cut
			// off here. For example, design "D", page "P" and a node selecting "Btn" give
			// "D→P→Btn".
			if (sb.Length > 0)
			{
				sb.Length -= UIPathSeparator.Length;
			}

			return sb.ToString ();
		}

		protected static IconAndStringChain PathToUILocation (SearchPath path, bool includeDesign)
		{
			IconAndStringChain uiPath = new IconAndStringChain (path.ValuePath.Count);

			if (includeDesign)
				uiPath.Add (new Tuple<ResourceKey, string> (RootItem.DeviceIconKey, path.DesignName));

			// Default value locations show no page entry. They show a default value label only
			// when they have no page name.
			if (!path.IsDefaultValueLocation)
			{
				uiPath.Add (new Tuple<ResourceKey, string> (RootItem.PageIconKey, path.PageName));
			}
			else
			{
				if (path.PageName == null)
					uiPath.Add (new Tuple<ResourceKey, string> (null, Localizable.Str_DefaultValue_));
			}

			string lastUINodeName = null;
			ResourceKey lastSymbol = null;
			for (int i = 0 ; i < path.ValuePath.Count ; i++)
			{
				SearchPath.Node node = path.ValuePath [i];
				if (string.Compare (node.NodeName, "Value", StringComparison.OrdinalIgnoreCase) == 0 || node.NodeName == "action")
					if (node.Selected == null)
					{
						continue;
					}

				// NOTE: 'Value' and 'action' are sometimes omitted but sometimes needed as templates for many different child values below
				if (lastUINodeName != null)
				{
					uiPath.Add (new Tuple<ResourceKey, string> (lastSymbol, lastUINodeName));
				}

				lastUINodeName = null;

				if (!s_NameMap.TryGetValue (node.NodeName, out lastUINodeName))
				{
					// Behind the scenes, the PropertyPath being used only uses the LAST Behavior node
					// When this happens, we get asked for the 'UI Path' so we can localize all the UI decoration.
					// If we hit this behavior, move on to the next node to get the effective calue
					if (node.NodeName [0] == '@' && node.Selector != "#")
						continue;
					lastUINodeName = (node.Selected != null ? node.Selected.ToString () : node.NodeName).Replace ("{", "{{").Replace ("}", "}}");
				}
				lastUINodeName = string.Format (lastUINodeName, node.Selected);

				// The icon comes from the node name; names not registered in the converter give a
				// null icon.
				lastSymbol = SearchKeyToIconConverter.KeyToImage (node.NodeName);
			}

			if (lastUINodeName != null)
			{
				uiPath.Add (new Tuple<ResourceKey, string> (lastSymbol, lastUINodeName));
			}

			return uiPath;
		}

		public SearchPathPresentation (IProject project, SearchPath path, bool includeDesign)
		{
			_includeDesign = includeDesign;
			_project = project;
			_path = path;
		}


		public ResourceKey DocumentIconKey
		{
			get
			{
				return null; // UI currently doesn't happen in the lsit
			}
		}

		public string DocumentName
		{
			get
			{
				return null; // UI currently doesn't happen in the list
			}
		}

		public virtual object DocumentLocation
		{
			get
			{
				// The chain is built on first access and reused; with a null path this returns
				// null.
				if (_location == null && _path != null)
				{
					_location = PathToUILocation (_path, _includeDesign);
				}
				return _location;
			}
		}

		public virtual bool Select ()
		{
			PageEditor.OpenEditorAndSelect (_project, _path, false);
			return true;
		}

		public virtual void AttemptTarget (IDocumentControl dc)
		{
		}

		public virtual DataTemplate DocumentLocationTemplate
		{
			get
			{
				return s_LocationTemplate;
			}
		}

		public IProject Project
		{
			get { return _project; }
		}

		public SearchPath Path
		{
			get { return _path; }
		}

		[ValueConversion (typeof (string), typeof (ResourceKey))]
		public class SearchKeyToIconConverter : IValueConverter
		{
			static SearchKeyToIconConverter ()
			{
				// RegisterIcon uses Dictionary.Add, so registering a key twice throws during
				// static construction.
				RegisterIcon ("binding", IconSet.BindingOn16);
				RegisterIcon ("action", Themes.IconSet.IndexArrow);
				RegisterIcon ("component", Themes.IconSet.itemControl);
				RegisterIcon ("variable", Themes.IconSet.Variable16);
				RegisterIcon ("event", IconSet.EventActionOn);
				RegisterIcon ("style", Themes.IconSet.Styling16);
				RegisterIcon ("property", IconSet.PropertiesIcon);
				RegisterIcon ("keyhooklist", IconSet.KbdKey16);
			}

			static void RegisterIcon (string key, ResourceKey iconKey)
			{
				s_IconMap.Add (key, iconKey);
			}

			public static ResourceKey KeyToImage (string key)
			{
				ResourceKey result = null;
				s_IconMap.TryGetValue (key, out result);
				return result;
			}

			#region IValueConverter Members

			public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
			{
				if (value == null)
				{
					return null;
				}
				string key = value.ToString ();
				return KeyToImage (key);
			}

			public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
			{
				// Binding.DoNothing leaves the source unchanged in two-way bindings.
				return Binding.DoNothing;
			}

			#endregion

			static Dictionary<string, ResourceKey> s_IconMap = new Dictionary<string, ResourceKey> ();
		}

		IProject _project;
		SearchPath _path;
		bool _includeDesign;

		static DataTemplate s_LocationTemplate;
		static Dictionary<string, string> s_NameMap = new Dictionary<string, string> ();

		const string UIPathSeparator = "→";	// UI Unicode char  #x2192

		IconAndStringChain _location;
		/// <summary>
		/// A shared instance that XAML or other code can use without creating its own converter.
		/// </summary>
		public static SearchKeyToIconConverter KeyToIconConverter = new SearchKeyToIconConverter ();
	}
}
