/*
 * Represents an installed package as a top-level group in the project tree. It holds the package's
 * identity, version, author, product and firmware limits, and checksums, taken either from an
 * ItemPackage or from XML attributes, and saves them back as attributes. IsSupportedBy checks a
 * controller against those limits. CheckPackageIsDamaged compares the group's project items with
 * the stored package, or with CRC2 when no stored copy is found. DisplayName and VersionString
 * both feed DecoratedDisplayName. Register adds the item and UI factories under the "Package" key.
 */
namespace Jalvador.MotionPerfect
{
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Diagnostics;
   using System.Globalization;
   using System.IO;
   using System.Linq;
   using System.Windows;
   using System.Windows.Controls;
   using System.Xml;
   using Jalvador.BaseLib;
   using Jalvador.CommunicationsLibrary;
   using Jalvador.SharedLibrary;
   using Jalvador.Themes;

   [DebuggerDisplay("Name={DisplayName}, Ver={VersionString}, Id={Id}")]
   public class ItemGroupPackage : ItemGroupBase, IItemGroupPackage
   {
      #region enum

      /// <summary>
      /// Saved in XML by its name. A missing or unparsable value loads as Update.
      /// </summary>
      public enum UpdateType : int
      {
         Update,
         DoNotUpdate,
         NeverUpdate,
      }

      #endregion

      #region consts

      private const string s_keyVersion = "Version";

      private const string s_keyUpdateAction = "UpdateAction";

      #endregion

      #region fields

      /// <summary>
      /// Starts as Update, the first member with value 0, until set or loaded.
      /// </summary>
      private ItemGroupPackage.UpdateType _updateAction;

      /// <summary>
      /// Null means no product restriction, so IsSupportedBy skips the product check.
      /// </summary>
      private IEnumerable<int> _supportedProductIDs;

      /// <summary>
      /// Null means no firmware minimum, so IsSupportedBy skips the firmware check.
      /// </summary>
      private double? _minFwVersion;

      private bool _isDamaged;

      private string _displayName;

      private string _author;

      private string _versionString;

      #endregion

      #region ctr

      /// <summary>
      /// Setting DisplayName here also computes DecoratedDisplayName. VersionString is still null
      /// at this point, so the decorated name equals the plain name.
      /// </summary>
      public ItemGroupPackage(string id, string displayName, IGroupManager project)
         : base(project)
      {
         this.Id = id;
         this.DisplayName = displayName;
      }

      /// <summary>
      /// VersionString is assigned after the chained constructor has set DisplayName, so the
      /// decorated name reaches its final form. For example, "Tools" with version "1.2" gives
      /// "Tools, v1.2".
      /// </summary>
      public ItemGroupPackage(ItemPackage package, IGroupManager project)
         : this(package.Id, package.DisplayName, project)
      {
         this.VersionString = package.VersionString;
         this.MinFwVersion = package.MinFwVersion;
         this.SupportedProductIDs = package.SupportedProductIDs;
         this.Author = package.Author;
         this.CRC = package.CRC;
         this.CRC2 = package.CRC2;
      }

      /// <summary>
      /// DecoratedDisplayName is an auto-property that raises nothing itself, so this method raises
      /// its change notification. An empty or null version leaves the plain name.
      /// </summary>
      private void UpdateDecoratedDisplayName()
      {
         DecoratedDisplayName = string.IsNullOrEmpty(VersionString) ? DisplayName : string.Format("{0}, v{1}", DisplayName, VersionString);
         NotifyPropertyChanged("DecoratedDisplayName");
      }

      #endregion

      #region Public methods

      public ItemGroupPackage.UpdateType UpdateAction
      {
         get
         {
            return _updateAction;
         }

         set
         {
            if (_updateAction != value)
            {
               _updateAction = value;
               NotifyPropertyChanged(s_keyUpdateAction);
            }
         }
      }

      public IEnumerable<int> SupportedProductIDs
      {
         get
         {
            return _supportedProductIDs;
         }

         private set
         {
            _supportedProductIDs = value;
         }
      }


      public double? MinFwVersion
      {
         get
         {
            return _minFwVersion;
         }

         private set
         {
            _minFwVersion = value;
         }
      }

      #endregion

      #region IItemGroup interface implementation

