using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A recipe of an IEC project: a ".csv" file of the project folder whose lines give a
    /// variable's path and its value in each column ("Path;value1;value2..."). A first line that
    /// starts with "#" holds the comment (the column titles). Every change is written to the file.
    /// </summary>
    public class IECObjectRecipe : IECObject, IDragDropSource, IDragDropDataSource
    {
        public const string FileExtension = ".csv";
        private const string CommentPrefix = "#";
        private const string Separator = ";";

        private string _shortFileName;
        private string _comment = string.Empty;
        private readonly ObservableCollection<RecipeEntry> _entries = new ObservableCollection<RecipeEntry>();
        private bool _loading;

        /// <param name="project">The project</param>
        /// <param name="shortFileName">Name of the file in the project folder</param>
        /// <param name="load">True to read the file, false for a new, empty recipe (the file is written)</param>
        public IECObjectRecipe(IECContainer project, string shortFileName, bool load)
            : base(project, 0, null, VirtualFolderItemType.Item)
        {
            _shortFileName = shortFileName;
            _entries.CollectionChanged += OnEntriesChanged;
            if (load)
                Load();
            else
                Save();
            Folder = project.EnsureDefaultFolder(this);
        }

        public override string ItemType
        {
            get { return Localizable.StrRecipes; }
        }

        public string ShortFileName
        {
            get { return _shortFileName; }
        }

        public string FileName
        {
            get { return Path.Combine(Container.IECProjectPath, _shortFileName); }
        }

        public override string DisplayName
        {
            get { return Path.GetFileNameWithoutExtension(_shortFileName); }
            set
            {
                if (value != DisplayName)
                    Rename(value);
            }
        }

        public override string ItemName
        {
            get { return DisplayName; }
        }

        public override bool IsSupportRename
        {
            get { return true; }
        }

        public void Rename(string newName)
        {
            string oldPath = FileName;
            _shortFileName = newName + FileExtension;
            File.Move(oldPath, FileName);
            NotifyPropertyChanged("DisplayName");
            NotifyPropertyChanged("ShortFileName");
            Container.SetDirty("IECObjectRecipe.Rename");
        }

        public override string Comment
        {
            get { return _comment; }
            set
            {
                if (_comment != (value ?? string.Empty))
                {
                    _comment = value ?? string.Empty;
                    NotifyPropertyChanged("Comment");
                    Save();
                }
            }
        }

        public ObservableCollection<RecipeEntry> Entries
        {
            get { return _entries; }
        }

        #region File

        /// <summary>
        /// Reads the file again.
        /// </summary>
        public void Load()
        {
            _loading = true;
            try
            {
                foreach (RecipeEntry entry in _entries)
                    entry.PropertyChanged -= OnEntryChanged;
                _entries.Clear();
                _comment = string.Empty;
                if (!File.Exists(FileName))
                    return;
                int columns = 0;
                foreach (string line in File.ReadAllLines(FileName, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding))
                {
                    if (line.StartsWith(CommentPrefix, StringComparison.Ordinal))
                    {
                        _comment = line.Substring(CommentPrefix.Length);
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(line))
                        continue;
                    RecipeEntry entry = RecipeEntry.FromText(line, ref columns, Separator);
                    if (entry != null)
                        _entries.Add(entry);
                }
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Writes the recipe to its file.
        /// </summary>
        public void Save()
        {
            List<string> lines = new List<string>();
            if (!string.IsNullOrEmpty(_comment))
                lines.Add(CommentPrefix + _comment);
            lines.AddRange(_entries.Select(e => e.FormatLine()));
            File.WriteAllLines(FileName, lines, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding);
        }

        private void OnEntriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (RecipeEntry entry in e.OldItems.OfType<RecipeEntry>())
                    entry.PropertyChanged -= OnEntryChanged;
            if (e.NewItems != null)
                foreach (RecipeEntry entry in e.NewItems.OfType<RecipeEntry>())
                    entry.PropertyChanged += OnEntryChanged;
            if (!_loading)
            {
                Save();
                Container.SetDirty("IECObjectRecipe.Entries");
            }
        }

        private void OnEntryChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_loading)
            {
                Save();
                Container.SetDirty("IECObjectRecipe.Entry");
            }
        }

        #endregion

        #region Checks

        /// <summary>
        /// An entry without a path or with an empty value, and an entry whose path names no
        /// variable of the project, are issues.
        /// </summary>
        public override IEnumerable<CompatibilityIssue> CompatibilityCheck(IController controller)
        {
            List<CompatibilityIssue> issues = null;
            foreach (RecipeEntry entry in _entries)
            {
                int empty = entry.Values.ToList().FindIndex(v => string.IsNullOrWhiteSpace(v.Value));
                if (string.IsNullOrWhiteSpace(entry.Path) || empty >= 0)
                    (issues = issues ?? new List<CompatibilityIssue>()).Add(new CI_EmptyRecipeEntry(Container, this, entry, empty < 0 ? 0 : empty + 1));
                else if (Container.FindVariableByPath(entry.Path, string.Empty) == null)
                    (issues = issues ?? new List<CompatibilityIssue>()).Add(new CI_InvalidRecipeEntry(Container, this, entry));
            }
            return issues;
        }

        #endregion

        #region Find / replace

        /// <summary>
        /// The text with the matches replaced, last match first so the offsets stay right.
        /// </summary>
        public static string Replace(string text, string replaceString, IEnumerable<TextSegment> matches)
        {
            StringBuilder result = new StringBuilder(text);
            foreach (TextSegment match in matches.OrderByDescending(m => m.SegmentPos))
            {
                result.Remove(match.SegmentPos, match.SegmentLength);
                result.Insert(match.SegmentPos, replaceString ?? string.Empty);
            }
            return result.ToString();
        }

        /// <summary>
        /// Finds the text in the recipe's lines; with replaceAll, the matches are replaced and the
        /// recipe saved.
        /// </summary>
        public List<IFindReplaceResult> FindAll(IFindReplaceTextParams frp, bool replaceAll, CommunicationsLibrary.ICommunicationsContext operationContext)
        {
            List<IFindReplaceResult> results = new List<IFindReplaceResult>();
            Regex regex = new Regex(frp.ToRegexSearchString(), frp.ToRegexOptions(true));
            for (int i = 0; i < _entries.Count; i++)
            {
                string line = _entries[i].FormatLine();
                List<TextSegment> matches = new List<TextSegment>();
                foreach (Match m in regex.Matches(line))
                {
                    FindReplaceResult r = CreateFindReplaceResult(line, i + 1, 0, m.Index, m.Length, frp);
                    r.ProgramName = _shortFileName;
                    r.ElementTarget = CodeElement.Target.Recipe;
                    r.Status = FindReplaceResultStatus.Found;
                    results.Add(r);
                    matches.Add(new TextSegment(line, m.Index, m.Length));
                }
                if (replaceAll && matches.Count > 0 && Container.IsEditable)
                {
                    int columns = 0;
                    RecipeEntry replaced = RecipeEntry.FromText(Replace(line, frp.ReplaceString, matches), ref columns, Separator);
                    _entries[i].Path = replaced.Path;
                    for (int v = 0; v < _entries[i].Values.Count && v < replaced.Values.Count; v++)
                        _entries[i].Values[v].Value = replaced.Values[v].Value;
                }
            }
            return results;
        }

        #endregion

        public override void RemoveFromProject()
        {
            if (File.Exists(FileName))
                File.Delete(FileName);
            base.RemoveFromProject();
        }

        public void DoDragDrop(DependencyObject source)
        {
            DataObject data = new DataObject();
            data.SetData(typeof(IECObjectRecipe), this);
            DragDrop.DoDragDrop(source, data, DragDropEffects.Move);
        }

        public DragDropEffects FillDragData(IDataObject dataObject)
        {
            dataObject.SetData(typeof(IECObjectRecipe), this);
            return DragDropEffects.Move;
        }
    }
}
