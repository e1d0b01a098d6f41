namespace Jalvador.HMIComponents.Editor
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The resources a library component brings with it (used as OwnResources): the image files
    /// that dropping the component onto a page imports into the design.
    /// </summary>
    public class Resources
    {
        public List<Image> ImageSources { get; set; }

        /// <summary>
        /// The files of the resources: each one's name (as a design holds it) and full path.
        /// </summary>
        public IEnumerable<Tuple<string, string>> EnumResourceFiles()
        {
            if (ImageSources == null)
                yield break;
            foreach (var image in ImageSources)
                yield return Tuple.Create(System.IO.Path.GetFileName(image.File), image.File);
        }

        /// <summary>
        /// A copy holding the same images.
        /// </summary>
        public Resources Clone()
        {
            return new Resources { ImageSources = ImageSources == null ? null : new List<Image>(ImageSources) };
        }

        /// <summary>
        /// One image file of a component, with the CRC32 of its content.
        /// </summary>
        public class Image
        {
            public Image(string file, long crc32)
            {
                File = file;
                Crc32 = crc32;
            }

            /// <summary>
            /// Full path of the image file.
            /// </summary>
            public string File { get; private set; }

            public long Crc32 { get; private set; }

            /// <summary>
            /// Whether the file part of File is fileName, ignoring case and folder.
            /// </summary>
            public bool MatchFileOnly(string fileName)
            {
                return string.Equals(System.IO.Path.GetFileName(File), fileName, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