      /// <summary>
      /// Matches the "Package" key used in Register.
      /// </summary>
      public override string Type => @"Package";

      /// <summary>
      /// The largest int, so an ascending sort by SortId places packages after any group with a
      /// smaller value.
      /// </summary>
      public override int SortId => int.MaxValue;

      public override bool CanBeModified => false;

      public override bool CanBeDeleted => true;

      public override bool CanBeRenamed => false;

      #endregion

      #region ITreeViewItem interface impementation

      /// <summary>
      /// Always null, and any assignment throws, so a package can never be nested under another
      /// group.
      /// </summary>
      public override IItemGroup Group
      {
         get
         {
            return null;
         }

         set
         {
            throw new System.NotSupportedException("Packages can not be part of groups.");
         }
      }

      public override string Id
      {
         get;
         set;
      }

      /// <summary>
      /// Set only by the copy constructor or LoadFromXml. CheckPackageIsDamaged reads both
      /// checksums.
      /// </summary>
      public int? CRC
      {
         get;
         private set;
      }

      public int? CRC2
      {
         get;
         private set;
      }

      /// <summary>
      /// Written by CheckPackageIsDamaged and raises a notification only when the value changes.
      /// </summary>
      public bool IsDamaged
      {
         get
         {
            return _isDamaged;
         }

         set
         {
            if (_isDamaged != value)
            {
               _isDamaged = value;
               NotifyPropertyChanged("IsDamaged");
            }
         }
      }

      public override string DisplayName
      {
         get
         {
            return _displayName;
         }

         set
         {
            if (_displayName != value)
            {
               _displayName = value;
               NotifyPropertyChanged("DisplayName");
               UpdateDecoratedDisplayName();
            }
         }
      }

      public override string DecoratedDisplayName
      {
         get;
         set;
      }

      #endregion

      #region IItemGroupPackage implementation

      public string Author
      {
         get
         {
            return _author;
         }

         set
         {
            if (_author != value)
            {
               _author = value;
               NotifyPropertyChanged("Author");
            }
         }
      }

      public string VersionString
      {
         get
         {
            return _versionString;
         }

         // Raises no notification for VersionString itself, only the DecoratedDisplayName one
         // through UpdateDecoratedDisplayName.
         private set
         {
            if (_versionString != value)
            {
               _versionString = value;
               UpdateDecoratedDisplayName();
            }
         }
      }

      #endregion

      #region Load / save serialization

      /// <summary>
      /// Version and UpdateAction are always written. The other attributes are written only when
      /// non-null, and LoadFromXml turns their absence back into null. The base attributes follow
      /// last.
      /// </summary>
      public override void SaveAsXml(XmlWriter sw)
      {
         sw.WriteAttributeString(s_keyVersion, VersionString);
         sw.WriteAttributeString(s_keyUpdateAction, UpdateAction.ToString());

         if (Author != null)
         {
            sw.WriteAttributeString("Author", Author);
         }

         if (SupportedProductIDs != null)
         {
            // IDs are joined with "|", for example 3 and 7 become "3|7". LoadFromXml splits them
            // on the same character.
            sw.WriteAttributeString("ProductId", SupportedProductIDs.Format("|"));
         }

         if (MinFwVersion != null)
         {
            // Invariant culture with four decimals turns 2.5 into "2.5000", so the decimal point
            // does not depend on the machine's locale when read back.
            sw.WriteAttributeString("MinFwVersion", MinFwVersion.Value.ToString("F4", CultureInfo.InvariantCulture));
         }

         if (CRC != null)
         {
            sw.WriteAttributeString("crc", CRC.Value.ToString());
         }

         if (CRC2 != null)
         {
            sw.WriteAttributeString("crc2", CRC2.Value.ToString());
         }

         base.SaveAsXml(sw);
      }

