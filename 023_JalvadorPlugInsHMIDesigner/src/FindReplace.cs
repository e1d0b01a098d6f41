/*
 * Implements find-and-replace hits on HMI page names and image file names. Each result class has a
 * static Match that searches one name and adds a new result to the caller's list only when
 * something matches. A result keeps the names captured at search time, plus runtime IDs for pages,
 * and later finds the page or image again by those names. Select opens the page editor or the
 * image dialog. Replace renames through the project's RootItem after checking that the new name is
 * allowed and unused.
 */
using T = Jalvador.TGDLib;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.HMIComponents;
using Jalvador.TGDLib;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Linq;
using System;
using System.Windows.Controls;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Hits that can be replaced. Replace returns true on success, and ReplacedMatches exposes the
    /// TGD matches replaced through the hit.
    /// </summary>
    interface IReplaceMatched
    {
        bool Replace(string replacement, ReplaceHandler handler);
        IEnumerable<T.FindReplaceResult> ReplacedMatches { get; }
    }

    class FindReplaceResult_PageName : NotifyPropertyChangedBase, IFindReplaceResult, ILocationPresentation, IReplaceMatched, IHmiPageLocation
    {
        Regex _search;
        string _pageName;
        string _designName;
        long _pageID;
        long _designID;
        TextSegment[] _matches;
        IProject _project;
        FindReplaceResultStatus _status;

        /// <summary>
        /// In each tuple, Item1 becomes the segment position and Item2 its length within the page
        /// name.
        /// </summary>
        private FindReplaceResult_PageName(PageItem page, Tuple<int,int>[] matches, Regex search)
        {
            _pageName = page.Page.Name;
            _designName = page.Design.ItemName;
            _pageID = page.RuntimeObjectID;
            _designID = page.Design.RuntimeObjectID;
            _matches = new TextSegment[matches.Length];
            for (int i = 0; i < matches.Length; ++i)
            {
                _matches[i] = new TextSegment(_pageName, matches[i].Item1, matches[i].Item2);
            }
            _project = page.Design.Project;
            _search = search;
        }

        public static FindReplaceResult_PageName Match(PageItem page, Regex search, List<IFindReplaceResult> results, T.MatchHandler handler)
        {
            FindReplaceResult_PageName result = null;
            // A null result means no hit: nothing is added and Match returns null.
            var matches = T.FindReplaceResult.GetMatches(page.Page.Name, typeof(string).Name, search, handler);
            if (matches != null)
            {
                results.Add(result = new FindReplaceResult_PageName(page, matches, search));
            }
            return result;
        }

        public System.Windows.ResourceKey DocumentIconKey
        {
            get { return RootItem.PageIconKey; }
        }
        public string DocumentName
        {
            get { return _pageName; }
        }
        public object DocumentLocation
        {
            get { return string.Empty; }
        }

        public TextSegment[] Matches
        {
            get { return _matches; }
        }

        public bool Select()
        {
            bool success = false;
            // Finds the design, then the page, by the names stored at search time. If either was
            // renamed or removed since, Select fails and marks the result Failed.
            DesignItem designItem = _project.FindItemByName<DesignItem>(_designName);
            if (designItem != null)
            {
                PageItem pageItem = designItem.FindPageByName(_pageName);
                if (pageItem != null)
                {
                    PageEditor.RequestOpenEditor(pageItem.Parent.Project.MainWindow, pageItem, true);
                    success = true;
                }
            }
            if (!success)
            {
                Status = FindReplaceResultStatus.Failed;
            }
            return success;
        }

        public void AttemptTarget(IDocumentControl dc)
        {
        }

        public FindReplaceResultStatus Status
        {
            get { return _status; }
            set
            {
                // Change notification fires only when the status actually changes.
                if (_status != value)
                {
                    _status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        public DataTemplate DocumentLocationTemplate
        {
            get { return null; }
        }

        public virtual bool Replace(string replacement, T.ReplaceHandler handler)
        {
            var success = false;

            var root = RootItem.GetOrCreate(_project);
            HMIPage page = root.FindPageByName(_pageName);
            if (page != null)
            {
                string oldName = page.Name;
                string newName = null;
                // The handler can veto the replacement by returning null, which marks the result
                // Failed. Without a handler, Regex.Replace substitutes every match in the name.
                if (handler != null)
                {
                    newName = handler(oldName, _search, replacement, _pageName, typeof(string));
                    if (newName == null)
                    {
                        Status = FindReplaceResultStatus.Failed;
                        return false;
                    }
                }
                else
                {
                    newName = _search.Replace(oldName, replacement);
                }

                // An unchanged name counts as success and does not rename anything.
                if (string.CompareOrdinal(newName, oldName) == 0)
                {
                    success = true;
                }
                else if (root.CanBePageName(newName) == null && root.Pages.Any(x => string.Compare(x.Name, newName, StringComparison.OrdinalIgnoreCase) == 0) == false)
                {
                    // Renaming happens only if CanBePageName returns null for the new name and no
                    // page already has that name, ignoring case. Example: replacing "Main" with
                    // "Setup" while a page "setup" exists fails.
                    try
                    {
                        // An exception from RenamePage is caught and leaves success false, so the
                        // status becomes Failed.
                        root.RenamePage(page, newName, false);
                        success = true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            Status = success ? FindReplaceResultStatus.Replaced : FindReplaceResultStatus.Failed;
            return success;
        }

        public long DesignID
        {
            get { return _designID; }
        }

        public long PageID
        {
            get { return _pageID; }
        }

        /// <summary>
        /// A page-name hit renames the page; no TGD content match is replaced through it.
        /// </summary>
        public IEnumerable<T.FindReplaceResult> ReplacedMatches
        {
            get { return Enumerable.Empty<T.FindReplaceResult>(); }
        }

    }

    class FindReplaceResult_ImageName : NotifyPropertyChangedBase, IFindReplaceResult, ILocationPresentation, IReplaceMatched
    {
        Regex _search;
        string _imageName;
        string _designName;
        TextSegment[] _matches;
        IProject _project;
        FindReplaceResultStatus _status;

        /// <summary>
        /// Segments take each regex match's Index and Length within the file name.
        /// </summary>
        private FindReplaceResult_ImageName(ImageItem img, MatchCollection matches, Regex search)
        {
            _imageName = img.Image.FileName;
            _designName = img.Device.ItemName;
            _matches = new TextSegment[matches.Count];
            for (int i = 0; i < matches.Count; ++i)
            {
                _matches[i] = new TextSegment(_imageName, matches[i].Index, matches[i].Length);
            }
            _project = img.Device.Project;
            _search = search;
        }

        public static FindReplaceResult_ImageName Match(ImageItem img, Regex search, List<IFindReplaceResult> results)
        {
            FindReplaceResult_ImageName result = null;
            string fn = img.Image.FileName;
            // The regex runs over the whole file name, extension included. Replace later refuses
            // any hit that reaches into the extension.
            var matches = search.Matches(fn);
            if (matches.Count > 0)
            {
                results.Add(result = new FindReplaceResult_ImageName(img, matches, search));
            }
            return result;
        }

        public System.Windows.ResourceKey DocumentIconKey
        {
            get { return RootItem.ImageIconKey; }
        }
        public string DocumentName
        {
            get { return _imageName; }
        }
        public object DocumentLocation
        {
            get { return string.Empty; }
        }

        public TextSegment[] Matches
        {
            get { return _matches; }
        }

        public bool Select()
        {
            bool success = false;
            DesignItem designItem = _project.FindItemByName<DesignItem>(_designName);
            if (designItem != null)
            {
                // Finds the image by an exact, case-sensitive comparison with the stored file
                // name.
                ImageItem imageItem = designItem.Images.FirstOrDefault(i => i.Image.FileName == _imageName);
                if (imageItem != null)
                {
                    HMIResourceDictionary.OpenImageModifyDlg(imageItem);
                    success = true;
                }
            }
            if (!success)
            {
                Status = FindReplaceResultStatus.Failed;
            }
            return success;
        }

        public void AttemptTarget(IDocumentControl dc)
        {
        }

        public FindReplaceResultStatus Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        public DataTemplate DocumentLocationTemplate
        {
            get { return null; }
        }

        List<T.FindReplaceResult> _replacedMatches = new List<T.FindReplaceResult>();


        public virtual bool Replace(string replacement, T.ReplaceHandler handler)
        {
            var success = false;

            // If no RootItem is attached to the project, nothing is renamed and the status becomes
            // Failed.
            var root = _project.GetAttachedObject("HMI_RootItemObject") as RootItem;
            if (root != null)
            {
                HMIImage image = root.FindImageByName(_imageName);
                if (image != null)
                {
                    // Continues only if the image found has exactly the stored file name, compared
                    // ordinally; otherwise Replace returns false.
                    if (string.CompareOrdinal(_imageName, image.FileName) != 0)
                    {
                        return false;
                    }

                    // Example: "pump_01.png" has a stem length of 7. A match "png" at position 8
                    // with length 3 ends at 11, which is more than 7, so the replace is refused
                    // and the extension is never changed.
                    int l = System.IO.Path.GetFileNameWithoutExtension(image.FileName).Length;
                    foreach (var x in _matches)
                    {
                        if (x.SegmentPos + x.SegmentLength > l)
                        {
                            return false;
                        }
                    }

                    // TGDData.Replace builds the new name through the handler. A null result stops
                    // the replace.
                    string newName = T.TGDData.Replace(image.FileName, _search, replacement, image.FileName, typeof(string), handler);
                    if (newName == null)
                    {
                        return false;
                    }
                    
                    if (string.CompareOrdinal(newName, image.FileName) == 0)
                    {
                        success = true;
                    }
                    else if (root.CanBeImageName(newName) == null && root.Images.Any(x => string.Compare(x.FileName, newName, StringComparison.OrdinalIgnoreCase) == 0) == false)
                    {
                        // Only reached when the new name is allowed and no image uses it, ignoring
                        // case. A throwing RenameImage leaves success false.
                        try
                        {
                            root.RenameImage(image, newName, false);
                            success = true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            Status = success ? FindReplaceResultStatus.Replaced : FindReplaceResultStatus.Failed;
            return success;
        }

        public IEnumerable<T.FindReplaceResult> ReplacedMatches
        {
            get { return _replacedMatches; }
        }

    }
}
