using Jalvador.HMIComponents;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Defines the interface for metadata concerning events and their respective associate action list in the property grid.
    /// </summary>
    public interface IHmiEventItemDescriptor
    {
        /// <summary>
        /// Gets a value indicating whether this instance has single instance.
        /// </summary>
        /// <value><c>true</c> if this instance has single instance; otherwise, <c>false</c>.</value>
        bool HasSingleInstance
        {
            // True when the descriptor refers to one host rather than to a selection of several.
            get;
        }

        /// <summary>Retrieves a copy of the bound action list, you must then call <see cref="ActionList" /> to set it.</summary>
        /// <returns>A copy of the event action list.</returns>
        EventActionList GetActionListCopy();

        /// <summary>
        /// Gets or sets the action list in this instance.
        /// </summary>
        /// <value>The action list.</value>
        EventActionList ActionList
        {
            // Edits should go through GetActionListCopy and then be assigned back here, so that
            // the bound list is replaced as a whole rather than changed in place.
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has actions.
        /// </summary>
        /// <value><c>true</c> if this instance has actions; otherwise, <c>false</c>.</value>
        bool HasActions
        {
            get;
        }

        /// <summary>
        /// Gets the validator.
        /// </summary>
        /// <value>The validator.</value>
        IValidatorInEditorContext Validator
        {
            get;
        }

        /// <summary>Gets the name for display to the user.</summary>
        string DisplayName
        {
            // Text shown to the user. ContentName names the content values, such as a
            // Property/Value pair.
            get;
        }

        /// <summary>
        /// Gets the name of content values (e.g. a <c>Property/Value</c> pair).
        /// </summary>
        string ContentName
        {
            get;
        }
    }
}
