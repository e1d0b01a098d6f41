/*
 * Keeps recipe data in a text file and defines the project item for such a file plus the
 * descriptor that names, creates and checks these items. The file begins with one header line
 * holding a version, the value separator and optional key=value pairs. WriteHeader and SaveData
 * write that line; ReadHeader, using GetNextToken, parses it back. SetHdrValue and GetHdrValue
 * edit the pair list in between. After the header, attribute recipes are written before plain
 * recipes, one per line, each with its own leading character. The item works on the file at
 * FileNameAndPath rather than on loaded content, and a dirty flag makes it save before a project
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using System.IO;
using Jalvador.SharedLibrary.UI;
using static Jalvador.SharedLibrary.NameDialog;
using Jalvador.PlugIns.RecipeSupport.Properties;
using System.Runtime.CompilerServices;
using Shared = Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.PlugIns.RecipeSupport
{
    /// <summary>
    /// Project item for one recipe file, handled through the file at FileNameAndPath and not
    /// through content held in memory.
    /// </summary>
    public class RecipeItem : ProjectItemBase, IExportable
    {
        #region Other plugins related constants

        /// <summary>
        /// Package identifier passed to the base SuggestAddPackage when the user adds a recipe
        /// item.
        /// </summary>
        private const string RECIPE_SUPPORT_PACKAGE_ID = "d889c90f-ee10-44f0-aaac-2a8e6a66be97";

        #endregion

        /// <summary>
        /// First character of the header line; ReadHeader accepts a header only if this is followed
        /// by "jalvador_recipe;".
        /// </summary>
        public const char hdr_fh = (char)0x08; // PLC Frame header character

        /// <summary>
        /// Leads the optional ingredient-title line and each attribute-recipe line written by
        /// SaveData.
        /// </summary>
        public const char hdr_info_recp = (char)0x01; // Datalog info and recipe header character
        /// <summary>
        /// Leads each non-attribute recipe line written by SaveData.
        /// </summary>
        public const char hdr_recp = (char)0x02; // Datalog recipe header character
        /// <summary>
        /// SaveData writes this before every value; WriteHeader records its code after "sep=" as
        /// "&amp;#" plus the decimal number.
        /// </summary>
        public const char val_sep = (char)0x03; // Datalog file value separator
        /// <summary>
        /// The seven attribute names a new recipe file starts with, in this order; it can name the
        /// constants declared below because they are compile-time constants.
        /// </summary>
        internal static string[] mandatoryNames = new string[] { keyTitle, keyType, keyMinValues, keyMaxValues, keyUnits, keyTarget, keyId };
        public const string keyTitle = "@title";
        public const string keyType = "@type";
        public const string keyId = "@id";
        public const string keyUnits = "@units";
        public const string keyMaxValues = "@max";
        public const string keyMinValues = "@min";
        public const string keyTarget = "@target";
        /// <summary>
        /// Not in mandatoryNames, so IsMandatoryName returns false for it.
        /// </summary>
        public const string keyDateTime = "date_time";

        /// <summary>
        /// Exact, case-sensitive match against mandatoryNames.
        /// </summary>
        public static bool IsMandatoryName(string name)
        {
            return mandatoryNames.Contains(name);
        }

        /// <summary>
        /// Item type string, also passed to the descriptor's base and used by the factory as a
        /// component key.
        /// </summary>
        public const string _itemType = "recipe";

        private bool _isModified = false;

        /// <summary>
        /// Raises the change notification only on a real change, so setting the same value again is
        /// silent; PrepareForProjectCheck saves while it is true.
        /// </summary>
        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified != value)
                {
                    _isModified = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Storage may be null and is handed to the base unchanged; the descriptor is the one whose
        /// CreateProjectItem builds the item.
        /// </summary>
        public RecipeItem(IProject project, string name, ProgramStorage_t? storage, ItemDescriptor descriptor) :
            base(project, name, descriptor, storage) { }

        public override void SaveAsXml(XmlWriter sw)
        {
            // Nothing to do here: Recipe does not have project configuration attributes
        }

        public override void LoadFromXml(System.Xml.XmlElement element)
        {
            // Nothing to do here: Recipe does not have project configuration attributes
        }

        /// <summary>
        /// Writes a fresh file with one attribute recipe per mandatory name, in mandatoryNames
        /// order, with no ingredient line and no extra header pairs, then tries to send it to the
        /// controller. The item ends up clean and not needing upload, and true is returned whether
        /// or not the transfer worked.
        /// </summary>
        public override bool CreateContent()
        {
            List<RecipeBase> ings = new List<RecipeBase>();
            for (int i = 0; i < mandatoryNames.Length; i++)
                ings.Add(new AttributeRecipe(mandatoryNames[i], mandatory: true));

            SaveData(FileNameAndPath, ings, null, null);

            // A failed transfer (the controller not connected, say) is only logged; the item is
            // still created.
            TransferToControllerContext cxt = new TransferToControllerContext(flags: TransferToControllerFlags.CancelIfOffline);
            if (!Controller.TransferToController(this, cxt))
                Logger.LogMessage(LogMessageType.Error, cxt.error?.ErrorString ?? string.Format(Shared.StrFailedToTransfer_0_ToController, ItemName));
            // Cleared even after a failed transfer, so the item does not report a pending upload.
            FileNeedsUpload = false;
            IsModified = false;
            return true;
        }

        /// <summary>
        /// Writes the single header line: frame character, "jalvador_recipe", version, separator,
        /// then each extra pair as ";key=value" in list order. Values are written as they are, and
        /// GetNextToken keeps a ';' inside a value only when it sits within double quotes. Example:
        /// version 1, separator 0x03 and no pairs give the frame character followed by
        /// "jalvador_recipe;ver=1;sep=&amp;#3".
        /// </summary>
        static void WriteHeader(System.IO.StreamWriter writer, int version, char sepChar, IList<KeyValuePair<string, string>> headerValues)
        {
            // write common file header
            writer.Write(string.Format("{0}jalvador_recipe;{1}={2};{3}=&#{4}", hdr_fh, _keyHdr_Version, version, _keyHdr_SepChar, (int)sepChar));
            if (headerValues != null)
                foreach (KeyValuePair<string, string> bit in headerValues)
                    writer.Write(";{0}={1}", bit.Key, bit.Value);
            writer.WriteLine();
        }

        /// <summary>
        /// Sets or, if value is <code>null</code>, removes an entry from the given list of header values.
        /// </summary>
        /// <param name="key">key for which to set or remove the given value</param>
        /// <param name="value">value to set or <code>null</code> to remove</param>
        /// <param name="headerValues">recipe headers to set or remove then value for the given key to (if not <code>null</code>)</param>
        /// <remarks>The recipe headers parameter will be set to a new instance of a list if it was <code>null</code>
        /// before and the new value is set.</remarks>
        public static void SetHdrValue(string key, string value, ref List<KeyValuePair<string, string>> headerValues)
        {
            // A null key gives ArgumentNullException and an empty one ArgumentException; a
            // whitespace key passes.
            if (key == null)
                throw new ArgumentNullException("key");
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("key");

            // Add or remove?
            if (value != null) // Add/replace value
            {
                if (headerValues == null)
                    headerValues = new List<KeyValuePair<string, string>>();
                // Only the first entry with this key is replaced; any later duplicates stay as
                // they are.
                for (int i = 0; i < headerValues.Count; i++)
                    if (headerValues[i].Key == key) // found key: replace
                    {
                        headerValues[i] = new KeyValuePair<string, string>(key, value);
                        return;
                    }
                // not found: add new one
                headerValues.Add(new KeyValuePair<string, string>(key, value));
            }
            else if (headerValues != null) // Remove value
                for (int i = 0; i < headerValues.Count; i++)
                    if (headerValues[i].Key == key) // found
                    {
                        // Removes only the first match; a null list or a missing key leaves
                        // everything unchanged.
                        headerValues.RemoveAt(i);
                        return;
                    }
        }

        /// <summary>
        /// Retrieves a value using the given key from a given list of header values.
        /// </summary>
        /// <param name="key">key to search for</param>
        /// <param name="headerValues">recipe headers to search for value with given key in</param>
        /// <returns>Value for the given key or <code>null</code>.</returns>
        public static string GetHdrValue(string key, List<KeyValuePair<string, string>> headerValues)
        {
            // Same key checks as SetHdrValue.
            if (key == null)
                throw new ArgumentNullException("key");
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("key");

            // Returns the first match, so with duplicate keys later values are never returned; a
            // null list gives null.
            if (headerValues != null)
                for (int i = 0; i < headerValues.Count; i++)
                    if (headerValues[i].Key == key) // found
                        return headerValues[i].Value;
            return null;
        }

        /// <summary>
        /// Reads one "key=value" token starting at start and returns the index just past it. It
        /// returns -1 when no '=' remains or the trimmed key is empty. The value runs to the next
        /// ';' outside double quotes, or to the end; quotes stay in it as written and it is not
        /// trimmed. Example: for `a = "x;y";b=2` from 0, the key is "a", the value is ` "x;y"` and
        /// the return is the index of 'b'.
        /// </summary>
        static int GetNextToken(string s, int start, out KeyValuePair<string, string> pair)
        {
            int retVal = -1;
            string key = null, value = null;

            // find key
            int posEq = start < s.Length ? s.IndexOf('=', start) : -1;
            // After a token that ended at the string's end, start equals the length, posEq is -1
            // and the result is -1, which ends ReadHeader's loop.
            if (posEq > 0)
            {
                key = s.Substring(start, posEq - start).Trim();
                if (!string.IsNullOrEmpty(key))
                {
                    // find value
                    posEq++;
                    bool bInQuote = false;
                    int posValue = posEq;
                    while (posEq < s.Length)
                    {
                        char c = s[posEq];
                        if (c == '"')
                        {
                            if (bInQuote)
                            {
                                // Inside quotes, a doubled quote is a literal quote and does not
                                // close the quoted part.
                                if (posEq < s.Length - 1 && s[posEq + 1] == '"')
                                {
                                    posEq += 2;
                                    continue;
                                }
                                bInQuote = false;
                                posEq++;
                                continue;
                            }
                            bInQuote = true;
                        }
                        else if (!bInQuote && c == ';')
                        {
                            value = s.Substring(posValue, posEq - posValue);
                            retVal = posEq + 1;
                            break;
                        }
                        posEq++;
                    }
                    // No unquoted ';' was found, so the rest of the string is the value and the
                    // return is s.Length.
                    if (value == null)
                    {
                        value = s.Substring(posValue);
                        retVal = s.Length;
                    }
                }
            }
            pair = new KeyValuePair<string, string>(key, value);
            return retVal;
        }


        const string _keyHdr_Version = "ver";
        const string _keyHdr_SepChar = "sep";
        /// <summary>
        /// Header key callers can store with SetHdrValue; ReadHeader returns it in headerValues
        /// like any key other than ver and sep.
        /// </summary>
        public const string keyHdr_AppliedRecipeIndexTarget = "rcp_idx_target";

        /// <summary>
        /// Parses a header line in the form WriteHeader produces. ver and sep go to the out
        /// parameters, and every other pair goes to headerValues in file order; the list stays null
        /// if there are none. Returns true only for a positive version and a nonzero separator.
        /// Example: the frame character plus "jalvador_recipe;ver=1;sep=&amp;#3;rcp_idx_target=2"
        /// gives 1, 3 and one pair. A line without the prefix gives -1, 0, null and false.
        /// </summary>
        public static bool ReadHeader(string header, out int version, out int sepChar, out List<KeyValuePair<string, string>> headerValues)
        {
            List<KeyValuePair<string, string>> hdrVals = null;
            string commonHeader = string.Format("{0}jalvador_recipe;", hdr_fh);
            int iVersion = -1;
            char iSepChar = '\0';
            if (header.StartsWith(commonHeader))
            {
                int pos = commonHeader.Length;
                while (true)
                {
                    KeyValuePair<string, string> pair;
                    if ((pos = GetNextToken(header, pos, out pair)) < 0)
                        break;
                    // A sep value that lacks "&#" or does not parse as an unsigned number leaves
                    // the separator unchanged, so the last readable sep wins.
                    if (pair.Key == _keyHdr_SepChar)
                    {
                        if (pair.Value.StartsWith("&#"))
                        {
                            if (uint.TryParse(pair.Value.Substring(2), out uint c))
                                iSepChar = (char)c;
                        }
                    }
                    else if (pair.Key == _keyHdr_Version)
                    {
                        // A failed TryParse sets iVersion to 0, so an unreadable ver makes the
                        // result false unless a later ver token parses.
                        if (!int.TryParse(pair.Value, out iVersion))
                            continue;
                    }
                    else
                    {
                        if (hdrVals == null)
                            hdrVals = new List<KeyValuePair<string, string>>();
                        hdrVals.Add(pair);
                    }
                }
            }
            version = iVersion;
            sepChar = iSepChar;
            headerValues = hdrVals;
            return iVersion > 0 && iSepChar != '\0';
        }

        /// <summary>
        /// Creates or overwrites the file with format version 1 and val_sep as separator. After the
        /// header come the ingredient line if ingredients is given, then all attribute recipes,
        /// then all others, whatever their order in recipes. Each recipe line is the lead
        /// character, the name, and every raw value preceded by val_sep. A null ingredients or
        /// recipes just omits those lines, and the file is closed when the method returns.
        /// </summary>
        public static void SaveData(string fileAndPath, IEnumerable<RecipeBase> recipes, IEnumerable<RecipeBase> ingredients, IList<KeyValuePair<string, string>> headerValues)
        {
            using var writer = new System.IO.StreamWriter(fileAndPath);
            var version = 1;
            char sepChar = val_sep;

            WriteHeader(writer, version, sepChar, headerValues);
            // Ingredient line: lead character, "@title", separator, then the ingredient names
            // joined by the separator.
            if (ingredients != null)
                writer.WriteLine(hdr_info_recp + keyTitle + val_sep + string.Join(string.Format("{0}", val_sep), ingredients.Select(ing => ing.Name)));
            if (recipes != null)
            {
                foreach (var recipe in recipes.Where(x => x.IsAttributeRecipe))
                {
                    // handle the case where min or max is not filled in, in which
                    // case we need to remove because of the way Rx handles empty
                    writer.Write(hdr_info_recp);
                    writer.Write(recipe.Name);
                    for (int i = 0; i < recipe.ValueCount; i++)
                    {
                        writer.Write(val_sep);
                        var value = recipe.ValueAt(i);
                        var valString = value.RawValue;
                        // When the value's recipe is named @min or @max and the value has no
                        // default, it is written empty: writing a null string adds nothing, so
                        // only its separator appears. Example: if the middle of three such values
                        // has no default, two separators stand side by side.
                        if (value.Recipe.Name == keyMinValues || value.Recipe.Name == keyMaxValues)
                            if (value.GetDefaultValue() == null)
                                valString = null;

                        writer.Write(valString);

                    }
                    writer.WriteLine();
                }

                foreach (var recipe in recipes.Where(x => !x.IsAttributeRecipe))
                {
                    writer.Write(hdr_recp);
                    writer.Write(recipe.Name);
                    for (int i = 0; i < recipe.ValueCount; i++)
                    {
                        writer.Write(val_sep);
                        // Values of non-attribute recipes are always written raw, with no
                        // blanking.
                        writer.Write(recipe.ValueAt(i).RawValue);
                    }
                    writer.WriteLine();
                }
            }
        }


        public override void LoadContent()
        {
            // NOP
        }

        /// <summary>
        /// When the project is a project, copies the item's file to the path from
        /// GetItemFilePathName, then makes sure a file exists there, creating an empty one if
        /// needed. Errors from creating the file are logged; errors from the copy are not caught
        /// here.
        /// </summary>
        public override void SaveContentTo(string path = null, bool contentsOnly = false)
        {
            var filePath = GetItemFilePathName(path);
            if (Project.IsProject)
            {
                var source = FileNameAndPath;
                // Paths that differ only in case count as equal, so a file is never copied onto
                // itself.
                if (string.Compare(filePath, source, true/*ignore case*/) != 0)
                    System.IO.File.Copy(source, filePath, overwrite: true);
            }

            if (!System.IO.File.Exists(filePath))
                try
                {
                    // The stream is opened only to create the file and is closed at once, leaving
                    // it empty.
                    using var _ = new System.IO.FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
                }
                catch (System.Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
        }

        public override void EraseContent()
        {
            // NOP
        }

        /// <summary>
        /// Closes every open document whose content is a RecipeItemEditor, not only editors of this
        /// item; it loops over a copy so closing documents does not change the collection being
        /// enumerated.
        /// </summary>
        public override void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
            var mw = MPSingletons.MainWindow;
            foreach (var docinfo in mw.OpenDocuments.ToList())
                if ((docinfo.Content as RecipeItemEditor) != null)
                    docinfo.Close();
        }

        /// <summary>
        /// Saves in place when modified, so the check works on the current file.
        /// </summary>
        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
            // Check for dirty files
            if (IsModified)
                SaveContentTo(null, false);
        }

        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
            // NOP
        }

        /// <summary>
        /// CreateContent clears this; no other code here sets it.
        /// </summary>
        public override bool FileNeedsUpload { get; set; }

        /// <summary>
        /// Offers to add the recipe package first, then opens the item in its default editor.
        /// </summary>
        public override void OnAddedByUser(FrameworkElement sender, ItemOrigin origin)
        {
            SuggestAddPackage(sender);
            MPSingletons.MainWindow.OpenDefaultEditor(this, true);
        }

        public override void RemoveSubItem(ISubItem item, bool deleteLocalFiles)
        {
            // NOP
        }

        public override void OnDelete()
        {
        }

        /// <summary>
        /// Copies only when the descriptor allows export and otherwise does nothing; File.Copy
        /// without overwrite throws if fileName already exists.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            if (Descriptor.Capabilities.IsSet(ProjectItemTypeCapabilities.UserCanExport))
                File.Copy(FileNameAndPath, fileName);
        }

        /// <summary>
        /// Backs the descriptor's GetSerializedItemCRC: builds the file name with the shared
        /// descriptor and returns GetFileCRC for that file, or two zero bytes when no such file
        /// exists.
        /// </summary>
        internal static byte[] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            string fileName = RecipeItemFactory._recipeItemDescriptor.GetFileName(itemName);
            string fileAndPath = Path.Combine(projectFolder, fileName);
            if (File.Exists(fileAndPath))
                return GetFileCRC(fileAndPath);

            return new byte[] { 0, 0 };
        }

        /// <summary>
        /// Renames by copying the file under the new name, calling the base rename, then deleting
        /// whichever file is left over. Errors are logged, not thrown, and a failing delete is
        /// ignored.
        /// </summary>
        public override void RenameContent(string newName)
        {
            string oldPath = FileNameAndPath;
            string newPath = Path.Combine(
                        Path.GetDirectoryName(oldPath),
                        Descriptor.GetFileName(newName)
                );

            string rollbackName = string.Empty;
            bool copied = false;
            try
            {
                // Without overwrite, an existing file with the new name makes the copy throw
                // before anything changes.
                System.IO.File.Copy(oldPath, newPath);
                copied = true;
                base.RenameContent(newName);
                // Set only after base.RenameContent succeeds; if the base rename throws after
                // the copy, the new copy is deleted instead.
                rollbackName = oldPath;
            }
            catch (System.Exception ex)
            {
                // If the copy itself failed, copied is false and nothing is deleted.
                rollbackName = copied ? newPath : string.Empty;
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
            finally
            {
                //Remove rollbackname if suceed otherwise delete the file that copied to
                if (!string.IsNullOrWhiteSpace(rollbackName))
                {
                    try
                    {
                        System.IO.File.Delete(rollbackName);
                    }
                    catch { }
                }
            }
        }

        public override bool IsSupportRename => true;

        /// <summary>
        /// True only with a controller that is connected and synchronized, has a main window, and a
        /// descriptor that enables UserCanRename; any missing part gives false.
        /// </summary>
        public override bool CanRename
        {
            get
            {
                return RemoteState?.Controller != null
                            && Descriptor != null
                            && RemoteState.Controller.MainWindow != null
                            && RemoteState.Controller.IsConnected
                            && RemoteState.Controller.IsSynchronized
                            && Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanRename);
            }
        }

        /// <summary>
        /// Asks for a new name with storage and group fixed to the current ones; a cancelled dialog
        /// leaves the item unchanged, and otherwise the project carries out the rename.
        /// </summary>
        public override void Rename(FrameworkElement sender)
        {
            string name = DisplayName;
            var storage = RemoteState?.Storage;
            if (!RemoteState.Controller.MainWindow.SelectItemNameUI(
                    sender, Shared.StrRename, ref name,
                    new List<IItemDescriptorBase> { Descriptor }, ref storage, canSelectStorage: false,
                    itemGroupInfo: new SelectItemGroupInfo(canSelectGroup: false, group: Group),
                    windowLocation: Jalvador.Themes.WindowLocation.CenterScreen))
                return;

            Project.RenameItem(this, name);
        }

        /// <summary>
        /// Calls the base overload with the recipe package id and returns its result.
        /// </summary>
        public bool SuggestAddPackage(FrameworkElement sender)
        {
            return base.SuggestAddPackage(sender, RECIPE_SUPPORT_PACKAGE_ID);
        }
    }

    /// <summary>
    /// Descriptor for recipe items: a fixed file extension from ProgramType_t.recipe, the
    /// capability set, naming rules and CRC lookup; the factory holds one shared instance.
    /// </summary>
    public class RecipeItemDescriptor : FixedSuffixItemDescriptor
    {
        public override IEnumerable<string> Tags => new string[] { "RECIPE" };

        public override bool IsUnknown => false;


        /// <summary>
        /// Extension with its leading dot; the next field holds it without the dot, for names that
        /// already end in '.'.
        /// </summary>
        private static readonly string _fileExtWDot = ProgramType_t.recipe.GetFileExtension();
        private static readonly string _fileExtNoDot = _fileExtWDot.TrimStart(new char[] { '.' });

        public RecipeItemDescriptor()
        : base(
            _fileExtWDot,                        // FileExtension (With dot)
            Jalvador.SharedLibrary.Themes.IconSet.ProgramRecipe,
            Shared.StrRecipeData,                 // Type name
            false,                                  // Untitled
            RecipeItem._itemType,                // Item type
            ProgramType_t.recipe,                // Type
            ProgramStorage_t.None,               // Storage
            ProjectItemTypeCapabilities.UserCanCreate | ProjectItemTypeCapabilities.UserCanMerge
                | ProjectItemTypeCapabilities.UserCanImport | ProjectItemTypeCapabilities.UserCanRename
                | ProjectItemTypeCapabilities.UserCanDelete | ProjectItemTypeCapabilities.Archive
                | ProjectItemTypeCapabilities.CanDownload | ProjectItemTypeCapabilities.CanUpload
                | ProjectItemTypeCapabilities.UserCanExport
                | ProjectItemTypeCapabilities.Commands
                // the recipe editor opens, shows and edits a recipe only with these
                | ProjectItemTypeCapabilities.UserCanView | ProjectItemTypeCapabilities.UserCanEdit,            // Capabilities
            new[] { _fileExtWDot }, // file extensions
            FileTypeDescriptor.UIGroupFromProgramType(ProgramType_t.recipe))
        { }

        public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
        {
            return new RecipeItem(project, name, storage, this);
        }
        /// <summary>
        /// Strips the extension only when it is the recipe extension, compared ignoring case; other
        /// names come back unchanged.
        /// </summary>
        public override string GetDisplayName(string name)
        {
            string retVal = name;
            string ext = Path.GetExtension(name);
            if (!string.IsNullOrWhiteSpace(ext) && string.Equals(ext, _fileExtWDot, StringComparison.OrdinalIgnoreCase))
                retVal = Path.GetFileNameWithoutExtension(name);
            return retVal;
        }


        /// <summary>
        /// Adds the upper-cased recipe extension unless the name already has it in any case. A name
        /// without an extension gets the dot and extension, and a name ending in '.' gets the
        /// extension without a second dot. A name with another extension keeps it, with the recipe
        /// extension added after it. Null or whitespace names are returned as given.
        /// </summary>
        public override string GetFileName(string name)
        {
            string retVal = name;
            if (!string.IsNullOrWhiteSpace(name))
            {
                if (Path.HasExtension(retVal))
                {
                    if (!string.Equals(Path.GetExtension(retVal), _fileExtWDot, StringComparison.OrdinalIgnoreCase))
                        retVal += _fileExtWDot.ToUpper(); // Don't append to upper file extension unless it's a different one.
                }
                else if (retVal.EndsWith("."))
                    retVal += _fileExtNoDot.ToUpper();
                else
                    retVal += _fileExtWDot.ToUpper();
            }
            return retVal;
        }


        public override byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            return RecipeItem.GetItemCRC(itemName, serializedItem, projectFolder);
        }


        /// <summary>
        /// Rejects only a null, empty or whitespace name; no other rule is checked here.
        /// </summary>
        public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                error = Shared.ErrEmptyName;
                return false;
            }
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Accepts any file without checks.
        /// </summary>
        public override bool CanImport(IProject project, string itemFile, out string error)
        {
            error = null;
            return true;
        }

        // May be called whenever a new item is synchronized to a project; it's up to the descriptor to notice whether it
        // still makes sense.
        public override void OnProjectSynchronized(IProject p)
        {
        }

        /// <summary>
        /// Adds nothing to the base check.
        /// </summary>
        public override bool IsDescriptorOfItem(string name, ProgramType_t? type, ProgramStorage_t? storage)
        {
            return base.IsDescriptorOfItem(name, type, storage);
        }

        /// <summary>
        /// No check is requested on upload.
        /// </summary>
        public override CheckOnUpload ActionOnUpload => CheckOnUpload.None;
    }
}
