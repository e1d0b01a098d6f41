/*
 * Stores the recipes or ingredients of a RecipeItemEditor and links them to it. Before each add or
 * remove it marks the owner modified and hooks or unhooks item property changes. It also sets or
 * clears each item's container and reports item error state to the owner, keyed by the item's hash
 * code. Moving an item also moves the value at the same positions inside every item of
 * CrossCollection, which keeps the other axis aligned with this order.
 */
using System;
using System.ComponentModel;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RecipeSupport {
    public class RecipeCollection<T>: ObservableCollectionEx<T> where T: RecipeBase {
        public readonly RecipeItemEditor Owner;

        public RecipeCollection<T>CrossCollection { get; set; }

        public RecipeCollection(RecipeItemEditor owner): base() {
            Owner=owner;
        }

        /// <summary>
        /// Moving item 0 to 2 here moves value 0 to 2 in every cross item; CrossCollection must be
        /// set before any move.
        /// </summary>
        protected override void MoveItem(int oldIndex, int newIndex) { 
            base.MoveItem(oldIndex, newIndex);

            foreach (RecipeBase r in CrossCollection)
                r.MoveValue(oldIndex, newIndex);
        }

        protected override void OnCollectionChanging(NotifyCollectionChangingEventArgs e) {
            // BlockReentrancy makes the collection refuse modifications from handlers while this
            // event runs.
            using (BlockReentrancy()) {
                Owner.IsModified=true;

                switch (e.Action)

                {
                    case NotifyCollectionChangingAction.Add:
                    for (int i = 0; i<e.Count; i++) {
                        RecipeBase item = this[e.StartIndex+i] as RecipeBase;
                        item.PropertyChanged-= Recipe_PropertyChanged;
                        item.PropertyChanged+= Recipe_PropertyChanged;
                        // Setting the container makes the item revalidate its name against its new
                        // siblings.
                        item.ContainerCollection=this as RecipeCollection<RecipeBase>;
                        // Items arriving with errors are reported now, since the property handler
                        // only sees later flips of HasValueError.
                        if (item.HasValueError)
                            Owner.RegisterRecipeError(item.GetHashCode());
                    }
                    break;
                    case NotifyCollectionChangingAction.Remove:
                    for (int i = 0; i<e.Count; i++) {
                        RecipeBase item = this[e.StartIndex+i] as RecipeBase;
                        item.PropertyChanged-= Recipe_PropertyChanged;
                        item.ContainerCollection=null;
                        if (item.HasValueError)
                            Owner.UnregisterRecipeError(item.GetHashCode());
                    }
                    break;
                }
                base.OnCollectionChanging(e);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match; returns the first index or -1.
        /// </summary>
        public int IndexOf(string recipeName) {
            for (int i = 0; i<Count; i++) {
                var v = this[i];
                if (v.Name==recipeName)
                    return i;
            }

            return -1;
        }

        public int IndexOf(Func<RecipeBase, bool> match) { for (int n = 0; n<this.Count; n++) if (match(this[n])) return n; return -1; }

        private void Recipe_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only HasValueError changes are forwarded to the owner, using the same hash-code key
            // as add and remove.
            if (sender is RecipeBase r && e.PropertyName==nameof(r.HasValueError)) {
                if (r.HasValueError)
                    Owner.RegisterRecipeError(r.GetHashCode());
                else
                    Owner.UnregisterRecipeError(r.GetHashCode());
            }
        }
    }
}
