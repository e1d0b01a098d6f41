using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using ICSharpCode.SharpZipLib.Checksum;
using System.Runtime.InteropServices;

namespace Jalvador.SharedLibrary
{
	public static class ImageTools
	{
		/// <summary>
		/// Returns a frozen BitmapSource loaded from the supplied stream.
		/// </summary>
		/// <param name="source">An open stream containing image data in any supported format, typically a FileStream.</param>
		/// <returns>BitmapSource containing image data only (dpi, etc loaded with defaults), CacheOption = OnLoad, Frozen.</returns>
		public static BitmapSource LoadImage(Stream source)
		{
			var image = new BitmapImage();

			image.BeginInit();
			// OnLoad reads all the data during EndInit, so the caller may close the stream
			// afterwards and Freeze can succeed.
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.StreamSource = source;
			image.EndInit();
			// Frozen images can be shared across threads and cannot be changed afterwards.
			image.Freeze();

			return image;
		}

		/// <summary>
		/// Returns a frozen BitmapSource loaded from the supplied uri.
		/// </summary>
		/// <param name="uri">A uri containing the image data in any supported format.</param>
		/// <returns>BitmapSource containing image data only (dpi, etc loaded with defaults), CacheOption = OnLoad, Frozen.</returns>
		public static BitmapSource	LoadImage(Uri uri)
		{
			var image = new BitmapImage();

			image.BeginInit();
			// OnLoad reads the image during EndInit, so the file is not kept locked afterwards.
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.UriSource = uri;
			image.EndInit();
			image.Freeze();

			return image;
		}

		/// <summary>
		/// Returns an ImageSource retrieved from a resource dictionary, for example "BitmapSourceResourceKey1".
		/// </summary>
		/// <param name="resourceKey">The key that the resource is stored acceped as "BitmapSourceResourceKey1"</param>
		/// <param name="defaultDictionary">If you want to use a dictionary other than the Application.Current.Resources, pass it in this parameter else pass in null. Can also pass in Application.Current.Resources explicitly if you want.</param>
		/// <returns>The ImageSource stored under the key - null if not found or not an ImageSource.</returns>
        public static ImageSource LoadImage(object resourceKey, ResourceDictionary defaultDictionary)
        {
            ResourceDictionary resources = defaultDictionary;
            if (resources == null)
            {
                // Application.Current must exist here; otherwise this throws.
                resources = Application.Current.Resources;
            }

            // The indexer returns null for a missing key, and "as" turns a non-image resource into
            // null.
            return resources[resourceKey] as ImageSource;
        }

		/// <summary>
		/// Returns a frozen BitmapSource retrieved from a defined location on disk and using the supplied file name.
		/// </summary>
		/// <param name="fileName">The file name containing the image data in any supported format.</param>
		/// <returns>BitmapSource containing image data only (dpi, etc loaded with defaults), CacheOption = OnLoad, Frozen.</returns>
		public static BitmapSource LoadImage(String fileName)
		{
			// An absolute URI is required, so a relative file name throws UriFormatException.
			return LoadImage(new Uri(fileName, UriKind.Absolute));
		}

		public static Bitmap LoadImage(string fileName, out long fileSize)
		{
			Bitmap src = new Bitmap(fileName);
			// The pixels are copied into a new Bitmap so that the source can be disposed; that
			// releases the file lock System.Drawing keeps on files it loads.
			Bitmap retVal = new Bitmap(src, src.Width, src.Height);

			src.Dispose();

			System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
			fileSize = fileInfo.Length;

			return retVal;
		}

		/// <summary>
		/// Returns a frozen BitmapSource retrieved from a defined location on disk and using the supplied file name.
		/// This is a combination of LoadImage() and ScaleImage(). If the original image is exactly the right size, no
		/// additional processing is done. If the original image is not exact, loads the image and then scales it as required.
		/// </summary>
		/// <param name="fileName">The file name containing the image data in any supported format.</param>
		/// <param name="forcedWidth">The desired width.</param>
		/// <param name="forcedHeight">The desired height.</param>
		/// <returns>BitmapSource containing image data only (dpi, etc loaded with defaults).</returns>
		public static BitmapSource LoadImage(String fileName, Int32 forcedWidth, Int32 forcedHeight)
		{
			// Get the original image dimensions without actually loading the image itself.
			Int32 width;
			// Reads only the header for the dimensions, so a correctly sized image is decoded
			// once, not decoded and then scaled.
			Int32 height;
			GetImageInfo(fileName, out width, out height);

			// If its a match, dimension wise, return the original image.
			if (width == forcedWidth && height == forcedHeight)
			{
				return LoadImage(fileName);
			}

			// Not a match, scale it up or down to match.
			return ScaleImage(LoadImage(fileName), forcedWidth, forcedHeight);
		}
        
