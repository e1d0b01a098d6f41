/*
 * Keeps the code-completion catalogue as a case-insensitive map from name to IntellisenseItem,
 * loaded from and saved to an XML file of keyword elements. Default lazily loads the catalogue
 * stored beside the assembly. GetInstance narrows it to the functions and operators in the open
 * project's controller token table, caches that copy on the controller, and rebuilds it when the
 * controller's type-and-version id changes. GetItem falls back to the project's library functions
 * for names not in the map.
 */
using System.Collections.Generic;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;


namespace Jalvador.SharedLibrary
{
	public class Intellisense_BAS
	{
		#region private const string

		private const string s_keyMinoLin = "minolin";
		private const string s_namespaceMinoLin = "belladex:minolin";
		private const string s_keyKeywords = "keywords";
		private const string s_keyKeyword = "keyword";

		#endregion // private const string

		#region Default instance

		/// <summary>
		/// Stays null after a failed load, so each later access to Default retries and may return
		/// null.
		/// </summary>
		private static Intellisense_BAS _defaultInstance;
		public static Intellisense_BAS Default
		{
			get
			{
				if (_defaultInstance == null)
				{
					try { _defaultInstance = LoadFromResource(true); }
					catch (Exception) { _defaultInstance = null; }
				}
				return _defaultInstance;
			}
		}

		/// <summary>
		/// The data file is found relative to the directory of this assembly, not the working
		/// directory.
		/// </summary>
		public static Intellisense_BAS LoadFromResource(bool onlyWithParameters)
		{
			var dllPath = System.IO.Path.GetDirectoryName(
				(typeof(Intellisense_BAS).Assembly.Location));
			var filePath = System.IO.Path.Combine(dllPath, "XMLData\\MinoLin\\MinoLin.xml");
			var result = new Intellisense_BAS();
			result.LoadFromFile(filePath, onlyWithParameters);
			return result;
		}
		#endregion // Default instance

		private string _tokentableID;

		public string FilterID { get { return _tokentableID; } }

		/// <summary>
		/// Keeps only the Default items named by Function or Operator tokens, and the result shares
		/// the same item objects with Default. The token set matches names case-sensitively, even
		/// though item keys are compared ignoring case elsewhere. filterID records which controller
		/// the copy was built for.
		/// </summary>
		public static Intellisense_BAS GreateFilteredVersion(ITokenTable filter, string filterID)
		{
			if (filter == null)
			{ throw new ArgumentNullException("filter"); }
			HashSet<string> codeEditorTokens = new HashSet<string>();
			foreach (TokenBase_t token in filter.Tokens)
			{
				if (token._type == TokenType_t.Function ||
					token._type == TokenType_t.Operator)
				{
					codeEditorTokens.Add(token._name);
				}
			}
			var result = new Intellisense_BAS();
			foreach (var item in Default.Items)
			{
				if (codeEditorTokens.Contains(item.Key))
				{
					result._items.Add(item.Key, item.Value);
				}
			}
			result._tokentableID = filterID;
			return result;
		}

		Dictionary<string, IntellisenseItem> _items = new Dictionary<string, IntellisenseItem>(StringComparer.OrdinalIgnoreCase);

		public Intellisense_BAS()
		{
		}

