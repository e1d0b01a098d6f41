/*
 * Reloads the HMI design and other files fetched from the controller, then rebuilds and shows the
 * page set. ReloadHMI stops the server and poller and queues LoadDesignAndStartPolling on
 * m_WorkQueue, which clears the old pages and downloads the main archive and each library archive
 * through GetHmiFile. It then extracts them incrementally with a ".chk" list and builds every page
 * on the UI thread through Invoke. After that it resolves references, starts polling and the
 * server, and shows the start page. downloadAndRestart fetches a single file, checks its CRC,
 * stores it and exits. OnBlockTransfer turns FileGet block callbacks into progress through the
 * shared m_FileSize and m_FileBytesTransferred fields.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Threading;
 
using Jalvador.TECP;
using Constants = Jalvador.TECP.Constants;
using Jalvador.HMI;
using Jalvador.HMI.Support;
using Jalvador.HMIClient.Inspector;

namespace Jalvador.HMIClient
{
	internal
	partial
	class JalvadorEngineForm : System.Windows.Forms.Form, ISpyPrmblk, ITECPErrorCallback,
	                      IJalvadorReconnectionListener, ITECPFileTransCallback, IDynamicEnvironment
	{
		/// <summary>
		/// Called through Invoke from LoadDesignAndStartPolling, so it runs on the UI thread.
		/// Removing the pages one by one lets each popup close on its own.
		/// </summary>
		private void clearPages()
		{
			//Remove all pages, changed to remove individually to give popup the opportunity to close
			ShowMessageUI(MSG_UNLOADING_CONTENT, false);

			int n = m_PageManager.Controls.Count;
			// Only more than five controls get a progress bar. Fewer clear with no callback and no
			// final "unloaded" message.
			if (n > 5) {
				// report progress
				ShowProgressUI(MSG_UNLOADING_CONTENT, null);
				double p = 0;
				double step = 100.0 / n;
				// Each callback adds 100/n before the cast. With n = 8 the step is 12.5, giving
				// 12, 25, 37 and so on. The delegate returns whether DownNodes is already empty.
				m_PageManager.Clear(delegate {
					UpdateProgressUI((int)(p += step), null);
					return m_PageManager.DownNodes.Count == 0;
				});
				ShowMessageUI("Content unloaded.", false);
			}
			else {
				m_PageManager.Clear(null);
			}
		}

		/// <summary>
		/// The order is fixed: warn the user, stop the server, pass the new name and size to the
		/// client, stop polling, reset Status, then queue the load. The load runs later on the work
		/// queue, so this method returns before any page is built.
		/// </summary>
		public
		void ReloadHMI(string z_NewFileName, uint z_FileSize)
		{		
			TelteRix.WriteLine("Reload HMI");
			// Pops up a screen warning of new initialisation.
			this.Invoke(m_ShowInformationDialogDelegate,
			            new object[]{MSG_NEW_TGD, m_Config.DesignLoadWarningTimeout});
			m_TECPClient.ServerStop();
			m_TECPClient.ServerHMIFileChanged (z_NewFileName, (int)z_FileSize);

			if (m_Poller != null)
				m_Poller.StopPolling();
			
			// LoadDesignAndStartPolling throws when Status is not TGI_OK, so the reset comes
			// before the load is queued.
			m_Config.Status = JalvadorEngineConfig.TGIStatus.TGI_OK;
			
			// trigger the new HMI design
			m_WorkQueue.scheduleWorkItem(
				new StringParamHMIWorkQueueItem(new StringDelegate(LoadDesignAndStartPolling), z_NewFileName, "LoadDesignAndStartPolling"));

			// Send the new status to the host
			string strError;
			// This status request goes out right after queueing, not after the design has loaded.
			// A failure is only logged.
			TECPErrorCode result = m_TECPClient.AsyncRequest(-1, TECPClient.SyncMode.ASYNC_TIMEOUT,
			                                                 m_Config.Timeout, out strError);
			if (result != TECPErrorCode.NO_ERROR) {
				TelteRix.WriteLine("Sending AsyncRequest failed: ({0}) {1}", result, strError);
			}
		}

		/// <summary>
		/// Invoke is synchronous, so the page is already selected on the UI thread when the status
		/// request below is sent.
		/// </summary>
		public
		void SetPage(string page_name)
		{
			this.Invoke(new GenericDelegate(
				            delegate {
					m_PageManager.SelectByName(page_name);
				}));

			// Send the new status to the host
			string strError;
			TECPErrorCode result = m_TECPClient.AsyncRequest(-1, TECPClient.SyncMode.ASYNC_TIMEOUT,
			                                                 m_Config.Timeout, out strError);
			if (result != TECPErrorCode.NO_ERROR) {
				TelteRix.WriteLine("Sending AsyncRequest failed: ({0}) {1}", result, strError);
			}
		}

		public
		void ReloadTGI (string z_TgiRemoteName, uint z_TgiFileSize)
		{
			// The TGI messages and filenames go to the shared download path with CRC checking off
			// and a starting CRC of 0.
			downloadAndRestart (MSG_NEW_TGI, m_Config.ConfigLoadWarningTimeout, MSG_LOADING_TGI, MSG_TGI_SAMECRC, NEW_TGI_FILENAME,
			                    NEW_TGI_TEMP_FILENAME, z_TgiRemoteName, z_TgiFileSize, false, 0);
		}
		
		public
		void ReloadFirmware(string z_FirmwareRemoteName, uint z_FirmwareFileSize)
		{
		}		

		/// <summary>
		/// Downloads one remote file into a temporary name under Program.DISK_NAME +
		/// NEW_FIRMWARE_DIR. If the file is obtained and its CRC matches, it is copied to its final
		/// name and the program leaves through doExit. A download or CRC error shows a dialog and
		/// reconnects, and polling is not restarted. If nothing new was obtained, or an IOException
		/// occurred, control falls through to restart polling and resend the status requests.
		/// </summary>
		private
		void downloadAndRestart(string z_PopupMsg, int z_PopupMsgTimeout, string z_ProgressMsg, string z_StatusMsg,
		                        string z_LocalFilename, string z_LocalTempFilename,
		                        string z_FirmwareRemoteName, uint z_FirmwareFileSize, bool z_UseCRC, int z_CRC)
		{
			TECPErrorCode result = TECPErrorCode.NO_ERROR;
			TelteRix.WriteLine("new firmware");			
			// A null popup message skips the dialog, and a null progress message skips the
			// progress UI further down.
			if (z_PopupMsg != null)
				this.Invoke(m_ShowInformationDialogDelegate, new object[]{z_PopupMsg, z_PopupMsgTimeout});
			
			string error;
			string firmware_filename;
			string local_temp_firmware_filename;
			bool file_obtained;
			ushort actual_filecrc;
			
			try {
				firmware_filename = Program.DISK_NAME + NEW_FIRMWARE_DIR + z_LocalFilename;
				local_temp_firmware_filename = Program.DISK_NAME + NEW_FIRMWARE_DIR + z_LocalTempFilename;

				if (!Directory.Exists(Program.DISK_NAME + NEW_FIRMWARE_DIR)) {
					TelteRix.WriteLine("Directory {0} doesn't exist, creating it", Program.DISK_NAME + NEW_FIRMWARE_DIR);
					Directory.CreateDirectory(Program.DISK_NAME + NEW_FIRMWARE_DIR);
					TelteRix.WriteLine("Created it");
				}
				
				// Make sure there's no left over files
				if (File.Exists(firmware_filename)) {
					TelteRix.WriteLine("File {0} exists, deleting it", firmware_filename);
					File.Delete(firmware_filename);
				}
				if (File.Exists(local_temp_firmware_filename)) {
					TelteRix.WriteLine("File {0} exists, deleting it", local_temp_firmware_filename);
					File.Delete(local_temp_firmware_filename);
				}

				// Get the new firmware
				TelteRix.WriteLine("Doing a sync file get. Remote name is {0}, local name is {1}", z_FirmwareRemoteName, local_temp_firmware_filename);

				// stop engine first
				if (m_Poller != null)
					m_Poller.StopPolling();
				// The poller and the server are stopped before the transfer, so no host traffic
				// competes with the file get.
				m_TECPClient.ServerStop();

				if (z_ProgressMsg != null)
					ShowProgressUI(z_ProgressMsg, z_StatusMsg);
				
				file_obtained = false;
				// Passing this as the callback sends block progress to OnBlockTransfer. z_CRC goes
				// by ref, and its value after the call is compared with the CRC computed from the
				// downloaded file.
				result = m_TECPClient.FileGet(z_UseCRC, ref z_CRC, z_FirmwareRemoteName, local_temp_firmware_filename, out file_obtained, this,
				                              TECPClient.SyncMode.SYNC_TIMEOUT, 5000, out error);

				if (result != TECPErrorCode.NO_ERROR) {
					this.Invoke(m_ShowInformationDialogDelegate,
					            new object[]{string.Format(MSG_DOWNLOAD_ERROR, z_FirmwareRemoteName, result, error),10});
					// No reconnect is attempted while the work queue is shutting down.
					if (! m_WorkQueue.ShutdownRequested)
						m_TECPClient.Reconnect(this);
					return;
				}

				// The file might have been up to date. If so, leave.
				if (file_obtained) {
					// Now check the CRC was correct
					if (! Utilities.CalculateFileCrc(local_temp_firmware_filename, out actual_filecrc) || (ushort)z_CRC != actual_filecrc) {
						this.Invoke(m_ShowInformationDialogDelegate,
						            new object[]{string.Format("{0} download error (CRC check failed)", z_FirmwareRemoteName), 10});
						if (! m_WorkQueue.ShutdownRequested)
							m_TECPClient.Reconnect(this);
						return;
					}

					// Copy the file to its permanent home
					File.Copy(local_temp_firmware_filename, firmware_filename);
					File.Delete(local_temp_firmware_filename);
					
					// And shutdown
					doExit(0, false);
					return;
				}
			}

			catch (IOException ioe) {
				TelteRix.WriteLine("Exception occurred loading new firmware: {0}", ioe.ToString());
			}
			// Get the last page     
			Page page = m_PageManager.SelectedPage;

			// Restart polling
			m_Poller.StartPolling(page != null ? page.m_PollRegistry : null);

			// Need to check for an error here.
			result = m_TECPClient.AsyncRequest(-1, TECPClient.SyncMode.ASYNC_TIMEOUT,
			                                   m_Config.Timeout, out error);
			if (result != TECPErrorCode.NO_ERROR) {
				TelteRix.WriteLine("Sending AsyncRequest failed: ({0}) {1}", result, error);
				return;
			}
			
			// AsyncRequest1 with m_Config.AR1Mask is sent only if the first AsyncRequest
			// succeeded.
			result = m_TECPClient.AsyncRequest1(m_Config.AR1Mask,
			                                    TECPClient.SyncMode.ASYNC_TIMEOUT, m_Config.Timeout, out error);
			if (result != TECPErrorCode.NO_ERROR) {
				TelteRix.WriteLine("Sending AsyncRequest1 failed: ({0}) {1}", result, error);
			}
		}

		public
		void SendTGIToServer(string z_TgiRemoteName)
		{
			TelteRix.WriteLine("Send TGI to server");

			// Send over the new tgi to the host
			string strError;
			// Sends the local Program.CONFIG_PATH file under the given remote name as a temporary
			// file. The status request below is sent even if this send fails.
			TECPErrorCode result = m_TECPClient.FileSend(Program.CONFIG_PATH, z_TgiRemoteName, TECPClient.ProgramType.tempFile,
			                                             TECPClient.SyncMode.SYNC_TIMEOUT, m_Config.Timeout, out strError);
			if (result != TECPErrorCode.NO_ERROR) {
				TelteRix.WriteLine("Sending TGI file failed: ({0}) {1}", result, strError);
			}

			// Send the new status to the host
			result = m_TECPClient.AsyncRequest(-1, TECPClient.SyncMode.ASYNC_TIMEOUT,
			                                   m_Config.Timeout, out strError);
			if (result != TECPErrorCode.NO_ERROR) {
				TelteRix.WriteLine("Sending AsyncRequest failed: ({0}) {1}", result, strError);
			}
		}

		public
		void SetTimeout(uint z_Timeout)
		{
			TelteRix.WriteLine("Set Timeout {0}", z_Timeout);

			// Only zero versus non-zero matters; the value itself is not kept. For example, 500
			// turns timeout handling on and 0 turns it off.
			if (z_Timeout != 0) {
				m_TECPClient.m_ignore_timeouts = false;
			}
			else {
				m_TECPClient.m_ignore_timeouts = true;
			}

			// Send the new status to the host
			string strError;
			TECPErrorCode result = m_TECPClient.AsyncRequest(-1, TECPClient.SyncMode.ASYNC_TIMEOUT,
			                                                 m_Config.Timeout, out strError);
			if (result != TECPErrorCode.NO_ERROR) {
				TelteRix.WriteLine("Sending AsyncRequest failed: ({0}) {1}", result, strError);
			}
		}

		/// <summary>
		/// The parameters match the arguments LoadDesignAndStartPolling passes through
		/// m_SetupPageDelegate. z_int is the page index within its own TGM and starts again at 0
		/// for each TGM.
		/// </summary>
		private
		void SetupNewPage(int z_int, string z_TGDFileName, Dictionary<Type, List<PropSetter>>defaults, int z_LicenceHandle)
		{
			string f = Path.GetFileName(z_TGDFileName);
			// The key combines the index and the file name. z_int 2 with "x\Main.tgd" gives
			// "[2]Main.tgd", with the name "Main".
			Page z_Page = m_PageManager.Add(string.Format("[{0}]{1}", z_int, f), Path.GetFileNameWithoutExtension(f), defaults);

			List<PropSetter> setters;
			// The popup keyboard gets default setters only when defaults holds an entry for its
			// exact runtime type.
			if (defaults.TryGetValue(m_PageManager.PopupKeyboard.GetType(), out setters))
				z_Page.Manager.PopupKeyboardDefaultPropertySetters = setters;

			List<string> pageFiles = new List<string>();

			pageFiles.Add(Path.Combine (SharedEnvironment.Instance.HMIDir, z_TGDFileName));

			try {
				// Layout is suspended while loading and always resumed in the finally block, even
				// when Load throws.
				z_Page.SuspendLayout();
				z_Page.Load (pageFiles, m_KeyChannel.SendKey, z_LicenceHandle);
			}
			catch (Exception ex) {
				// The dialog gets a timeout of 0. The exception is rethrown, and the caller wraps
				// it in an ApplicationException.
				this.Invoke(m_ShowInformationDialogDelegate,
				            new object[]{string.Format("Error loading page {0}\r\n\r\n{1}", z_Page.Name, ex.Message), 0});
				throw;
			}
			finally {
				z_Page.ResumeLayout(true);

				Size formSize; // not yet set
				// Size the form according to the configuration
				Size fixedSize = m_PageManager.FixedSize;

				// A configured fixed size overrides page sizing.
				if (!fixedSize.IsEmpty)
					z_Page.Size = m_PageManager.FixedSize;
				else {
					// Otherwise the first page of a TGM starts from its own size, and later pages
					// start from the current manager size. The size only ever grows: a manager at
					// 800x480 with a 640x600 page becomes 800x600.
					formSize = z_int == 0 ? z_Page.Size : m_PageManager.Size;

					// Make sure the form is big enough
					if (formSize.Width < z_Page.Size.Width)
						formSize.Width = z_Page.Size.Width;
					if (formSize.Height < z_Page.Size.Height)
						formSize.Height = z_Page.Size.Height;

					// resize the form to the new size
					if (m_PageManager.Size != formSize)
						m_PageManager.Size = formSize;
				}
			}
		}

		/// <summary>
		/// The first line holds the archive's write-time ticks, and every later line holds
		/// "entryName|fileTime". It returns null for an empty file, a tick mismatch or a read
		/// failure. It returns an empty list when the file is missing. An unparsable first line is
		/// treated as a match, and malformed entry lines are skipped.
		/// </summary>
		static
		List<KeyValuePair<long, string>> ReadContentList(string fileName, DateTime timeStamp)
		{
			List<KeyValuePair<long, string>> contentList = new List<KeyValuePair<long, string>>(16);

			if (File.Exists(fileName)) {
				try {
					using (StreamReader sr = new StreamReader(fileName)) {
						string sLine = sr.ReadLine();
						if (sLine == null)
							return null;

						try {
							if (long.Parse(sLine) != timeStamp.Ticks)
								return null;
						}
						catch {
							// incorrect format
						}

						while ((sLine = sr.ReadLine()) != null) {
							// "|"[0] is simply the '|' character.
							string[] items = sLine.Split("|"[0]);
							if (items.Length > 1) {
								try {
									long fileTime = long.Parse(items[1]);
									contentList.Add(new KeyValuePair<long, string>(fileTime, items[0]));
								}
								catch {
									// invalid format
								}
							}
						}
					}
				}
				catch {
					// file might no exists
					return null;
				}
			}
			return contentList;
		}

		/// <summary>
		/// A rooted entry name loses its root, so "C:\img\a.png" becomes "img\a.png". The result is
		/// resolved against the full target directory. Null is returned when the resolved path does
		/// not start with that directory, for example "..\..\a.txt". Otherwise the relative path is
		/// combined with targetDir.
		/// </summary>
		string GetTargetFile(ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry, string targetDir)
		{
			string entryFileName;
			if (Path.IsPathRooted(theEntry.Name)) {
				string driveLetter = Path.GetPathRoot(theEntry.Name);
				entryFileName = theEntry.Name.Substring(driveLetter.Length);
				entryFileName = Path.Combine(Path.GetDirectoryName(entryFileName), Path.GetFileName(theEntry.Name));
			}
			else {
				entryFileName = theEntry.Name;
			}

			// The trailing separator stops a base such as "C:\hmi" from prefix-matching
			// "C:\hmi2\x".
			string baseDir = Path.GetFullPath(string.IsNullOrEmpty(targetDir) ? "." : targetDir);
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseDir += Path.DirectorySeparatorChar;
			string fullTarget = Path.GetFullPath(Path.Combine(baseDir, entryFileName));
			if (!fullTarget.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
				return null;

			return Path.Combine(targetDir, entryFileName);
		}

		static
		bool ExtractFile(Stream inputStream, string outFile, byte[] buffer)
		{
			// The path is made full first, so a relative outFile still has a directory to create.
			// It returns false only when creating that directory fails.
			string fullFile = Path.GetFullPath(outFile);
			string pathName = Path.GetDirectoryName(fullFile);

			if (!Directory.Exists(pathName)) {
				try {
					Directory.CreateDirectory(pathName);
				}
				catch {
					return false;
				}
			}

			TelteRix.WriteLine(TelteRix.Verbosity.FULL, outFile);

			// File.Create overwrites an existing file. The caller's buffer is reused for the copy.
			using (FileStream outputStream = File.Create(outFile)) {
				ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(inputStream, outputStream, buffer);
			}
			TelteRix.WriteLine(TelteRix.Verbosity.FULL, " OK");
			return true;
		}

		/// <summary>
		/// The ".chk" file lives next to the extracted content and is named after the archive. The
		/// old list is read first and counts only if the archive's write time still matches. The
		/// file is then rewritten from scratch. Every extracted entry and the ".chk" file are added
		/// to extractedContent so that the cleanup pass keeps them.
		/// </summary>
		void DecompressArchive(string hmiFile, string targetDir, Dictionary<string, string> extractedContent, byte[] buff)
		{
			ShowProgressUI(MSG_DECOMPRESSING_DESIGN_ + Path.GetFileName(hmiFile), null);
			
			TelteRix.WriteLine("Decompress " + hmiFile + " to " + targetDir);
			
			string chkFile = Path.Combine(targetDir, Path.GetFileName(hmiFile) + ".chk");
			DateTime zipFileTimeStamp = File.GetLastWriteTime(hmiFile);

			List<KeyValuePair<long, string>> checkList = ReadContentList(chkFile, zipFileTimeStamp);

			using (StreamWriter checkWriter = new StreamWriter(chkFile, false, System.Text.Encoding.UTF8)) {
				checkWriter.WriteLine(zipFileTimeStamp.Ticks.ToString());

				ICSharpCode.SharpZipLib.Zip.ZipFile theZipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(hmiFile);

				try {
					double p = 0;
					// Progress is shown before each entry is handled. Four entries give 0, 25, 50
					// and 75.
					double step = 100.0 / theZipFile.Count;

					foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry z in theZipFile) {
						UpdateProgressUI((int)p, z.Name);
						if (z.IsFile) {
							bool doExtract = true;
							string entry = GetTargetFile(z, targetDir);
							if (entry == null) {
								TelteRix.WriteLine(TelteRix.Verbosity.ERROR, "Skipping entry outside target folder: " + z.Name);
								p += step;
								continue;
							}

							// Extraction is skipped only for a listed entry whose file exists and
							// whose write time equals the recorded FILETIME. Unlisted entries, or
							// all entries when checkList is null, are always extracted.
							if (checkList != null)
								for (int i = 0; i < checkList.Count; i++) {
									if (string.Compare(checkList[i].Value, z.Name, StringComparison.OrdinalIgnoreCase) == 0) {
										doExtract = !(File.Exists(entry) && File.GetLastWriteTime(entry).ToFileTimeUtc() == checkList[i].Key);
										break;
									}
								}

							if (doExtract)
								ExtractFile(theZipFile.GetInputStream(z), entry, buff);
							
							// The time recorded is the one on disk after extraction. An entry
							// missing from disk is left out of the list, so it is extracted again
							// next time.
							if (File.Exists(entry)) {
								long fileTime = File.GetLastWriteTime(entry).ToFileTimeUtc();
								checkWriter.WriteLine(z.Name + "|" + fileTime.ToString());
								extractedContent[entry] = entry;
							}
						}
						else {
							if (TelteRix.IsLogging(TelteRix.Verbosity.FULL))
								TelteRix.WriteLine("Skipping {0}", z.Name);
						}
						p += step;
					}
					TelteRix.WriteLine(TelteRix.Verbosity.FULL, "Done");
				}
				finally {
					if (theZipFile != null)
						theZipFile.Close();
				}
			}
			extractedContent.Add(chkFile, chkFile);
		}

		/// <summary>
		/// Fetches an archive into targetDir and records the local paths it keeps in allContent. It
		/// then extracts the archive, loads the ".tgm" file with the same base name and checks its
		/// version. Any failure throws, which LoadDesignAndStartPolling catches.
		/// </summary>
		TGM GetHmiFile(string remoteFileName, string targetDir, Dictionary<string, string> allContent, byte[] buff, int fileSize)
		{
			if (remoteFileName == "") {
				throw new Exception(string.Format("No HMI File on Motion Coordinator"));
			}

			TelteRix.WriteLine("Obtaining file {0} ...", remoteFileName);
			
			// Make force the drive to be used
			if (remoteFileName.IndexOf(':') < 0)
				remoteFileName = "RAM:" + remoteFileName;

			int ic = remoteFileName.IndexOf(':');
			string fileName = ic >= 0 ? remoteFileName.Substring(ic + 1) : remoteFileName;

			ShowProgressUI(MSG_DOWNLOADING_DESIGN_ + remoteFileName, null);

			TECPErrorCode result = TECPErrorCode.NO_ERROR;

			fileName = Path.Combine(targetDir, fileName);
			
			uint existingFileCrc = HMICrc.Get(fileName, true);
			DateTime lastTime = File.Exists(fileName) ? File.GetLastWriteTime(fileName) : DateTime.MinValue;

			bool file_obtained = false;
			bool contentUpdated = false;

			// A non-zero existing CRC turns on the CRC comparison in FileGet. Only its low 16 bits
			// are passed.
			int currentCrc = (ushort)existingFileCrc;

			string error;
			result = m_TECPClient.FileGet(existingFileCrc != 0, ref currentCrc, remoteFileName, fileName,
			                              out file_obtained, this, TECPClient.SyncMode.SYNC_TIMEOUT, m_Config.Timeout, out error);
			if (result != TECPErrorCode.NO_ERROR)
				throw new Exception(string.Format("Obtaining {0} failed: ({1}) {2}", remoteFileName, result, error));
			
			ushort actualFileCrc;
			if (file_obtained) {
				// Now check the CRC was correct
				if (!Utilities.CalculateFileCrc(fileName, out actualFileCrc) || (ushort)currentCrc != actualFileCrc) {
					throw new Exception("File download error (CRC check failed)");
				}
			}
			
			allContent[fileName] = fileName;

			DateTime updateTime = File.GetLastWriteTime(fileName);
			// A changed write time means new content. In that case 0 is passed to HMICrc.Update
			// instead of the old CRC.
			contentUpdated = lastTime != updateTime;

			if (contentUpdated)
				existingFileCrc = 0;

			string hmiCritFile = HMICrc.Update(fileName, existingFileCrc);
			if (hmiCritFile != null)
				allContent[hmiCritFile] = hmiCritFile;

			DecompressArchive(fileName, targetDir, allContent, buff);

			string tgmFileName = Path.Combine(targetDir, Path.GetFileNameWithoutExtension(fileName) + ".tgm");

			TGM tgmtmp = new TGM();
			TGD.ErrorCode tgmResult = tgmtmp.Load(tgmFileName);

			if (tgmResult != TGD.ErrorCode.NO_ERROR)
				throw new Exception("Error loading TGM file");

			// The major version must match exactly. A newer minor version only shows a warning and
			// then sleeps so the warning can be read: engine minor 3 with TGM minor 5 warns, TGM
			// minor 2 does not.
			if (Constants.ENGINE_VERSION_MAJOR != tgmtmp.MajorVersion)
				throw new Exception(string.Format(MSG_MAJOR_VERSION_MISMATCH, tgmtmp.MajorVersion, tgmtmp.MinorVersion,
				                                  Constants.ENGINE_VERSION_MAJOR, Constants.ENGINE_VERSION_MINOR));

			bool bind_again = false;
			if (Constants.ENGINE_VERSION_MINOR < tgmtmp.MinorVersion) {
				bind_again = true;
				ShowProgressUI(null, string.Format(MSG_MINOR_VERSION_MISMATCH, tgmtmp.MajorVersion, tgmtmp.MinorVersion,
				                                   Constants.ENGINE_VERSION_MAJOR, Constants.ENGINE_VERSION_MINOR));
			}

			// wait a bit so that the warning gets enough chance
			if (bind_again)
				Thread.Sleep(MINOR_VERSION_MISMATCH_DELAY);

			return tgmtmp;
		}

		TECPProgData GetProgData(ArrayList programs, string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			// IndexOf returns -1 when there is no colon, so start becomes 0. "RAM:Lib1.zip"
			// matches a program named "lib1.zip" by exact length, ignoring case.
			int start = name.IndexOf(':') + 1;
			int al = name.Length - start;

			foreach (object item in programs) {
				TECPProgData data = item as TECPProgData;
				if (data != null && al == data.m_Name.Length && string.Compare(data.m_Name, 0, name, start, al, StringComparison.OrdinalIgnoreCase) == 0)
					return data;
			}
			return null;
		}
		
		int GetProgSize(ArrayList programs, string name)
		{
			TECPProgData data = GetProgData(programs, name);
			// A program that is not listed gives a size of 0.
			return data != null ? data.m_CodeSize : 0;
		}

		/// <summary>
		/// Runs as a queued work item, and every page-manager access goes through Invoke. The steps
		/// are: clear the pages, list the programs, fetch the main archive and its libraries,
		/// delete stale files, build pages for each TGM, then resolve references and apply styles.
		/// Last, it reports status, starts polling and the server, and shows the start page.
		/// Shutdown requests end it early. Errors stop polling and trigger a reconnect.
		/// </summary>
		void LoadDesignAndStartPolling(string hmiFile)
		{
			TelteRix.WriteLine("********************** Enter LoadDesignAndStartPolling **********************");
			
			m_Config.Status = JalvadorEngineConfig.TGIStatus.TGI_OK;

			TECPErrorCode result = TECPErrorCode.NO_ERROR;

			// Acquire a streaming licence if neccasary
			DesignLicence lic = new DesignLicence();

			// Cleanup if the last page was loaded
			try {
				if (m_Config.Status != JalvadorEngineConfig.TGIStatus.TGI_OK)
					throw new Exception("TGI configuration invalid");

				// clear all pages from page manager
				this.Invoke(new GenericDelegate(clearPages));
				// The forced collection runs after the old pages are cleared, so their memory is
				// released before the new design loads.
				GC.Collect();

				ArrayList programList = null;

				string error;
				// Get the remote list of files supported on this Coordinator
				result = TECPClient.ListProgs(ref programList, TECPClient.SyncMode.SYNC_TIMEOUT, m_Config.Timeout, out error);
				if (result != TECPErrorCode.NO_ERROR) {
					throw new ApplicationException(string.Format("Getting program list failed: ({0}) {1}", result, error));
				}

				// One buffer is shared by every extraction. designFiles gathers every path to keep
				// in TGDDirectory.
				byte[] buff = new byte[POWER_FORCE];
				Dictionary<string, string> designFiles = new Dictionary<string, string>();

				// load all designs
				m_TGM = GetHmiFile(hmiFile, m_Config.TGDDirectory, designFiles, buff, GetProgSize(programList, hmiFile));

				// get startPage from tgm
				string startPage = m_TGM.getStartPage();
				// get whether we are in legacy textbox mode from tgm
				m_LegacyTextBoxMode = m_TGM.getLegacyTextBoxMode();


				// The poller is created on the first load. On later loads the existing poller is
				// stopped instead.
				if (m_Poller == null)
					m_Poller = new TECPParamBlockPoller(m_Config.Timeout);
				else
					m_Poller.StopPolling();

				// Get any library files specified
				List<string> libs = m_TGM.getLibraries();

				// TGMs for each library
				TGM[] libTgms = new TGM[1 + (libs != null ? libs.Count : 0)];
				// Startup design added as the first element
				libTgms[0] = m_TGM;

				// load all libraries
				if (libs != null) {
					for (int i = 0; i < libs.Count; i++) {
						TECPProgData data = GetProgData(programList, libs[i]);
						if (data != null) {
							// attempt to get the library
							libTgms[i + 1] = GetHmiFile(libs[i], m_Config.TGDDirectory, designFiles, buff, data.m_SourceSize);

							// store this library start page, but only if we don't already have one.
							if (string.IsNullOrEmpty(startPage))
								startPage = libTgms[i + 1].getStartPage();
						}
						else
							throw new ApplicationException("HMI Library not found: " + libs[i]);
					}
				}

				// delete design
				string[] allFiles = Directory.GetFiles(m_Config.TGDDirectory);
				for (int i = 0; i < allFiles.Length; i++)
					if (!designFiles.ContainsKey(allFiles[i])) {
						try {
							Win32.SetFileAttributes(allFiles[i], Win32.FileAttributes.Normal);
							File.Delete(allFiles[i]);
						}
						catch {
							TelteRix.WriteLine(TelteRix.Verbosity.ERROR, "Failed to remove: " + allFiles[i]);
						}
					}

				int st = Environment.TickCount;
				// Load all the pages for all the tgms.
				ShowProgressUI(MSG_BUILDING_PAGES, null);

				int pagesToLoad = 0;
				for (int i = 0; i < libTgms.Length; i++)
					pagesToLoad += libTgms[i].getPageFilesToLoad().Count;

				// The cap of 128 applies to the total number of pages across the main design and
				// all libraries.
				if (pagesToLoad > 128)
					throw new ApplicationException(string.Format("Up to {0} pages can be loaded only ({1} detected)",
					                                             128, pagesToLoad));

				// keep track of pages already load, for the benefit of libs looking @ the design name
				List<string> done = new List<string>();

				// load pages for each TGM
				for (int i = 0; i < libTgms.Length; i++) {
					if (libTgms[i] != null) {
						// Check if shutdown is pending
						if (m_WorkQueue.ShutdownRequested)
							return;

						// Check if the engine connection is still valid
						if (!m_TECPClient.m_connected)
							throw new ApplicationException("Disconnected while loading TGM file");

						// Load the pages    
						List<string> pageFiles = libTgms[i].getPageFilesToLoad();
						if (pageFiles.Count > 0) {
							// A licence is acquired for each TGM that has pages. A TGM with an
							// EcdAuthority fails the load when no valid licence results.
							lic.Acquire(libTgms[i], Program.DISK_NAME, m_Config.EcdOptions);

							if (!string.IsNullOrEmpty(libTgms[i].EcdAuthority) && !lic.IsValid)
								throw new ApplicationException(
									string.Format("No valid licence found for authority '{0}'", libTgms[i].EcdAuthority));

							int j = 0;

							// This is integer division. Three pages give a step of 33, so progress
							// shows 0, 33 and 66, and it restarts for each TGM.
							double step = pageFiles.Count > 0 ? 100 / pageFiles.Count : 100;

							foreach (string pageFile in pageFiles) {
								// Check if shutdown is pending
								if (m_WorkQueue.ShutdownRequested)
									return;

								// Check if the engine connection is still valid
								if (!m_TECPClient.m_connected)
									throw new ApplicationException("Disconnected while loading pages");


								if (TelteRix.IsLogging(TelteRix.Verbosity.FULL))
									TelteRix.WriteLine("Loading page from {0}", pageFile);

								string shortName = Path.GetFileNameWithoutExtension(pageFile);
								
								UpdateProgressUI((int)(j * step), shortName);

								int pageLoadTime = Environment.TickCount;
								try {
									if (!done.Contains(pageFile)) {
										this.Invoke(m_SetupPageDelegate, new object[]{j, pageFile, libTgms[i].DefaultPropertySetters, lic.Handle});
										done.Add(pageFile);
									}
								}
								catch (Exception ex) {
									throw new ApplicationException(string.Format("Error occurred while setting up page: {0}", ex.Message));
								}
								// j also advances for skipped duplicates, so later pages keep
								// their positions in the index.
								j++;
								if (TelteRix.IsLogging(TelteRix.Verbosity.FULL))
									TelteRix.WriteLine("Page {0} loaded in {1} sec", pageFile, (Environment.TickCount - pageLoadTime) / 1000.0);
							}
						}
					}
				}

				if (TelteRix.IsLogging(TelteRix.Verbosity.FULL))
					TelteRix.WriteLine("===>All pages loaded in {0:F2} sec",
					                     (Environment.TickCount - st) / 1000.0);

				// must be inside Invoke because it will access PageManager, which is associated with MainUIThreadController
				this.Invoke(new GenericDelegate(
					            delegate {
					ShowProgressUI("Resolving references", null);
					m_PageManager.ResolveReferences(
						delegate(int per) {
							UpdateProgressUI(per, null);
							return !m_WorkQueue.ShutdownRequested;
						});
						
						m_PageManager.ApplyStyles();
					}));

				if (m_WorkQueue.ShutdownRequested) {
					return;
				}

				// Check if the engine connection is still valid
				if (!m_TECPClient.m_connected)
					throw new ApplicationException("Disconnected after loading pages");

				// The handler is copied to a local before the null check and invoked on the UI
				// thread.
				EventHandler eh = LockScreenNotice;
				if (eh != null)
					this.Invoke(eh);

				ComponentMetadata.ClearPropertyCache();

				// Show the pages
				result = m_TECPClient.CurrentStatus(0, 2, "", TECPClient.SyncMode.ASYNC, 0, out error);
				if (result != TECPErrorCode.NO_ERROR) {
					TelteRix.WriteLine("Setting current status to page loaded failed: ({0}) {1}", result, error);
				}

				TelteRix.WriteLine("File obtained");

				// Start polling the host for data
				m_Poller.StartPolling(null);

				// And start the server to process requests from the Host        
				m_TECPClient.ServerStart(m_Config.LocalAddress, m_Config.ServerPort, m_Config.TGDDirectory);

				// Check which application is requested.
				result = m_TECPClient.CurrentStatus(0, 3, "", TECPClient.SyncMode.ASYNC, 0, out error);
				if (result != TECPErrorCode.NO_ERROR) {
					TelteRix.WriteLine("Setting current status to running failed: ({0}) {1}", result, error);
				}

				// The start page name is turned into a page ID, falling back to the first page. It
				// becomes null when no page exists.
				if (!string.IsNullOrEmpty(startPage)) {
					Page page = m_PageManager.GetPage(startPage, 0, -1);
					if (page == null)
						page = m_PageManager.GetFirstPage();
	            		
					startPage = page != null ? page.PageID : null;
				}

				ShowPageManager(startPage);
			}

			catch (Exception ex) {
				// Waits up to 30 × 100 ms, about 3 seconds, for pending UI commands. It reconnects
				// only when no reconnect is already under way and no shutdown is requested.
				TelteRix.WriteLine(ex);
				ShowMessageUI(MSG_LOAD_ERROR + ex.Message, false);

				// stop  polling engine
				if (m_Poller != null)
					m_Poller.StopPolling();

				// try to connect to the server again
				if (!m_TECPClient.IsReconnecting) {
					// pause waiting for ongoing UI commands
					for (int i = 0; i < 30 && !m_WorkQueue.ShutdownRequested; i++)
						System.Threading.Thread.Sleep(100);

					if (!m_WorkQueue.ShutdownRequested)
						m_TECPClient.Reconnect(this);
				}
			}

			finally {
				// The licence is released on every path, including the early returns on shutdown.
				lic.Release();
				TelteRix.WriteLine("********************** Exit LoadDesignAndStartPolling **********************");
			}
		}

		#region ITECPFileTransCallback Members

		///<summary>
		/// Called when a block of IO has completed
		/// <param name="z_Filename">The file within which we are blocking</param>
		/// <param name="z_Number">The block number we are on</param>
		/// <param name="z_FileSize">The total ammount of data to transfer</param>
		/// <param name="z_BlockSize">The block number we are on</param>
		/// </summary>
		public
		void OnBlockTransfer(string z_Filename, int z_Number, int z_FileSize, int z_BlockSize)
		{
			// A non-zero z_FileSize starts a new transfer, resetting the total and the counter.
			// Later calls add z_BlockSize. With a size of 10000 and blocks of 1000, progress reads
			// 10, 20 and so on. A size of 0 reports 0.
			if (z_FileSize != 0) {
				// Set the total number of bytes to be transferred in this operation
				m_FileBytesTransferred = z_BlockSize;
				m_FileSize = z_FileSize;
			}
			else
				m_FileBytesTransferred += z_BlockSize;
			
			UpdateProgressUI((m_FileSize > 0 ? 100 * m_FileBytesTransferred / m_FileSize : 0), z_Filename);
		}

		#endregion
	}
}