      /// <summary>
      /// XmlElement.GetAttribute returns an empty string for a missing attribute, so an absent
      /// Version or Author loads as "" rather than null.
      /// </summary>
      public override void LoadFromXml(XmlElement xmlItem)
      {
         VersionString = xmlItem.GetAttribute(s_keyVersion);
         Author = xmlItem.GetAttribute("Author");

         string updateaction = xmlItem.GetAttribute(s_keyUpdateAction);

         if (string.IsNullOrEmpty(updateaction))
         {
            UpdateAction = UpdateType.Update;
         }
         else
         {
            UpdateType enumValue;
            // Accepts a member name such as "NeverUpdate", and also a numeric string. Any other
            // text falls back to Update.
            if (System.Enum.TryParse<UpdateType>(updateaction, out enumValue))
            {
               UpdateAction = enumValue;
            }
            else
            {
               UpdateAction = UpdateType.Update;
            }
         }

         var productIDs = xmlItem.GetAttribute("ProductId");

         this.SupportedProductIDs = StringToEnumerableReader.TryReadIntegers(productIDs, '|');

         var versStr = xmlItem.GetAttribute("MinFwVersion");

         if (string.IsNullOrEmpty(versStr))
         {
            MinFwVersion = null;
         }
         else
         {
            double temp = 0.0;
            // Parsed with invariant culture to match SaveAsXml. Failure yields null, which
            // disables the firmware check.
            if (double.TryParse(versStr, NumberStyles.Float, CultureInfo.InvariantCulture, out temp))
            {
               MinFwVersion = temp;
            }
            else
            {
               MinFwVersion = null;
            }
         }

         var crc = xmlItem.GetAttribute("crc");

         if (string.IsNullOrEmpty(crc))
         {
            CRC = null;
         }
         else
         {
            int temp;
            // A value that does not parse leaves CRC null, which removes it from the comparison in
            // CheckPackageIsDamaged.
            if (int.TryParse(crc, out temp))
            {
               CRC = temp;
            }
            else
            {
               CRC = null;
            }
         }
         
         // The same parsing is repeated for the second checksum, reusing the local variable.
         crc = xmlItem.GetAttribute("crc2");

         if (string.IsNullOrEmpty(crc))
         {
            CRC2 = null;
         }
         else
         {
            int temp;
            if (int.TryParse(crc, out temp))
            {
               CRC2 = temp;
            }
            else
            {
               CRC2 = null;
            }
         }

         base.LoadFromXml(xmlItem);
      }

      #endregion

      /// <summary>
      /// The third lambda argument is used unless it is null. In that case the fourth is tried
      /// through an as-cast, which yields null if it is not an IGroupManager.
      /// </summary>
      public static readonly IItemGroupFactory Factory = new ItemGroupFactoryImpl((i, n, p, s) => new ItemGroupPackage(i, n, p ?? s as IGroupManager));
      /// <summary>
      /// Every package shares one context menu. The predicate accepts every case.
      /// </summary>
      public static readonly IItemGroupUIFactory UIFactory = new ItemGroupUIFactoryImpl((m, r, g, w) => ProgramTreeCommands.Instance.SyncModeItemGroupPackageContextMenu, delegate { return true; }, string.Empty, Jalvador.SharedLibrary.Themes.IconSet.ProgramGroupPackage16);

      /// <summary>
      /// Registers the group factory.
      /// </summary>
      public static void Register()
      {
         // Both registrations must use the same key as Type so that saved "Package" groups can be
         // recreated and shown.
         ItemGroupFactoryRegistry.RegisterFactory(string.Empty, "Package", ItemGroupPackage.Factory);
         ItemGroupUIFactoryRegistry.RegisterFactory(string.Empty, "Package", ItemGroupPackage.UIFactory);
      }

      /// <summary>
      /// A null controller counts as supported. The product check runs before the firmware check,
      /// so only the first failure is reported. For example, MinFwVersion 2.1 against firmware 2.0
      /// returns false with the firmware message.
      /// </summary>
      public override bool IsSupportedBy(IController controller, out string errorMessage)
      {
         errorMessage = string.Empty;

         if (controller == null)
         {
            return true;
         }

         if (SupportedProductIDs != null && !SupportedProductIDs.Contains(controller.ProductId))
         {
            errorMessage = string.Format(LocalResources.StringTable.StrPackage_0_IsDesignedForControllersWithProductIDs_1_, DecoratedDisplayName, EnumerableToStringFormatter.Format(SupportedProductIDs, ", "));
            return false;
         }
         
         if (MinFwVersion != null)
         {
            if (MinFwVersion.Value > controller.FirmwareVersion)
            {
               errorMessage = string.Format(LocalResources.StringTable.StrPackage_0_IsDesignedForFirmwareVersionMinimum_1_, this.DecoratedDisplayName, this.MinFwVersion.Value);
               return false;
            }
         }

         return true;
      }