		/// <summary>
		/// Replaces the current contents. External resource resolution is turned off before
		/// loading. Only the first keywords element under the root is read, and a later keyword
		/// with the same name, in any letter case, replaces an earlier one.
		/// </summary>
		public void LoadFromFile(string fileName, bool onlyWithParameters)
		{
			_items.Clear();
			using (System.IO.TextReader textReader = new System.IO.StreamReader(fileName))
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(textReader);

				foreach (XmlNode node in doc.DocumentElement.ChildNodes)
				{
					if (node.Name == s_keyKeywords)
					{
						foreach (XmlNode item in node.ChildNodes)
						{
							if (item.Name == s_keyKeyword)
							{
								IntellisenseItem data = IntellisenseItem.FromXml(item, onlyWithParameters);
								if (data != null)
								{ _items[data.Name] = data; }
							}
						}
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// FileMode.Create overwrites an existing file. Any failure is rethrown as
		/// ApplicationException with the cause as the inner exception.
		/// </summary>
		public void SaveToFile(string filename)
		{
			try
			{
				using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
				{
					using (XmlTextWriter textWriter = new XmlTextWriter(fs, Encoding.UTF8))
					{
						// opens the document
						textWriter.Formatting = Formatting.Indented;
						textWriter.Indentation = 2;

						textWriter.WriteStartDocument();
						textWriter.WriteComment(
							string.Format(
							"Last modified by {0} on {1}",
							Assembly.GetEntryAssembly().GetName().Name,
							DateTime.Now));

						SaveAsXml(textWriter);
						textWriter.WriteEndDocument();
					}
				}
			}
			catch (Exception exception)
			{
				throw new ApplicationException(
					Jalvador.SharedLibrary.Properties.Localizable.StrErrorSavingCodeCompletionData,
					exception);
			}
		}

		/// <summary>
		/// Writes the namespaced root with one keyword element per item, each filled by
		/// IntellisenseItem.SaveAsXml, which matches what LoadFromFile reads.
		/// </summary>
		private void SaveAsXml(XmlWriter sw)
		{
			sw.WriteStartElement(s_keyMinoLin, s_namespaceMinoLin);
			sw.WriteStartElement(s_keyKeywords);
			foreach (var item in _items.Values)
			{
				sw.WriteStartElement(s_keyKeyword);
				item.SaveAsXml(sw);
				sw.WriteEndElement();
			}
			sw.WriteEndElement();
			sw.WriteEndElement();
		}

		public Dictionary<string, IntellisenseItem> Items { get { return _items; } }

		/// <summary>
		/// A name found in the map wins. Otherwise the item is built from a matching library
		/// function of the open project, if any. That item is returned but not added to the map, so
		/// each miss rebuilds it.
		/// </summary>
		public IntellisenseItem GetItem(string name)
		{
			IntellisenseItem result;
			_items.TryGetValue(name, out result);
            if (result != null)
            {
                return result;
            }
            // check if Intellisense_BAS is contained in any open project. If user open MacroLibrary for a given project and than open another prohject.
            // to make sure that the functions are up to date (in the current project)
            var project = Jalvador.SharedLibrary.MPSingletons.MainWindow == null ? null : Jalvador.SharedLibrary.MPSingletons.MainWindow.Project;
            if (project == null)
            {
                return null;
            }
            var libraryItemManager = project.GetAttachedObject("MinoLinLibraryManager_Name") as IItemManager;
            if (libraryItemManager == null)
            {
                return null;
            }
            var function = libraryItemManager.CopyItems().FirstOrDefault(f => string.Compare(f.Name, name, true) == 0) as LibraryFunction;
            if (function == null)
            {
                return null;
            }
            var paramCount = function.Parameters.Count();
            // Example: parameters n of type Integer and s of type String produce the text "(n AS
            // Integer, s AS String)", giving one variant of two parameters with min and max both
            // 2.
            result = new IntellisenseItem(function.Name, TokenType_t.Function, paramCount, paramCount, 0, string.Empty);

            var singleSb = new StringBuilder();
            singleSb.Append("(");
            bool first = true;
            foreach (var param in function.Parameters)
            {
                if (!first)
                {
                    singleSb.Append(", ");
                }
                singleSb.AppendFormat("{0} AS {1}", param.Name, param.Type);
                first = false;

            }
            singleSb.Append(")");
            var paramList = new IntellisenseItem.ParamList(singleSb.ToString(), result, string.Empty);
            result.Variants.Add(paramList);
            result.UpdateParamsCountsFromVariants();
            return result;
        }

        /// <summary>
        /// Falls back to Default when there is no project or controller. The filtered catalogue is
        /// cached on the controller under "Intellisense_BAS" and rebuilt whenever its FilterID no
        /// longer equals the controller's type-and-version id.
        /// </summary>
        public static Intellisense_BAS GetInstance()
        {
            var project = Jalvador.SharedLibrary.MPSingletons.MainWindow == null ? null : Jalvador.SharedLibrary.MPSingletons.MainWindow.Project;
            if (project == null || project.Controller == null)
            { return Default; }
            var result = project.Controller.GetAttachedObject("Intellisense_BAS") as Intellisense_BAS;
            var id = project.Controller.GetControllerTypeAndVersion();
            if (result == null || result.FilterID != id)
            {
                result = GreateFilteredVersion(project.Controller.TokenTable, id);
                project.Controller.SetAttachedObject("Intellisense_BAS", result);
            }
            return result;
        }

    }
}
