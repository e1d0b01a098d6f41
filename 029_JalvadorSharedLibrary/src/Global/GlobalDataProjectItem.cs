/*
 * Project item that owns the global data file: a global_t read from and written to XML, holding a
 * types section and a variables section. LoadContent deserializes the file against the
 * GlobalData.xsd schema embedded in the assembly and hands the item to Project.GlobalData through
 * LoadGlobalData. CreateContent, EraseContent and the two Replace methods change the content and
 * hand it over again. FileNeedsUpload is the shared dirty flag: any change of Content sets it, and
 * a load clears it. Searching walks Project.GlobalData's variables and types, not the file, and
 * yields one result per matching field; replacing is switched off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary.Global
{
    internal class GlobalDataProjectItem : TextProjectItemBase
    {
        /// <summary>
        /// Shared by every instance, both for writing the file and for reserializing XElement
        /// input: indented output with UTF-8 encoding.
        /// </summary>
        private static XmlWriterSettings _xmlWriterSettings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = System.Text.Encoding.UTF8
        };

        /// <summary>
        /// Backing field of FileNeedsUpload. Content changes set it, and LoadContent clears it.
        /// </summary>
        private bool _globalDataModified;

        /// <summary>
        /// Null until LoadContent or CreateContent runs. LoadContent does nothing while this is
        /// non-null, so it must be cleared to force a reload.
        /// </summary>
        private global_t _globalData = null;

        /// <summary>
        /// Icon keys that GetImageKey gives to search results; the controller icon is the fallback
        /// for anything unrecognised.
        /// </summary>
        private readonly ResourceKey _controllerImageKey = IconSet.Controller_16;

        private readonly ResourceKey _globalVariablesImageKey = IconSet.Variables;

        private readonly ResourceKey _structureImageKey = IconSet.Structure;

        private readonly ResourceKey _unionImageKey = IconSet.Union;

        private readonly ResourceKey _enumImageKey = IconSet.Enum_16;

        private readonly ResourceKey _bitFieldImageKey = IconSet.BitField_16;

        public GlobalDataProjectItem(IProject project, GlobalDataProjectItemDescriptor descriptor)
            : base(project, GlobalDataProjectItemDescriptor.GLOBAL_DATA, descriptor, ProgramStorage_t.DEFAULT)
        {
        }

        public override IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes
        {
            get { return FindReplaceContentScopeEntryCollection.AllScopesXML; }
        }

        /// <summary>
        /// Always false, so ReplaceAll returns at once and no replacement ever runs.
        /// </summary>
        public override bool CanReplace
        {
            get { return false ; }
        }

        public override bool FileNeedsUpload
        {
            get
            {
                return _globalDataModified;
            }
            set
            {
                // Notifies only on a real change, so repeated sets with the same value raise no
                // event.
                if (_globalDataModified != value)
                {
                    _globalDataModified = value;
                    NotifyPropertyChanged(nameof(FileNeedsUpload));
                }
            }
        }

        public override void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
            Project.GlobalData.CloseOpenEditors(args);
        }

        /// <summary>
        /// Replaces the content with an empty global_t and writes it to the file at once, so the
        /// file exists from creation on. The item is marked for upload.
        /// </summary>
        public override bool CreateContent()
        {
            Content = new global_t();
            StoreToXml();
            FileNeedsUpload = true;
            return true;
        }

        /// <summary>
        /// Clears the content and passes the item, now with null Content, to LoadGlobalData. The
        /// file on disk is left untouched.
        /// </summary>
        public override void EraseContent()
        {
            Content = null;
            Project.GlobalData.LoadGlobalData(this);
            FileNeedsUpload = true;
        }

        public override void FindAll(IFindReplaceTextParams search, List<IFindReplaceResult> matches, ICommunicationsContext operationContext)
        {
            FindReplaceAllCore(search, false, matches, operationContext);

            return;
        }

        /// <summary>
        /// A cancel that is already set also stops it before any work; with CanReplace false, the
        /// first check already returns.
        /// </summary>
        public override void ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> matches, ICommunicationsContext operationContext)
        {
            if (!CanReplace)
            {
                return;
            }
            if (operationContext != null && operationContext.Cancel)
            {
                return;
            }
            FindReplaceAllCore(search, true, matches, operationContext);
        }

        /// <summary>
        /// Searches variables first, then types, appending both result lists to matches. The
        /// replace flag only picks the progress messages. Progress is logged only when a context is
        /// given, and a cancel already set before either step skips that step. The UI is refreshed
        /// after each step either way.
        /// </summary>
        private void FindReplaceAllCore(IFindReplaceTextParams search, bool replace, List<IFindReplaceResult> matches, ICommunicationsContext operationContext)
        {
            if (operationContext != null)
            {
                if (operationContext.Cancel)
                {
                    return;
                }
                CancelableOperation.Progress.LogMessage(replace ? Localizable.StrReplacingIn : Localizable.StrSearchingIn, DisplayName);
                CancelableOperation.UpdateUI();
            }
            
            matches.AddRange(FindInVariables(search, operationContext));
            CancelableOperation.UpdateUI();

            if (operationContext != null)
            {
                if (operationContext.Cancel)
                {
                    return;
                }
                CancelableOperation.Progress.LogMessage(replace ? Localizable.StrReplacingInTypes : Localizable.StrSearchingInTypes, DisplayName);
            }
            
            matches.AddRange(FindInTypes(search, operationContext));
            CancelableOperation.UpdateUI();
        }

        /// <summary>
        /// Yields one result per matching field, so a variable whose name and comment both match
        /// gives two results. Any exception ends the search and returns what was found so far, for
        /// example a variable whose Group is not a GlobalVariablesGroup, which makes the cast
        /// throw.
        /// </summary>
        public List<IFindReplaceResult> FindInVariables(IFindReplaceTextParams search, ICommunicationsContext operationContext)
        {
            var matches = new List<IFindReplaceResult>();

            try
            {
                foreach (var variable in Project.GlobalData.Variables)
                {
                    // && binds tighter than ||, so the loop stops when the scope is OpenDocuments
                    // or when the operation is cancelled. Either way the results gathered so far
                    // are returned, and this is checked once per variable.
                    if (search.Scope != null &&
                        FindReplaceScope.OpenDocuments == search.Scope.Scope || 
                        (operationContext != null && operationContext.Cancel))
                    {
                        return matches;
                    }

                    // Fields searched: display name, type, binding text, the localized read-only
                    // label (only for read-only variables) and comment. Empty fields are skipped.
                    var variablesToSearchFor = new[]
                    {
                        variable.DisplayName,
                        variable.VariableType,
                        variable.Binding.ToString(),
                        variable.IsReadOnly ? Localizable.StrReadOnly : null,
                        variable.Comment
                    };
                    foreach (var searchItem in variablesToSearchFor)
                    {
                        if (string.IsNullOrEmpty(searchItem))
                        {
                            continue;
                        }
                        var found = false;
                        // Whole-word search compares the entire field with the search string
                        // through culture-aware string.Compare, while substring search is ordinal.
                        // Searching 'Speed' whole-word finds a field 'speed' only when MatchCase
                        // is off, and never finds 'MotorSpeed'.
                        if (search.MatchWholeWord)
                        {
                            found = string.Compare(searchItem, search.SearchString, !search.MatchCase) == 0;
                        }
                        else
                        {
                            found = searchItem.IndexOf(search.SearchString, search.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) != -1;
                        }

                        if (found)
                        {
                            var result = new GlobalData_FindReplaceResult(search.SearchString)
                            {
                                ElementTargetType = GlobalData_FindReplaceResult.TargetType.Variable,
                                Target = variable,
                                DocumentIconKey = GetImageKey(variable),
                                GroupName = ((GlobalVariablesGroup)variable.Group).DisplayName,
                                ElementName = variable.DisplayName,
                                Status = FindReplaceResultStatus.Find
                            };
                            matches.Add(result);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return matches;
        }

        /// <summary>
        /// Builds a flat list of SearchForNode entries, one for the type and one for each member at
        /// any depth. It then tests every string of every entry the same way FindInVariables does.
        /// Each result points at the entry's item, with its path as ElementName and the type's
        /// group path as GroupName.
        /// </summary>
        public List<IFindReplaceResult> FindInTypes(IFindReplaceTextParams search, ICommunicationsContext operationContext)
        {
            var matches = new List<IFindReplaceResult>();

            try
            {
                foreach (var type in Project.GlobalData.Types)
                {
                    if (search.Scope != null &&
                        FindReplaceScope.OpenDocuments == search.Scope.Scope || 
                        (operationContext != null && operationContext.Cancel))
                    {
                        return matches;
                    }

                    var lstToSearchfor = new List<SearchForNode>();
                    // Path of names from the type down to the current member; CreateSearchForList
                    // pushes onto it and pops from it.
                    var name = new List<string>();
                    name.Add(type.DisplayName);
                    // The type itself is searched only by its display name.
                    lstToSearchfor.Add(new SearchForNode(type.DisplayName, type, new List<string> { type.DisplayName }));

                    if (type.HasMembers)
                    {
                        foreach (DataTypeMember member in type.Members)
                        {
                            CreateSearchForList(member, lstToSearchfor, name);
                        }
                    }

                    foreach (var information in lstToSearchfor)
                    {
                        foreach (var item in information.SearchFor)
                        {
                            if (string.IsNullOrEmpty(item))
                            {
                                continue;
                            }
                            var found = false;
                            if (search.MatchWholeWord)
                            {
                                found = string.Compare(item, search.SearchString, !search.MatchCase) == 0;
                            }
                            else
                            {
                                found = item.IndexOf(search.SearchString, search.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) != -1;
                            }

                            if (found)
                            {
                                var result =
                                    new GlobalData_FindReplaceResult(search.SearchString);
                                {
                                    result.ElementTargetType = GlobalData_FindReplaceResult.TargetType.Type;
                                    result.DocumentIconKey = GetImageKey(information.Item);
                                    var group = new List<string>();
                                    // Group path from the root down, joined with backslashes, e.g.
                                    // 'Drives\Motors'.
                                    GroupName(type.Group, group);
                                    result.GroupName = string.Join("\\", group);
                                    result.ElementName = information.Name;
                                    result.Target = information.Item;
                                    result.Status = FindReplaceResultStatus.Find;
                                }
                                matches.Add(result);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return matches;
        }   

        /// <summary>
        /// Adds an entry for one member, searching its name, the type of a structure member, and
        /// its comment. It then recurses into the member's members, except for array structure
        /// members, whose Dimensions is set. The entry name is the path so far: member Speed under
        /// type Motor gives 'Motor\Speed'.
        /// </summary>
        private void CreateSearchForList(DataTypeMember type, List<SearchForNode> lstToSearchFor, List<string> name)
        {
            var lstSearch = new List<string>();
            if (!string.IsNullOrEmpty(type.Name))
            {
                name.Add(type.Name);
                lstSearch.Add(type.Name);
            }
            var isArray = false;
            var structureMember = type as DataTypeStructureMember;
            if (structureMember != null)
            {
                lstSearch.Add(structureMember.Type);
                isArray = structureMember.Dimensions != null;
            }
            if (!string.IsNullOrEmpty(type.Comment))
            {
                lstSearch.Add(type.Comment);
            }

            lstToSearchFor.Add(new SearchForNode(string.Join("\\", name), type, lstSearch));

            if (type.HasMembers && !isArray)
            {
                foreach (DataTypeMember member in type.Members)
                {
                    CreateSearchForList(member, lstToSearchFor, name);
                }
            }

            // Pops the name pushed above. Nested calls have already popped theirs, so the last
            // entry containing the name is this member's own.
            if (!string.IsNullOrEmpty(type.Name))
            {
                name.RemoveAt(name.FindLastIndex(x => x.Contains(type.Name)));
            }
        }

        /// <summary>
        /// Recurses to the root first, so names are added outermost first. A group with no parent
        /// adds only its own name.
        /// </summary>
        private void GroupName(IItemGroup group, List<string> name)
        {
            if (group.Group == null)
            {
                name.Add(group.DisplayName);
                return;
            }

            GroupName(group.Group, name);
            name.Add(group.DisplayName);
        }

        /// <summary>
        /// The checks run in order and the first one that fits wins. A structure member takes the
        /// icon of a structure or union it is typed with. Anything not listed, such as a member of
        /// a basic type, gets the controller icon.
        /// </summary>
        private ResourceKey GetImageKey(IGlobalItem target)
        {
            if (target is DataTypeStructure ||
                target is DataTypeStructureMember structMember && structMember.DataType is DataTypeStructure)
            {
                return _structureImageKey;
            }

            if (target is DataTypeUnion ||
                target is DataTypeStructureMember structMemberUnion && structMemberUnion.DataType is DataTypeUnion)
            {
                return _unionImageKey;
            }

            if (target is DataTypeEnum ||
                target is DataTypeEnumMember)
            {
                return _enumImageKey;
            }

            if (target is DataTypeBitField ||
                target is DataTypeBitFieldMember)
            {
                return _bitFieldImageKey;
            }

            if (target is Variable)
            {
                return _globalVariablesImageKey;
            }
            
            return _controllerImageKey;
        }
        
        /// <summary>
        /// Assigning a different instance marks the item for upload. LoadContent assigns the field
        /// directly, so a fresh load does not.
        /// </summary>
        public global_t Content
        {
            get
            {
                return _globalData;
            }

            set
            {
                if (_globalData != value)
                {
                    _globalData = value;
                    FileNeedsUpload = true;
                }
            }
        }

        /// <summary>
        /// Loads only once and returns at once while content is present. OpenOrCreate creates a
        /// missing file empty. Any failure in opening or deserializing is logged and replaced by an
        /// empty global_t. The flag is cleared even then, and the project model is refreshed last.
        /// </summary>
        public override void LoadContent()
        {
            if (_globalData != null)
                return;

            try
            {
                // The schema is a manifest resource of the assembly that defines global_t.
                using (var xsd = typeof(global_t).Assembly.GetManifestResourceStream($"Jalvador.SharedLibrary.XMLData.Global.GlobalData.xsd"))
                using (var fileStream = System.IO.File.Open(FileNameAndPath, System.IO.FileMode.OpenOrCreate))
                {
                    ParameterRepository.DeserializeFromXMLStream(fileStream, xsd, out _globalData);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Message, ex.Message);
                _globalData = new global_t();
            }

            FileNeedsUpload = false;

            Project.GlobalData.LoadGlobalData(this);
        }

        /// <summary>
        /// Reads the file straight from disk into a new XmlDocument, independent of Content, which
        /// may differ from what is on disk.
        /// </summary>
        public XmlElement LoadAsXml()
        {
            var result = new XmlDocument();
            result.Load(FileNameAndPath);

            return result.DocumentElement;
        }

        /// <summary>
        /// Swaps only the types section of the content for the types parsed from data, keeping the
        /// variables. Null data deletes the file and reloads, which leaves whatever LoadContent
        /// makes of a missing file. RaiseGlobalDataReset runs at the end unless parsing failed.
        /// </summary>
        public void ReplaceTypes(XElement data)
        {
            if (data == null)
            {
                System.IO.File.Delete(FileNameAndPath);
                // _globalData is cleared first, so LoadContent reads the file again.
                _globalData = null;
                LoadContent();
            }
            else
            {
                // The XElement is written to a string and read back through an XmlReader so the
                // same schema validation as in the file load can apply.
                var builder = new System.Text.StringBuilder();
                using (var writer = XmlWriter.Create(builder, _xmlWriterSettings))
                {
                    data.WriteTo(writer);
                }

                global_t newData = null;
                try
                {
                    using (var xsd = typeof(global_t).Assembly.GetManifestResourceStream($"Jalvador.SharedLibrary.XMLData.Global.GlobalData.xsd"))
                    {
                        XmlReaderSettings settings = null;
                        // Without the schema resource, settings stays null and XmlReader.Create
                        // reads with default settings, without schema validation.
                        if (xsd != null && xsd.CanRead)
                        {
                            settings = new XmlReaderSettings();
                            ParameterRepository.PrepareXmlSettingsForSchemaValidation(settings, false);
                            ParameterRepository.AddSchemaToXmlSettings(settings, xsd);
                        }

                        using (var stringReader = new System.IO.StringReader(builder.ToString()))
                        using (var reader = XmlReader.Create(stringReader, settings))
                        {
                            ParameterRepository.DeserializeFromXMLReader(reader, out newData);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Message, ex.Message);
                    // Invalid input is only logged; the types in memory stay as they were.
                    return;
                }

                // Only the types are taken over; the variables parsed from data are dropped.
                _globalData.types = newData.types;

                Project.GlobalData.LoadGlobalData(this);
            }

            Project.GlobalData.RaiseGlobalDataReset();
        }

        /// <summary>
        /// Follows the same steps as ReplaceTypes, but only the variables section is taken over and
        /// the types are kept.
        /// </summary>
        public void ReplaceVariables(XElement data)
        {
            if (data == null)
            {
                System.IO.File.Delete(FileNameAndPath);
                _globalData = null;
                LoadContent();
            }
            else
            {
                var builder = new System.Text.StringBuilder();
                using (var writer = XmlWriter.Create(builder, _xmlWriterSettings))
                {
                    data.WriteTo(writer);
                }

                global_t newData = null;
                try
                {
                    using (var xsd = typeof(global_t).Assembly.GetManifestResourceStream($"Jalvador.SharedLibrary.XMLData.Global.GlobalData.xsd"))
                    {
                        XmlReaderSettings settings = null;
                        if (xsd != null && xsd.CanRead)
                        {
                            settings = new XmlReaderSettings();
                            ParameterRepository.PrepareXmlSettingsForSchemaValidation(settings, false);
                            ParameterRepository.AddSchemaToXmlSettings(settings, xsd);
                        }

                        using (var stringReader = new System.IO.StringReader(builder.ToString()))
                        using (var reader = XmlReader.Create(stringReader, settings))
                        {
                            ParameterRepository.DeserializeFromXMLReader(reader, out newData);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Message, ex.Message);
                    return;
                }

                _globalData.variables = newData.variables;

                Project.GlobalData.LoadGlobalData(this);
            }

            Project.GlobalData.RaiseGlobalDataReset();
        }
        
        public void StoreToXml()
        {
            // Does nothing while Content is null.
            Content?.StoreToXml(FileNameAndPath, _xmlWriterSettings);
        }

        /// <summary>
        /// The element is ignored: content always comes from the item's own file, and only if it is
        /// not yet loaded.
        /// </summary>
        public override void LoadFromXml(XmlElement element)
        {
            LoadContent();
        }

        public override void OnAddedByUser(FrameworkElement sender, ItemOrigin origin)
        {
        }

        public override void OnDelete()
        {
        }

        /// <summary>
        /// The project's SaveGlobalData runs before the file is written. SaveAsXml follows the same
        /// order and also writes to the item's own file.
        /// </summary>
        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
            Project.GlobalData.SaveGlobalData();
            StoreToXml();
        }

        public override void RemoveSubItem(ISubItem item,
                                           bool deleteLocalFiles)
        {
        }

        public override void SaveAsXml(XmlWriter sw)
        {
            Project.GlobalData.SaveGlobalData();
            StoreToXml();
        }

        public override void SaveMetadata(string pathFolder)
        {
        }

        /// <summary>
        /// Every sync action leads to the same binding check against the controller.
        /// </summary>
        public override void SynchronizeMetadata(SharedLibrary.IController c,
                                                 ProjectItemSyncAction action)
        {
            CheckBindings(c);
        }

        protected override void LoadMetadata()
        {
        }

        private void CheckBindings(SharedLibrary.IController controller)
        {
            // The check is skipped when the item has no project or the project has no global data.
            if (Project?.GlobalData != null)
            {
                Project.GlobalData.CheckBindings(controller);
            }
        }
    }

    /// <summary>
    /// One searchable entry: Name is the backslash path shown in results, Item is the result
    /// target, and SearchFor holds the strings tested.
    /// </summary>
    internal class SearchForNode
    {
        public string Name { get; set; }

        public IGlobalItem Item { get; set; }

        public List<string> SearchFor { get; set; }

        public SearchForNode(string name, IGlobalItem item, List<string> searchFor)
        {
            this.Name = name;
            this.Item = item;
            this.SearchFor = searchFor;
        }
    }
}
