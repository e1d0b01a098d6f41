namespace Jalvador.HMIComponents
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;

    /// <summary>
    /// Handles all types of resources, probably all files except for Jalvador files,
    /// settings files and the likes that reside within the project space.
    /// </summary>
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2101:MethodParametersMustNotUseHungarianNotation", Justification = "Reviewed.")]
    public interface IResourceManager
    {
        /// <summary>
        /// Loads the image for usage by an editor control suitable for publication,
        /// for instance an image button.
        /// </summary>
        /// <param name="fileName">File name or full path name.</param>
        /// <param name="filesize">File size.</param>
        /// <returns>Bitmap to use by the control.</returns>
        Bitmap LoadImage(string fileName, out long filesize);

        /// <summary>
        /// Gets info that may help to answer if an image has changed.
        /// </summary>
        /// <param name="fileName">File name or path name.</param>
        /// <param name="what">Comma-separated list of pairs in the format of name:value. Unknown
        /// names are ignored. Names are:
        /// width, height, filesize, lastwriteutc, crc32.
        /// Example: name1:mem,name2:file,name3:node,name4:title.</param>
        /// <param name="width">Image width in pixels.</param>
        /// <param name="height">Image height in pixels.</param>
        /// <param name="fileSize">File size in bytes.</param>
        /// <param name="fileLastWriteUtc">Time when last changed (UTC).</param>
        /// <param name="crc32">CRC of file content, or 0 if not calculatable.</param>
        void GetImageInfo(string fileName, string what, out int width, out int height, out long fileSize, out DateTime fileLastWriteUtc, out long crc32);

        /// <summary>
        /// Gets an image object for the image file. Reuses existing resources if possible.
        /// </summary>
        /// <param name="fileName">File name or full path name to the image file.</param>
        /// <returns>Image object.</returns>
        HMIImage GetOrCreateImageFor(string fileName);

        /// <summary>
        /// Finds the image object for the given name. Returns null if not found.
        /// </summary>
        /// <param name="name">Image name, which is its full path name.</param>
        /// <returns>Image which is null if not found.</returns>
        HMIImage FindImageByName(string name);

        /// <summary>
        /// Finds the image object by CRC. Returns null if not found.
        /// </summary>
        /// <param name="crc32">CRC of content.</param>
        /// <returns>Image, or null if not found.</returns>
        HMIImage FindImageByContent(long crc32);

        /// <summary>
        /// Takes an image file located in the project folder and imports it, hence makes
        /// it project-independent by creating a copy in the global editor image folder.
        /// </summary>
        /// <param name="nameAndPath">Path to file to import, which may be relative or absolute.</param>
        /// <param name="newName">The new name of the file in the editor image folder. Maybe null.</param>
        void ImportImageFile(string nameAndPath, string newName);

        /// <summary>
        /// Copies an image file located in the editor image folder into the project folder,
        /// hence binding it permanently to the project.
        /// </summary>
        /// <param name="name">File name (of file residing in the editor image folder) to export.
        /// File name must be not qualified.</param>
        /// <param name="newNameAndPath">Full path name to the destination file.</param>
        void ExportImageFile(string name, string newNameAndPath);

        /// <summary>
        /// Returns the full path name for an image, which is in origo just a concatenation
        /// of the editor's image folder followed by the input file name.
        /// </summary>
        /// <param name="imageName">Image file name.</param>
        /// <returns>Full path name to the image.</returns>
        string GetImageFullPathName(string imageName);           
    }
}
