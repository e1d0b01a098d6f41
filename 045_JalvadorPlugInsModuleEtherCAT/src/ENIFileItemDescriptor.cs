/*
 * Describes the project item type for the EtherCAT initialization file: fixed name EC_ENI, ".xml"
 * as its only extension, a CONFIG tag, and an icon from the theme set. One shared instance is
 * exposed through Instance. Item creation and CRC computation are passed to NewStack.ENIFileItem.
 * A name is accepted only if it equals FixedItemName ignoring case, imports are always allowed,
 * and uploads trigger no check.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using ProgramType_t = Jalvador.CommunicationsLibrary.ProgramType_t;
using ProgramStorage_t = Jalvador.CommunicationsLibrary.ProgramStorage_t;

using Pri = Jalvador.PlugIns.ModuleEtherCAT.Properties;
namespace Jalvador.PlugIns.ModuleEtherCAT
{
	internal class ENIFileItemDescriptor : FixedNameItemDescriptor
	{
		public const string nameENI = "EC_ENI";

		#region PRIVATE_FIELDS

		/// <summary>
		/// A single shared descriptor, created when the type is first used.
		/// </summary>
		private static ENIFileItemDescriptor _instance = new ENIFileItemDescriptor();

		private const string _extTXT = ".xml";

		#endregion

		#region PUBLIC_PROPERTIES

		public static ItemDescriptor Instance
		{
			get
			{
				return _instance;
			}
		}

		public static System.Windows.ResourceKey imageKeyENI
		{
			get
			{
				return ImageHolder._iconKeyENI;
			}
		}

		public override IEnumerable<string> Tags
		{
			get
			{
				return new string[] { "CONFIG" };
			}
		}
		#endregion

		/// <summary>
		/// The nested holder keeps the icon key in its own static field, which imageKeyENI returns.
		/// </summary>
		static class ImageHolder
		{
			internal static readonly System.Windows.ResourceKey _iconKeyENI = Jalvador.SharedLibrary.Themes.IconSet.ProgramEC_EXTEND;
		}

		#region CONSTRUCTION

		private static ProjectItemTypeCapabilities GenerateItemCapabilitiesBitMask()
		{
			// The capabilities are given as one fixed combined value cast to the flag enum.
			ProjectItemTypeCapabilities itemCapabilitiesBitMask = (ProjectItemTypeCapabilities)386;
			return itemCapabilitiesBitMask;
		}

		/// <summary>
		/// The base receives the fixed name, the extension, the icon, localized display text,
		/// false, the IO_TBL type name and value, FLASH storage, the capability mask, ".xml" as the
		/// only allowed extension, and the UI group derived from IO_TBL.
		/// </summary>
		public ENIFileItemDescriptor() :
			base(nameENI, _extTXT, imageKeyENI, Pri.Localizable.StrEtherCATInitializationFile,
			false, ProgramType_t.IO_TBL.ToString(), ProgramType_t.IO_TBL, ProgramStorage_t.FLASH, GenerateItemCapabilitiesBitMask(),
			new[] { _extTXT }, FileTypeDescriptor.UIGroupFromProgramType(ProgramType_t.IO_TBL)
			)
		{
			// FixedItemName is what CanBeItemName compares against.
			base.FixedItemName = base.GetNameNoSuffix(nameENI);
		}
		#endregion

		#region PUBLIC_METHODS

		public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
		{
			return new NewStack.ENIFileItem(project, name, storage);
		}
		public override byte[] GetSerializedItemCRC(string itemName, System.Xml.XmlElement serializedItem, string projectFolder)
		{
			return NewStack.ENIFileItem.GetItemCRC(itemName, serializedItem, projectFolder);
		}

		public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error)
		{
			error = string.Empty;
			// The comparison ignores case; on a mismatch, the error names the required name
			// EC_ENI.
			if (string.Compare(name, base.FixedItemName, true) == 0)
			{
				return true;
			}
			else
			{
				error = String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrNameShouldBeFixedTo_0_, nameENI);
				return false;
			}
		}
		public override bool CanImport(IProject project, string itemFile, out string error)
		{
			// Any file may be imported; error is null here, whereas CanBeItemName leaves it empty
			// on success.
			error = null;
			return true;
		}
		protected override string GetItemTypeFunctionalityPrefix()
		{
			return nameENI;
		}

		public override CheckOnUpload ActionOnUpload
		{
			get { return CheckOnUpload.DoNothing; }
		}

		#endregion

	}
}