      public override bool SupportsItemsOfType(IProjectItemDescriptor descriptor)
      {
         // Accepts project item types but excludes robot program descriptors.
         return descriptor.IsProjectItemType() && !UserRobotProjectManager.RobotProgramDescriptors.Contains(descriptor);
      }

      public void CheckPackageIsDamaged(bool forceUpdate, IProject project)
      {           
         var damaged = false;
         ItemPackage correspondingPackage = null;

         // The manager is only accessed inside its BeginUse scope. An installed package matches
         // only when both Id and the exact VersionString are equal.
         using (Singleton<ItemPackageManagerImpl>.Instance.BeginUse())
         {
            var matchingPackages = Singleton<ItemPackageManagerImpl>.Instance.GetPackagesById(this.Id, forceUpdate);
            correspondingPackage = matchingPackages.FirstOrDefault(p => p.VersionString == this.VersionString);
         }

         if (correspondingPackage != null)
         {
            // CRC2 is compared only when both sides have it. CRC is checked whenever this group
            // has one, and a null value on the stored package counts as different under lifted
            // nullable comparison.
            if ((this.CRC2 != null && correspondingPackage.CRC2 != null && this.CRC2.Value != correspondingPackage.CRC2.Value)
               || (this.CRC != null && this.CRC.Value != correspondingPackage.CRC))
            {
               damaged = true;
            }
            else
            {
               // A different item count marks the package damaged without extracting anything.
               var items = project.Items.Where(i => i.Group == this).ToList();

               if (items.Count != correspondingPackage.Entries.Count())
               {
                  damaged = true;
               }
               else
               {
                  // A random file name under the temp path gives a fresh extraction folder. The
                  // folder is added to the cleanup list before the extraction starts.
                  var people = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

                  using (DirectoryCleanupList dirList = new DirectoryCleanupList(true))
                  {
                     dirList.Add(people);
                     correspondingPackage.ExtractContentsToFolder(people);

                     foreach (var entry in correspondingPackage.Entries)
                     {
                        // Each entry is matched on ItemType, Type and ItemName together.
                        var itemInPrj = items.FirstOrDefault(i => i.ItemType == entry.ItemType && i.Type == entry.Type && i.ItemName == entry.ItemName);

                        if (itemInPrj == null)
                        {
                           damaged = true;
                           break;
                        }

                        // The match is removed from the list so one project item cannot satisfy
                        // two entries.
                        items.Remove(itemInPrj);

                        var file1 = Path.Combine(people, entry.FileName);
                        var file2 = project.GetItemFileAndPath(itemInPrj);

                        // The extracted file and the project's file are compared, and the first
                        // difference stops the loop.
                        if (!FileHelper.CompareFiles(file1, file2))
                        {
                           damaged = true;
                           break;
                        }
                     }
                  }
               }

               // Leftover items mean the group holds something the package does not list, or the
               // loop stopped early.
               if (items.Count > 0)
               {
                  damaged = true;
               }
            }
         }
         else if (this.CRC2 != null)
         {
            // With no stored package, the fallback is to XOR the per-item CRC16 hashes and compare
            // the result with CRC2.
            var cs = new CRC16();
            var data = new byte[2] {0, 0};

            foreach (var item in project.Items)
            {
               if (item.Group == this)
               {
                  // The hash state is reset before each item so that items do not affect each
                  // other's results.
                  cs.Initialize();
                  var temp = cs.ComputeHash(item.Descriptor.GetSerializedItemCRC(item.ItemName, null, project.GetItemFileAndPath(null)));
                  // XOR makes the result independent of item order. For example, {0x12,0x34} XOR
                  // {0x10,0x04} gives {0x02,0x30}, which reads as 0x3002 on a little-endian
                  // machine.
                  data[0] ^= temp[0];
                  data[1] ^= temp[1];
               }
            }

            damaged = System.BitConverter.ToUInt16(data, 0) != this.CRC2.Value;
         }         

         // With no stored package and no CRC2, damaged stays false.
         this.IsDamaged = damaged;
      }
   }
}
