using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Properties;

namespace Jalvador.LadderEditorCore.Models
{
    public class Network : ProgramElement
    {
        /// <summary>
        /// Localized placeholder text for a network comment.
        /// </summary>
        public static readonly string DAFAULT_COMMENT_TEXT = Localizable.StrDoubleClickToSetAComment;

        /// <summary>
        /// Position of the network in the program; Empty sets it from the current network count.
        /// </summary>
        private int _order;
        private string _label = string.Empty;
        private string _pragma = string.Empty;
        private string _comment = string.Empty;
        private ObservableCollection<Cell> _elements = new ObservableCollection<Cell>();
        private ObservableCollection<Rail> _rails = new ObservableCollection<Rail>();
        /// <summary>
        /// Header height starts at one row.
        /// </summary>
        private int _headerHeight = 1;
        /// <summary>
        /// Owning program; the text setters check it for null before setting IsModified.
        /// </summary>
        private Program _program;

        /// <summary>
        /// Both rails start at column -1, row 0, width 1. The handler subscribed to PropertyChanged
        /// at the end lets later Height changes resize them.
        /// </summary>
        public Network(Program program, Int32 order)
        {
            this._program = program;
            this._order = order;
            //Create default rails
            Rail rail1 = new Rail(this, RailType.Begin);
            rail1.Column = -1;
            rail1.Row = 0;
            rail1.Width = 1;
            Rail rail2 = new Rail(this, RailType.End);
            rail2.Column = -1;
            rail2.Row = 0;
            rail2.Width = 1;
            this.PropertyChanged += new PropertyChangedEventHandler(Network_PropertyChanged);
        }

        /// <summary>
        /// Example: in a program with three networks, the new empty network gets order 3.
        /// </summary>
        public static Network Empty(Program program)
        {
            return new EmptyNetwork(program, program.Networks.Count());
        }

        public Int32 Order
        {
            get { return _order; }
            // Notifies only on a real change and, unlike the text setters, does not mark the
            // program modified.
            set
            {
                if (this._order != value)
                {
                    this._order = value;
                    this.NotifyPropertyChanged("Order");
                }
            }
        }

        public Int32 HeaderHeight
        {
            get { return _headerHeight; }
            set
            {
                if (this._headerHeight != value)
                {
                    this._headerHeight = value;
                    this.NotifyPropertyChanged("HeaderHeight");
                }
            }
        }

        public String Label
        {
            get { return _label; }
            // Assigning an equal string does nothing, so neither IsModified nor the notification
            // fires.
            set
            {
                if (this._label != value)
                {
                    this._label = value;
                    if (this._program != null)
                        this._program.IsModified = true;
                    this.NotifyPropertyChanged("Label");
                }
            }
        }

        public String Comment
        {
            get { return _comment; }
            set
            {
                if (this._comment != value)
                {
                    this._comment = value;
                    if (this._program != null)
                        this._program.IsModified = true;
                    this.NotifyPropertyChanged("Comment");
                }
            }
        }

        public String Pragma
        {
            get { return _pragma; }
            set
            {
                if (this._pragma != value)
                {
                    this._pragma = value;
                    if (this._program != null)
                        this._program.IsModified = true;
                    this.NotifyPropertyChanged("Pragma");
                }
            }
        }

        public Boolean IsEmpty
        {
            // Only non-rail cells are counted, so a network holding just its rails is empty. Null
            // text counts as empty too.
            get
            {
                return (this._elements.Count == 0 &&
                        String.IsNullOrEmpty(this.Pragma) &&
                        String.IsNullOrEmpty(this.Comment) &&
                        String.IsNullOrEmpty(this.Label));
            }
        }

        public Boolean IsLast
        {
            // LastOrDefault gives null for a program without networks, so this is then false.
            get { return this._program.Networks.LastOrDefault() == this; }
        }

        public Program Owner
        {
            get { return this._program; }
        }

        public IEnumerable<Cell> Cells
        {
            get { return this._elements; }
        }

        public IEnumerable<Rail> Rails
        {
            get { return this._rails; }
        }

        public override T AcceptVisitor<T>(IElementVisitor<T> visitor)
        {
            return visitor.VisitNetwork(this);
        }

        /// <summary>
        /// The text fields are reset through the setters, so notifications and IsModified still
        /// fire; rails are kept.
        /// </summary>
        public void Clear()
        {
            this.Pragma = String.Empty;
            this.Label = String.Empty;
            this.Comment = String.Empty;
            this._elements.Clear();
        }

