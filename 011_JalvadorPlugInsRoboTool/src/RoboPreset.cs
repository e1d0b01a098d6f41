/*
 * Robot preset definitions read from semicolon-separated key files. FromFile loads one file,
 * follows its BasedOn chain in the same folder while keeping values already loaded, and requires
 * KINEMATIC_GROUP. EnumPresets applies this to every matching file in a folder and attaches brand
 * images, sharing each image among presets that name it. DriveParameters pairs an axis drive's
 * vendor and product with the preset's parameter branch for that drive, and Parameter tracks
 * whether a live value matches the preset's. Two static helpers parse boolean and gear ratio text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.robo_data;

namespace Jalvador.PlugIns.RoboTool
{
    public class RoboPreset : DSNDfile
    {

        /// <summary>
        /// Used as the search pattern for Directory.GetFiles in EnumPresets.
        /// </summary>
        public const string FileExt = "*.predrobo";
        public const string DefaultDBFolderName = "Predefined";

        public RobotType RobotType { get; private set; }
        public int AxisCount { get; private set; }
        public int TableSpan { get; private set; }
        public int RobotDefTableSpan { get; private set; }
        public string RobotName { get; private set; }
        public string ModelRef { get; private set; }
        public string Category { get; private set; }
        public BitmapSource BrandImage { get; set; }
        public string SourceFile { get; private set; }

        public class DriveParameters
        {
            public class Parameter
            {
                public string Name { get; private set; }
                public string Value { get; private set; }

                private string _currentValue;
                /// <summary>
                /// IsCurrent is recomputed only when the assigned value actually changes.
                /// </summary>
                public string CurrentValue { get { return _currentValue; } set { if (_currentValue != value) {_currentValue = value; UpdateIsCurrent();}}}
                public bool IsCurrent { get; private set; }
                private void UpdateIsCurrent()
                {
                    // Ordinal, case-sensitive comparison with null counted as empty: a preset
                    // value of "" matches a current value of null, while "10" does not match
                    // "010".
                    IsCurrent = string.CompareOrdinal(_currentValue ?? string.Empty, Value ?? string.Empty) == 0;
                }

                public Parameter(string name, string value)
                {
                    this.Name = name;
                    this.Value = value;
                    UpdateIsCurrent();
                }
            }


            private List<Parameter> GetParametersForDrive(int robotAxis, uint driveVendor, uint productId, RoboPreset src)
            {
                List<Parameter> result = new List<Parameter>();
                // Vendor and product are written in uppercase hexadecimal without padding: axis 2,
                // vendor 26, product 48 gives "Axis2.Drive.V1A.P30".
                var keyName = string.Format("Axis{0}.Drive.V{1:X}.P{2:X}", robotAxis, driveVendor, productId);
                var node = src.FindNode(keyName);

                // A preset without this drive's node yields an empty list rather than null.
                if (node != null)
                {
                    List<KeyValuePair<string, string>> list = null;
                    node.GetBranchValues(keyName.Length + 1, ref list);

                    foreach (KeyValuePair<string, string> item in list)
                    {
                        result.Add(new Parameter(item.Key, item.Value));
                    }
                }

                return result;
            }

            internal Drives_VM.AxisDrive_VM DriveVM { get; private set; }
            public uint DriveVendor { get; private set; }
            public uint ProductId { get; private set; }

            public int RobotAxisIndex { get; private set; }
            public string DriveName { get; private set; }
            public List<Parameter> Parameters { get; private set; }

            internal DriveParameters(Drives_VM.AxisDrive_VM driveVM, RoboPreset preset)
            {
                if (driveVM == null) { throw new ArgumentNullException("driveVM"); }
                // Both the drive view model and its Motor are required, since vendor, product and
                // name all come from the Motor.
                if (driveVM.Motor == null) { throw new ArgumentException("driveVM"); }


                this.DriveVM = driveVM;
                this.RobotAxisIndex = driveVM.AxisIndex;

                this.DriveVendor = driveVM.Motor.VendorID.Value;
                this.ProductId = driveVM.Motor.ProductID.Value;
                this.DriveName = driveVM.Motor.ProductName;

                this.Parameters = GetParametersForDrive(RobotAxisIndex, this.DriveVendor, this.ProductId, preset);
            }
        }

        public static RoboPreset FromFile(string file)
        {
            var result = new RoboPreset();
            // The derived file is loaded first so that its values are the ones kept when bases are
            // merged in.
            result.Load(file, null, ';');
            result.SourceFile = file;

            MergeWithBase(result, Path.GetDirectoryName(file));

            result.RobotName = result.GetValue("Name");
            result.ModelRef = result.GetValue("Model.Ref");
            int kg;
            if (result.GetValueI("KINEMATIC_GROUP", out kg))
            {
                result.RobotType = (RobotType)kg;
            }
            else
            {
                // A file without an integer KINEMATIC_GROUP is rejected with an exception, which
                // also ends an EnumPresets call that reaches it.
                throw new ApplicationException(string.Format(Properties.Localizable.StrMissing_0_FieldIn_1_, "KINEMATIC_GROUP", file));
            }

            result.Category = result.GetValue("Category");
            return result;
        }

        private static void MergeWithBase(RoboPreset robo, string baseFolder)
        {
            var fileNameBase = robo.GetValue("BasedOn");

            while (!string.IsNullOrEmpty(fileNameBase))
            {
                string basedOn = null;
                // Each base is loaded from the folder of the original file; the callback records
                // that base's own BasedOn and returns KeepExisting, so the loop walks from base to
                // base until one names no further base.
                robo.Load(Path.Combine(baseFolder, fileNameBase), (string key, string oldValue, string newValue) =>
                {
                    if (key.Equals("BasedOn", StringComparison.OrdinalIgnoreCase))
                    {
                        basedOn = newValue;
                    }

                    return DataMergeMode.KeepExisting;
                }, ';');
                fileNameBase = basedOn;
            }
        }
        public static string DefaultPresetsFolder
        {
            // Resolves to the Predefined folder beside the assembly that contains RoboPreset.
            get { return Path.Combine(Path.GetDirectoryName(typeof(RoboPreset).Assembly.Location), DefaultDBFolderName); }
        }

        public static List<RoboPreset> EnumPresets(string folder, string fileExt = FileExt)
        {
            // Caches images by the name given in BrandImage, so several presets naming the same
            // file share one BitmapSource.
            var prefToBitmapDict = new Dictionary<string, BitmapSource>();
            var files = System.IO.Directory.GetFiles(folder, fileExt);
            var result = new List<RoboPreset>(files.Length);

            foreach (var file in files)
            {
                var x = FromFile(file);
                result.Add(x);

                string bitmapName = x.GetValue("BrandImage");

                if (!string.IsNullOrEmpty(bitmapName))
                {
                    BitmapSource bm = null;
                    if (!prefToBitmapDict.TryGetValue(bitmapName, out bm))
                    {
                        // An image that fails to load is skipped and not cached, leaving
                        // BrandImage null and being tried again for the next preset naming it.
                        try
                        { bm = new BitmapImage(new Uri(System.IO.Path.Combine(folder, bitmapName), UriKind.Absolute));
                            prefToBitmapDict[bitmapName] = bm;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    x.BrandImage = bm;
                }
            }

            return result;
        }

        /// <summary>
        /// Tries to parse strValue to boolean value as 'ON'/'OFF' or 1/0 numbers
        /// </summary>
        /// <param name="value">input value</param>
        /// <param name="result">'true' for 'ON', 'TRUE', 1 and positive number values</param>
        /// <returns>Returns 'true' if value is valid boolean value</returns>
        public static bool StrValueToBoolean(string value, out bool result)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                var strVal = value.Trim();
                if (string.Equals(strVal, "TRUE", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(strVal, "ON", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(strVal, "1", StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                    return true;
                }

                if (string.Equals(strVal, "FALSE", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(strVal, "OFF", StringComparison.OrdinalIgnoreCase))
                {
                    result = false;
                    return true;
                }

                // Numbers are parsed with the current culture; any positive value is true, so
                // "0.5" gives true and "-3" or "0" give false, all counted as valid.
                double val_Nr = 0;
                if (double.TryParse(strVal, out val_Nr))
                {
                    result = val_Nr > 0;
                    return true;
                }
            }

            // Null, blank and unrecognized text all report failure with result false.
            result = false;
            return false;
        }

        public static bool ParseGearRatio(string value, out long multiplier, out long divider)
        {
            string strMult, strDiv;
            // Accepts "multiplier/divider" such as "3/2", giving 3 and 2; a part that does not
            // parse as long, or a zero on either side as in "0/5", fails with both outputs zero.
            if (!string.IsNullOrWhiteSpace(value)
              && DSNDfile.Node.GetValueFromList(value, 0, out strMult, null, '/')
              && DSNDfile.Node.GetValueFromList(value, 1, out strDiv, null, '/')
              && long.TryParse(strMult, out long m) && long.TryParse(strDiv, out long d)
              && m != 0 && d != 0)
            {
                multiplier = m;
                divider = d;
                return true;
            }
            else
            {
                multiplier = 0;
                divider = 0;
                return false;
            }
        }

    }
}
