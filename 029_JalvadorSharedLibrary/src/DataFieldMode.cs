namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Modes for a data-entry control, ordered from most restricted to most demanding.
    /// </summary>
    public enum DataFieldMode
    {
        /// <summary>
        /// Editing control is disabled: nothing can be entered and no value is offered. Below
        /// Hidden, so it counts as the most restricted mode.
        /// </summary>
        Disabled = -1,      // this build's own value
        /// <summary>
        /// Editing control is hidden.
        /// </summary>
        Hidden,

        /// <summary>
        /// Editing control is read-only, i.e. disabled to prevent modification.
        /// </summary>
        ReadOnly,

        /// <summary>
        /// Editing control is limited to allowed subset
        /// of values, i.e. it has drop-down list.
        /// </summary>
        Limited,

        /// <summary>
        /// Editing control is enabled to allow for modification.
        /// </summary>
        Editable,

        /// <summary>
        /// Editing control is enabled and has to be filled
        /// with data (red box) for things to work.
        /// </summary>
        Required,

        /// <summary>
        /// Editing control is enabled for a new key that is checked against the old one (the
        /// memory card's encrypted programs); it counts as editable.
        /// </summary>
        NewKeyAgainstOldKey     // this build's own value
    }
}
