/*
 * Models a contact cell whose ContactType is set through its setter at construction. Each change
 * raises a notification and marks the network's owner as modified.
 */
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore.Models
{
    public class Contact : Cell
    {
        #region Fields

        private ContactType _contactType;
        #endregion

        #region Constructor

        public Contact(Network owner, ContactType contactType)
            : base(owner)
        {
            // A default contactType equals the field's initial value, so the setter does nothing
            // for it.
            ContactType = contactType;
        }
        #endregion

        #region Properties
        public ContactType ContactType
        {
            get { return _contactType; }
            set
            {
                if (_contactType != value)
                {
                    _contactType = value;
                    NotifyPropertyChanged("ContactType");
                    RaiseModified();
                }
            }
        }

        #endregion

        public override T AcceptVisitor<T>(IElementVisitor<T> visitor)
        {
            return visitor.VisitContact(this);
        }

    }
}
