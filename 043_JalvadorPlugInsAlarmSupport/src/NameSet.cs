/*
 * Mirrors a collection of value sets as a list of their Name values, one per owner at the same
 * position. Adds and removes are followed through the owner collection's Changing event, and moves
 * through its Changed event, so the order of names tracks the order of owners. The set is
 * mandatory, cannot be deleted and has no converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;

using Jalvador.SharedLibrary;
using Jalvador.PlugIns.AlarmSupport.Views.ViewModels;
using System.Windows.Data;

namespace Jalvador.PlugIns.AlarmSupport
{
    public class NameSet : ValueSetBase
    {
        ValueSetCollectionT<ValueSetBase> _nameOwners;

        public NameSet(ValueSetCollectionT<ValueSetBase> nameOwners)
        {
            _nameOwners = nameOwners;
            _nameOwners.CollectionChanging += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangingAction.Remove)
                {
                    // remove from the back to have always proper indexes
                    for (int i = e.Count - 1; i >= 0; i--)
                    {
                        // For example, removing two owners at index 3 removes position 4 and then
                        // 3.
                        this.RemoveValueAt(i + e.StartIndex);
                    }
                }
                else if (e.Action == NotifyCollectionChangingAction.Add)
                {
                    for (int i = 0; i < e.Count; i++)
                    {
                        // Each owner's own Name object is inserted, not a copy, so edits to an
                        // owner's name appear in this set.
                        this.InsertValue(i + e.StartIndex, _nameOwners[i + e.StartIndex].Name);
                    }
                }
            };

            // move support
            _nameOwners.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Move)
                {
                    int newStart = e.NewStartingIndex;
                    int oldStart = e.OldStartingIndex;

                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        // Moves each item from oldStart + i to newStart + i, matching the owner's
                        // move position for position.
                        this._dataValues.Move(oldStart + i, newStart + i);
                    }

                }
            };
            this.Name = new NameValue(null, null, this, "@title");

            // we allow empty strings and we do not want collisions
            this.ValueValidator = new Name_ValueValidator();

            // register on collection change
            this._dataValues.CollectionChanged += OnValuesCollection_Changed;
        }

        #region Abstract stuff
        public override bool IsMandatory { get => true; }

        public override bool CanDelete => false;

        public override IMultiValueConverter Converter { get => null; set { } }

        protected override void OnValuesCollection_Changing(object sender, NotifyCollectionChangingEventArgs args)
        {
        }

        #endregion

        #region helpers
        private void OnValuesCollection_Changed(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        #endregion
    }

}
