/*
 * Keeps the project's shared-memory variable bindings and an XML bindings file beside the project
 * in step, in either direction. SaveEntries gathers every task, program, library-program and
 * global variable with a shared-memory binding into BindingEntry objects, then writes them as
 * fieldbus masters, slaves and vars plus a list of root vars for structured variables. LoadEntries
 * reads that same layout back and reapplies each binding through ApplySMBinding. Synchronize picks
 * the direction; SetText writes text and then reloads, while ExportToFile regenerates before
 * copying. Every write through Text also merges the file into the native project.
 */
namespace Jalvador.PlugIns.IEC61131_3.Models
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Xml.Linq;
	using Jalvador.BaseLib;
	using Jalvador.PlugIns.IEC61131_3.NativeAPI;
	using Jalvador.PlugIns.IEC61131_3.Services;
	using Jalvador.SharedLibrary;
	using Jalvador.SharedLibrary.Global;
	using Jalvador.SharedLibrary.Properties;
	using SL = Jalvador.SharedLibrary;

	public class IECObjectBindings : IECObjectExternalFile, IObjectBindings
	{
		public const string SHARED_MEM2 = "[SharedMem2]";
		private const string s_keyK5Project = "K5project";
		private const string s_keyFieldbus = "fieldbus";
		private const string s_keyShMem2 = "K5BusShm2";
		private const string s_keyFBMaster = "fieldbusmaster";
		private const string s_keyFBSlave = "fieldbusslave";
		private const string s_keyFBVar = "fieldbusvar";
		private const string s_keyFBRoot = "fieldbusrootvars";
		private const string s_keyFBRootVar = "fieldbusrootvar";
		private const string s_keyK5ID = "K5ID";
		private const string s_keyNAME = "NAME";
		private const string s_keySIZE = "SIZE";
		private const string s_keyMODE = "MODE";
		private const string s_keyDESC = "DESC";
		private const string s_keyMUTEX = "MUTEX";
		private const string s_keyFORMAT = "FORMAT";
		private const string s_keyOFFSET = "OFFSET";
		private const string s_keyTARGET = "TARGET";
		private const string s_keyChild = "IsChild";

		public const string Extension = ".xml";
		public const string GLOBAL_BINDINGS_NAME = "JalvadorBindings";

		/// <summary>
		/// Parses the file on disk and rebinds variables; any exception while reading or parsing is
		/// logged and stops the load, leaving bindings already applied in place.
		/// </summary>
		private void LoadEntries()
		{
			if (File.Exists(FileName))
			{
				try
				{
					using (TextReader tr = new StringReader(File.ReadAllText(FileName, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding)))
					{
						var doc = XElement.Load(tr);
						if (doc != null)
						{
							foreach (var fieldbus in doc.Elements(s_keyFieldbus))
							{
								foreach (var shm2 in fieldbus.Elements(s_keyShMem2))
								{
									// The target is declared once per K5BusShm2 element, so a
									// master whose NAME does not parse case-insensitively as a
									// BindingClass keeps the previous master's target.
									BindingClass fbTarget = BindingClass.Fieldbus;
									foreach (var fbMaster in shm2.Elements(s_keyFBMaster))
									{
										if (Enum.TryParse(fbMaster.GetAttributeValueOrDefault(s_keyNAME, "VR"), true, out BindingClass target))
											fbTarget = target;

										foreach (var fbSlave in fbMaster.Elements(s_keyFBSlave))
										{
											foreach (var fbVar in fbSlave.Elements(s_keyFBVar))
											{
												// Vars marked IsChild are leaves that SaveEntries
												// wrote for structured variables; they are skipped
												// because their fieldbusrootvar entry rebinds the
												// whole structure.
												if (!fbVar.GetAttributeValueOrDefault(s_keyChild, false))
												{
													var fbName = fbVar.GetAttributeValueOrDefault(s_keyNAME, string.Empty);
													var fbOffset = fbVar.GetAttributeValueOrDefault(s_keyOFFSET, 0);
													var fbMode = fbVar.GetAttributeValueOrDefault<Mode>(s_keyMODE, Mode.ReadWrite);
													ApplySMBinding(fbName, fbTarget, fbOffset);
												}
											}
										}
									}
								}
							}

							foreach (var fbRoot in doc.Elements(s_keyFBRoot))
							{
								foreach (var fbRootVar in fbRoot.Elements(s_keyFBRootVar))
								{
									var fbName = fbRootVar.GetAttributeValueOrDefault(s_keyNAME, string.Empty);
									var fbOffset = fbRootVar.GetAttributeValueOrDefault(s_keyOFFSET, 0);
									var fbMode = fbRootVar.GetAttributeValueOrDefault<Mode>(s_keyMODE, Mode.ReadWrite);

									BindingClass fbTarget = BindingClass.Fieldbus;

									// SaveEntries writes TARGET upper-cased, which parses back
									// because TryParse is told to ignore case.
									if (Enum.TryParse(fbRootVar.GetAttributeValueOrDefault(s_keyTARGET, "VR"), true, out BindingClass target))
										fbTarget = target;

									ApplySMBinding(fbName, fbTarget, fbOffset);
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
				}
			}
		}

		/// <summary>
		/// Looks up the variable by full path and does nothing when it is missing, belongs to an
		/// external group, or no factory exists for the chosen binding type.
		/// </summary>
		private void ApplySMBinding(string varName, BindingClass varTarget, int varOffset)
		{
			VariableTreeNode variableTreeNode = Container.FindVariableTreeNode(varName, string.Empty, false);
			if (variableTreeNode != null && !variableTreeNode.RootVariable.Group.IsExternal)
			{
				// Fieldbus and VarTable targets switch to their auto variants when the root
				// variable uses auto binding; GlobalVars has no auto variant.
				BindingType targetBindingType = BindingType.Fieldbus;
				switch (varTarget)
				{
					case BindingClass.Fieldbus:
						if (variableTreeNode.RootVariable.IsAutoBinding)
							targetBindingType = BindingType.AutoFieldbus;
						else
							targetBindingType = BindingType.Fieldbus;
						break;

					case BindingClass.VarTable:
						if (variableTreeNode.RootVariable.IsAutoBinding)
							targetBindingType = BindingType.AutoTableOfValue;
						else
							targetBindingType = BindingType.TableOfValue;
						break;

					case BindingClass.GlobalVars:
						targetBindingType = BindingType.Global;
						break;

					default:
						targetBindingType = BindingType.Fieldbus;
						break;
				}

				VariableBindingFactory factory = VariableBindingFactory.GetFactoryFor(targetBindingType, variableTreeNode.RootVariable.BindingIsSupported);
				if (factory != null)
				{
					var sharedMemBinding = factory.CreateBinding(factory.ProfileName, Container.Project.GlobalData);
					// The file stores byte offsets of 8-byte slots, so OFFSET 24 becomes Index 3;
					// this is the inverse of BindingEntry.Offset.
					sharedMemBinding.Index = varOffset / 8;
					sharedMemBinding.ApplyTo(variableTreeNode.RootVariable);
				}
			}
		}

		/// <summary>
		/// Gives a master's SIZE as slot count times 8 bytes, using 65635 slots when controller
		/// memory data is missing; for example, MaxVRs 1000 gives "8000". GlobalVars also uses
		/// MaxVRs, and any other target returns "65635" without multiplying.
		/// </summary>
		private string FieldbusSize(BindingClass target)
		{
			switch (target)
			{
				case SL.Global.BindingClass.Fieldbus:
					return ((Controller?.StaticData?.Memory?.MaxVRs ?? 65635) * 8).ToString();

				case SL.Global.BindingClass.VarTable:
					return ((Controller?.StaticData?.Memory?.MaxTableEntries ?? 65635) * 8).ToString();

				case SL.Global.BindingClass.GlobalVars:
					return ((Controller?.StaticData?.Memory?.MaxVRs ?? 65635) * 8).ToString();
			}
			return "65635";
		}

		/// <summary>
		/// Stored as its integer value in the FORMAT attribute: Int 0, UInt 1, Float 2, String 3.
		/// </summary>
		public enum Format
		{
			Int,
			UInt,
			Float,
			String,
		}

		/// <summary>
		/// Holds one shared-memory binding by path, target and slot index; Node, Size and Format
		/// are recomputed from the container's variable tree on every read.
		/// </summary>
		public class BindingEntry : NotifyPropertyChangedBase, IBindingEntry
		{
			private IECObjectBindings _dataBase;
			private string _fullPath;
			private readonly BindingClass _target;
			private int _index;
			private bool _isAuto;
			private Mode _mode = Mode.ReadWrite;

			private const int SIZE_OF_VR_IN_BYTES = 8;

			public BindingEntry(IECObjectBindings dataBase, Jalvador.SharedLibrary.Global.BindingClass target, int index, bool isAuto)
			{
				_dataBase = dataBase;
				_target = target;
				_isAuto = isAuto;
				_index = index;
			}

			/// <summary>
			/// Computes a byte size recursively: blocks add nothing, a scalar adds 8, a STRING adds
			/// 8 per character, a union adds its largest member and any other structure adds all
			/// members. For example, a structure of INT, REAL and STRING(10) gives 8 + 8 + 80 = 96.
			/// </summary>
			public static int CalculateSize(VariableTreeNode root, int total)
			{
				if (root != null)
				{
					if (root.IsBlock)
						return total;

					if (root.HasRuntimeValue)
					{
						if (root.VariableType == "STRING")
						{
							return total + (SIZE_OF_VR_IN_BYTES * root.StringLength);
						}
						else
						{
							return total + SIZE_OF_VR_IN_BYTES;
						}
					}
					else if (root.TypeDefinition != null && root.TypeDefinition.DataType != null && root.TypeDefinition.DataType is DataTypeUnion)
					{
						int maxSize = 0;
						foreach (var subItem in root.SubItems)
						{
							int subSize = CalculateSize(subItem, 0);
							if (subSize > maxSize)
								maxSize = subSize;
						}

						return total + maxSize;
					}
					else
					{
						foreach (var subItem in root.SubItems)
						{
							total = CalculateSize(subItem, total);
						}
						return total;
					}
				}

				return total;
			}

			/// <summary>
			/// Picks the format from the CLR type of the node's IECObjectVariable tag. Enums, bit
			/// fields and bool count as signed. String-typed values are String only when their type
			/// is STRING, and anything unmatched, untagged or null gives Int.
			/// </summary>
			public static Format CalculateFormat(VariableTreeNode root)
			{
				if (root == null)
					return Format.Int;

				if (root.Tag is IECObjectVariable variable)
				{
					if (variable.IsEnum || variable.IsBitField || variable.Type == typeof(bool) || variable.Type == typeof(sbyte) || variable.Type == typeof(short) || variable.Type == typeof(int) || variable.Type == typeof(long))
						return Format.Int;
					else if (variable.Type == typeof(byte) || variable.Type == typeof(ushort) || variable.Type == typeof(uint) || variable.Type == typeof(ulong))
						return Format.UInt;
					else if (variable.Type == typeof(string))
					{
						if (variable.VariableType == "STRING")
							return Format.String;
						else
							return Format.Int;
					}
					else if (variable.Type == typeof(float) || variable.Type == typeof(double) || variable.Type == typeof(float) || variable.Type == typeof(decimal))
					{
						return Format.Float;
					}

					return Format.Int;
				}

				return Format.Int;
			}

			public Jalvador.SharedLibrary.Global.BindingClass Target => _target;
			public string FullPath
			{
				get => _fullPath;
				set
				{
					// Node, Format and Size all derive from the path, so they are announced
					// together with it.
					if (_fullPath != value)
					{
						_fullPath = value;
						NotifyPropertyChanged(nameof(FullPath));
						NotifyPropertyChanged(nameof(Node));
						NotifyPropertyChanged(nameof(Format));
						NotifyPropertyChanged(nameof(Size));
					}
				}
			}
			public VariableTreeNode Node => _dataBase.Container.FindVariableTreeNode(FullPath, string.Empty, false);

			public int Size
			{
				get
				{
					// Global variables take their size from the project's global data; this is 0
					// when no name matches.
					if (_target == BindingClass.GlobalVars)
						return _dataBase.GetGlobalSize(this);

					return CalculateSize(Node, 0);
				}
			}
			/// <summary>
			/// Converts the slot index to a byte offset, for example index 5 gives 40.
			/// </summary>
			public int Offset => _index * 8;
			public Format Format => CalculateFormat(Node);

			public Mode Mode
			{
				get => _mode;
				set
				{
					if (_mode != value)
					{
						_mode = value;
						NotifyPropertyChanged(nameof(Mode));
					}
				}
			}
		}

		/// <summary>
		/// Replaced only at the end of a successful SaveEntries; LoadEntries leaves it unchanged.
		/// </summary>
		public IEnumerable<IBindingEntry> Entries { get; private set; }

		/// <summary>
		/// Rebuilds the bindings XML from the variables' current bindings and writes it through
		/// Text.
		/// </summary>
		private void SaveEntries()
		{
			var fbSlaves = new Dictionary<BindingClass, XElement>();
			var fbRootVars = new List<XElement>();

			var combined = Container.TaskVariables.Variables.Where(x => x.HasBinding && x.Binding.IsSharedMemory)
				.Select(x => Create(x.VariablePath, x.Binding.Factory.VariableBindingClass, x.Binding.Index, x.Binding.IsAuto))
				.Union(Container.Programs.SelectMany(x => x.ProgramVariables).Where(x => x.HasBinding && x.Binding.IsSharedMemory).Select(x => Create(x.VariablePath, x.Binding.Factory.VariableBindingClass, x.Binding.Index, x.Binding.IsAuto)))
				.Union(Container.GetLibraryDependencies().SelectMany(x => x.Programs).SelectMany(x => x.ProgramVariables).Where(x => x.HasBinding && x.Binding.IsSharedMemory).Select(x => Create(x.VariablePath, x.Binding.Factory.VariableBindingClass, x.Binding.Index, x.Binding.IsAuto)))
				.Union(Container.GlobalVariables.Variables.Where(x => x.HasBinding && x.Binding.IsSharedMemory).Select(x => Create(x.VariablePath, x.Binding.Factory.VariableBindingClass, x.Binding.Index, x.Binding.IsAuto)));

			var entries = combined.ToList();

			foreach (var entry in entries)
			{
				// Entries whose path no longer resolves, and block nodes, are written nowhere but
				// still end up in Entries.
				if (entry.Node != null)
				{
					var node = entry.Node;
					if (!node.IsBlock)
					{
						// Creates one fieldbusslave per target the first time that target appears;
						// it later becomes the child of a master named after the target.
						var slave = fbSlaves.ContainsKey(entry.Target) ? fbSlaves[entry.Target] : (fbSlaves[entry.Target] = new XElement(s_keyFBSlave, new XAttribute(s_keyK5ID, "3"), new XAttribute(s_keyDESC, entry.Target.ToString()), new XAttribute("__F", "-1")));

						if (node.HasRuntimeValue)
						{
							int size = entry.Size;
							// SIZE for strings is written as a character count, so a STRING(10)
							// with 80 bytes is written as 10.
							if (entry.Format == Format.String)
								size /= 8;

							slave.Add(new XElement(s_keyFBVar,
								new XAttribute(s_keyK5ID, "4"),
								new XAttribute(s_keyNAME, VariableTreeNode.PathToElement(node, true)),
								new XAttribute(s_keyOFFSET, entry.Offset),
								new XAttribute(s_keySIZE, size),
								new XAttribute(s_keyFORMAT, (int)entry.Format),
								new XAttribute(s_keyMODE, (int)entry.Mode),
								new XAttribute("__F", "-1")));
						}
						else
						{
							// A structured variable gets a root var for reloading, plus one
							// IsChild var per leaf at consecutive offsets.
							var fbRootVar = new XElement(s_keyFBRootVar,
												new XAttribute(s_keyNAME, VariableTreeNode.PathToElement(node, true)),
												new XAttribute(s_keyOFFSET, entry.Offset),
												new XAttribute(s_keyTARGET, entry.Target.ToString().ToUpper())
												);

							fbRootVars.Add(fbRootVar);

							var leaves = GenerateLeavesList(node, new List<VariableTreeNode>());
							if (leaves.Any())
							{
								int offset = entry.Offset;
								foreach (VariableTreeNode leaf in leaves)
								{
									int size = BindingEntry.CalculateSize(leaf, 0);
									Format format = BindingEntry.CalculateFormat(leaf);
									if (format == Format.String)
										size /= 8;

									slave.Add(new XElement(s_keyFBVar,
											new XAttribute(s_keyK5ID, "4"),
											new XAttribute(s_keyNAME, VariableTreeNode.PathToElement(leaf, true)),
											new XAttribute(s_keyOFFSET, offset),
											new XAttribute(s_keySIZE, size),
											new XAttribute(s_keyFORMAT, (int)format),
											new XAttribute(s_keyMODE, (int)entry.Mode),
											new XAttribute(s_keyChild, "true"),
											new XAttribute("__F", "-1")));

									// A negative start offset stays -1 for every leaf. Otherwise
									// strings advance by characters times 8 and everything else by
									// bytes. For example, starting at 16 with INT, STRING(4) and
									// REAL gives offsets 16, 24 and 56.
									if (offset < 0)
										offset = -1;
									else if (format == Format.String)
										offset += size * 8;
									else
										offset += size;
								}
							}
						}
					}
				}
			}

			// Layout read back by LoadEntries: project, fieldbus, K5BusShm2, one fieldbusmaster
			// per target wrapping its slave, then fieldbusrootvars.
			var bindingDoc =
				new XElement(s_keyK5Project,

					new XElement(s_keyFieldbus,
						new XElement(s_keyShMem2,
							new XAttribute(s_keyK5ID, "1"),
							new XAttribute("__F", "-17"),
							fbSlaves.Select(fieldbusSlave => new XElement(s_keyFBMaster,
								new XAttribute(s_keyK5ID, "2"),
								new XAttribute(s_keyNAME, fieldbusSlave.Key),
								new XAttribute(s_keySIZE, FieldbusSize(fieldbusSlave.Key)),
								new XAttribute(s_keyMODE, "0"),
								new XAttribute(s_keyMUTEX, "1"),
								new XAttribute(s_keyDESC, ""),
								new XAttribute("__F", "-1"),
								fieldbusSlave.Value
							))
						)
					),

					new XElement(s_keyFBRoot, fbRootVars)
				);

			// The Text setter throws while locked, so the lock is lifted for the write and
			// restored in finally even if the write or the merge throws.
			var lockState = IsLocked;
			try
			{
				IsLocked = false;
				Text = bindingDoc.ToString(); // Save the xml document into the file on disk
			}
			finally
			{
				IsLocked = lockState;
			}

			Entries = entries;
		}

		private BindingEntry Create(string path, BindingClass target, int index, bool isAuto)
		{
			return new BindingEntry(this, target, index, isAuto) { FullPath = path };
		}

		internal int GetGlobalSize(BindingEntry entry)
		{
			// Matches the entry path case-insensitively against global variable names and takes
			// the first hit.
			var gvVar = Container.Project.GlobalData.Variables.FirstOrDefault(v => v.Name.Equals(entry.FullPath, StringComparison.InvariantCultureIgnoreCase));
			if (gvVar == null)
				return 0;

			return gvVar.SizeInBytes;
		}

		/// <summary>
		/// Collects into result the nodes to write as individual vars, and returns that same list.
		/// Blocks are skipped entirely. A node with a runtime value counts as a leaf only when it
		/// is not an input, output or in-out; otherwise the method recurses into it.
		/// </summary>
		private IEnumerable<VariableTreeNode> GenerateLeavesList(VariableTreeNode node, List<VariableTreeNode> result)
		{
			if (node == null)
				return result;

			if (node.TypeDefinition != null && node.TypeDefinition.DataType != null && node.TypeDefinition.DataType is DataTypeUnion)
			{
				//----------------------------------------------------
				// In the case of a UNION, we only take the biggest
				// union element because we can pin point only on of
				// the union element not all of them
				//----------------------------------------------------
				VariableTreeNode biggestNode = null;
				int biggestNodeSize = 0;
				foreach (var subItem in node.SubItems)
				{
					if (!subItem.IsBlock)
					{
						// Only the largest non-block member of a union is kept; on a tie the first
						// one wins.
						int size = BindingEntry.CalculateSize(subItem, 0);

						if (size > biggestNodeSize)
						{
							biggestNodeSize = size;
							biggestNode = subItem;
						}
					}
				}

				//----------------------------------------------------
				// We got the biggest up to the only one element
				//----------------------------------------------------
				if (biggestNode != null)
				{
					if (!biggestNode.IsBlock)
					{
						if (biggestNode.HasRuntimeValue && !biggestNode.IsOutput && !biggestNode.IsInput && !biggestNode.IsINOUT)
						{
							result.Add(biggestNode);
						}
						else
						{
							GenerateLeavesList(biggestNode, result);
						}
					}
				}
			}
			else
			{
				foreach (var subItem in node.SubItems)
				{
					if (!subItem.IsBlock)
					{
						if (subItem.HasRuntimeValue && !subItem.IsOutput && !subItem.IsInput && !subItem.IsINOUT)
						{
							result.Add(subItem);
						}
						else
						{
							GenerateLeavesList(subItem, result);
						}
					}
				}
			}

			return result;
		}

		public void Synchronize()
		{
			Synchronize(false);
		}

		/// <summary>
		/// true copies the file into the variables' bindings, false writes the bindings into the
		/// file.
		/// </summary>
		public void Synchronize(bool reload)
		{
			if (reload)
				LoadEntries();
			else
				SaveEntries();
		}

		/// <summary>
		/// Reloads right after writing so the variables' bindings match the new text.
		/// </summary>
		public void SetText(string text)
		{
			Text = text;
			Synchronize(true); // Reload the IECObjectBindings to refresh
		}

		/// <summary>
		/// Loads existing bindings at construction and follows the static settings object, which
		/// OnDispose releases.
		/// </summary>
		public IECObjectBindings(IECContainer project) : base(project, GLOBAL_BINDINGS_NAME, String.Empty, Extension, false)
		{
			Folder = project.EnsureDefaultFolder(this);
			LoadEntries();
			Properties.Settings.Default.PropertyChanged += OnSettingsPropertyChanged;
		}

		private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Visibility in the tree depends on this setting, so the folder is refreshed when it
			// changes.
			if (e.PropertyName == nameof(Properties.Settings.ShowBindingItemInTree))
			{
				NotifyPropertyChanged(nameof(IsHidden));
				Folder?.RefreshProjectItems();
			}
		}

		public override bool IsHidden
		{
			get => !Properties.Settings.Default.ShowBindingItemInTree;
			protected set { }
		}

		public override string DisplayName
		{
			get => GLOBAL_BINDINGS_NAME;
			set { }
		}



		public override void RemoveFromProject()
		{
			// Emptying the text also merges the empty file into the native project before the file
			// is deleted.
			SetText(string.Empty);
			Container.DeleteFile(this);
		}

		public override void SaveToFile(string fileName)
		{
			ExportToFile(fileName); // build the text in ExportToFile
		}
		public override void ExportToFile(string fileName)
		{
			// Regenerates the text from the current bindings before copying it to the requested
			// file.
			Synchronize(false);
			File.WriteAllText(fileName, Text, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding);
		}

		/// <summary>
		/// The getter reads the file on every access and returns empty when the file does not
		/// exist.
		/// </summary>
		public string Text
		{
			get
			{
				string fileName = FileName;
				if (File.Exists(fileName))
					return File.ReadAllText(fileName, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding);

				return string.Empty;
			}
			private set
			{
				if (IsLocked)
					throw new ApplicationException(Localizable.StrProgramIsLocked);

				string fileName = FileName;
				// Only non-empty text gets the XML declaration, so clearing writes a truly empty
				// file.
				if (!string.IsNullOrEmpty(value))
					value = $"<?xml version=\"1.0\" encoding=\"iso-8859-1\" standalone=\"yes\"?>\r\n{value}";

				File.WriteAllText(fileName, value, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding);
				// Merges the written file into the native project at the container's project path
				// after every write.
				Jalvador.PlugIns.IEC61131_3.NativeAPI.Xml.MergeProject(Container.IECProjectPath, fileName, (IntPtr)0, (uint)0, 0x10);
			}
		}
		public override string ItemType => "Bindings";

		protected override void OnDispose(bool isDisposing)
		{
			// The settings object is static, so its handler would otherwise keep this instance
			// reachable.
			if (isDisposing)
				Properties.Settings.Default.PropertyChanged -= OnSettingsPropertyChanged;

			base.OnDispose(isDisposing);
		}
	}
}
