/*
 * Exception for UI builder validation failures, optionally carrying the item that was found
 * missing.
 */
using System;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    public class UIBuilderValiadateionException : Exception
    {
        /// <summary>
        /// Set only by the two-argument constructor and null for all others.
        /// </summary>
        public object MissingItem { get; }

        public UIBuilderValiadateionException()
            : base()
        {
        }

        public UIBuilderValiadateionException(string message)
            : base(message)
        {
        }

        public UIBuilderValiadateionException(object missingItem, string message)
            : base(message)
        {
            MissingItem = missingItem;
        }

        public UIBuilderValiadateionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
