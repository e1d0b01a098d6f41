/*
 * Keeps this container's in-memory model of folders, groups, variables, types and programs in step
 * with the project database, which is reached through DBSrv with DbClient and ProjectID.
 * LoadProjectItems builds the model once, reading folders, groups, types, variables, programs, spy
 * lists and recipes in that order, then clears the modified, zip and upload flags. The On…
 * handlers react to single database changes: each adds or removes one object in _programs, _types
 * or _groups and raises the matching event. UpdateImportedObjects and RemoveImprotedLibraryObjects
 * walk the database programs and types, using the LIBRARY_NAME property to find library entries
 * and TYPE_DESC to tell types from programs. Native description strings are read while DBSrv's
 * string buffer is locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Microsoft.Win32;
using Jalvador.Themes;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using static Jalvador.SharedLibrary.GlobalDataManager;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
	public abstract partial class IECContainer : IECObject, IProjectItem, IDragDropTarget, IDragDropSource, IDragDropDataSource
	{
		/// <summary>
		/// Adds model objects for library entries that the database holds but the model lacks, then
		/// refreshes the sub-elements of variables whose types come from a library. A database
		/// program with a non-empty LIBRARY_NAME goes through OnAddType when it also has a
		/// TYPE_DESC, and through OnAddProgram otherwise. Entries already found by FindUserType or
		/// FindProgram are skipped, so repeated calls add nothing twice.
		/// </summary>
		protected void UpdateImportedObjects()
		{
			// look for types added after the import of PCWIN or known project
			uint nb = DBSrv.GetNbProgram(DbClient, ProjectID, 255);

			if (nb > 0)
			{
				uint[] ids = new uint[nb];
				// The array length comes from the count above, so both calls must pass the same
				// filter value 255 to read a matching list.
				DBSrv.GetPrograms(DbClient, ProjectID, 255, ids);

				for (uint i = 0; i < nb; i++)
				{
					uint lang;
					uint parentID;
					uint flags;
					IntPtr ptr;
					using (DBSrv.LockStringValueBuffer())
						ptr = DBSrv.GetProgramDesc(DbClient, ProjectID, ids[i], out lang, out parentID, out flags);

					// this is an imported type / program
					if (!String.IsNullOrEmpty(DBSrv.GetProperty(DbClient, ProjectID, ids[i], (int)DBProps.LIBRARY_NAME)))
					{
						if (!String.IsNullOrEmpty(DBSrv.GetProperty(DbClient, ProjectID, ids[i], (int)DBProps.TYPE_DESC)))
						{
							// A program that carries a TYPE_DESC is a structure or union in the
							// database (see LoadTypes), so it is matched against the type list
							// rather than the program list.
							if (FindUserType(ids[i]) == null)
							{
								OnAddType(ids[i]);
							}
						}
						else
						{
							if (FindProgram(ids[i]) == null)
							{
								OnAddProgram(ids[i]);
							}
						}
					}
				}
			}

			// look for imported data types
			nb = DBSrv.GetNbType(DbClient, ProjectID);
			if (nb > 0)
			{
				uint[] typeIds = new uint[nb];
				DBSrv.GetTypes(DbClient, ProjectID, typeIds);

				for (uint i = 0; i < nb; i++)
				{
					uint typeFlags = 0;
					using (DBSrv.LockStringValueBuffer())
					{
						Marshal.PtrToStringUni(DBSrv.GetTypeDesc(DbClient, ProjectID, typeIds[i], out typeFlags));
						// Unlike the program loop, a data type only needs a non-empty LIBRARY_NAME
						// and no model type with the same id before it is added through OnAddType.
						if (!String.IsNullOrEmpty(DBSrv.GetProperty(DbClient, ProjectID, typeIds[i], (int)DBProps.LIBRARY_NAME)) && FindUserType(typeIds[i]) == null)
						{
							OnAddType(typeIds[i]);
						}
					}
				}
			}

			// On met à jour les sous blocs des blocs de type fb créés à partir d'une librairie, 
			// au cas où la librarie aurait changé entre temps. 
			foreach (IECObjectGroup group in Groups)
			{
				// Both cases below call UpdateSubElements(true), so the variable's members are
				// rebuilt from the current library definition; variables of any other type are
				// left unchanged.
				foreach (IECObjectVariable var in group.Variables)
				{
					// Case 1: variable type is  IECObjectStruct / IECObjectUnion
					var varType = FindUserType(var.VariableType);
					// The ?? false treats a type that FindUserType does not know as not external,
					// which sends the variable on to the function block check below.
					if (varType?.IsExternal ?? false)
					{
						var.UpdateSubElements(true);
					}
					// case 2: variable type is external Type from imported lib
					else
					{ 
						// LibFBs names are compared ignoring case, so a variable typed ton matches
						// a block displayed as TON.
						if (LibFBs.FirstOrDefault(b => String.Equals(b.DisplayName, var.VariableType, StringComparison.OrdinalIgnoreCase)) != null)
							var.UpdateSubElements(true);
					}
				}
			}
		}

		/// <summary>
		/// Remove every library entities 
		/// </summary>
		/// <param name="libName">Name of library to remove, null to remove all libraries</param>
		protected void RemoveImprotedLibraryObjects(string libName = null,bool removeTypesOnly=false)
		{
			// Prevent reentrant calls as this method can trigger NotifyPropertyChanged calls
			// for properties being deleted, which could cause collection modification exceptions
			if (_removeImportedObjectsReentrancy)
				return;

			// Remove PROGRAMS and TYPES related to library
			using (DisableNotifications(false))
			{
				// The flag is set inside try so the finally block clears it even when a database
				// or removal call throws; the whole pass runs inside the DisableNotifications
				// scope above.
				try
				{
					_removeImportedObjectsReentrancy = true;

					// An empty libName means every library. Otherwise the name is reduced with
					// ExtractLibName so it can be compared with the reduced LIBRARY_NAME of each
					// entry below.
					libName = string.IsNullOrEmpty(libName) ? string.Empty : ContainerLibrary.ExtractLibName(libName);

				// look for all containers imported, a PROGRAM and a TYPE
				uint nb = DBSrv.GetNbProgram(DbClient, ProjectID, 255);
				if (nb > 0)
				{
					uint[] ids = new uint[nb];
					DBSrv.GetPrograms(DbClient, ProjectID, 255, ids);

					for (uint i = 0; i < nb; i++)
					{
						uint lang, parentId, flags;
						IntPtr ptr;
						using (DBSrv.LockStringValueBuffer())
							ptr = DBSrv.GetProgramDesc(DbClient, ProjectID, ids[i], out lang, out parentId, out flags);

						string libNameProg = DBSrv.GetProperty(DbClient, ProjectID, ids[i], (int)DBProps.LIBRARY_NAME);
						// An entry qualifies when it belongs to some library and either all
						// libraries are being removed or its reduced library name matches exactly.
						// This String.Compare is case sensitive, unlike the folder check further
						// down.
						bool allowRemove = (!String.IsNullOrEmpty(libNameProg)) &&
							(String.IsNullOrEmpty(libName) || (String.Compare(libName, ContainerLibrary.ExtractLibName(libNameProg)) == 0));

						// remove private objects or object from  the library one 
						if (allowRemove)
						{
							// Reset so that the database entry is deleted only when a matching
							// model object was found. With removeTypesOnly, programs without a
							// TYPE_DESC are left in place.
							allowRemove = false;
							string typeDesc = DBSrv.GetProperty(DbClient, ProjectID, ids[i], (int)DBProps.TYPE_DESC);
							if (!String.IsNullOrEmpty(typeDesc))
							{
								IECObjectType externUserType = FindUserType(ids[i]);
								if (externUserType != null)
								{
									// delete the type
									try
									{
										// The flag is set before RemoveFromProject, so the
										// database entry is still deleted when the model removal
										// throws and the error is only logged.
										allowRemove = true;
										externUserType.RemoveFromProject();
									}
									catch (Exception e1)
									{
										Logger.LogMessage(Jalvador.SharedLibrary.LogMessageType.ERROR, e1.Message, e1);
									}
								}
							}
							else if (!removeTypesOnly)
							{
								IECObjectPOU externProg = FindProgram(ids[i]);
								if (externProg != null)
								{
									try
									{
										allowRemove = true;
										externProg.RemoveFromProject();
									}
									catch (Exception e1)
									{
										Logger.LogMessage(Jalvador.SharedLibrary.LogMessageType.ERROR, e1.Message, e1);
									}
								}
							}

							// remove external/imported type or variable
							if (allowRemove) 
							{
								// Each database delete runs inside its own DisableOnlineChange
								// scope for this container.
								using (new DisableOnlineChange(this))
									DBSrv.DeleteProgram(DbClient, ProjectID, ids[i]);
							}
						}
					}
				}

				// look for all data types imported id any
				nb = DBSrv.GetNbType(DbClient, ProjectID);
				if (nb > 0)
				{
					{
						uint[] ids = new uint[nb];
						DBSrv.GetTypes(DbClient, ProjectID, ids);

						for (uint i = 0; i < nb; i++)
						{
							uint flags = 0;
							using (DBSrv.LockStringValueBuffer())
							{
								string typeName = Marshal.PtrToStringUni(DBSrv.GetTypeDesc(DbClient, ProjectID, ids[i], out flags));
								string libNameType = DBSrv.GetProperty(DbClient, ProjectID, ids[i], (int)DBProps.LIBRARY_NAME);
								// Uses the same library selection as for programs. In addition, a
								// type whose description starts with ? and is not exactly ?type?
								// is removed whatever its library name. Unlike programs, the
								// database type is deleted even when no model type was found.
								bool allowRemoveType = (!String.IsNullOrEmpty(libNameType)) && (String.IsNullOrEmpty(libName) || (String.Compare(libName, ContainerLibrary.ExtractLibName(libNameType)) == 0));
								// this is an external/imported type
								if (typeName.StartsWith("?") && (typeName != "?type?")) // do the same as in DBSrv.cpp:4202
									allowRemoveType = true;

								if (allowRemoveType)
								{
									IECObjectType externUserType = FindUserType(ids[i]);
									if (externUserType != null)
									{
										// delete the type
										try
										{
											externUserType.RemoveFromProject();
										}
										catch (Exception e1)
										{
											Logger.LogMessage(Jalvador.SharedLibrary.LogMessageType.ERROR, e1.Message,e1);
										}
									}

									using (new DisableOnlineChange(this))
										DBSrv.DeleteType(DbClient, ProjectID, ids[i]);
								}
							}
						}
					}
				}

					// Virtual folders are removed only when removeTypesOnly is false. The first
					// folder under id 0 serves as the parent whose child folders are examined.
					if (removeTypesOnly == false)
					{
						// look for virtual folders
						nb = DBSrv.GetNbFolder(DbClient, ProjectID, 0);

						uint[] ids = new uint[nb];
						DBSrv.GetFolders(DbClient, ProjectID, 0, ids);

						uint model = ids[0];

						nb = DBSrv.GetNbFolder(DbClient, ProjectID, model);
						ids = new uint[nb];

						DBSrv.GetFolders(DbClient, ProjectID, model, ids);

						for (uint i = 0; i < nb; i++)
						{
							using (DBSrv.LockStringValueBuffer())
							{
								string folderPath = PtrToString.PtrToStringUnicode(DBSrv.GetFolderDesc(DbClient, ProjectID, ids[i]));

								if (!String.IsNullOrEmpty(folderPath))
								{
									// A folder belongs to a library when ExtractLibName of its
									// path names a ContainerLibrary in the project. The name check
									// below ignores case. A folder whose model object is not found
									// is still deleted from the database.
									ContainerLibrary lib = Project.FindItemByName<ContainerLibrary>(ContainerLibrary.ExtractLibName(folderPath));
									if (lib != null)
									{
										if ((String.IsNullOrEmpty(libName)) || (String.Compare(libName, lib.DisplayName, true) == 0))
										{
											VirtualFolder vf = FindFolder(folderPath, null);
											if (vf != null)
											{
												vf.RemoveFromProject();
											}

											DBSrv.DeleteFolder(DbClient, ProjectID, ids[i]);
										}
									}
								}
							}
						}
					}
				}
				finally
				{ 
					// Cleared in finally so that an exception does not block every later call
					// through the reentrancy check.
					_removeImportedObjectsReentrancy = false;
				}
			}
		}

		/// <summary>
		/// Rebuilds the whole model from the database. ResetContainers runs first so that the
		/// loaders below fill empty collections. The modified, zip and upload flags are reset after
		/// loading, so the freshly loaded project does not count as changed. ProjectItemsLoaded is
		/// set last.
		/// </summary>
		protected void LoadProjectItems()
		{
			ResetContainers();

			LoadEntities();
			LoadMetadata();

			// MAJ: ContentModified must not be set to true while loading items
			ContentModified = false;
			FileNeedsZipping = false;
			FileNeedsUpload = false;
			UpdateProtectedState(null);

			ProjectItemsLoaded = true;
		}

		/// <summary>
		/// Groups must be in _groups before LoadVariables runs, because it walks Groups and
		/// refreshes each one. Spy lists and recipes are read first and only then appended.
		/// GlobalBindings is built at the end, after every other collection is filled.
		/// </summary>
		protected void LoadEntities()
		{
			LoadFolders();

			List<IECObjectGroup> groups = LoadGroups();
			foreach (IECObjectGroup group in groups)
				_groups.Add(group);

			List<IECObjectType> types = LoadTypes();
			foreach (IECObjectType type in types)
				_types.Add(type);

			LoadVariables();

			LoadPrograms(false);

			List<IECObjectSpyList> spyLists = LoadSpyLists();
			List<IECObjectRecipe> recipes = LoadRecipes();

			foreach (IECObjectSpyList spyList in spyLists)
				_spyLists.Add(spyList);

			foreach (IECObjectRecipe recipe in recipes)
				_recipes.Add(recipe);

			// Created only for containers that are not libraries.
			if (!IsLibrary)
				new IECObjectVariablesRoot(this);

			EnsureFolderDataTypes();
				
			GlobalBindings = new IECObjectBindings(this);
		}

		/// <summary>
		/// Creates model programs for database programs without a TYPE_DESC, since entries that
		/// have one are types. Names recognised by ProgramIsAction as prog.action are set aside and
		/// created after the loop, so every action follows all ordinary programs in _programs.
		/// Deferred actions are created without the TYPE_DESC check.
		/// </summary>
		private void LoadPrograms(bool updateLibrariesOnly)
		{
			// look for Functions
			uint nb = DBSrv.GetNbProgram(DbClient, ProjectID, 255);
			if (nb > 0)
			{
				uint[] ids = new uint[nb];
				DBSrv.GetPrograms(DbClient, ProjectID, 255, ids);

				List<Tuple<uint, uint>> actions = new List<Tuple<uint, uint>>();

				for (uint i = 0; i < nb; i++)
				{
					uint lang, parentId, flags;
					using (DBSrv.LockStringValueBuffer())
					{
						IntPtr ptr = DBSrv.GetProgramDesc(DbClient, ProjectID, ids[i], out lang, out parentId, out flags);

						// explorer programs code search for actions by checking object name is in the form progName.actionname
						string progName;
						string actionName;
						// For example, a name such as Main.Init is kept as an action with its
						// language and id, and the loop moves on to the next entry.
						if (IECObjectPOU.ProgramIsAction(PtrToString.PtrToStringUnicode(ptr), out progName, out actionName))
						{
							// keep this action for later creation
							actions.Add(new Tuple<uint, uint>(lang, ids[i]));
							continue;
						}
						// else go to standard creation
					}

					// DO NOT ADD PROG EXTERNAL/LIBRARIES
					if (string.IsNullOrEmpty(DBSrv.GetProperty(DbClient, ProjectID, ids[i], (int)DBProps.TYPE_DESC)))
					{
						CreateProgramObject(lang, ids[i]);
					}
				}

				// create the actions after the programs
				foreach(Tuple<uint, uint> action in actions)
					CreateProgramObject(action.Item1, action.Item2);
			}
		}

		/// <summary>
		/// Chooses the POU class from the language code and appends the object to _programs without
		/// raising any event. A language outside the six cases creates nothing.
		/// </summary>
		private void CreateProgramObject(uint dwLanguage, uint id)
		{
			switch (dwLanguage)
			{
				case (uint)DBConstants.LD_SFC:
					IECObjectPOU_SFC sfcPou = new IECObjectPOU_SFC(this, id);
					_programs.Add(sfcPou);
					break;

				case (uint)DBConstants.LD_ST:
					IECObjectPOU_ST stPou = new IECObjectPOU_ST(this, id);
					_programs.Add(stPou);
					break;

				case (uint)DBConstants.LD_IL:
					IECObjectPOU_IL ilPou = new IECObjectPOU_IL(this, id);
					_programs.Add(ilPou);
					break;

				case (uint)DBConstants.LD_FBD:
					IECObjectPOU_FBD fbdPou = new IECObjectPOU_FBD(this, id);
					_programs.Add(fbdPou);
					break;

				case (uint)DBConstants.LD_LD:
					IECObjectPOU_LD ldPou = new IECObjectPOU_LD(this, id);
					_programs.Add(ldPou);
					break;

				case (uint)DBConstants.LD_FFLD:
					IECObjectPOU_FFLD ffldPou = new IECObjectPOU_FFLD(this, id);
						_programs.Add(ffldPou);
						break;
			}
		}

		/// <summary>
		/// Builds type objects from two database lists. Programs that have a TYPE_DESC become
		/// unions when it equals UNION ignoring case, and structs otherwise. Registered data types
		/// that DBReg.FindType does not know become enums or bit fields according to their flags.
		/// </summary>
		private List<IECObjectType> LoadTypes()
		{
			List<IECObjectType> result = new List<IECObjectType>();

			// structures
			uint nb = DBSrv.GetNbProgram(DbClient, ProjectID, 255);
			if (nb > 0)
			{
				uint[] ids = new uint[nb];
				DBSrv.GetPrograms(DbClient, ProjectID, (int)DBConstants.LD_GROUPTYPE, ids);

				for (uint i = 0; i < nb; i++)
				{
					uint lang, parentId, flags;
					using (DBSrv.LockStringValueBuffer())
					{
						IntPtr ptr = DBSrv.GetProgramDesc(DbClient, ProjectID, ids[i], out lang, out parentId, out flags);
						string type = DBSrv.GetProperty(DbClient, ProjectID, ids[i], (int)DBProps.TYPE_DESC);
						if (String.IsNullOrEmpty(type))
							continue;

						string name = PtrToString.PtrToStringUnicode(ptr);
						if (String.Compare(type, "UNION", true) == 0)
							result.Add(new IECObjectUnion(this, ids[i], _types));
						else
							result.Add(new IECObjectStruct(this, ids[i], _types));
					}
				}
			}

			nb = DBSrv.GetNbType(DbClient, ProjectID);
			if (nb != 0)
			{
				uint[] ids = new uint[nb];
				DBSrv.GetTypes(DbClient, ProjectID, ids);

				uint dwFlags = 0;

				for (uint i = 0; i < nb; ++i)
				{
					using (DBSrv.LockStringValueBuffer())
					{
						IntPtr ptr = DBSrv.GetTypeDesc(DbClient, ProjectID, ids[i], out dwFlags);

						if (DBReg.FindType(PtrToString.PtrToStringUnicode(ptr)) == 0) // Exclude read-only types, e.g. ?TON?, ?TasComponent?, etc...
						{
							// Bit 0x100 is tested first, so flags 0x300 yield an enum. A type with
							// neither 0x100 nor 0x200 set produces no object.
							if ((dwFlags & 0x100) != 0)
								result.Add(new IECObjectEnum(this, ids[i], _types));
							else if ((dwFlags & 0x200) != 0)
								result.Add(new IECObjectBitField(this, ids[i], _types));
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Raises RenameProgram only for a program already in the model; unknown ids are ignored.
		/// </summary>
		internal void OnRenameProgram(uint progID)
		{
			IECObjectPOU prog = FindProgram(progID);
			if (prog != null)
				RaiseEvent(RenameProgram, prog, ModificationType.MOD_NAME);
		}

		/// <summary>
		/// Returns false without adding anything when the id is already a model program, when the
		/// database has no description for it, when it has a TYPE_DESC, or when its language has no
		/// POU class. In the already-known case, and after a successful add, a group with the
		/// program's name is looked up and passed to OnAddGroup, which ignores ids it already
		/// holds.
		/// </summary>
		internal bool OnAddProgram(uint progId)
		{
			string groupName = null;
			uint groupID = 0;

			foreach (IECObjectPOU prog in Programs)
			{
				if (prog.ItemID == progId)
				{
					groupName = prog.ItemName;

					groupID = DBSrv.FindGroup(DbClient, ProjectID, groupName);
					if (groupID != 0)
						OnAddGroup(groupID);
					
					return false;
				}
			}

			uint lang, parentId, flags;
			using (DBSrv.LockStringValueBuffer())
			{
				// get the program description
				IntPtr ptr = DBSrv.GetProgramDesc(DbClient, ProjectID, progId, out lang, out parentId, out flags);
				// A null description pointer means the database has nothing for this id, so
				// nothing is created.
				if (ptr == IntPtr.Zero)
					return false;

				groupName = PtrToString.PtrToStringUnicode(ptr);
			}

			// DO NOT ADD PROG EXTERNAL/LIBRARIES 
			if (!String.IsNullOrEmpty(DBSrv.GetProperty(DbClient, ProjectID, progId, (int)DBProps.TYPE_DESC)))
				return false;

			// create program from this program
			switch (lang)
			{
				case (uint)DBConstants.LD_FBD:
					IECObjectPOU_FBD fbdPou = new IECObjectPOU_FBD(this, progId);
					AddProgramObject(fbdPou);
					
					break;

				case (uint)DBConstants.LD_IL:
					IECObjectPOU_IL ilPou = new IECObjectPOU_IL(this, progId);
					AddProgramObject(ilPou);
					break;

				case (uint)DBConstants.LD_LD:
					IECObjectPOU_LD ldPou = new IECObjectPOU_LD(this, progId);
					AddProgramObject(ldPou);
					break;

				case (uint)DBConstants.LD_SFC:
					IECObjectPOU_SFC sfcPou = new IECObjectPOU_SFC(this, progId);
					AddProgramObject(sfcPou);
					break;

				case (uint)DBConstants.LD_ST:
					IECObjectPOU_ST stPou = new IECObjectPOU_ST(this, progId);
					AddProgramObject(stPou);
					break;

				case (uint)DBConstants.LD_FFLD:
					IECObjectPOU_FFLD ffldPou = new IECObjectPOU_FFLD(this, progId);
					AddProgramObject(ffldPou);
					break;

				default :
					return false;
			}

			// The group is looked up by the program's name; a result of 0 means no such group
			// exists and nothing is added.
			groupID = DBSrv.FindGroup(DbClient, ProjectID, groupName);
			if (groupID != 0)
				OnAddGroup(groupID);

			return true;
		}

		/// <summary>
		/// Removes the first model program with this id and raises RemoveProgram while the object
		/// is still undisposed, then disposes it. Returns false when no program matches.
		/// </summary>
		internal bool OnRemoveProgram(uint progId)
		{
			IECObjectPOU prog = null;

			foreach (IECObjectPOU t in Programs)
			{
				if (t.ItemID == progId)
				{
					prog = t;
					break;
				}
			}

			if (prog != null)
			{
				_programs.Remove(prog);

				RaiseEvent(RemoveProgram, prog, ModificationType.MOD_DELETE);

				prog.Dispose();
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Memoizes results per display name in _cachedTypeInfo. The first request for a name
		/// queries the database, and later requests return the stored object until the cache is
		/// emptied.
		/// </summary>
		public DetailedTypeInfo GetTypeDetailedInfo(string displayName)
		{
			DetailedTypeInfo DTI = null;
			if (_cachedTypeInfo.TryGetValue(displayName, out DTI)) return DTI;

			DTI = DetailedTypeInfo.GetTypeDetailedInfo(DbClient, ProjectID, displayName);
			_cachedTypeInfo[displayName] = DTI;

			return DTI;
		}

		/// <summary>
		/// Empties the type caches, then, for every variable whose type id or type name matches,
		/// refreshes its type name and rebuilds its sub-elements on Added or Changed. For any other
		/// event it also updates dependent projects and invalidates the sub-elements of every
		/// variable, not only the matching ones. OnLibsChanged passes -1, which the uint cast turns
		/// into 0xFFFFFFFF.
		/// </summary>
		internal void OnTypeChangeEvent(int typeID, TypeChangedEventType eventType)
		{
			// Type change means types cache must be emptied.
			ClearCachedTypes();

			uint dwFlags = 0;
			using (DBSrv.LockStringValueBuffer())
			{
				IntPtr ptr = DBSrv.GetTypeDesc(DbClient, ProjectID, (uint)typeID, out dwFlags);

				string typeName = PtrToString.PtrToStringUnicode(ptr);

				foreach (IECObjectGroup group in Groups)
				{
					foreach (IECObjectVariable var in group.Variables)
					{
						// The name comparison is case sensitive, while the library block check in
						// UpdateImportedObjects ignores case.
						if (var.IsOfType((uint)typeID) || string.Compare(var.VariableType, typeName) == 0)
						{
							var.UpdateTypeName();

							if (eventType == TypeChangedEventType.Added || eventType == TypeChangedEventType.Changed)
								var.UpdateSubElements(true);
						}
					}
				}
			}

			if (eventType != TypeChangedEventType.Added)
			{
				UpdateDependentProjects();

				foreach (IECObjectGroup grp in Groups)
				{
					foreach (IECObjectVariable var in grp.Variables)
					{
						var.InvalidateSubElements();
					}
				}
			}
		}

		/// <summary>
		/// Resolves the name to an id first; a name that FindType returns 0 for triggers nothing.
		/// </summary>
		internal void OnTypeChangeEvent(string typeName, TypeChangedEventType eventType)
		{
			int nTypeId = (int)DBSrv.FindType(DbClient, ProjectID, typeName);
			if (nTypeId != 0)
				OnTypeChangeEvent(nTypeId, eventType);
		}

		/// <summary>
		/// The Added change event runs first, even when the type is already in the model and the
		/// method returns false. Enum kinds read their flags from GetTypeDesc and become an enum or
		/// a bit field through bit 0x100 or 0x200. Other kinds need a TYPE_DESC and become a union
		/// or a struct.
		/// </summary>
		internal bool OnAddType(uint progId)
		{
			OnTypeChangeEvent((int)progId, TypeChangedEventType.Added);

			foreach (IECObjectType typ in Types)
				if (typ.ItemID == progId)
					return false;

			IECObjectType newType = null;

			uint dwFlags = 0;
			uint kind = DBSrv.GetKindOfObject(progId);
			if (kind == (uint)DBConstants.LD_ENUMDATATYPE)
			{
				using (DBSrv.LockStringValueBuffer())
					DBSrv.GetTypeDesc(DbClient, ProjectID, progId, out dwFlags);
			}
			if (kind != (uint)DBConstants.LD_ENUMDATATYPE)
			{
				string desc = DBSrv.GetProperty(DbClient, ProjectID, progId, (int)DBProps.TYPE_DESC);
				if (string.IsNullOrEmpty(desc))
					return false;

				IECObjectComplexType newType2;
				if (String.Compare(desc, "UNION", true) == 0)
					newType2 = new IECObjectUnion(this, progId, _types);
				else
					newType2 = new IECObjectStruct(this, progId, _types);

				// A struct or union that has no group gets one: a group with its display name is
				// looked up and passed to OnAddGroup.
				if (newType2.Group == null)
				{
					uint groupId = DBSrv.FindGroup(DbClient, ProjectID, newType2.DisplayName);
					OnAddGroup(groupId);
				}

				newType = newType2;
			}
			else if ((dwFlags & 0x100) != 0)
				newType = new IECObjectEnum(this, progId, _types);
			else if ((dwFlags & 0x200) != 0)
				newType = new IECObjectBitField(this, progId, _types);
			else
				return false;

			OnAddType(newType);

			return true;
		}

		/// <summary>
		/// Adds the type only if it is not already listed, but raises AddType either way, so
		/// calling twice with the same object raises the event twice.
		/// </summary>
		public void OnAddType(IECObjectType newType)
		{
			if (!_types.Contains(newType))
				_types.Add(newType);

			RaiseEvent(AddType, newType, ModificationType.MOD_DEFINITION);
		}

		/// <summary>
		/// Moves the quick lookup entry to the new name. Nothing changes when the old name is
		/// absent, and an entry already stored under newName is overwritten.
		/// </summary>
		internal void OnTypeRenamed(string oldName, string newName)
		{
			IECObjectType el = null;

			if (_quickFindTypes.TryGetValue(oldName, out el))
			{
				_quickFindTypes.Remove(oldName);
				_quickFindTypes[newName] = el;
			}
		}

		/// <summary>
		/// Routes a rename through OnTypeChangeEvent, which refreshes matching variable type names
		/// and invalidates the sub-elements of all variables.
		/// </summary>
		internal void OnTypeRenamed(uint typeID)
		{
			OnTypeChangeEvent((int)typeID, TypeChangedEventType.Renamed);
		}

		/// <summary>
		/// Runs the Deleted change event before the model lookup, while the type is still in the
		/// list. On removal the quick lookup entry is dropped by the type's current display name.
		/// Returns false when no type has this id.
		/// </summary>
		internal bool OnRemoveType(uint progId)
		{
			OnTypeChangeEvent((int)progId, TypeChangedEventType.Deleted);

			IECObjectType Type = null;

			foreach (IECObjectType t in Types)
			{
				if (t.ItemID == progId)
				{
					Type = t;
					break;
				}
			}

			if (Type != null)
			{
				_types.Remove(Type);
				_quickFindTypes.Remove(Type.DisplayName);

				RaiseEvent(RemoveType, Type, ModificationType.MOD_DEFINITION);

				Type.Dispose();

				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Creates a group only for an unknown id whose name contains no @, the same filter
		/// LoadGroups applies. The group is added and announced before Refresh(true) loads its
		/// content.
		/// </summary>
		internal bool OnAddGroup(uint progId)
		{
			foreach (IECObjectGroup group in Groups)
				if (group.ItemID == progId)
					return false;

			IECObjectGroup newGroup = new IECObjectGroup(this, progId);
			if (!newGroup.DisplayName.Contains("@"))
			{
				_groups.Add(newGroup);

				RaiseEvent(AddGroup, newGroup, ModificationType.MOD_DEFINITION);

				newGroup.Refresh(true);

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Follows the same steps as OnRemoveProgram: remove from the list, raise the event, then
		/// dispose.
		/// </summary>
		internal bool OnRemoveGroup(uint groupID)
		{
			IECObjectGroup group = null;
			foreach (IECObjectGroup g in Groups)
			{
				if (g.ItemID == groupID)
				{
					group = g;
					break;
				}
			}

			if (group != null)
			{
				_groups.Remove(group);

				RaiseEvent(RemoveGroup, group, ModificationType.MOD_DEFINITION);

				group.Dispose();
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Sends a DisplayName change notification for the group and marks its container dirty with
		/// a reason such as GroupRenamed(12) for id 12.
		/// </summary>
		internal void OnRenameGroup(uint id)
		{
			IECObjectGroup group = null;
			foreach (IECObjectGroup g in Groups)
			{
				if (g.ItemID == id)
				{
					group = g;
					break;
				}
			}

			if (group != null)
			{
				group.NotifyPropertyChanged("DisplayName");
				group.Container.SetDirty(string.Format("GroupRenamed({0})", id));
			}
		}

		/// <summary>
		/// This handler and the four variable handlers after it raise their events only while
		/// _ignoreSetDirtyRequests is false.
		/// </summary>
		internal void OnAddVariable(IECObject var)
		{
			if (!_ignoreSetDirtyRequests)
				RaiseEvent(AddVariable, var, default(ModificationType));
		}

		internal void OnRenameVariable(IECObject var)
		{
			if (!_ignoreSetDirtyRequests)
				RaiseEvent(RenameVariable, var, ModificationType.MOD_NAME);
		}

		internal void OnDeleteVariable(IECObject var)
		{
			if (!_ignoreSetDirtyRequests)
				RaiseEvent(DeleteVariable, var, ModificationType.MOD_DELETE);
		}

		internal void OnChangeVariable(IECObject var)
		{
			if (!_ignoreSetDirtyRequests)
				RaiseEvent(ChangeVariable, var, ModificationType.MOD_NAME);
		}

		internal void OnImportVariables()
		{
			if (!_ignoreSetDirtyRequests)
				RaiseEvent(ImportVariables, this, ModificationType.MOD_DEFINITIONLIST);
		}

		/// <summary>
		/// Reports library changes as an Added type event with id -1, so dependent projects are not
		/// updated and sub-elements are not invalidated.
		/// </summary>
		private void OnLibsChanged()
		{
			if (!_ignoreSetDirtyRequests)
				OnTypeChangeEvent(-1, TypeChangedEventType.Added);
		}
		#region Groups

		/// <summary>
		/// Reads every database group; a count of 0 gives an empty array and an empty result. The
		/// group named TaskVariablesGroupName, compared ignoring case, yields two model objects
		/// over the same id, a global group and a task group. Other names containing @ are skipped,
		/// and the rest become plain groups.
		/// </summary>
		private List<IECObjectGroup> LoadGroups()
		{
			List<IECObjectGroup> result = new List<IECObjectGroup>();

			uint nb = 0;
			nb = DBSrv.GetNbGroup(DbClient, ProjectID);
			uint[] ids = new uint[nb];
			DBSrv.GetGroups(DbClient, ProjectID, ids);

			for (int i = 0; i < nb; ++i)
			{
				uint idx = ids[i];

				uint lang;
				uint constraints;
				uint type;
				uint size, offset;

				using (DBSrv.LockStringValueBuffer())
				{
					IntPtr ptr = DBSrv.GetGroupDesc(DbClient, ProjectID, idx, out lang, out constraints, out type, out size, out offset);
					string name = PtrToString.PtrToStringUnicode(ptr);
					if (String.Compare(name, TaskVariablesGroupName, true) == 0)
					{
						result.Add(new IECObjectGroupGlobal(this, idx));
						result.Add(new IECObjectGroupTask(this, idx));
					}
					else if (!name.Contains("@"))
					{
						result.Add(new IECObjectGroup(this, idx));
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Refreshes each loaded group with false; groups added at runtime through OnAddGroup use
		/// Refresh(true).
		/// </summary>
		private void LoadVariables()
		{
			foreach (IECObjectGroup grp in Groups)
			{
				grp.Refresh(false);
			}
		}
		#endregion

		#region FoldersGroup

		/// <summary>
		/// Only the first folder under id 0 becomes the root, labelled with the localized programs
		/// string, and the LoadFolders overload then loads its subtree starting from RootFolder.
		/// When there are no folders, no root is created here.
		/// </summary>
		private void LoadFolders()
		{
			// 1. check if there is folder
			uint count = DBSrv.GetNbFolder(DbClient, ProjectID, 0);

			// this folder is the root, no need to retrieve its information
			if (count > 0)
			{
				uint[] ids = new uint[count];
				DBSrv.GetFolders(DbClient, ProjectID, 0, ids);

				_folderRoot = CreateFolderObject(Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrPrograms, null, VirtualFolderItemType.Root, ids[0]);

				LoadFolders(RootFolder);
			}
		}
		#endregion
	}
}