		/// <summary>
		/// Saves a frozen BitmapSource to the supplied file name. 
		/// </summary>
		/// <param name="src">The BitmapSource, presumably LoadImage(), to be saved.</param>
		/// <param name="fileName">The file name to be saved.</param>
		public static void SaveImage(BitmapSource src, String fileName)
		{
			if (src == null)
				throw new ArgumentNullException("src");
			if (String.IsNullOrEmpty(fileName))
				throw new ArgumentNullException("fileName");

			using (FileStream stream = new FileStream(fileName, FileMode.Create))
			{
				BitmapEncoder encoder = null;

				// Encoding follows the extension, compared case-insensitively. Unknown or missing
				// extensions get PNG.
				switch (Path.GetExtension(fileName).ToLower())
				{
					case ".png":
						encoder = new PngBitmapEncoder();
						break;
					case ".jpg":
					case ".jpe":
					case ".jpeg":
					case ".exif":
					case ".jfif":
						encoder = new JpegBitmapEncoder();
						break;
					case ".gif":
						encoder = new GifBitmapEncoder();
						break;
					case ".tif":
					case ".tiff":
						encoder = new TiffBitmapEncoder();
						break;
					case ".bmp":
					case ".dib":
					case ".rle":
						encoder = new BmpBitmapEncoder();
						break;
					case ".wdp":
					case ".wmp":
						encoder = new WmpBitmapEncoder();
						break;
					default:
						encoder = new PngBitmapEncoder();
						break;
				}

				// Writes a single frame; further frames of a multi-frame source are not written.
				encoder.Frames.Add(BitmapFrame.Create(src));
				encoder.Save(stream);
			}
		}

		/// <summary>
		/// Scales a System.Drawing.Image proprtionately.
		/// </summary>
		/// <param name="src">The original image.</param>
		/// <param name="maxWidth">The maximum desired width for the scaled image.</param>
		/// <param name="maxHeight">The maximum desired height for the scaled image.</param>
		/// <returns>The scaled image.</returns>
		public static System.Drawing.Bitmap ScaleProportional(Image src, Int32 maxWidth, Int32 maxHeight)
		{
			if (src == null)
				return null;

			// Determine widest vs tallest.
			// Scale accordingly.
			Int32 newWidth;
			Int32 newHeight;
			// Try fitting to the height first. Example: a 400x200 source into 100x100 gives scale
			// 0.5 and width 200, which exceeds 100, so width is used instead: scale 0.25, giving
			// 100x50.
			Double scale = (Double)maxHeight / (Double)src.Height;
			if (((Double)src.Width) * scale <= maxWidth)
			{
				newHeight = maxHeight;
				// Floor keeps the result within the bounds, but a very thin source can round down
				// to 0, which the Bitmap constructor rejects.
				newWidth = (Int32)Math.Floor(((Double)src.Width) * scale);
			}
			else
			{
				scale = (Double)maxWidth / (Double)src.Width;
				newWidth = maxWidth;
				newHeight = (Int32)Math.Floor(((Double)src.Height) * scale);
			}

			return ScaleImage(src, newWidth, newHeight);
		}

