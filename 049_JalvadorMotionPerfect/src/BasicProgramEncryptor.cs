/*
 * Replaces a plain BASIC program or library item in a project with an encrypted counterpart.
 * Encrypt checks the item against InputType and asks the overridable CreateItem for an empty
 * OutputType item with the same name and storage. The encryption service then writes the encrypted
 * file into that item's path, and the new item takes the source's place in the project. The two
 * subclasses change only the input and output descriptors and drop the attribute copy, so the swap
 * logic stays shared.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.StartupProgram;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary.StartupProgram.Generators;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Encryptor for plain BASIC programs; the virtual members are the hooks the library encryptors
    /// below override.
    /// </summary>
    public class BasicProgramEncryptor : IProjectItemEncryptor
    {
        /// <summary>
        /// Returns the new encrypted item on success. A null item, or a CreateItem result of null,
        /// gives back the input unchanged. An item whose descriptor is not InputType, or which is
        /// not a Program, throws.
        /// </summary>
        public IProjectItem Encrypt(IProjectItem item, IEncryptionService srvc)
        {
            if (item != null)
            {
                if(item.Descriptor != InputType)
                {
                    throw new ApplicationException(string.Format(StringTable.StrItemOfType_0_IsNotSupported, item.Descriptor.FriendlyName));
                }else if(!(item is Program))
                {
                    throw new ApplicationException(string.Format(StringTable.StrItemOfType_0_IsNotSupported, item.Descriptor.FriendlyName));
                }
                var project = item.Project;
                IProjectItem targetItem = CreateAndEncryptProjectItem(project, item, displayName: item.DisplayName, storage: item.Storage, srvc: srvc);
                if (targetItem != null)
                {
                    // Removal and insertion run inside the DefferPurgeGroups scope, and the group
                    // is read before removal, so the encrypted item is added to the group the
                    // source item left.
                    using (project.DefferPurgeGroups(false))
                    {
                        var g = item.Group;
                        // By this point the encrypted file already exists, written by
                        // CreateAndEncryptProjectItem from the source file.
                        project.RemoveItem(item, false, updateFiles: true);
                        project.AddItem(targetItem, new SelectItemGroupInfo(false, g));
                    }
                    return targetItem;
                }
            }
            return item;
        }

        /// <summary>
        /// Builds the target item first, because its FileNameAndPath is the destination the service
        /// encrypts into; when CreateItem gives null, no file is written and null is returned.
        /// </summary>
        private IProjectItem CreateAndEncryptProjectItem(IProject project, IProjectItem source, string displayName, ProgramStorage_t storage, IEncryptionService srvc)
        {
            
            IProjectItem result = CreateItem(project, displayName, storage);
            if(result != null)
            {
                var resultFile = result.FileNameAndPath;
                // The service fills crc by reference, and only the low 16 bits are kept below: for
                // example, 0x0001ABCD is stored as 0xABCD.
                uint crc = 0;
                var sourceFile = source.FileNameAndPath;
                srvc.Encrypt(sourceFile, resultFile, ref crc, false);
                CopyAttributes(source, result);
                // The encrypted item records the service's encryption group and the checksum so
                // both travel with it.
                result.EncryptionGroup = srvc.EncryptionGroup;
                result.EncryptionCRC = (ushort)crc;
                return result;
            }
            return null;
        }

        protected virtual IProjectItem CreateItem(IProject project, string displayName, ProgramStorage_t storage)
        {
            return NativeProjectItemFactory._cidEBAS.CreateProjectItem(project, displayName, storage);
        }

        /// <summary>
        /// Carries the autorun settings over to the new program; both items must be Program
        /// instances, or the as-casts yield null.
        /// </summary>
        protected virtual void CopyAttributes(IProjectItem source, IProjectItem result) 
        {
            var prResult = result as Program;
            var prSrc = source as Program;
            prResult.AutorunProcess = prSrc.AutorunProcess;
            prResult.IsAutorun = prSrc.IsAutorun;
            prResult.ProcessAffinity = prSrc.ProcessAffinity;
        }

        public virtual IProjectItemDescriptor InputType => NativeProjectItemFactory._cidBAS;

        public virtual IProjectItemDescriptor OutputType => NativeProjectItemFactory._cidEBAS;

        /// <summary>
        /// Not virtual, so it is false for all three encryptors.
        /// </summary>
        public bool NeedsEncryptionGroup => false;

        public virtual ResourceKey OutputTypeIconKey => NativeProjectItemFactory._cidEBAS.IconKey;
    }

    /// <summary>
    /// Encrypts BASIC libraries: maps _cidBAL items to _cidEBAL and copies no attributes.
    /// </summary>
    public class BasicLibraryEncryptor : BasicProgramEncryptor
    {
        /// <summary>
        /// Empty: no autorun attributes are copied for libraries.
        /// </summary>
        protected override void CopyAttributes(IProjectItem source, IProjectItem result)
        {
        }
        protected override IProjectItem CreateItem(IProject project, string displayName, ProgramStorage_t storage)
        {
            return NativeProjectItemFactory._cidEBAL.CreateProjectItem(project, displayName, storage);
        }
        public override IProjectItemDescriptor InputType => NativeProjectItemFactory._cidBAL;

        public override IProjectItemDescriptor OutputType => NativeProjectItemFactory._cidEBAL;

        public override ResourceKey OutputTypeIconKey => NativeProjectItemFactory._cidEBAL.IconKey;
    }

    /// <summary>
    /// Encrypts real-time BASIC libraries: maps _cidRTBL items to _cidERTBL and copies no
    /// attributes.
    /// </summary>
    public class RealTimeBasicLibraryEncryptor : BasicProgramEncryptor
    {
        protected override void CopyAttributes(IProjectItem source, IProjectItem result)
        {
        }
        protected override IProjectItem CreateItem(IProject project, string displayName, ProgramStorage_t storage)
        {
            return NativeProjectItemFactory._cidERTBL.CreateProjectItem(project, displayName, storage: storage);
        }

        public override IProjectItemDescriptor InputType => NativeProjectItemFactory._cidRTBL;

        public override IProjectItemDescriptor OutputType => NativeProjectItemFactory._cidERTBL;

        public override ResourceKey OutputTypeIconKey => NativeProjectItemFactory._cidERTBL.IconKey;
    }
}
