/*
 * Gives access to the project's global defines text, kept in a file whose path the project
 * database reports. Reads and writes go straight to that file as UTF-8 without a byte order mark.
 * Each write dispatches a database change event, drops the cached parsed defines and raises a Text
 * notice. FindAll searches through an attached view when one is open; otherwise it runs a regular
 * expression over the file text. It can also replace every match through a ReplaceContext and
 * write the result back with the lock briefly lifted. GlobalDefines parses the text lazily and
 * keeps the result until the next write.
 */
using System;
using System.Windows;
using System.IO;
using System.Text;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class IECObjectGlobalDefines : IECObject
    {
        public IECObjectGlobalDefines(IECContainer project, VirtualFolder folder) :
            base(project, 0xFFFFFF, folder, VirtualFolderItemType.Item)
        {
        }

        public override string DisplayName
        {
            get
            {
                // The name is fixed, and the setter ignores any value, so this item keeps the same
                // name.
                return GLOBAL_DEFINES_NAME;
            }
            set
            {

            }
        }

        private string Path
        {
            get
            {
                // The path is asked from the database on every access, using a 255-character
                // buffer. A non-OK code becomes an ApplicationException, so any Text read or write
                // can throw.
                StringBuilder pszPath = new StringBuilder(255);
                uint err = DBSrv.GetEqvPath(Container.DbClient, Container.ProjectID, 0, 0, pszPath);

                if (err != DBConst.IEC_OK)
                {
                    throw new ApplicationException(string.Format(
                        Localizable.StrFailedToGetDefinitionsFilePath_0_, err));
                }

                return pszPath.ToString();
            }
        }

        public virtual string Text
        {
            get
            {
                // A missing file reads as an empty string rather than failing.
                if (File.Exists(Path))
                {
                    return File.ReadAllText(Path,
                        ServiceManager.GetService<EncodingUTF8NoBom>().Encoding);
                }
                return string.Empty;
            }
            set
            {
                // Writes are refused with an exception while locked. FindAll lifts the lock itself
                // around its write-back.
                if (!IsLocked)
                {
                    File.WriteAllText(Path,
                        value,
                        ServiceManager.GetService<EncodingUTF8NoBom>().Encoding);
                    RaiseModified();
                }
                else
                {
                    throw new ApplicationException(Localizable.StrGlobalDefinesAreLocked);
                }
            }
        }
        public List<IFindReplaceResult> FindAll(IFindReplaceTextParams frp, bool replaceAll)
        {
            List<IFindReplaceResult> result = new List<IFindReplaceResult>();
            // With a main window and an attached view, the view's own search is used and the file
            // is not read here.
            if (MainWindow != null)
            {
                var view = AttachedViews.FirstOrDefault();
                if (view != null)
                {
                    return view.FindAll(frp, replaceAll);
                }
            }
            // A search limited to global variables finds nothing in the defines text.
            if (frp.Scope.Scope == FindReplaceScope.GlobalVariables)
            {
                return result;
            }
            string text = this.Text;
            RegexOptions regexOptions = frp.ToRegexOptions(true);
            Regex regex = new Regex(frp.ToRegexSearchString(), regexOptions);
            // The iterator starts on the first line. Matches arrive in rising order, so the
            // iterator only ever moves forward.
            LineIteratorText lineIterator = new LineIteratorText(text);
            lineIterator.MoveNext();
            for (Match match = regex.Match(text, 0); match.Success; match = match.NextMatch())
            {
                // Advances until the current line's end reaches the match start, which puts it on
                // the line holding the match. That whole line, its index and its start offset go
                // into the result.
                while (match.Index > lineIterator.LineStart + lineIterator.LineLength)
                {
                    lineIterator.MoveNext();
                }
                result.Add(CreateFindReplaceResult(text.Substring(lineIterator.LineStart, lineIterator.LineLength), lineIterator.LineIndex, lineIterator.LineStart, match.Index, match.Length, frp));
            }
            if (replaceAll)
            {
                int startFrom = result.Count;
                if (!Container.IsEditable)
                {
                    foreach (FindReplaceResult replaceResult in result.Skip(startFrom).OfType<FindReplaceResult>())
                    {
                        replaceResult.Status = FindReplaceResultStatus.NotUpdated;
                    }
                    return result;
                }
                // The capacity allows for every match growing by the full replacement length.
                var context = new TextProjectItemBase.ReplaceContext(text, text.Length + result.Count * frp.ReplaceString.Length);
                foreach (FindReplaceResult r in result.OfType<FindReplaceResult>())
                {
                    // Each result holds the absolute match offset given to
                    // CreateFindReplaceResult, and Replace re-checks the pattern at that offset
                    // before replacing.
                    Replace(r, context, frp.SearchString.Length, frp.SearchString, regexOptions, frp.ReplaceString);
                }
                if (context.IsDocumentModified)
                {
                    // The lock is lifted only for this write, because the Text setter throws while
                    // locked. The finally block restores it even if the write fails.
                    bool wasLocked = IsLocked;
                    try
                    {
                        IsLocked = false;
                        string value = context.GetResult();
                        Text = value;
                    }
                    finally
                    {
                        IsLocked = wasLocked;
                    }
                }
            }
            return result;
        }
        private static void Replace(FindReplaceResult m, TextProjectItemBase.ReplaceContext context, int length, string searchPattern, RegexOptions searchOptions, string replaceString)
        {
            bool result = false;
            // A negative offset marks the result Failed without attempting a replacement.
            if (m.Offset >= 0)
            {
                result = context.CheckAndReplace(m.Offset, length, searchPattern, searchOptions, replaceString);
            }
            m.Status = (result ? FindReplaceResultStatus.Ok : FindReplaceResultStatus.Failed);
        }
        public void RaiseModified()
        {
            // Tells the database's local, remote and global listeners that the definitions changed
            // before the cache is dropped.
            DBSrv.DispatchEvent(Container.DbClient,
                Container.ProjectID,
                (uint)(IECEvents.NOTIFY_REMOTE |
                    IECEvents.NOTIFY_LOCAL |
                    IECEvents.NOTIFY_GLOBAL |
                    IECEvents.NOTIFY_PC_DEF),
                0);
            // Drops the parsed defines so the next GlobalDefines read parses the new text.
            ClearDefines();
            NotifyPropertyChanged("Text");
        }
        public override bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked != value)
                {
                    _isLocked = value;
                    NotifyPropertyChanged("IsLocked");
                }
            }
        }

        public override string ItemType
        {
            get { return "GlobalDefines"; }
        }

        private void ClearDefines()
        {
            if (_defines != null)
            {
                foreach (var v in _defines)
                {
                    // Each cached define is disposed before the cache is released.
                    v.Dispose();
                }
                _defines = null;
            }
        }

        public override FindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            // The absolute match offset is stored in the result, and FindAll later hands it to
            // Replace.
            FindReplaceResult result = new FindReplaceResult(search.SearchString, Container.Project, posMatch, 1);
            result.ProjectName = Container.DisplayName;
            result.ProgramName = DisplayName;
            result.SetLine(lineNumber, 0);
            // The column is relative to the line start: a match at offset 14 on a line starting at
            // offset 10 gives Col 4.
            result.Col = posMatch - posLineStart;
            result.IsSFCChild = false;
            result.SFCChildID = -1;
            result.SFCChildType = IECObjectPOU_SFC.Level2Item.L2I_INVALID;
            // Starts as NotUpdated, and a replace pass sets it to Ok or Failed.
            result.Status = FindReplaceResultStatus.NotUpdated;
            result.DocumentIconKey = ProgramTypeToIconConverter.KeyFromValue(this, null);
            result.ElementTarget = CodeElement.Target.GlobalDefines;
            return result;
        }

        public IEnumerable<IECObjectDefine> GlobalDefines
        {
            get
            {
                // Parsed on first read and cached until RaiseModified clears it.
                if (_defines == null)
                {
                    _defines = DefinesParser.ParseDefines(this);
                }
                return _defines;
            }
        }

        public const string GLOBAL_DEFINES_NAME = @"Defines";

        private bool _isLocked;
        private System.Collections.Generic.IEnumerable<IECObjectDefine> _defines;
    }

}