        /// <summary>
        /// Cells are split by runtime type, so a Rail never appears in Cells.
        /// </summary>
        public void AddElement(Cell cell)
        {
            if (cell is Rail)
                this._rails.Add(cell as Rail);
            else
                this._elements.Add(cell);
        }

        /// <summary>
        /// Removal is bracketed by the program's BeginEditElements and FinishEditElements, which
        /// ClearElements does not do.
        /// </summary>
        public void RemoveElement(Cell cell)
        {
            this._program.BeginEditElements();
            this._elements.Remove(cell);
            this._program.FinishEditElements();
        }

        public void ClearElements()
        {
            this._elements.Clear();
        }

        /// <summary>
        /// Works on a sorted copy, so removing merged branches from _elements does not disturb the
        /// loop. The variable branch is the top of the current run; each branch directly under the
        /// run in the same column adds one to its Height and is removed.
        /// </summary>
        public void SortAndOptimizeLines()
        {
            List<Cell> lstElements = new List<Cell>();
            lstElements.AddRange(this._elements);
            lstElements.Sort(SortElementsByColumn);

            Branch branch = null;

            for (int i = 0; i < lstElements.Count; i++)
            {
                /* Join continous horizontals to a single branch (each branch can have multiple horizontals in parallel) */
                if (lstElements[i] as Branch != null)
                {
                    Branch currentBranch = lstElements[i] as Branch;
                    if (branch == null)
                    {
                        branch = currentBranch;
                        continue;
                    }

                    //Branches must be in the same column and they must be all in one line (no empty cell between them)
                    if ((currentBranch.Column != branch.Column) || (currentBranch.Row != branch.Row + branch.Height))
                    {
                        branch = currentBranch;
                        continue;
                    }

                    // Example: a run at column 2, row 0, height 1 meets a branch at row 1 and
                    // grows to height 2. A branch at row 2 then grows it to 3, and one at row 4
                    // starts a new run.
                    branch.Height++;
                    this._elements.Remove(currentBranch);
                }
                else /* Join vertical cells on any branchLines */
                {   
                    // The run's bottom row is Row + Height - 1. Cells are sorted by row with
                    // branches first, so each non-horizontal cell is checked while its own row is
                    // the run's bottom, and every such cell in the run's rows is caught.
                    if ((lstElements[i].IsHorizontal == false) && (branch != null) && 
                        (lstElements[i].Column == branch.Column) && (lstElements[i].Row == (branch.Row + branch.Height - 1)))
                    {
                        branch.SameCellElement.Add(lstElements[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Orders by column, then row, with a Branch first at equal positions. Two cells of the
        /// same kind at one position compare as equal.
        /// </summary>
        private static int SortElementsByColumn(Cell a, Cell b)
        {
            if (a.Column < b.Column)
                return -1;
            if (a.Column > b.Column)
                return 1;
            int rowCompare = a.Row.CompareTo(b.Row);
            if (rowCompare != 0)
                return rowCompare;
            /* If branchs are at same column and row, branches must be the first. */
            bool aIsBranch = a is Branch;
            bool bIsBranch = b is Branch;
            if (aIsBranch == bIsBranch)
                return 0;
            return aIsBranch ? -1 : 1;
        }

        private static int SortLinesByRow(Line a, Line b)
        {
            if (a.Row < b.Row)
                return -1;
            if (a.Row > b.Row)
                return 1;
            return a.Column.CompareTo(b.Column);
        }

        /// <summary>
        /// Copies the network's new Height to both rails, but only when a Begin and an End rail are
        /// both in _rails; otherwise nothing changes.
        /// </summary>
        private void Network_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Height")
            {                
                Rail beginRail = this._rails.Where(r => r.RailType == RailType.Begin).FirstOrDefault();
                Rail endRail = this._rails.Where(r => r.RailType == RailType.End).FirstOrDefault();
                if ((beginRail != null) && (endRail != null))
                {
                    beginRail.Height = this.Height;
                    endRail.Height = this.Height;
                }

            }
        }

        /// <summary>
        /// A network whose Height always reads as 0, while assignments are still passed to the base
        /// property.
        /// </summary>
        private class EmptyNetwork : Network
        {
            public EmptyNetwork(Program program, int order)
                : base(program, order)
            {
            }

            public override int Height
            {
                get
                {
                    return 0;
                }
                set
                {
                    base.Height = value;
                }
            }
        }
    }
}
