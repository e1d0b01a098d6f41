/*
 * Models a branch cell that holds a list of cells sharing its place and keeps their IsHorizontal
 * flag in step with that list. A cell added to the list is set vertical, and a cell removed is set
 * horizontal again. The constructor seeds the list with an optional cell and then subscribes to
 * the list's changing event. Dispose unsubscribes before the base removes the branch from its
 * network.
 */
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.SharedLibrary;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.LadderEditorCore.Models
{
    public class Branch : Cell
    {
        internal ObservableCollectionEx<Cell> SameCellElement
        {
            get { return _sameCellElement; }
        }

        private ObservableCollectionEx<Cell> _sameCellElement = new ObservableCollectionEx<Cell>();

        public Branch(Network owner, Cell sameCellElement)
            : base(owner)
        {
            // The seed cell is added before the handler is attached, so its flag is set here by
            // hand.
            if (sameCellElement != null)
            {
                _sameCellElement.Add(sameCellElement);
                sameCellElement.IsHorizontal = false;
            }

            _sameCellElement.CollectionChanging += _sameCellElement_CollectionChanging;
        }

        void _sameCellElement_CollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
        {
            // Add is raised once the new cells are in and Remove before the cell goes, so both
            // read the cells at the start index and count given by the changing event.
            var cells = sender as IEnumerable<Cell>;
            // Actions other than Add and Remove leave every flag as it is.
            switch (args.Action)
            {
                case NotifyCollectionChangingAction.Add:
                    {
                        var list = cells.Skip(args.StartIndex).Take(args.Count);
                        foreach (var cell in list)
                        {
                            cell.IsHorizontal = false;
                        }
                        break;
                    }

                case NotifyCollectionChangingAction.Remove:
                    {
                        var list = cells.Skip(args.StartIndex).Take(args.Count);
                        foreach (var cell in list)
                        {
                            cell.IsHorizontal = true;
                        }
                        break;
                    }
            }
        }

        public override T AcceptVisitor<T>(IElementVisitor<T> visitor)
        {
            return visitor.VisitBranch(this);
        }

        /// <summary>
        /// Unsubscribes first, so later list changes no longer reach this branch's handler.
        /// </summary>
        public override void Dispose()
        {
            _sameCellElement.CollectionChanging -= _sameCellElement_CollectionChanging;
            base.Dispose();
        }
    }
}
