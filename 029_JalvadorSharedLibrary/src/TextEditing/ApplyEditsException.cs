/*
 * Carries an error number, error text and editor line number for a failed attempt to apply edits,
 * taken either directly or from an ErrorContext.
 */
using System;

namespace Jalvador.SharedLibrary.TextEditing
{
    public class ApplyEditsException : Exception
    {
        public int ErrorNumber { get; private set; }
        public string ErrorString { get; private set; }
        public int EditorLineNumber { get; private set; }

        public ApplyEditsException(int errorNumber, string errorString, int editorLineNumber)
        {
            this.ErrorNumber = errorNumber;
            this.ErrorString = errorString;
            this.EditorLineNumber = editorLineNumber;
        }

        public ApplyEditsException(CommunicationsLibrary.ErrorContext context, int editorLineNumber) 
            :this(context.ErrorNumber, context.ErrorString, editorLineNumber)
        {
        }

        /// <summary>
        /// Replaces the base exception text with ErrorString as given, so a null ErrorString gives
        /// a null Message.
        /// </summary>
        public override string Message
        {
            get
            {
                    return this.ErrorString;
            }
        }
    }
}
