/*
 * Turns a task project item into its output form. With an encryption service, the task is loaded
 * and must be compiled. An output item named like the task is created, and the task's file is
 * encrypted into that item's file. The item then gets the task's run settings, the service's
 * encryption group and a 16-bit CRC, and replaces the task in the project under the same Id and
 * group. Without a service, the task is passed to ProjectIO.StripSources and returned itself.
 * _desc fixes the accepted input type and _descOut the produced output type.
 */
using System;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    /// <summary>
    /// IEC program item encryption handler.
    /// </summary>
    public class IECProgramEncryptor : IProjectItemEncryptor
    {
		/// <summary>
		/// Descriptor an item must carry to be accepted; Encrypt compares it by reference and
		/// throws on any other.
		/// </summary>
		private IProjectItemDescriptor _desc;
		/// <summary>
		/// Creates the replacement item and backs OutputType and OutputTypeIconKey.
		/// </summary>
		private IProjectItemDescriptor _descOut;

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
		public IECProgramEncryptor(IProjectItemDescriptor desc, IProjectItemDescriptor descOut)
        {
            _desc = desc;
            _descOut = descOut;
		}
        #endregion

        #region IProjectItemEncryptor Members

        /// <summary>
        /// Encrypt implementation.
        /// </summary>
        /// <summary>
        /// Without an encryption service: the task's copy only has its sources stripped.
        /// </summary>
        public IProjectItem Encrypt(IProjectItem item)
        {
            return Encrypt(item, null);
        }

        public IProjectItem Encrypt(IProjectItem item, IEncryptionService srvc)
        {
            // Both checks throw the same not-supported message: first for a descriptor mismatch,
            // then for an item that is not a ContainerTask.
            if (item.Descriptor != _desc)
                throw new ApplicationException(Localizable.StrNotSupportedType);

            ContainerTask task = item as ContainerTask;
            if (task == null)
                throw new ApplicationException(Localizable.StrNotSupportedType);

            if (srvc != null)
            {
                // Content is loaded before the compiled check, so an uncompiled task throws before
                // any output item is created.
                if (!task.IsContentLoaded)
                    task.LoadContent();

                if (!task.IsCompiled)
                    throw new ApplicationException("Task must be compiled before it is encrypted.");

                // If no item is created, Encrypt returns null and the project is left unchanged.
                IProjectItem sourceDescriptor = _descOut.CreateProjectItem(task.Project, item.DisplayName, default(ProgramStorage_t));
                if (sourceDescriptor != null)
                {
                    string encFile = sourceDescriptor.FileNameAndPath;

                    // Passed by ref to the service. A non-zero result is cast to ushort and keeps
                    // only its low 16 bits, e.g. 0x1234ABCD gives 0xABCD. Zero falls back to the
                    // serialized task's CRC.
                    uint streamCRC = 0;

                    string srcFile = task.FileNameAndPath;

                    srvc.Encrypt(srcFile, encFile, ref streamCRC, true);

                    IRunnableItem runnable = sourceDescriptor as IRunnableItem;
                    if (runnable != null)
                    {
                        runnable.AutorunProcess = task.AutorunProcess;
                        runnable.IsAutorun = task.IsAutorun;
                        runnable.ProcessAffinity = task.ProcessAffinity;
                    }

                    sourceDescriptor.EncryptionGroup = srvc.EncryptionGroup;

                    // calc crc and set item crc
                    if (streamCRC != 0)
                        sourceDescriptor.EncryptionCRC = (ushort)streamCRC;
                    else
                    {
                        // the serialized task item is crc-computed
                        byte[] tskCRC = _desc.GetSerializedItemCRC(task.ItemName, (XmlElement)null, task.ProjectFolder);
                        // Reads bytes 0 and 1 in machine byte order, so tskCRC must hold at least
                        // two bytes or this throws.
                        sourceDescriptor.EncryptionCRC = BitConverter.ToUInt16(tskCRC, 0);
                    }

                    // replace
                    sourceDescriptor.Id = task.Id;
                    // Project and group are read before the task is removed, so the new item,
                    // already carrying the task's Id, goes into the group the task was in.
                    IProject project = task.Project;
                    IItemGroup group = item.Group;
                    project.RemoveItem(task, true);
                    project.AddItem(sourceDescriptor, new SelectItemGroupInfo(false, group));

                    return sourceDescriptor;
                }
                else
                    return null;
            }
            else
            {
                ProjectIO.StripSources(task);
                return task;
            }
        }

        /// <summary>
        /// InputType implementation.
        /// </summary>
        public IProjectItemDescriptor InputType
        {
            get { return _desc; }
        }

        /// <summary>
        /// OutputType implementation.
        /// </summary>
        public IProjectItemDescriptor OutputType
        {
            get { return _descOut; }
        }

        /// <summary>
        /// OutputTypeIconKey implementation.
        /// </summary>
        public System.Windows.ResourceKey OutputTypeIconKey
        {
            get { return _descOut.IconKey; }
        }

        /// <summary>
        /// NeedsEncryptionGroup implementation.
        /// </summary>
        public bool NeedsEncryptionGroup
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
