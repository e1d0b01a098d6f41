/*
 * Base for every cell placed in a ladder network. The constructor registers the cell with its
 * network, Dispose removes it again, and Owner returns that network. Setters here and in the
 * derived cells raise property-change notifications, and RaiseModified marks the network's owner
 * as modified.
 */
using Jalvador.LadderEditorCore.Interfaces;
using System;

namespace Jalvador.LadderEditorCore.Models
{
    public abstract class Cell : ProgramElement, IDisposable
    {
        #region Fields

        private Network _parent;
        private string _comment = string.Empty;
        private string _binding = string.Empty;
        private string _text = string.Empty;
        private bool _isHorizontal = true;

        #endregion

        #region Constructor

        protected Cell(Network network)
        {
            _parent = network;
            // Runs before any derived constructor body, so the network receives the cell before
            // fields such as a coil's type are set. The network must not be null.
            _parent.AddElement(this);
        }

        #endregion

        #region Properties

        public virtual string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    // A literal backslash followed by n in the value is stored as NewLine, so
                    // one-line input can carry line breaks.
                    _text = value.Replace(@"\n", System.Environment.NewLine);
                    NotifyPropertyChanged("Text");
                }
            }
        }

        public int PaddingLeft { get; set; }

        public int PaddingRight { get; set; }

        public bool IsVisited { get; set; }

        public bool IsHorizontal
        {
            get { return _isHorizontal; }
            set
            {
                if (_isHorizontal != value)
                {
                    _isHorizontal = value;
                    NotifyPropertyChanged("IsHorizontal");
                }
            }
        }

        public Network Owner
        {
            get { return _parent; }
        }

        #endregion

        #region Methods

        protected void RaiseModified()
        {
            if (Owner != null && Owner.Owner != null)
            {
                Owner.Owner.IsModified = true;
            }
        }

        public override void Dispose()
        {
            if (Owner != null)
            {
                Owner.RemoveElement(this);
            }
        }

        #endregion
    }
}
