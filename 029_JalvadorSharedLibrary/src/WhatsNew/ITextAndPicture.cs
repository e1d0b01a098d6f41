namespace Jalvador.SharedLibrary.WhatsNew
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Has text and picture file.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Owner", Justification = "For consistency with Hirearchy Parent property")]
    public interface ITextAndPicture
    {
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        string Text { get; set; }

        /// <summary>
        /// Gets or sets picture file name.
        /// </summary>
        /// <value>The picture.</value>
        string Picture { get; set; }

        /// <summary>
        /// Gets the owner.
        /// </summary>
        /// <value>The owner.</value>
        Announcement Owner { get; }
    }
}
