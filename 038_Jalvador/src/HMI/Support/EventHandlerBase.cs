using System;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// One parsed action of an event's action list. EventData links the actions through Next and
    /// runs them by following Following, which statements (IF, WHILE, ...) override to jump.
    /// </summary>
    abstract class EventHandlerBase
    {
        private EventHandlerBase m_Next;

        /// <summary>
        /// Name of the event this action belongs to, shown by the inspector.
        /// </summary>
        public string SpyOwnerName { get; set; }

        /// <summary>
        /// The action after this one in list order.
        /// </summary>
        public virtual EventHandlerBase Next
        {
            get { return m_Next; }
            set { m_Next = value; }
        }

        /// <summary>
        /// The action to run after this one; by default the next in list order.
        /// </summary>
        public virtual EventHandlerBase Following
        {
            get { return Next; }
        }

        public void handleEvent(object sender, EventArgs e)
        {
            execute(sender, e);
        }

        protected abstract void execute(object sender, EventArgs e);
    }
}
