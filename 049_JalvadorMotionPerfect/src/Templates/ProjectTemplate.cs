using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.SharpZipLib.Zip;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.PredefinedObjects;
using Jalvador.MotionPerfect.Themes;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect.Templates
{
	public class ProjectTemplate : PredefinedObject
	{
		public const string TEMPLATE_EXT = ".TPL";
		public static readonly ComponentResourceKey DEFAULT_ICON_KEY = IconSet.Application;
		private const string s_Template = "Template";
		private static char[] _invalidFileNameChars = Path.GetInvalidFileNameChars();
		private static string _invalidFileNameCharsString = null;
		private const string s_InfoFileName = "Template.xml";
		private const string s_TemplateFileName = "Template.zip";
		private const string s_TemplatePattern = "Template.*";
		private const string s_keyTemplate = s_Template;


		protected override ComponentResourceKey DefaultIconKey
		{
			get { return DEFAULT_ICON_KEY; }
		}


		protected ProjectTemplate(	string path, 
									string name, 
									string description, 
									string icon, 
									string author, 
									string version, 
									string helpFile, 
									IEnumerable<int> productIds,
									double? minFwVersion,
									IEnumerable<string> tags,
									Dictionary<string, LocalizedInfo> locales,
									bool isUserObject, 
									int order ) 
			:base(	path, 
					name, 
					description, 
					icon, 
					author, 
					version, 
					helpFile, 
					productIds, 
					minFwVersion,
					tags, 
					locales, 
					isUserObject,
					order)
		{}

		protected ProjectTemplate(string path, bool isUserObject ):base(path, isUserObject)
		{}

		/// <summary>
		/// Returns false instead of throwing when Template.xml cannot be read; the folder name is
		/// used as display name when the file gives none.
		/// </summary>
		public static bool TryRead(string path, bool isUserObject, out ProjectTemplate template)
		{
			template = null;
			try
			{
				string infoLocation = Path.Combine(path, s_InfoFileName);

				template = new ProjectTemplate(path, isUserObject);
				template.LoadFromXmlFile(infoLocation, s_Template);
				if (string.IsNullOrEmpty(template.DisplayName))
				{
					template.DisplayName = new DirectoryInfo(path).Name;
				}
			}
			catch (Exception exc)
			{
				Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Works on a copy in a random temp folder so that renaming it to the export file name
		/// never touches the installed template; the copy is always deleted afterwards.
		/// </summary>
		public override void ExportToFile(string fileName, bool rawContentsOnly)
		{
			// create a copy so that we can modify the sources
			string tempDir = System.IO.Path.GetTempPath();
			string subfolder = System.IO.Path.GetRandomFileName();
			tempDir = Path.Combine(tempDir, subfolder);
			string tempDirCopy = tempDir;
			try
			{
				// copy ourself
				CopyTo(tempDir);
				// get the folder we've copied to
				DirectoryInfo sourceDir = new DirectoryInfo(_path);
				// CopyTo places the template in a subfolder named like the source folder, so the
				// path is extended to reach it.
				tempDir = Path.Combine(tempDir, sourceDir.Name);
				// create a copy of this template to save it in different folder
				ProjectTemplate copy;
				if (!TryRead(tempDir, true, out copy))
				{
					throw new ApplicationException(""); 
				}
				// create again
				string name = Path.GetFileNameWithoutExtension(fileName);
				// Renames the copy after the export file name, so the archive's folder carries
				// that name; Save moves the folder, hence Location is read again.
				copy.Save(name);
				// tempDir is the same as we've copied
				tempDir = copy.Location;

				// export the folder into a zip file
				using (System.IO.Stream destination = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
				{
					FastZip fastZip = new FastZip();
					ZipEntryFactory entryFactory = new ZipEntryFactory(ZipEntryFactory.TimeSetting.CreateTimeUtc);
					entryFactory.IsUnicodeText = true;
					fastZip.EntryFactory = entryFactory;
					fastZip.CreateEmptyDirectories = true;
					fastZip.CreateZip(destination, tempDir, true, null, null);
				}
			}
			finally
			{
				try
				{
					if (Directory.Exists(tempDirCopy))
					{
						Directory.Delete(tempDirCopy, true);
					}
				}
				catch (Exception exc)
				{
					Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
				}
			}

		}

		/// <summary>
		/// A controller, when given, must be connected and in channel mode and its product ID must
		/// be in the supported list; a null list allows any product.
		/// </summary>
		public virtual void CreateProject(string projectFileName, FolderCleanupMode cleanUpMode, Controller controller)
		{
			if (controller != null)
			{
				if ((!controller.IsConnected) || (!controller.IsInChannelMode))
				{
					throw new ApplicationException(StringTable.ErrControllerNotConnectedInChannelMode);
				}
			}
			if ((controller != null) && (SupportedProductIDs != null) && (!SupportedProductIDs.Contains(controller.ProductId)))
			{
				throw new ApplicationException(System.String.Format(StringTable.StrProjectTemplateHasBeenDesignedForControllersWithProductIDs_0_,
							EnumerableToStringFormatter.Format(SupportedProductIDs, ", ")));
			}


			DirectoryInfo projectDir = Directory.GetParent(projectFileName);
			string projectFolder = projectDir.FullName;

			string templateZipFile = Path.Combine(_path, s_TemplateFileName);

			// The folder is prepared before extraction so the archive lands in a cleaned folder
			// according to cleanUpMode.
			Project.CreateProjectFolder(projectFileName, cleanUpMode);
			
			using (Stream srcStream = File.OpenRead(templateZipFile))
			{
					FastZip unzipper = new FastZip();
                    unzipper.ExtractZip(srcStream, projectFolder, FastZip.Overwrite.Always,null, null, null, false, false);
			}
			// rename the extracted template files after the project folder
			string projFileName = projectDir.Name;
			// Files named Template.* inside the archive are renamed to the project folder's name
			// with the same extension, e.g. Template.mpv3prj in folder Axis becomes Axis.mpv3prj.
			foreach(FileInfo file in projectDir.EnumerateFiles(s_TemplatePattern))
			{
				string ext = file.Extension;
				string destName = projFileName + ext;
				string dest = Path.Combine(projectFolder, destName);
				// CopyTo without overwrite throws if a file of the target name already exists in
				// the folder.
				file.CopyTo(dest);
				file.Delete();
			}
			ControllerToProjectValues(projectFileName, controller);
		}
	
		/// <summary>
		/// Failures while applying controller values are only logged, so the created project
		/// remains even if it keeps the template's values.
		/// </summary>
		private void ControllerToProjectValues(string projectFileName, Controller controller)
		{
			if (controller != null)
			{
				Project prj = new Project();
				try
				{
					prj.LoadFromFile(projectFileName, ProjectComponent.Application, null);
					prj.ControllerToProjectValues(controller);
					prj.SaveContentToFile(projectFileName, ProjectComponent.Application, FolderCleanupMode.None,false);
				}
				catch (Exception exc)
				{
					Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
				}
				finally
				{
					prj.Dispose();
					prj = null;
				}
			}
		}

		public static	void	SaveProjectAsTemplate(	IProjectManager projectManager, 
														IProject project,
														ProjectComponent	components,
														string name,
														string icon,
														string description,
														string author,
														string version,
														string helpFile,
														IEnumerable<int> productIds,
														double? minFwVersion,
														string destination,
														IEnumerable<string> tags,
														int order,
														bool assignFileName,
														Func<IProject, IProjectItem, bool> programFilter
														/* in case the project should be cleaned up from unnecessary information*/
													)
		{
			// The temp file name is turned into a working folder; it is deleted at the end only if
			// every step succeeds.
			string tempFileName = Path.GetTempFileName();
			if (File.Exists(tempFileName))
			{
				File.Delete(tempFileName);
			}
			if (Directory.Exists(tempFileName))
			{
				Directory.Delete(tempFileName, true);
			}
			DirectoryInfo tempDirectory = Directory.CreateDirectory(tempFileName);
			string projectFileName = Project.FileFromFolder(tempFileName);
			projectManager.SaveProjectAs(project, projectFileName, components, /*cleanup => */FolderCleanupMode.Minimal, false, assignFileName);
			if (programFilter != null)
			{
				IProject loadedProject = projectManager.ReadProject(projectFileName, ProjectComponent.Application);
				if (loadedProject == null)
				{
					throw new ApplicationException(StringTable.StrFailedToCreateProjectTemplate);
				}
				
				// remove items that weren't selected for template
				// we need to wait until all items are deleted, because the project might itself become temporarily invalid (localization!)
				List<IProjectItem> blacklistedItems = new List<IProjectItem>();
				List<IItemGroup> lockedgroups = new List<IItemGroup>();

				foreach ( IProjectItem item in loadedProject.Items)
				{
					if (!programFilter(loadedProject, item))
					{
						// delete it
						blacklistedItems.Add(item);
						if ( (item.Group != null) && (!item.Group.CanBeModified))
						{
							if (!lockedgroups.Contains(item.Group))
							{
								lockedgroups.Add(item.Group);
							}
						}
					}
				}

				bool saveRequired = false;

				// Items of groups that cannot be modified are not removed one by one; the whole
				// group is removed instead, and those items are taken off the item list so they
				// are not removed twice.
				if (lockedgroups.Count > 0) 
				{
					// avoid illegal state - if a group cannot be modified it cannot be changed
					saveRequired = true;
					foreach (IItemGroup group in lockedgroups)
					{
						foreach (IProjectItem item in blacklistedItems.ToList())	// enum copy since constantly changed
							if (item.Group== group)
								blacklistedItems.Remove(item);
						loadedProject.RemoveGroup(group, true);	// it would be eventually removed anyway by validation (localization) code from SetItem
					}
				}
				if (blacklistedItems.Count > 0)
				{
					saveRequired = true;
					foreach (IProjectItem item in blacklistedItems)
					{
						// be sure _not_ to remove it from the source project, but only from the saved one
						loadedProject.RemoveItem(item, true);
					}
				}
				// may happen that we're about to delete last locked item from a group (programs inside a program group)
				// which deleted both objects but only will the removal of the group be saved back to the disk.
				List<IItemGroup> groupsToRemove = project.Groups.ToList();
				foreach (IProjectItem item in project.Items )
				{
					if (item.Group != null )
					{
						groupsToRemove.Remove(item.Group);
					}
				}
				foreach (IItemGroup group in groupsToRemove)		// leftovers are dangling groups
				{
					saveRequired = true;
					loadedProject.RemoveGroup(group, true);	// it would be eventually removed anyway by validation (localization) code from SetItem
				}
				if (saveRequired)
				{
					projectManager.SaveProject(loadedProject, components, false, assignFileName);
				}
				
				// destroy it
				projectManager.DisposeProject(loadedProject);
				loadedProject = null;
			}

			// The saved project files are named after the temp folder; they are renamed to
			// Template.* so CreateProject can later rename them after the new project's folder.
			string tempSearch = tempDirectory.Name + ".*";
			foreach (FileInfo file in tempDirectory.EnumerateFiles(tempSearch))
			{
				string ext = file.Extension;
				string destName = s_keyTemplate + ext;
				string dest = Path.Combine(tempFileName, destName);
				file.CopyTo(dest);
				file.Delete();
			}

			CreateTemplateFrom(tempFileName, name, icon, description, author, version, helpFile, productIds, minFwVersion, tags, order, destination);

			Directory.Delete(tempFileName, true);
		}
		
		/// <summary>
		/// Replaces any existing file or folder named after the template under destination, then
		/// zips the source folder into Template.zip and writes Template.xml beside it.
		/// </summary>
		private static void CreateTemplateFrom(	string source,
												string name,
												string icon,
												string description,
												string author,
												string version,
												string helpFile,
												IEnumerable<int> productIds,
												double? minFwVersion,
												IEnumerable<string> tags,
												int order,
												string destination)
		{
			string folder = Path.Combine(destination, name);
			if (File.Exists(folder))
			{
				File.Delete(folder);
			}
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
			Directory.CreateDirectory(folder);

			string templateZipFile = Path.Combine(folder, s_TemplateFileName);
			// The zip is written on a worker thread via CancelableOperation.
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
			{
				if (File.Exists(templateZipFile))
				{
					try
					{
						File.Delete(templateZipFile);
					}
					catch (Exception)
					{
					}
				}

				using (Stream destination2 = new FileStream(templateZipFile, FileMode.Create))
				{
					FastZip fastZip = new FastZip();
					ZipEntryFactory entryFactory = new ZipEntryFactory(ZipEntryFactory.TimeSetting.CreateTimeUtc);
					entryFactory.IsUnicodeText = true;
					fastZip.EntryFactory = entryFactory;
					fastZip.CreateEmptyDirectories = true;
                    fastZip.CreateZip(destination2, source, true, null, null);
				}

			}, new SimpleCommunicationsContext(), 100);

			string localIconName;
			// Only an existing absolute icon path is copied in; anything else leaves the template
			// without an icon.
			if (!String.IsNullOrEmpty(icon) && Path.IsPathRooted(icon) && File.Exists(icon))
			{
				// rescale icon to the inherited (fixed) size of 32x32
				string iconName = Path.GetFileName(icon);
				string newIcon = Path.Combine(folder, iconName);
				// Case-insensitive comparison skips the copy when the icon already lies in the
				// template folder.
				if (string.Compare(icon, newIcon, true) != 0)
				{
					long iconBitDepth;
					int width = 0;
					int height = 0;
					ImageTools.GetImageInfo(icon, out width, out height);
					// only perform recalculation when the main dimensions do not match
					if ((width != 32) ||
						(height != 32))
					{ 
							using (System.Drawing.Bitmap bmp = ImageTools.LoadImage(icon, out iconBitDepth))
							{
								using (System.Drawing.Bitmap scaled = ImageTools.ScaleImage(bmp, 32, 32))
								{
									scaled.Save(newIcon);
								}
							}
					}
					else
					{
						// just copy the stuff, don't recreate it
						File.Copy(icon, newIcon, true);
					}
					
				}
				localIconName = iconName;
			}
			else
			{
				localIconName = string.Empty;
			}

			string helpFile2;
			if (!String.IsNullOrEmpty(helpFile) && Path.IsPathRooted(helpFile) && File.Exists(helpFile))
			{
				string helpName = Path.GetFileName(helpFile);
				string newHelp = Path.Combine(folder, helpName);
				if (string.Compare(helpFile, newHelp, true) != 0)
				{
					File.Copy(helpFile, newHelp, true);
				}
				helpFile2 = helpName;
			}
			else
			{
				helpFile2 = string.Empty;
			}


			string infoLocation = Path.Combine(folder, s_InfoFileName);
			// The template is always stored as a user object with no locale entries.
			ProjectTemplate template = new ProjectTemplate(folder, name, description, localIconName, author, version, helpFile2, productIds, minFwVersion, tags,null, true, order);
			template.SaveToXmlFile(infoLocation, s_Template);
		}

		public void UpdateProperties(	string templateName,
										string templateDescription,
										string templateAuthor,
										string templateVersion,
										string templateIcon)
		{
			// this method is supposed to be used from within the template manager. It updates both the filesystem (directory name and template.xml) and the in-memory properties.
			templateName = templateName.Trim();
			templateDescription = templateDescription.Trim();
			templateAuthor = templateAuthor.Trim();
			templateIcon = templateIcon.Trim();
			templateVersion = templateVersion.Trim();

			string srcLocation = _path;

			// A name change renames the template folder, deleting any folder already using the new
			// name.
			if ((string.Compare(templateName, DisplayName, true) != 0) &&
				(string.Compare(templateName, new DirectoryInfo(_path).Name, true) != 0))
			{
				string dstLocation = Path.Combine(Directory.GetParent(_path).FullName, templateName);
				if (Directory.Exists(dstLocation))
				{
					Directory.Delete(dstLocation, true);
				}

				DirectoryInfo sourceDir = new DirectoryInfo(_path);
				sourceDir.MoveTo(dstLocation);
				// update paths for objects just copied
				if (!String.IsNullOrEmpty(templateIcon) && templateIcon.StartsWith(_path))
				{
					// An icon given inside the old folder must point at the moved folder,
					// otherwise the existence check below would fail.
					templateIcon = templateIcon.Replace(_path, dstLocation);
				}
				_path = dstLocation;
				// go on
				srcLocation = dstLocation;
			}
			
			// The previous icon file is deleted only when a different, existing icon replaces it.
			if (!string.IsNullOrEmpty(templateIcon) && Path.IsPathRooted(templateIcon) && File.Exists(templateIcon))
			{
				// delete the old icon to avoid confusion
				if (!string.IsNullOrEmpty(IconPath))
				{
					// if it has been set at all
					if (string.Compare(templateIcon, IconPath, true) != 0)
					{
						// if there is a previous icon and the new one doesnt match the old one, delete it. otherwise just update it first:
						File.Delete(IconPath);
					}
				}
				string iconName = Path.GetFileName(templateIcon);
				string newIcon = Path.Combine(srcLocation, iconName);
				if (string.Compare(templateIcon, newIcon, true) != 0)
				{
					File.Copy(templateIcon, newIcon, true);
				}
				
				templateIcon = iconName;
			}
			else
			{
				templateIcon = string.Empty;
			}
			LoadIcon(templateIcon);
			DisplayName = templateName;
			Description = templateDescription;
			Author = templateAuthor;
			VersionString = templateVersion;
			
			string infoLocation = Path.Combine(srcLocation, s_InfoFileName);
			SaveToXmlFile(infoLocation, s_Template);
		}

		/// <summary>
		/// Renames and rewrites this template on disk with its current properties; used on a
		/// temporary copy by ExportToFile.
		/// </summary>
		public void Save(string newName)
		{
			// this is used from within the template wizard. Its changes are not supposed to affect the current templates, just create a new one from the loaded
			UpdateProperties(newName, Description, Author, VersionString, IconPath);
		}

		/// <summary>
		/// Rejects empty or whitespace names and names with characters not allowed in file names,
		/// since the name becomes a folder name.
		/// </summary>
		public static bool CanBeTemplateName(string name, out string error)
		{
			error = string.Empty;
			if (string.IsNullOrWhiteSpace(name))
			{
				error = Localizable.ErrEmptyName;
				return false;
			}
			if (name.IndexOfAny(_invalidFileNameChars) != -1)
			{
				if (_invalidFileNameCharsString == null)
				{
					// The list of invalid characters is formatted once and cached.
					_invalidFileNameCharsString = EnumerableToStringFormatter.Format(_invalidFileNameChars, ",", (ch) =>
					{
						return String.Format("'{0}'", ch);
					});
				}
				error = String.Format(StringTable.StrNameCanNotContainAnyOf_0_, _invalidFileNameCharsString);
				return false;
			}
			return true;
		}
	}
}
