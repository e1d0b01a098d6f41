using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Globalization;
using ICSharpCode.SharpZipLib.Zip;
using Jalvador.TECP;
using Jalvador.HMI;
using System.Linq;
using HMI = Jalvador.HMI;
using XmlNodeReadResult = Jalvador.BaseLib.XmlNodeReadResult;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Class hold and manage controls image extracted from tgd container
    /// </summary>
    public class CanvasBitmap : IDisposable
    {
        #region Constructors
        /// <summary>
        /// The offset is applied after the chained constructor, because Initialize resets the area
        /// origin to 0,0.
        /// </summary>
        public CanvasBitmap(Rectangle area)
            : this(area.Width, area.Height)
        {
            _area.X = area.X;
            _area.Y = area.Y;
        }

        public CanvasBitmap(int width, int height)
        {
            Initialize(width, height);
        }
        #endregion

        #region Properties
        public Int32 Width { get; protected set; }
        public Int32 Height { get; protected set; }
        #endregion

        #region Methods
        /// <summary>
        /// Replaces the bitmap without disposing the previous one. The area always starts at 0,0
        /// with the given size.
        /// </summary>
        protected void Initialize(int width, int height)
        {
            _bmp = new Bitmap(width, height);
            _area.X = 0;
            _area.Y = 0;
            _area.Width = width;
            _area.Height = height;
            Width = width;
            Height = height;
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Safe to call more than once. Afterwards DrawTo does nothing and GetGraphics returns
        /// null.
        /// </summary>
        public void Dispose()
        {
            if (_bmp != null)
            {
                _bmp.Dispose();
                _bmp = null;
            }
            Width = 0;
            Height = 0;
        }
        #endregion

        #region Public Methods
        public void DrawTo(Graphics g)
        {
            DrawTo(g, _area.X, _area.Y, Width, Height);
        }

        /// <summary>
        /// Copies the top-left w x h pixels of the bitmap to x,y at 1:1 pixel scale, with no
        /// stretching.
        /// </summary>
        public void DrawTo(Graphics g, int x, int y, int w, int h)
        {
            if (_bmp == null)
                return;
            g.DrawImage(_bmp, x, y, new Rectangle(0, 0, w, h), GraphicsUnit.Pixel);
        }

        /// <summary>
        /// The caller owns the returned Graphics and must dispose it. Returns null after Dispose.
        /// </summary>
        public Graphics GetGraphics()
        {
            Graphics result = (_bmp != null) ? Graphics.FromImage(_bmp) : null;
            return result;
        }

        /// <summary>
        /// Returns false once the bitmap has been disposed, even if the sizes match.
        /// </summary>
        public Boolean MatchSize(Size size)
        {
            return (_bmp != null &&
                _area.Width == size.Width &&
                _area.Height == size.Height);
        }
        #endregion

        #region data members
        private Rectangle _area;
        private Bitmap _bmp;
        #endregion

        public Rectangle Bounds
        {
            get
            {
                return _area;
            }
        }
        /// <summary>
        /// The underlying bitmap
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                return _bmp;
            }
        }
    }

    /// <summary>
    /// Class provide common crc calculation
    /// </summary>
    public static class HMICrc
    {
        // CRC value flags
        private const UInt32 IS_VALID       = 0x80000000;
        private const UInt32 IS_CALCULATED  = 0x80010000;

        private const String CRCExtension = ".crc";

        private static Boolean IsValid(UInt32 crc)
        {
            return ((crc & IS_VALID) != 0);
        }

        /// <summary>
        /// The value must carry both flag bits. The IS_VALID bit alone does not make it calculated.
        /// </summary>
        private static Boolean IsCalculated(UInt32 crc)
        {
            return ((crc & IS_CALCULATED) == IS_CALCULATED);
        }

        private static String GetCRCFileName(String file)
        {
            return file + CRCExtension;
        }

        /// <summary>
        /// Retrieves the CRC for the specified file.
        /// </summary>
        /// <param name="hmiFile">Full name of the file to get the CRC for</param>
        /// <param name="useCached">True if previously calculated CRC's should be used</param>
        /// <returns></returns>
        public static UInt32 Get(String hmiFile, Boolean useCached)
        {
            if (!File.Exists(hmiFile))
            {
                return 0;
            }

            UInt32 crc = 0;
            String crcFile = GetCRCFileName(hmiFile);

            DateTime dtLastWrite = DateTime.MinValue;

            if (File.Exists(hmiFile))
            {
                dtLastWrite = File.GetLastWriteTime(hmiFile);

                // Do we want to use a cached value?
                if (useCached && File.Exists(crcFile))
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(crcFile))
                        {
                            string[] items = reader.ReadToEnd().Split(';');
                            // The side file holds "crc;ticks". It is used only if the ticks match
                            // the file's current last-write time, so any edit to the file
                            // invalidates the cached value.
                            if (items.Length >= 2 && Int64.Parse(items[1]) == dtLastWrite.Ticks)
                            {
                                // Setting IS_VALID makes crc nonzero, which skips recalculation
                                // below even when the stored CRC is 0.
                                crc = UInt32.Parse(items[0]) | IS_VALID;
                            }
                        }
                    }
                    catch
                    {
                        // Incorrect data in the file, will recalculate and update the file.
                    }
                }

                // Reached when the cache is disabled, missing, stale or unreadable. Parse errors
                // above are swallowed and leave crc at 0.
                if (crc == 0)
                {
                    // No CRC value was found in the CRC file that corresponds to the HMI file (or it was not used).
                    // Let's update the CRC value in the file.
                    UInt16 tmp = 0;
                    if (Utilities.CalculateFileCrc(hmiFile, out tmp))
                    {
                        crc = tmp | IS_VALID | IS_CALCULATED;
                    }
                }
            }

            return crc;
        }

        /// <summary>
        /// Updates the crc file from the specified value. Will calculate the CRC from the HMI file if the
        /// supplied CRC is marked as uncalculated.
        /// </summary>
        /// <param name="hmiFile">Full name of the file to update</param>
        /// <param name="currentCRC">The CRC to update</param>
        /// <returns>The name of the CRC file that was updated, or null if not updated</returns>
        public static String Update(String hmiFile, UInt32 currentCRC)
        {
            // Get the full filename of the desired crc file
            String crcFile = GetCRCFileName(hmiFile);

            // Is the crc valid and taken from the crc file?
            if (IsValid(currentCRC) && !IsCalculated(currentCRC))
            {
                // No update required
                return crcFile;
            }

            try
            {
                // Set the value to the crc, or calculate it from the file
                UInt16 crc1 = 0;
                // The cast keeps only the low 16 bits, which strips the flag bits.
                if (IsCalculated(currentCRC))
                {
                    crc1 = (UInt16)currentCRC;
                }
                else
                {
                    // If the calculation fails, 0 is written as the CRC.
                    UInt16 crc2 = 0;
                    if (Utilities.CalculateFileCrc(hmiFile, out crc2))
                    {
                        crc1 = crc2;
                    }
                }

                // Write the CRC and Last Modified Date to the CRC file
                using (StreamWriter writer = new StreamWriter(crcFile))
                {
                    writer.Write(crc1.ToString());
                    writer.Write(';');

                    // The last-write time is read after the CRC, so Get will accept this entry
                    // until the file changes again.
                    DateTime dt = File.GetLastWriteTime(hmiFile);
                    writer.Write(dt.Ticks.ToString());
                }

                // Return the full name of the updated CRC file
                return crcFile;
            }
            catch
            {
                // No update available
                return null;
            }
        }

    }

    /// <summary>
    /// Class common resource images access and cache
    /// </summary>
    public static class ImageProvider
    {
        /// <summary>
        /// Load bitmap image from full fileName
        /// </summary>
        /// <param name="fileName"> full bitmap fileName to load</param>
        /// <returns>Bitmap image or null if fileName is invalid or the file doesn't exist</returns>
        public static Bitmap LoadBitmapFromFile(String fileName, Boolean detachFromFile, out Boolean hasAlpha)
        {
            // Load the image
            if (File.Exists(fileName) == false)
            {
                throw new TGDRuntimeException(null, "Missing image: " + Path.GetFileName(fileName));
            }

            Bitmap result = null;
            // Bitmap(Stream) keeps reading from the stream lazily. Without detaching, the returned
            // bitmap may depend on a stream that has already been closed here.
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                result = new Bitmap(fs);
                // The alpha flag is taken from the decoded format before any cloning.
                hasAlpha = ((result.PixelFormat & (PixelFormat.Alpha | PixelFormat.PAlpha)) != PixelFormat.Undefined);
            }
            if (detachFromFile)
            {
                result = CloneAndDestroy(result);
            }
            result.SetResolution(96, 96); // Designer uses fixed 96dpi resolution.
            return result;
        }

        /// <summary>
        /// Create native HBitmap from bitmax
        /// Take care of premultiplied alpha control
        /// </summary>
        /// <param name="bmp">the source image</param>
        /// <param name="hasAlpha"> out parameter, true if source image has alpha </param>
        public static IntPtr CreateHbitmap(Bitmap bmp, ref Boolean hasAlpha)
        {
            hasAlpha = bmp != null && (bmp.PixelFormat & (PixelFormat.Alpha | PixelFormat.PAlpha)) != PixelFormat.Undefined;

            if (hasAlpha)
            {
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    Win32.BITMAPINFOHEADER header = new Win32.BITMAPINFOHEADER();
                    header.biSize = Win32.BITMAPINFOHEADER.MySize;
                    header.biWidth = bmp.Width;
                    // A negative height makes the DIB top-down, so its row order matches the GDI+
                    // scan lines.
                    header.biHeight = -bmp.Height;
                    header.biPlanes = 1;
                    header.biBitCount = 32;
                    header.biCompression = 0; // BI_RGB

                    Win32.BITMAPINFO bmi = new Win32.BITMAPINFO();
                    bmi.bmiHeader = header;

                    IntPtr hdc = g.GetHdc();
                    IntPtr bits;
                    IntPtr result = Win32.CreateDIBSection(hdc, ref bmi, 0, out bits, IntPtr.Zero, 0);
                    g.ReleaseHdc();

                    if (result != IntPtr.Zero)
                    {
                        // Describes the DIB memory as the caller buffer. Stride is width*4 because
                        // 32-bit rows need no padding (for example, 100 px gives 400 bytes).
                        BitmapData bmSource = new BitmapData();
                        bmSource.Width = bmp.Width;
                        bmSource.Height = bmp.Height;
                        bmSource.Stride = bmp.Width * 4;
                        bmSource.Scan0 = bits;
                        bmSource.PixelFormat = PixelFormat.Format32bppPArgb;

                        // With UserInputBuffer, LockBits converts the pixels to premultiplied ARGB
                        // directly into the DIB bits. Unlocking completes the copy.
                        BitmapData bmTarget = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                            ImageLockMode.ReadOnly | ImageLockMode.WriteOnly | ImageLockMode.UserInputBuffer,
                            PixelFormat.Format32bppPArgb, bmSource);

                        bmp.UnlockBits(bmTarget);
                    }
                    // Returns IntPtr.Zero if CreateDIBSection failed.
                    return result;
                }
            }
            else
            {
                if (bmp != null)
                {
                    return bmp.GetHbitmap();
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Clone the Bitmap data loosing any ties to the image it was read from, then
        /// destroy the original Bitmap object.
        /// The bitmap is drawn onto a new one, so the result is
        /// completely detached from the file.
        /// The original <paramref name="bmp"/> object will be disposed. You should use the
        /// return value rather than the original object after calling this function.
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static Bitmap CloneAndDestroy(Bitmap bmp)
        {
            Bitmap result = bmp;

            try
            {
                // Keeps the source pixel format so the alpha information survives the copy.
                result = new Bitmap(bmp.Width, bmp.Height, bmp.PixelFormat);

                // Copy original bmp onto result
                using (Graphics gfx = Graphics.FromImage(result))
                {
                    gfx.DrawImage(bmp, 0, 0);
                    gfx.Flush();
                }

                // Set DPI
                result.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
            }
            finally
            {
                bmp.Dispose();
            }
            return result;
        }

        /// <summary>
        /// For 32 bpp source and Region bitmaps perform a pre-calculation of the product
        /// of the bitmap's red, green, and blue components with the bitmap's alpha component.
        /// </summary>
        /// <param name="addrSrc">Source bitmap bits</param>
        /// <param name="strideSrc">Source bitmap stride</param>
        /// <param name="addrDst">Destination bitmap bits</param>
        /// <param name="strideDst">Destination bitmap stride</param>
        /// <param name="w">Bitmap width</param>
        /// <param name="h">Bitmap height</param>
        private static void PreMultiplyAlpha(IntPtr addrSrc, int strideSrc, IntPtr addrDst, int strideDst, int w, int h)
        {
            // Each row covers w*4 bytes. Both strides must be at least that large.
            int stride = Math.Min(strideSrc, strideDst);
            byte[] rawData = new byte[stride];
            for (int i = 0; i < h; i++)
            {
                System.Runtime.InteropServices.Marshal.Copy((IntPtr)(addrSrc + (i * strideSrc)), rawData, 0, stride);
                for (int j = 0, k = 0; j < w; j++, k += 4)
                {
                    int a = rawData[k + 3];
                    // Premultiplies each colour channel by alpha/255. For example, a red value of
                    // 200 at alpha 128 becomes 200*128/255 = 100.
                    rawData[k] = (byte)(rawData[k] * a / 255);
                    rawData[k + 1] = (byte)(rawData[k + 1] * a / 255);
                    rawData[k + 2] = (byte)(rawData[k + 2] * a / 255);
                }
                System.Runtime.InteropServices.Marshal.Copy(rawData, 0, (IntPtr)(addrDst + (i * strideDst)), stride);
            }
        }

        /// <summary>
        /// Check if a file name settle in remote file
        /// </summary>
        /// <param name="fileName">full file name (with path) to check</param>
        public static Boolean IsRemoteFile(String fileName)
        {
            if (fileName.IndexOf(':') < 0)
            {
                return false;
            }

            int start = fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1;
            bool result = String.Compare(fileName, start, "RAM:", 0, 3, StringComparison.OrdinalIgnoreCase) == 0
                || String.Compare(fileName, start, "SD:", 0, 2, StringComparison.OrdinalIgnoreCase) == 0;
            return result;
        }

        /// <summary>
        /// One cache entry. Bitmap is held weakly, so the GC can reclaim images nobody draws any
        /// more. The native HBITMAP is owned here and freed in Dispose.
        /// </summary>
        class HBitmapHelper : IDisposable
        {
            public WeakReference Bitmap;
            public Boolean HasAlpha;
            public IntPtr HBitmap;
            public Int32 FileCRC;
            public Boolean DetachedFromFile;

            ~HBitmapHelper()
            {
                Dispose(false);
            }
            #region IDisposable Members
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            #endregion

            /// <summary>
            /// Managed bitmaps are disposed only on explicit Dispose. The finalizer only clears the
            /// reference and frees the native handle. The entry object itself remains usable and is
            /// reused by GetRemoteImage.
            /// </summary>
            public void Dispose(Boolean disposing)
            {
                Bitmap bitmap = (Bitmap == null) ? null : Bitmap.Target as Bitmap;
                if (bitmap != null)
                {
                    if (disposing)
                        bitmap.Dispose();

                    Bitmap.Target = null;
                }
                Bitmap = null;

                // The handle is cleared before deletion, so a second call cannot delete it twice.
                IntPtr nativePtr = HBitmap;
                HBitmap = IntPtr.Zero;
                if (nativePtr != IntPtr.Zero)
                {
                    Win32.DeleteObject(nativePtr);
                }
                FileCRC = 0;
                DetachedFromFile = false;
            }
        }
        
        /// <summary>
        /// Keyed by file name without the '*' suffix. Accessed without locking, so it is used only
        /// from the calling (UI) thread.
        /// </summary>
        static Dictionary<String, HBitmapHelper> _imageCache = new Dictionary<string,HBitmapHelper>(32);
      
        private static Bitmap GetRemoteImage(String remoteFileName, HBitmapHelper imageHelper, TECP.TECPClient tecp)
        {
            int colon = remoteFileName.IndexOf(':') + 1;
            String fileName = remoteFileName.Substring(colon);

            // Prepare a temporary name to store the remote file we're loading.
            String tempFile = Path.Combine(Path.GetTempPath(), Environment.TickCount.ToString() + fileName);
            if (File.Exists(tempFile))
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch {}
            }

            // The filecrc param will be 0 on first call, and a proper value on subsequent calls,
            // which will stop the download if content is same.
            Int32 fileCrc = imageHelper.FileCRC;
            Bitmap oldBitmap = (imageHelper.Bitmap == null) ? null : (Bitmap)imageHelper.Bitmap.Target;
            Boolean loaded;
            String errMsg;

            TECPErrorCode result = tecp.FileGet(
                z_CRCSent: (oldBitmap != null),
                z_CRC: ref fileCrc, 
                z_FileName: remoteFileName, 
                z_ToFileName: tempFile,
                z_fileGot: out loaded, 
                z_FileTransCallback: null,
                z_SyncMode: TECPClient.SyncMode.SYNC_TIMEOUT, 
                z_Timeout: 1000,
                z_ErrorStr: out errMsg);
            
            if (result != TECPErrorCode.NO_ERROR)
            {
                TelteRix.WriteLine("Failed to get remote image '" + remoteFileName + "' :" + errMsg);
                return null;
            }

            // Check whether the remote file contents has changed.
            if (loaded)
            {
                // Frees the previous bitmap and HBITMAP only once new content has actually
                // arrived.
                imageHelper.Dispose(true);

                // Update helper with remote file CRC to avoid reloading same image next time.
                imageHelper.FileCRC = fileCrc;

                // We always detach remote images from the file - this means we avoid leaving files locked
                // in the temp directory, solving cleanup issues.
                imageHelper.DetachedFromFile = true;

                try
                {
                    return GetLocalImage(tempFile, imageHelper);
                }
                finally
                {
                    // Delete the temp file we loaded. imageHelper will detach it from the Bitmap.
                    if (File.Exists(tempFile))
                    {
                        try
                        {
                            // Deletion is allowed because the bitmap was detached from the file.
                            // Failures are ignored and leave the file in the temp folder.
                            File.Delete(tempFile);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            else if (imageHelper.Bitmap != null)
            {
                // Content is unchanged. The bitmap may still be null if it has been collected.
                return (Bitmap)imageHelper.Bitmap.Target;
            }
            

            // No bitmap yet
            return null;
        }

        /// <summary>
        /// Load a local image and store it in the helper
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="imageHelper"></param>
        private static Bitmap GetLocalImage(String fileName, HBitmapHelper imageHelper)
        {
            Boolean hasAlpha;
            Bitmap result = LoadBitmapFromFile(fileName, imageHelper.DetachedFromFile, out hasAlpha);
            imageHelper.HasAlpha = hasAlpha;
            imageHelper.Bitmap = (result != null) ? new WeakReference(result) : null;
            return result;
        }

        /// <summary>
        /// Return an image. If remote, the image is downloaded when its content has changed. If local, bitmap will be loaded from the file.
        /// </summary>
        /// <param name="fileName"> The full name of the bitmap. 
        /// A fileName suffixed by [star char] is loaded without the suffix and is not cached.
        /// Remote files ("RAM:" or "SD:") are obtained by the remote tecp channel.
        /// </param>
        public static Bitmap GetImage(String fileName)
        {
            Bitmap result;
            HBitmapHelper hbmp;

            // Cache data only for named bitmaps (including remote ones)
            Boolean tryCacheData = !fileName.EndsWith("*");
            String loadFileName = (tryCacheData) ? fileName : fileName.Substring(0, fileName.Length - 1);
            Boolean isRemoteFile = IsRemoteFile(loadFileName);

            // For remote files the existing helper is still taken from the cache, so its CRC and
            // bitmap are reused.
            if (_imageCache.TryGetValue(loadFileName, out hbmp) && !isRemoteFile)
            {
                // An entry whose earlier load threw keeps a null Bitmap. Later calls return null
                // instead of retrying the load.
                if (hbmp.Bitmap == null)   // Not loadable image (CRC Calculation lock)
                    return null;

                // See if the WeakReference object still is valid, return immediately
                result = hbmp.Bitmap.Target as Bitmap;
                if (result != null)
                    return result;

            }

            // Does not appear to be an in-cache bitmap - create it in the cache first to prevent lots of cache
            // traffic if an image load fails and this function is repeated.
            if (hbmp == null)
            {
                // For '*' names the helper is temporary, so every call loads the image again.
                hbmp = new HBitmapHelper();

                // Don't cache non-named (i.e. calculated from file data) bitmaps
                if (tryCacheData)
                    _imageCache[loadFileName] = hbmp;
            }

            // Not yet in cache, load the image from file and store it in the cache
            try
            {
                if (!isRemoteFile)
                {
                    result = GetLocalImage(loadFileName, hbmp);
                }
                else
                {
                    result = GetRemoteImage(loadFileName, hbmp, SharedEnvironment.Instance.Dynamic.TECPClient);
                }

            }
            catch
            {
                // Marks the entry as not loadable before rethrowing, so the failure is remembered
                // for later calls.
                hbmp.Bitmap = null;
                throw;
            }
            return result;
        }

        /// <summary>
        /// Get internal image handle
        /// </summary>
        /// <param name="image"> the source image</param>
        /// <param name="onlyIfHasAlpha"> only create bitmap if the image has alpha</param>
        /// <param name="hasAlpha"> out argument. True if the source image has alpha</param>
        /// <returns> the Hbitmap of the image </returns>
        public static IntPtr GetHBitmap(Image image, Boolean onlyIfHasAlpha, out Boolean hasAlpha)
        {
            // only consider Bitmaps
            Bitmap bmp = image as Bitmap;

            if (bmp != null)
            {
                // search the cache
                foreach (HBitmapHelper item in _imageCache.Values)
                {
                    if (item.Bitmap != null && item.Bitmap.Target == bmp)
                    {
                        if (item.HBitmap != IntPtr.Zero)
                        {
                            // existing item, as it is was either created on demand as native 
                            // bitmap, or it already has alpha
                            hasAlpha = item.HasAlpha;
                            return item.HBitmap;
                        }
                        // When alpha is requested but absent, no native bitmap is created and the
                        // default result is returned.
                        if (onlyIfHasAlpha && !item.HasAlpha)
                        {
                            // we don't have native bitmap nor alpha
                            break;
                        }
                        hasAlpha = item.HasAlpha;
                        // The handle is stored in the entry so later calls for the same bitmap
                        // reuse it.
                        IntPtr result = item.HBitmap = HMI.Support.ImageProvider.CreateHbitmap(bmp, ref hasAlpha);
                        item.HasAlpha = hasAlpha;
                        return result;
                    }
                }
            }
            // don't try to create Hbitmap for the actual image, 
            // CreateHbitmap will be called when image is stored in cache by GetImage (if required)
            hasAlpha = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Clear image cache, mostly useful to force reload of remote image
        /// </summary>
        public static void ClearCache()
        {
            // Disposes the cached bitmaps themselves. Callers still holding them must not draw
            // them afterwards.
            if (_imageCache.Count > 0)
            {
                // Release all bitmaps and HBITMAPs held in the cache so they will be recreated
                foreach (HBitmapHelper hbmp in _imageCache.Values)
                    hbmp.Dispose();

                _imageCache.Clear();
            }
        }
    }

    /// <summary>
    /// Class provide deferred setting of control properties after parsing
    /// </summary>
    internal class TGDPostParsePropSetter : ITGDResolvable
    {
        /// <summary>
        /// Construct a post parse property setter. That is, a control property which is not set here because the target of the
        /// property is not parsed yet (e.g. an ImageObject) or the property will reference another control in the same parent,
        /// thus waiting for it to be parsed.
        /// </summary>
        /// <param name="z_PropertyInfo"></param>
        /// <param name="z_PropValueStr"></param>
        /// <param name="z_TargetControl"></param>
        public TGDPostParsePropSetter(PropertyInfo z_PropertyInfo, String z_PropValueStr, Object z_TargetControl)
        {
            m_PropertyInfo = z_PropertyInfo;
            m_PropValueStr = z_PropValueStr;
            m_TargetControl = z_TargetControl;
        }

        /// <summary>
        /// Control references count as resolved only after a successful set, and an unknown control
        /// name throws. Other values are converted from invariant-culture text. They are skipped
        /// silently if the conversion yields null or the property is read-only, and IsResolved
        /// stays false for them.
        /// </summary>
        public void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            if (IsResolved == false)
            {
                if (m_PropertyInfo.PropertyType == typeof(Control))
                {
                    Control referencedControl = context.GetChildControl(m_PropValueStr);
                    if (referencedControl != null)
                    {
                        try
                        {
                            m_PropertyInfo.SetValue(m_TargetControl, referencedControl, null);
                            m_Resolved = true;
                        }
                        catch(Exception e)
                        {
                            throw new TGDRuntimeException(owner, "Error '{0}' setting property '{1}' of control {2}",
                                e.Message, m_PropertyInfo.Name, referencedControl.GetType());
                        }
                    }
                    else
                    {
                        throw new TGDRuntimeException(owner, "Control '{0}' not found when setting up property setter for '{1}' property ",
                            m_PropValueStr, m_PropertyInfo.Name);
                    }
                }
                else
                {
                    object propertyValue = ObjectFactory.CreateObjectFromString(m_PropValueStr, m_PropertyInfo.PropertyType, CultureInfo.InvariantCulture, false);
                    if (propertyValue != null && m_PropertyInfo.CanWrite)
                    {
                        m_PropertyInfo.SetValue(m_TargetControl, propertyValue, null);
                    }
                }
            }
        }

        /// <summary>
        /// Check for resolved information
        /// </summary>
        public Boolean IsResolved
        {
            get
            {
                return m_Resolved;
            }
        }
        /// <summary>
        /// Readable description
        /// </summary>
        public String Description
        {
            get
            {
                return String.Format("TGDPostParsePropSetter({0}), Value={1}, TargetCtrl={2}, Property={3}",
                    GetType().ToString(), m_PropValueStr,
                    m_TargetControl == null ? "null" : (m_TargetControl is Control) ? (m_TargetControl as Control).Name : m_TargetControl.GetType().Name,
                    m_PropertyInfo == null ? "null" : m_PropertyInfo.Name);
            }
        }

        private PropertyInfo m_PropertyInfo;
        private String m_PropValueStr;
        private Object m_TargetControl;
        private Boolean m_Resolved;
    }

    public struct ValidationDisplayData
    {
        public String Part;
        public Color Color;

        /// <summary>
        /// Compares Part by string value and Color by Color equality, which includes the color's
        /// name and state as well as ARGB.
        /// </summary>
        public Boolean Equals(ValidationDisplayData other)
        {
            return other.Part==Part && other.Color==Color;
        }
    }

    public class KeyHook
    {
    }

    public class KeyHookList : List<KeyHook>
    {
    }

    internal class KeyHookData : KeyHook, ITGDResolvable
    {
        // We don't have assemblies defining TGD classes in the client so we make do with defining this purely for reference purposes.
        // This is how to construct the type name for the client dynamically.
        private static readonly string typeNameKeyHooksClient = typeof(KeyHookList).FullName;
        private static readonly string typeNameKeyHooksEditor = "Jalvador.TGDLib.TGDData+KeyHookList";

        public static bool IsKeyHookListTypeName(string typeName) {
            return string.CompareOrdinal(typeName, typeNameKeyHooksEditor) == 0 ||
                string.CompareOrdinal(typeName, typeNameKeyHooksClient) == 0;
        }

        public UInt32 KeyCode;
        public EventData KeyDownHandler;
        public EventData KeyUpHandler;

        #region Clear()

        public void Clear()
        {
            KeyCode = 0;
            KeyDownHandler = null;
            KeyUpHandler = null;
        }
        #endregion

        #region ReadFromXml(IJalvadorXmlReader reader)

        /// <summary>
        /// Resets all fields first, so reading twice does not mix data. A duplicate Down or Up
        /// event is logged, and the later one replaces the earlier.
        /// </summary>
        public void ReadFromXml(IJalvadorXmlReader reader)
        {
            Clear();

            reader.ReadXmlNode(null, 
                r1 =>
                {
                    // Subnodes
                    EventData handler;
                    switch (r1.Name)
                    {
                        case "keycode":
                            // Throws if the value is not an unsigned integer.
                            KeyCode = UInt32.Parse(reader.ReadString());
                            break;
                        case "event":
                            handler = TGD.ReadEvent(reader);
                            if (handler != null)
                            {
                                if (string.Compare(handler.EventName, "Down", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    if (KeyDownHandler != null)
                                    {
                                        TelteRix.WriteLine(string.Format("Duplicated keyhook event '{0}' for ScanCode <{1}>", handler.EventName, this.KeyCode));
                                    }
                                    KeyDownHandler = handler;
                                }
                                else if(string.Compare(handler.EventName, "Up", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    if (KeyUpHandler != null)
                                    {
                                        TelteRix.WriteLine(string.Format("Duplicated keyhook event '{0}' for ScanCode <{1}>", handler.EventName, this.KeyCode));
                                    }
                                    KeyUpHandler = handler; 
                                }
                                else
                                {
                                    TelteRix.WriteLine(string.Format("Unknown keyhook event '{0}' for ScanCode <{1}>", handler.EventName, this.KeyCode));
                                }
                            }
                            break;
                        default:
                            TelteRix.WriteLine(String.Format("FormData: <{0}> is unknown", r1.Name));
                            return XmlNodeReadResult.Unknown;
                    }
                    return XmlNodeReadResult.Parsed;
                }, null);
        }
        #endregion

        #region ReadKeyHook(IJalvadorXmlReader reader)

        /// <summary>
        /// Returns null, not an empty list, when the element holds no keyhook entries.
        /// </summary>
        public static KeyHookList ReadKeyHookList(IJalvadorXmlReader reader)
        {
            // Check current node
            if (reader.NodeType != System.Xml.XmlNodeType.Element)
            {
                throw new TGDParseException(null, "Error in TGD expecting <keyhooklist>");
            }

            if (reader.Name == "keyhooklist")
            {
                KeyHookList result = null;

                reader.ReadXmlNode(null, 
                    r1 =>
                    {
                        // Subnodes
                        switch (r1.Name)
                        {
                            case "keyhook":
                                KeyHookData keyHook = new KeyHookData(); // Editor correly calls this "KeyHook"
                                keyHook.ReadFromXml(r1);
                                if (result == null)
                                {
                                    result = new KeyHookList();
                                }
                                result.Add(keyHook);
                                break;
                            default:
                                TelteRix.WriteLine(String.Format("FormData: <{0}> is unknown", r1.Name));
                                return XmlNodeReadResult.Unknown;
                        }
                        return XmlNodeReadResult.Parsed;
                    }, null);
                return result;
            }

            // Node isn't a 'keyhooklist'!
            throw new TGDParseException(null, "Error in TGD expecting <keyhooklist>");
        }
        #endregion ReadKeyHook(IJalvadorXmlReader reader)

        #region Resolve(ITGDResolveContext context, ComponentMetadata owner)

        /// <summary>
        /// Marks the hook resolved even when it has no handlers.
        /// </summary>
        public void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            if (KeyDownHandler != null)
            {
                KeyDownHandler.Resolve(context, owner, false);
            }
            if (KeyUpHandler != null)
            {
                KeyUpHandler.Resolve(context, owner, false);
            }

            _isResolved = true;
        }

        private bool _isResolved;

        public bool IsResolved
        {
            get
            {
                return _isResolved;
            }
        }
        #endregion
    }

    /// <summary>
    /// This is a struct, so copies do not share CurrentKey. Store it in a field and call it by
    /// reference, or changes are lost.
    /// </summary>
    internal struct KeyHooksHelper
    {
        public uint CurrentKey;
        Dictionary<uint, List<EventData>> _keyDownHooks;
        Dictionary<uint, List<EventData>> _keyUpHooks;
        
        #region AddToDictionary(ref Dictionary<UInt32,List<EventData>> dict, EventData h, UInt32 keyCode)

        /// <summary>
        /// The dictionary is passed by ref so it can be created on first use. Several hooks with
        /// the same key code keep all their handlers, in list order.
        /// </summary>
        private static void AddToDictionary(ref Dictionary<uint, List<EventData>> dict, EventData h, uint keyCode)
        {
            if (dict == null)
            {
                dict = new Dictionary<uint, List<EventData>>();
            }
            List<EventData> l;
            if (dict.ContainsKey(keyCode))
            {
                l = dict[keyCode];
            }
            else
            {
                dict[keyCode] = l = new List<EventData>();
            }
            l.Add(h);
        }
        #endregion
        #region SetKeyHooks(KeyHookList hooks)

        /// <summary>
        /// Null drops both maps. Otherwise existing maps are reused and cleared, so the new list
        /// fully replaces the old one.
        /// </summary>
        public void SetKeyHooks(KeyHookList hooks)
        {
            if (hooks == null)
            {
                _keyDownHooks = _keyUpHooks = null;
                return;
            }

            if (_keyDownHooks != null)
            {
                _keyDownHooks.Clear();
            }

            if (_keyUpHooks != null)
            {
                _keyUpHooks.Clear();
            }

            if (hooks != null)
            {
                foreach (KeyHookData h in hooks)
                {
                    if (h.KeyDownHandler != null)
                    {
                        AddToDictionary(ref _keyDownHooks, h.KeyDownHandler, h.KeyCode);
                    }
                    if (h.KeyUpHandler != null)
                    {
                        AddToDictionary(ref _keyUpHooks, h.KeyUpHandler, h.KeyCode);
                    }
                }
            }
        }
        #endregion SetKeyHooks(KeyHookList hooks)
        #region HandleKeyHook(UInt32 keyCode, bool keyUp)

        public void HandleKeyHook(uint keyCode, bool keyUp)
        {
            try
            {
                // The sender passed to the actions is a boxed copy of this struct, so CurrentKey
                // there holds keyCode. It is reset to 0 afterwards even if an action throws.
                CurrentKey = keyCode;
                if (keyUp == false)
                {
                    if (_keyDownHooks != null && _keyDownHooks.ContainsKey(keyCode))
                    {
                        foreach (EventData eh in _keyDownHooks[keyCode])
                        {
                            eh.ExecActions(this, EventArgs.Empty);
                        }
                    }
                }
                else
                {
                    if (_keyUpHooks != null && _keyUpHooks.ContainsKey(keyCode))
                    {
                        foreach (EventData eh in _keyUpHooks[keyCode])
                        {
                            eh.ExecActions(this, EventArgs.Empty);
                        }
                    }
                }
            }
            finally
            {
                CurrentKey = 0;
            }
        }
        #endregion
    }
}