		/// <summary>
		/// Scales a System.Drawing.Image.
		/// </summary>
		/// <param name="src">The original image.</param>
		/// <param name="newWidth">The new width.</param>
		/// <param name="newHeight">The new height.</param>
		/// <returns>The scaled image.</returns>
		public static Bitmap ScaleImage(Image src, Int32 newWidth, Int32 newHeight)
		{
			if (src == null)
				return null;

			// Always 32bpp ARGB, whatever the source format, so transparency survives.
			System.Drawing.Bitmap dstBmp = new System.Drawing.Bitmap(newWidth, newHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			using (Graphics grph = Graphics.FromImage(dstBmp))
			{
				System.Drawing.Rectangle dstRect = new System.Drawing.Rectangle(0, 0, newWidth, newHeight);
				grph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				grph.DrawImage(src, dstRect);
			}
			// Tag is carried over so that metadata attached by callers stays with the scaled copy.
			dstBmp.Tag = src.Tag;
			return dstBmp;
		}

		/// <summary>
		/// Crops an image.
		/// </summary>
		/// <param name="src">The image.</param>
		/// <param name="area">The rectangle to which we will crop the image to.</param>
		/// <returns>The cropped image.</returns>
		public static Bitmap CropImage(Bitmap src, Rectangle area)
		{
			if (src == null)
				return null;

			// Throws if area does not lie inside the source bounds.
			return src.Clone(area, src.PixelFormat);
		}

		/// <summary>
		/// Scales a BitmapSource proprtionately.
		/// </summary>
		/// <param name="src">The original image.</param>
		/// <param name="maxWidth">The maximum desired width for the scaled image.</param>
		/// <param name="maxHeight">The maximum desired height for the scaled image.</param>
		/// <returns>The scaled image.</returns>
		public static BitmapSource ScaleProportional(BitmapSource src, Int32 maxWidth, Int32 maxHeight)
		{
			if (src == null)
				return null;

			// Determine widest vs tallest.
			// Scale accordingly.
			Int32 newWidth;
			Int32 newHeight;
			// Same fit rule as the System.Drawing overload. Example: 200x400 into 100x100 gives
			// scale 0.25 and 50x100.
			Double scale = (Double)maxHeight / (Double)src.Height;
			if (((Double)src.Width) * scale <= maxWidth)
			{
				newHeight = maxHeight;
				newWidth = (Int32)Math.Floor(((Double)src.Width) * scale);
			}
			else
			{
				scale = (Double)maxWidth / (Double)src.Width;
				newWidth = maxWidth;
				newHeight = (Int32)Math.Floor(((Double)src.Height) * scale);
			}

			return ScaleImage(src, newWidth, newHeight);
		}

		/// <summary>
		/// Scales a BitmapSource.
		/// </summary>
		/// <param name="src">The original image.</param>
		/// <param name="newWidth">The new width.</param>
		/// <param name="newHeight">The new height.</param>
		/// <returns>The scaled image.</returns>
		public static BitmapSource ScaleImage(BitmapSource src, Int32 newWidth, Int32 newHeight)
		{
			if (src == null)
				return null;

			// Uses PixelWidth/PixelHeight, not DIP Width/Height, so the result is in pixels
			// whatever the DPI. Example: 200 to 100 gives factor 0.5.
			System.Windows.Media.ScaleTransform scale = new System.Windows.Media.ScaleTransform(((Double)newWidth) / (Double)src.PixelWidth, ((Double)newHeight) / (Double)src.PixelHeight);

			return new TransformedBitmap(src, scale);
		}

		/// <summary>
		/// Crops an image.
		/// </summary>
		/// <param name="src">The image.</param>
		/// <param name="area">The rectangle to which we will crop the image to.</param>
		/// <returns>The cropped image.</returns>
		public static BitmapSource CropImage(BitmapSource src, System.Windows.Int32Rect area)
		{
			if (src == null)
				return null;

			return new CroppedBitmap(src, area);
		}

		/// <summary>
		/// Reads jusy the image information of the supplied file.
		/// </summary>
		/// <param name="fileName">The filename in question.</param>
		/// <param name="width">The original width of the image.</param>
		/// <param name="height">The orginal height of the image.</param>
		public static void GetImageInfo(String fileName, out Int32 width, out Int32 height)
		{
			Int64 fileSize;
			DateTime fileTime;
			Int64 crc;

			// "d" reads dimensions only; the other outputs are returned as 0 or MinValue.
			GetImageInfo(fileName, "d", out width, out height, out fileSize, out fileTime, out crc);
		}

		/// <summary>
		/// Reads jusy the image information of the supplied file.
		/// </summary>
		/// <param name="fileName">The filename in question.</param>
		/// <param name="width">The original width of the image.</param>
		/// <param name="height">The orginal height of the image.</param>
		/// <param name="fileSize">The file size.</param>
		public static void GetImageInfo(String fileName, out Int32 width, out Int32 height, out Int64 fileSize)
		{
			Int64 crc;
			DateTime fileTime;

			GetImageInfo(fileName, "df", out width, out height, out fileSize, out fileTime, out crc);
		}

		/// <summary>
		/// Reads jusy the image information of the supplied file.
		/// </summary>
		/// <param name="fileName">The filename in question.</param>
		/// <param name="what">What information to retrieve, as string containing one or more of d=dimensions, f=file size+timestamp, c=CRC32.</param>
		/// <param name="width">The original width of the image.</param>
		/// <param name="height">The orginal height of the image.</param>
		/// <param name="fileSize">The file size.</param>
		/// <param name="fileLastWriteUtc">The file last write timestamp in UTC.</param>
		/// <param name="crc32">The CRC32 binary checksum.</param>
		public static void GetImageInfo(String fileName, String what, out Int32 width, out Int32 height, out Int64 fileSize, out DateTime fileLastWriteUtc, out Int64 crc32)
		{
			// Each letter in what is checked on its own, so their order and any extra characters
			// make no difference.
			if (what.IndexOf('f') >= 0)
			{
				System.IO.FileInfo info = new System.IO.FileInfo(fileName);
				fileSize = info.Length;
				fileLastWriteUtc = info.LastWriteTimeUtc;
			}
			else
			{
				fileSize = 0;
				fileLastWriteUtc = DateTime.MinValue;
			}

			Boolean needDimensions = what.IndexOf('d') >= 0;
			Boolean needCrc32 = what.IndexOf('c') >= 0;
			if (needDimensions || needCrc32)
			{
				using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					if (needDimensions)
					{
						// Passing false for validation reads only the header instead of decoding
						// all pixel data.
						using (Image img = Image.FromStream(fs, false, false))
						{
							width = img.Width;
							height = img.Height;
						}
						// Rewind so that the CRC, when requested, covers the whole file and not
						// just the part left after the header read.
						fs.Position = 0;
					}
					else
					{
						width = 0;
						height = 0;
					}

					// The CRC is computed from the current stream position, which is 0 here in
					// both branches.
					crc32 = (needCrc32 ? GetStreamCrc32(fs) : 0);
				}
			}
			else
			{
				width = 0;
				height = 0;
				crc32 = 0;
			}
		}

