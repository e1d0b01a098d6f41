/*
 * Identifies which product this Windows CE device is, resets it through native calls, and picks
 * the matching update payload. The product id lives in the shared static ProductID. ReadIDFile
 * loads it from an XML file, DetectProductID derives it from the MAC address or marker files, and
 * the setter assigns it directly. Reboot then reads it to choose a reset method, while
 * GetProductZIP takes an id as a parameter. WriteIDFile stores an id together with its legacy
 * name.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace UpdaterApp
{
    public static class Device
    {
        #region KernelIOCtl
        [DllImport("Coredll.dll")]
        public static extern Int32 KernelIoControl(UInt32 dwIoControlCode, IntPtr lpInBuf, Int32 nInBufSize,
            IntPtr lpOutBuf, Int32 nOutBufSize, ref Int32 lpBytesReturned);

        [DllImport("Coredll.dll")]
        private static extern void SetCleanRebootFlag();

        const UInt32 FILE_DEVICE_HAL = 0x101;
        const uint METHOD_BUFFERED = 0x00;
        const uint FILE_ANY_ACCESS = 0x00;

        /// <summary>
        /// Packs the fields of an I/O control code: device type from bit 16, access at bit 14,
        /// function at bit 2 and method in the low bits. For example, HAL 0x101 with function 15
        /// gives 0x01010000 | 0x3C = 0x0101003C.
        /// </summary>
        static UInt32 CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
        {
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method);
        }


        #endregion

        #region System Power State
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);
        const int POWER_STATE_RESET = 0x00800000;
        const int POWER_FORCE = 0x00001000;
        #endregion

        /// <summary>
        /// The file has a UniplayProductData root with two elements: product holds the legacy name
        /// and productId2 holds the current id.
        /// </summary>
        [XmlRoot("UniplayProductData")]
        public class product_id
        {
            [XmlElement("product")]
            public String product;
            [XmlElement("productId2")]
            public String productId2;
        }

        /// <summary>
        /// Uses POWER_STATE_RESET without POWER_FORCE, and the returned result is not checked.
        /// </summary>
        public static void WarmReset()
        {
            // All writes to proprietary memory will be saved to disk if this flag has been
            //  set for a clean reboot
            SetCleanRebootFlag();

            // Reset - NO prompt
            int result = SetSystemPowerState(null, POWER_STATE_RESET, 0);
        }

        /// <summary>
        /// Same as WarmReset, but POWER_FORCE is added to the options.
        /// </summary>
        public static void ColdReset()
        {
            // All writes to proprietary memory will be saved to disk if this flag has been
            //  set for a clean reboot
            SetCleanRebootFlag();

            // Reset - NO prompt
            int result = SetSystemPowerState(null, POWER_STATE_RESET, POWER_FORCE);
        }

        public static void HardReset()
        {
            // HAL function 15, which HardReset sends with no input or output buffers; the return
            // value is ignored.
            uint dwIoCTL = CTL_CODE(FILE_DEVICE_HAL, 15, METHOD_BUFFERED, FILE_ANY_ACCESS);

            SetCleanRebootFlag();


            int i = 0;

            KernelIoControl(dwIoCTL, IntPtr.Zero, 0,
                IntPtr.Zero, 0, ref i);
        }
        public static bool CanRebootFromSoftware
        {
            get
            {
                return Environment.OSVersion.Version.Major > 5;
            }
        }

        #region Make devices
        public const string Product_Uniplay = "Uniplay";
        public const string Product_Pendant = "Pendant";
        public const string ProductOld_Uniplay7 = "Uniplay7";
        public const string ProductOld_Uniplay10 = "Uniplay10";
        /// <summary>
        /// Stays null until a setter, ReadIDFile or DetectProductID assigns it.
        /// </summary>
        static string p_ProductID = null;
        public static string ProductID
        {
            get
            {
                return p_ProductID;
            }
            set
            {
                p_ProductID = value;
            }
        }

        /// <summary>
        /// Maps legacy names by case-insensitive prefix, so "Uniplay7" or "uniplay10" becomes
        /// "Uniplay"; other names come back unchanged. A null argument throws here, and
        /// ReadIDFile's catch turns that into an empty id.
        /// </summary>
        static string FromOldProductID(string productId)
        {
            if (productId.StartsWith(Product_Uniplay, StringComparison.OrdinalIgnoreCase))
                return Product_Uniplay;
            else if (productId.StartsWith(Product_Pendant, StringComparison.OrdinalIgnoreCase))
                return Product_Pendant;
            return productId;
        }

        /// <summary>
        /// Returns true only when a non-empty id was loaded. A missing file, an XML error or a null
        /// deserialization result all leave ProductID empty.
        /// </summary>
        public static bool ReadIDFile(string file)
        {
            if (!File.Exists(file))
            {
                ProductID = String.Empty;
            }
            else
            {
                try
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(product_id));
                    using (TextReader reader = new StreamReader(file))
                    {
                        product_id pp_id = deserializer.Deserialize(reader) as product_id;
                        // The exact id in productId2 wins; the legacy product element is used only
                        // when productId2 is absent.
                        ProductID = pp_id.productId2 != null ? pp_id.productId2 : FromOldProductID(pp_id.product);
                        reader.Close();
                    }
                }
                catch (Exception)
                {
                    ProductID = String.Empty;
                }
            }

            return ProductID != String.Empty;
        }

        /// <summary>
        /// Reverse of FromOldProductID: "Uniplay" becomes "Uniplay10" on CE major version 7 and
        /// "Uniplay7" otherwise; any other id is kept as is.
        /// </summary>
        static string ToOldProductID(string productId)
        {
            if (productId == Product_Uniplay)
            {
                return Environment.OSVersion.Version.Major == 7 ? ProductOld_Uniplay10 : ProductOld_Uniplay7;
            }
            return productId;
        }

        public static bool WriteIDFile(string file, string product)
        {
            try
            {
                // An empty product removes the existing file first, but the code below still
                // writes a new one.
                if (String.IsNullOrEmpty(product) && File.Exists(file))
                    File.Delete(file);
                product_id myPP = new product_id() { product = ToOldProductID(product), productId2 = product };

                XmlSerializer serializer = new XmlSerializer(typeof(product_id));
                using (TextWriter writer = new StreamWriter(file))
                {
                    serializer.Serialize(writer, myPP);
                    writer.Close();
                }
            }
            catch (Exception)
            {
                // Any I/O or serialization exception is reported as false instead of being thrown.
                return false;
            }
            return true;
        }
        #endregion

        #region GetMacAddress
        [DllImport("iphlpapi.dll", SetLastError = true)]
        public static extern Int32 GetAdaptersInfo(Byte[] info, ref UInt32 size);

        public static string GetMacAddress()
        {
            uint size = 0;
            // The first call passes no buffer, only to learn the required size in bytes; the
            // second call fills a buffer of that size.
            GetAdaptersInfo(null, ref size);

            var buffer = new Byte[size];
            int ret = GetAdaptersInfo(buffer, ref size);
            if (ret == 0)
            {
                // Reads the address length at byte offset 400 of the first adapter record, then
                // formats that many bytes as hyphenated hex, such as "00-0C-26-…".
                int addrLength = BitConverter.ToInt32(buffer, 400);
                string addr = BitConverter.ToString(buffer, 404, addrLength);   // mac adress starts at 404

                return addr;
            }
            // Any nonzero return from the second call yields an empty string.
            return String.Empty;
        }
        #endregion

        #region DetectProductID
        public static void DetectProductID()
        {
            string macAddr = GetMacAddress();
            // The comparison ignores case because BitConverter.ToString emits uppercase hex.
            if (macAddr.StartsWith("00-0c-26", StringComparison.OrdinalIgnoreCase))
            {
                ProductID = Product_Uniplay;
                return;
            }
            else
            {
                // Without the MAC prefix, both marker files must exist for the device to count as
                // a Pendant.
                if (File.Exists("\\Windows\\start.lnk") && File.Exists("\\Windows\\Autoexe.exe"))
                {
                    ProductID = Product_Pendant;
                    return;
                }
            }
            ProductID = String.Empty;
        }
        #endregion

        public static byte[] GetProductZIP(string productID)
        {
            if (String.IsNullOrEmpty(productID))
                return null;
            // The resource name is the id plus "CE" plus the OS major version, e.g. "PendantCE6".
            // The result is null when no such resource exists or it is not a byte array.
            Object obj = Payload.ResourceManager.GetObject(String.Format("{0}CE{1}", productID, System.Environment.OSVersion.Version.Major), Payload.Culture);
            return obj as byte[];
        }

        #region Reboot
        public static void Reboot()
        {
            // Uniplay on version 7 and Pendant on version 7 get a hard reset, and Pendant on
            // version 6 gets a cold reset. Every other combination returns without resetting.
            if (ProductID == Device.Product_Uniplay)
            {
                if (System.Environment.OSVersion.Version.Major == 7)
                {
                    Device.HardReset();
                }
            }
            else if (ProductID == Device.Product_Pendant)
            {
                if (System.Environment.OSVersion.Version.Major == 7)
                {
                    Device.HardReset();
                }
                else if (System.Environment.OSVersion.Version.Major == 6)
                {
                    Device.ColdReset();
                }
            }
        }
        #endregion
    }
}
