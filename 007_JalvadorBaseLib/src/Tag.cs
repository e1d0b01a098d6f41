using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Jalvador.BaseLib
{
    /// <summary>
    /// A selectable tag with an identifier and a display name.
    /// </summary>
    public class Tag : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Each setter raises PropertyChanged only when the value actually changes.
        /// </summary>
        bool _isSelected;
        string _id;
        /// <summary>
        /// Starts as an empty string; the one-argument constructor leaves Id null.
        /// </summary>
        string _displayName = "";
        public Tag(string name) 
        {
            DisplayName = name;
        }
        /// <summary>
        /// Gets/sets the tag's IsSelected state
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        public Tag(string id, string displayName, bool isSelected)
        {
            Id = id;
            DisplayName = displayName;
            IsSelected = isSelected;
        }

        /// <summary>
        /// Determines whether a tag is selected and present in the collection. First tests the IsSelected flag
        /// and then checks if the tag's DisplayName is present in the collection.
        /// </summary>
        /// <param name="tags">Collection with tag names</param>
        /// <returns>True if the tag is selected and its name is present in the collection.</returns>
        public bool IsTagSelectedAndPresentedInColletion(IEnumerable<string> tags)
        {
            // The flag is tested first, so tags is not enumerated for unselected tags; names
            // compare ordinally and case-sensitively.
            return _isSelected && tags.Contains(DisplayName);
        }

        /// <summary>
        /// Identifier of the tag.
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

    }
}