		/// <summary>
		/// Calculates the CRC32 checksum of the binary contents of a file.
		/// </summary>
		/// <param name="fileName">The file to process.</param>
		/// <returns>The CRC32 checksum value.</returns>
		public static Int64 GetFileCrc32(String fileName)
		{
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				return GetStreamCrc32(fs);
			}
		}

		/// <summary>
		/// Calculates the CRC32 checksum of the binary contents of a stream.
		/// </summary>
		/// <param name="stream">The stream to process.</param>
		/// <returns>The CRC32 checksum value.</returns>
		public static Int64 GetStreamCrc32(FileStream stream)
		{
			// Covers the stream from its current position to the end, in 2048-byte chunks; callers
			// must position it first.
			Crc32 hash = new Crc32();
			byte[] buffer = new byte[2048];
			int bytesRead;
			while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				hash.Update(new ArraySegment<byte>(buffer, 0, bytesRead));
			}
			return hash.Value;
		}

		/// <summary>
		/// Calculates the CRC32 checksum of the image's content ignoring metadata (tags, dpi values etc).
		/// </summary>
		/// <param name="image">The image to process.</param>
		/// <returns>The CRC32 checksum value.</returns>
		public static Int64 GetImageContentCrc32(Bitmap image)
		{
			Crc32 hash = new Crc32();
			// Locks in the image's own format, so the same pixels stored in different formats give
			// different checksums.
			BitmapData bits = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);
			// The whole stride is hashed, including any padding bytes at the end of each row
			// beyond the visible pixels.
			byte[] buffer = new byte[bits.Stride];
			for (Int32 i = 0; i < image.Height; i++)
			{
				// Assumes a positive stride (top-down layout); the pointer arithmetic walks one
				// row per iteration.
				Marshal.Copy(bits.Scan0 + i * bits.Stride, buffer, 0, buffer.Length);
				hash.Update(buffer);
			}
			// Not in a finally block, so an exception while copying leaves the bits locked.
			image.UnlockBits(bits);
			return hash.Value;
		}
	}
}
