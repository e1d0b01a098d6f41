namespace Jalvador.SharedLibrary.UIBuilder
{
    using System;

    /// <summary>
    /// Is thrown when strongly typed parameters missing items were found.
    /// </summary>
    public class UIBuilderValidationException : Exception
    {
        #region Public properties

        /// <summary>
        /// Gets the missing item instance.
        /// </summary>
        /// <value>
        /// The missing item.
        /// </value>
        public object MissingItem { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UIBuilderValidationException"/> class.
        /// </summary>
        public UIBuilderValidationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIBuilderValidationException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public UIBuilderValidationException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIBuilderValidationException"/> class.
        /// </summary>
        /// <param name="missingItem">The missing item.</param>
        /// <param name="message">The message that describes the error.</param>
        public UIBuilderValidationException(object missingItem, string message) : base(message)
        {
            // Only this constructor sets MissingItem; all the others leave it null.
            this.MissingItem = missingItem;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIBuilderValidationException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        public UIBuilderValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        #endregion
    }
}
