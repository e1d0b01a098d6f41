using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Jalvador.CommunicationsLibrary
{
    // A repository for common elements used in handling system software
    internal class SytemSoftware
    {
        FileHeader fileHeader = null;
        OptionalFileHeader optionalFileHeader = null;
        List<Section> section = null;

        HardwareInterface port = null;

        #region Section
        /// <summary>
        /// total number of sections
        /// </summary>
        public Int32 sections
        {
            // Valid only after Read has succeeded; before that the list is null.
            get { return (section.Count); }
        }

        /// <summary>
        /// size, in bytes, of the i-th section
        /// </summary>
        public UInt32 sectionSize(Int32 i)
        {
            // For TMS files this is the header's word count, while sectionData holds four times as
            // many bytes.
            return (section[i].dataSize);
        }

        /// <summary>
        /// physical address of the i-th section
        /// </summary>
        public UInt32 sectionAddress(Int32 i)
        {
            return (section[i].physicalAddress);
        }

        /// <summary>
        /// raw data of the i-th section
        /// </summary>
        public byte[] sectionData(Int32 i)
        {
            return (section[i].data);
        }

        /// <summary>
        /// section name of the i-th section
        /// </summary>
        public string sectionName(Int32 i)
        {
            return (section[i].name);
        }

        /// <summary>
        /// the file is in TMS format in which the high bytes are in low memory
        /// </summary>
        public bool isTMS
        {
            get { return (fileHeader.isTMS); }
        }

        /// <summary>
        /// the file is in MIPS format in which the high bytes are in high memory
        /// </summary>
        public bool isMIPS
        {
            get { return (fileHeader.isMIPS); }
        }

        /// <summary>
        /// the file is in ARM11 format in which the high bytes are in high memory
        /// </summary>
        public bool isARM11
        {
            get { return (fileHeader.isARM11); }
        }

        /// <summary>
        /// version stamp from the optional header, -1 for none
        /// </summary>
        public Int32 versionStamp
        {
            get 
            {
                // -1 means there is no optional header. A real stamp is never negative because it
                // comes from an unsigned 16-bit field.
                if (optionalFileHeader == null)
                {
                    return (-1);
                }
                else
                {
                    return (optionalFileHeader.versionStamp);
                }
            }
        }
        #endregion

        /// <summary>
        /// The port is used only to raise read errors as events.
        /// </summary>
        public SytemSoftware(HardwareInterface port)
        {
            this.port = port;
        }

        /// <summary>
        /// Read the C-Source System Software file into memory.
        /// 
        /// </summary>
        /// <param name="system_software_file">name of COFF file to read</param>
        /// <returns>true if success, false if failure</returns>
        public bool Read(String system_software_file)
        {
            COFF coff = new COFF();
            // COFF is tried first. A file that fails COFF in any way is read again as a plain
            // binary image.
            if (coff.Read(port, system_software_file))
            {
                fileHeader = coff.fileHeader;
                optionalFileHeader = coff.optionalFileHeader;
                section = coff.section;

                return (true);
            }

            Binary binary = new Binary();
            // The binary reader accepts any file that can be opened, so the unknown-format message
            // is raised only when that fails too.
            if (binary.Read(port, system_software_file))
            {
                fileHeader = binary.fileHeader;
                // Binary images carry no optional header, so versionStamp reports -1 for them.
                optionalFileHeader = null;
                section = binary.section;

                return (true);
            }

            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, 
                                String.Format(Properties.Resources.ErrUnknownFormat)));
            return (false);
        }

        #region SystemSoftwareFormats
        /// <summary>
        /// Common COFF format
        /// </summary>
        class COFF
        {
            // sFileHeader.data.flags values
            const UInt32 F_RELFLG = 0x0001;	/* relocation entries stripped */
            const UInt32 F_EXEC = 0x0002;	/* file is executable  */
            const UInt32 F_LNNO = 0x0004;	/* line numbers stripped */
            const UInt32 F_LSYMS = 0x0008;	/* local symbols stripped */
            const UInt32 F_VERS = 0x0010;   /* version stamp header present */
            const UInt32 F_LITTLE = 0x0100; /* is little-endian */

            // sSectionHeader.data.flags values
            // sSectionHeader.data.flags types
            const UInt32 STYP_REG = 0x00000000;		/* regular segment */
            const UInt32 STYP_DSECT = 0x00000001;	/* dummy segment */
            const UInt32 STYP_NOLOAD = 0x00000002;	/* no-load segment */
            const UInt32 STYP_GROUP = 0x00000004;	/* grouped section formed of
						     input sections */
            const UInt32 STYP_COPY = 0x00000010;	/* copy section */
            const UInt32 STYP_TEXT = 0x00000020;	/* section defalts to text */
            const UInt32 STYP_DATA = 0x00000040;	/* section defalts to data */
            const UInt32 STYP_BSS = 0x00000080;		/* section defalts to bss */
            /* The special symbol `.align' is used to specify that a section contains
               instructions that must be packed to be executable. A .align
               section consists of 256 consecutive bytes of alignment information.
               Running a .align section through dld packs the instructions. */
            const UInt32 STYP_ALIGN = 0x00000F00;
            const UInt32 STYP_BLOCK = 0x00001000;   /* Custom block size */

            /// <summary>
            /// the file header
            /// </summary>
            public COFF_FileHeader fileHeader = null;

            /// <summary>
            /// the optional part of the file header
            /// </summary>
            public COFF_OptionalFileHeader optionalFileHeader = null;

            /// <summary>
            /// the list of sections in the file
            /// </summary>
            public List<Section> section = null;

            /// <summary>
            /// Read an File containing System Software
            /// </summary>
            /// <param name="system_software_file">name of COFF file to read</param>
            /// <returns>true if success, false if failure</returns>
            public bool Read(HardwareInterface port, string system_software_file)
            {
                System.IO.BinaryReader br = null;

                try
                {
                    // Open failures are reported as events and return false before any header is
                    // read.
                    br = new System.IO.BinaryReader(new System.IO.FileStream(system_software_file, System.IO.FileMode.Open, System.IO.FileAccess.Read));
                }
                catch (System.Exception e)
                {
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, e.Message));
                    return false;
                }

                bool success = false;

                fileHeader = new COFF_FileHeader();
                if (fileHeader.Read(port, br))
                {
                    // The optional header is read only when the file header gives it a nonzero
                    // size; otherwise optionalFileHeader stays null and versionStamp reports -1.
                    if (fileHeader.sizeofOptionalHeader > 0)
                    {
                        // The port is passed in so a magic-number mismatch can be reported as an
                        // event.
                        optionalFileHeader = new COFF_OptionalFileHeader(port);
                        if (optionalFileHeader.Read(fileHeader, br) == false) goto Cleanup;
                    }

                    section = new List<Section>();

                    // The loop runs numberOfSections times; zero sections gives an empty list and
                    // still succeeds.
                    for (Int32 i = 0; i < fileHeader.numberOfSections; ++i)
                    {
                        COFF_Section section_data = new COFF_Section(port);

                        // Any section that fails to read fails the whole file, even if earlier
                        // sections were already added to the list.
                        if (section_data.Read(fileHeader, br) == false) goto Cleanup;

                        // disregard any section without data
                        if (section_data.hasData)
                        {
                            section.Add(section_data);
                        }
                    }

                    success = true;
                }

            // Every path after the file is opened reaches here, so the reader is closed on both
            // success and failure.
            Cleanup:

                br.Close();
                return (success);
            }

            /// <summary>
            /// The file's header from the start of the file
            /// </summary>
            public class COFF_FileHeader : FileHeader
            {
                /// <summary>
                /// The organization within the file's header
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                struct Data
                {
                    /// <summary>
                    /// Fields are read in file order with Pack = 1, so their order and sizes must
                    /// match the file exactly.
                    /// </summary>
                    public UInt16 magicNumber;      // magic number
                    public UInt16 sectionHeaders;   // number of section headers
                    public UInt32 timeDate;         // time and date stamp, indicates when file was created
                    public UInt32 symbolTableFilePointer;// file pointer to symbol table
                    public UInt32 smbolTableEntries;// number of entries in symbol table
                    public UInt16 sizeOfOptionalHeader;// size of optional header in bytes
                    public UInt16 flags; // Flags
                }

                /// <summary>
                /// Processor magic numbers in the first two bytes of the file header; only these
                /// three are accepted.
                /// </summary>
                enum MagicNumber : Int32
                {
                    TMS = 0x0093,    // 147 the TMS320 & TMS470 processor magic number 
                    MIPS = 0x0166,   // 358 the MIPS4 processor magic number
                    ARM11 = 0x0A00,  // 2560 the ARM11 processor magic number
                };

                Data data;

                public Int32 numberOfSections
                {
                    get { return (data.sectionHeaders); }
                }

                public Int32 sizeofOptionalHeader
                {
                    get { return (data.sizeOfOptionalHeader); }
                }

                public bool isMIPS
                {
                    get { return ((UInt16)MagicNumber.MIPS == data.magicNumber); }
                }

                public bool isTMS
                {
                    get { return ((UInt16)MagicNumber.TMS == data.magicNumber); }
                }

                public bool isARM11
                {
                    get { return ((UInt16)MagicNumber.ARM11 == data.magicNumber); }
                }

                /// <summary>
                /// Read the file's header from the start of the file
                /// </summary>
                public bool Read(HardwareInterface port, System.IO.BinaryReader br)
                {
                    // The packed header is 20 bytes; a file shorter than that is rejected.
                    Byte[] raw = br.ReadBytes(System.Runtime.InteropServices.Marshal.SizeOf(typeof(Data)));
                    if (raw.Length < System.Runtime.InteropServices.Marshal.SizeOf(typeof(Data)))
                    {
                        return (false);
                    }

                    // The buffer is pinned so its address stays fixed while PtrToStructure copies
                    // from it, and it is freed right after the copy.
                    System.Runtime.InteropServices.GCHandle pinnedPacket = System.Runtime.InteropServices.GCHandle.Alloc(
                        raw, GCHandleType.Pinned);

                    // pinnedPacket.AddrOfPinnedObject()) exposes a block of memory matching the structure.
                    data = (Data)System.Runtime.InteropServices.Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(),
                              typeof(Data));

                    pinnedPacket.Free(); // force free immediately to avoid mem leak

                    // Only the three known processor magic numbers are accepted. Any other value
                    // returns false without an event, which lets Read fall back to the binary
                    // format.
                    switch (data.magicNumber)
                    {
                        case (UInt16)MagicNumber.TMS:
                        case (UInt16)MagicNumber.MIPS:
                        case (UInt16)MagicNumber.ARM11:
                            return (true);

                        default:
                            return (false);
                    }
                }
            }

            /// <summary>
            /// the optional part of a file's header
            /// </summary>
            public class COFF_OptionalFileHeader : OptionalFileHeader
            {
                HardwareInterface port = null;

                /// <summary>
                /// The organization within the optional part of a file's header
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                struct Data
                {
                    public UInt16 magicNumber;      // magic number
                    public UInt16 versionStamp;
                    public UInt32 sizeOf_text;
                    public UInt32 sizeOf_data;
                    public UInt32 sizeOf_bss;
                    public UInt32 textAddress;
                    public UInt32 entryPoint;
                    public UInt32 dataAddress;
                }

                /// <summary>
                /// Optional-header magic numbers; MIPS and ARM11 share one value.
                /// </summary>
                enum MagicNumber : Int32
                {
                    TMS = 0x0108,           // 264 the TMS optional header magic number
                    MIPS_or_ARM11 = 0x010B, // 267 the MIPS or ARM11 optional header magic number
                };

                Data data;

                public Int32 versionStamp
                {
                    // The stamp is widened from UInt16, so it is always between 0 and 65535.
                    get { return ((Int32)data.versionStamp); }
                }

                public COFF_OptionalFileHeader(HardwareInterface port)
                {
                    this.port = port;
                }

                /// <summary>
                /// Read the optional part of a header
                /// </summary>
                public bool Read(FileHeader fileHeader, System.IO.BinaryReader br)
                {
                    // Exactly sizeofOptionalHeader bytes are consumed, even when this is more than
                    // the 28-byte structure, so the stream always lands on the first section
                    // header. A size smaller than the structure fails.
                    Byte[] raw = br.ReadBytes(fileHeader.sizeofOptionalHeader);
                    if (raw.Length < System.Runtime.InteropServices.Marshal.SizeOf(typeof(Data)))
                    {
                        return (false);
                    }

                    System.Runtime.InteropServices.GCHandle pinnedPacket = System.Runtime.InteropServices.GCHandle.Alloc(
                        raw, GCHandleType.Pinned);

                    // pinnedPacket.AddrOfPinnedObject()) exposes a block of memory matching the structure.
                    data = (Data)System.Runtime.InteropServices.Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(),
                              typeof(Data));

                    pinnedPacket.Free(); // force free immediately to avoid mem leak

                    // The optional header's magic number must agree with the processor named in
                    // the file header: 0x0108 only with TMS, and 0x010B only with MIPS or ARM11.
                    switch (data.magicNumber)
                    {
                        case (UInt16)MagicNumber.TMS:
                            if (fileHeader.isTMS)
                            {
                                break;
                            }
                            else
                            {
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, 
                                                    String.Format(Properties.Resources.ErrOptionFileHeaderIsTMSButFileHeaderIsNot, data.magicNumber)));
                                return (false);
                            }

                        case (UInt16)MagicNumber.MIPS_or_ARM11:
                            if (fileHeader.isMIPS || fileHeader.isARM11)
                            {
                                break;
                            }
                            else
                            {
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message,
                                                    String.Format(Properties.Resources.ErrOptionFileHeaderIsMIPSOrARM11ButFileHeaderIsNot, data.magicNumber)));
                                return (false);
                            }

                        default:
                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message,
                                                String.Format(Properties.Resources.ErrInvalidMagicNumber_0_, data.magicNumber)));
                            return (false);
                    }

                    return (true);
                }
            }

            /// <summary>
            /// A File's section with a Section Header and Section Data
            /// </summary>
            public class COFF_Section : Section
            {
                HardwareInterface port = null;

                SectionHeader header = null;

                /// <summary>
                /// raw data from the file
                /// </summary>
                public byte[] data
                {
                    get;
                    private set;
                }

                /// <summary>
                /// indicates if there is data in the file
                /// </summary>
                public bool hasData
                {
                    // Data is set only when the section header reports data and the read
                    // succeeded, so null marks a skipped or empty section.
                    get { return (null != data); }
                }

                /// <summary>
                /// the size of the data within the file
                /// </summary>
                public UInt32 dataSize
                {
                    get { return (header.dataSize); }
                }

                /// <summary>
                /// the (string) name the data within the file
                /// </summary>
                public string name
                {
                    get;
                    private set;
                }

                /// <summary>
                /// the physical address of the data within the file
                /// </summary>
                public UInt32 physicalAddress
                {
                    get { return (header.physicalAddress); }
                }

                /// <summary>
                /// the offset of the data within the file
                /// </summary>
                public UInt32 rawDataPointer
                {
                    get { return (header.rawDataPointer); }
                }

                public COFF_Section(HardwareInterface port)
                {
                    this.port = port;
                }

                /// <summary>
                /// Read a section's header and data
                /// </summary>
                public bool Read(FileHeader fileHeader, System.IO.BinaryReader br)
                {
                    // read the header for this section
                    header = new SectionHeader(port);
                    if (header.Read(fileHeader, br) == false) 
                    {
                        return (false);
                    }

                    // The name is a fixed 8-byte field, so shorter names are padded; nulls, spaces
                    // and tabs are trimmed from both ends.
                    name = CommunicationsPort.GetEncoding().GetString(header.sectionName).Trim(new char[] { '\0', ' ', '\t' });

                    // read the data for this section
                    if (header.hasData)
                    {
                        // The stream sits just after this section header. It is restored after the
                        // data is read so the next section header is read from the right place,
                        // since the headers follow each other in the file.
                        Int64 position = br.BaseStream.Position;// save the current position

                        // For TMS files the section size counts 32-bit words, not bytes, so the
                        // byte length is four times it; a size of 0x100 reads 1024 bytes. Other
                        // processors count bytes directly.
                        UInt64 length = (UInt64)header.dataSize * (UInt64)(fileHeader.isTMS ? 4 : 1);
                        // The product is kept in UInt64 so a size near UInt32.MaxValue times four
                        // cannot wrap. The length must fit Int32 for ReadBytes, and the data must
                        // end within the file, or the section fails.
                        if ((length > (UInt64)Int32.MaxValue) ||
                            ((UInt64)header.rawDataPointer + length > (UInt64)br.BaseStream.Length))
                        {
                            return (false);
                        }

                        // move to the new section
                        br.BaseStream.Seek(header.rawDataPointer, System.IO.SeekOrigin.Begin);

                        //read the data for this section
                        Byte[] raw = br.ReadBytes((System.Int32)length);

                        // return to the spot within the file
                        br.BaseStream.Seek(position, System.IO.SeekOrigin.Begin);

                        // A short read means the file ended early, and the whole section fails.
                        if ((UInt64)raw.Length != length)
                        {
                            return (false);
                        }

                        data = raw;

                        // Reverses each group of four bytes so TMS words become little-endian;
                        // bytes 11 22 33 44 become 44 33 22 11. The length is always a multiple of
                        // four here because it was built as dataSize times four, so the loop never
                        // runs past the end.
                        if (fileHeader.isTMS)
                        {
                            position = 0;
                            while (position < System.Linq.Enumerable.Count(data))
                            {
                                Byte scratch;

                                // replace with little-endian
                                scratch = data[position + 0];
                                data[position + 0] = data[position + 3];
                                data[position + 3] = scratch;

                                scratch = data[position + 1];
                                data[position + 1] = data[position + 2];
                                data[position + 2] = scratch;

                                position += 4;
                            }
                        }
                    }

                    return (true);
                }

                private class SectionHeader
                {
                    HardwareInterface port = null;

                    [StructLayout(LayoutKind.Sequential, Pack = 1)]
                    struct Data
                    {
                        // A word-aligned array of readable characters naming this section.  
                        // If Pos, the section name overflowed, and its name is found in the object file's String Table padded with nulls.  
                        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                        public Byte[] sectionName;

                        public UInt32 physicalAddress;      // this section's physical address
                        public UInt32 virtualAddress;       // this section's virtual address
                        public UInt32 sizeOfSection;        // this section size in bytes
                        public UInt32 rawDataFilePointer;   // this section's offset within the file.  If 0, there is no Raw Data in the file
                        public UInt32 relocationDataFilePointer;// this section's offset to relocation table.  If 0, this section contains no relocation table.
                        public UInt32 lineNumberFilePointer;// this section's offset to entries in the object file's Line #'s section.  If 0, no Line #'s are present.
                        public UInt16 relocationEntries;    // this section's number or relocation entries.  If 0, there are no relocation entries for this segment.
                        public UInt16 lineNumberEntries;    // this section's number of entries in the Line #'s table.  If 0, there are no line number entries for this section.
                        public UInt16 flags;                // least significant byte said to be used in connection with a DMA controller
                        public Byte reserved;               // ignored
                        public Byte memoryPage;             // Page address for TMS320C4x compiler memory models
                    };

                    SectionHeader.Data data;

                    /// <summary>
                    /// indicates that the section contains data
                    /// </summary>
                    public bool hasData 
                    {
                        // A section is kept only when it is flagged as text or data and has a
                        // nonzero size. Sections without those flags, or with size zero, keep a
                        // null data array and are dropped by the caller.
                        get
                        {
                            // when there is no data in the section then either loading is not done
                            // or there is not data at all
                            if ((0 != (data.flags & (STYP_TEXT | STYP_DATA))) &&    // data flags and
                                (0 != dataSize))                                    // size
                            {
                                return (true);
                            }
                            else
                            {
                                return (false);
                            }
                        }
                    }

                    /// <summary>
                    /// the size of the section data
                    /// </summary>
                    public UInt32 dataSize 
                    {
                        get { return (data.sizeOfSection); }
                    }

                    /// <summary>
                    /// the ASCII name of the section
                    /// </summary>
                    public Byte[] sectionName
                    {
                        get { return (data.sectionName); }
                    }

                    public UInt32 physicalAddress
                    {
                        get { return (data.physicalAddress); }
                    }

                    public UInt32 rawDataPointer
                    {
                        get { return (data.rawDataFilePointer); }
                    }

                    /// <summary>
                    /// Constructor to assure access to the port
                    /// </summary>
                    /// <param name="port"></param>
                    public SectionHeader(HardwareInterface port)
                    {
                        this.port = port;
                    }

                    /// <summary>
                    /// Read the section's header
                    /// </summary>
                    public bool Read(FileHeader fileHeader, System.IO.BinaryReader br)
                    {
                        // The packed section header is 40 bytes; a shorter remainder fails the
                        // read.
                        Byte[] raw = br.ReadBytes(System.Runtime.InteropServices.Marshal.SizeOf(typeof(Data)));
                        if (raw.Length < System.Runtime.InteropServices.Marshal.SizeOf(typeof(Data)))
                        {
                            return (false);
                        }

                        System.Runtime.InteropServices.GCHandle pinnedPacket = System.Runtime.InteropServices.GCHandle.Alloc(
                            raw, GCHandleType.Pinned);

                        // pinnedPacket.AddrOfPinnedObject()) exposes a block of memory matching the structure.
                        data = (Data)System.Runtime.InteropServices.Marshal.PtrToStructure(
                                pinnedPacket.AddrOfPinnedObject(), typeof(Data));

                        pinnedPacket.Free(); // force free immediately to avoid mem leak

                        return (true);
                    }
                }
            }

            private enum SectionType : Int32
            {
                header,
                optional_header,
                section_header,
                section_data,
                line_number,
                symbol_table,
                string_table,
            }
        }

        /// <summary>
        /// Binary Format
        /// </summary>
        class Binary
        {
            /// <summary>
            /// the file header
            /// </summary>
            public Binary_FileHeader fileHeader = null;

            /// <summary>
            /// the list of sections in the file
            /// </summary>
            public List<Section> section = null;

            /// <summary>
            /// Read an File containing binary data
            /// </summary>
            /// <param name="system_software_file">name of binary file to read file to read</param>
            /// <returns>true if success, false if failure</returns>
            public bool Read(HardwareInterface port, string system_software_file)
            {
                fileHeader = new Binary_FileHeader();
                section = new List<Section>();

                Binary_Section section_data = new Binary_Section();

                // The single section is named after the file name without its extension.
                section_data.name = System.IO.Path.GetFileNameWithoutExtension(system_software_file);

                try
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(system_software_file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        using (System.IO.BinaryReader br = new System.IO.BinaryReader(fs))
                        {
                            // The whole file is read as one section.
                            section_data.data = br.ReadBytes((Int32)fs.Length);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, e.Message));
                    return (false);
                }

                // An empty file gives no sections, yet the read still reports success.
                if (section_data.hasData)
                {
                    section.Add(section_data);
                }

                return (true);
            }

            /// <summary>
            /// File header of binary format
            /// </summary>
            public class Binary_FileHeader : FileHeader
            {
                public Int32 numberOfSections
                {
                    // A binary image always describes exactly one section.
                    get { return (1); }
                }

                public Int32 sizeofOptionalHeader
                {
                    get { return (0); }
                }

                public bool isMIPS
                {
                    get { return (false); }
                }

                public bool isTMS
                {
                    // Binary images are never byte-swapped, because every processor flag is false.
                    get { return (false); }
                }

                public bool isARM11
                {
                    get { return (false); }
                }
            }

            /// <summary>
            /// no optional header for binary format
            /// </summary>
            public class Binary_OptionalFileHeader : OptionalFileHeader
            {
                public Int32 versionStamp
                {
                    get { return (0); }
                }
            }

            /// <summary>
            /// one and only one section for binary format
            /// </summary>
            public class Binary_Section : Section
            {
                public bool hasData
                {
                    // An image has data when its array is non-null and non-empty.
                    get { return (0 != dataSize); }
                }

                public UInt32 dataSize
                {
                    get
                    {
                        if (null != data)
                        {
                            return ((UInt32)data.Length);
                        }
                        else
                        {
                            return (0);
                        }
                    }
                }

                public string name 
                {
                    get;
                    set;
                }

                public UInt32 physicalAddress
                {
                    // Binary images always report load address 0.
                    get { return (0); }
                }

                public UInt32 rawDataPointer
                {
                    get { return (0); }
                }

                public Byte[] data
                {
                    get;
                    set;
                }
            }
        }

        /// <summary>
        /// Format common to COFF Format
        /// </summary>
        interface FileHeader
        {
            Int32 numberOfSections { get; }
            Int32 sizeofOptionalHeader { get; }

            /// <summary>
            /// Indicates if the file is in MIPS format
            /// </summary>
            bool isMIPS { get; }

            /// <summary>
            /// Indicate if the file is in TMS format which means that the high bytes are in low memments
            /// </summary>
            bool isTMS { get; }

            /// <summary>
            /// Indicate if the file is in ARM11 format which means that the high bytes are in high memments
            /// </summary>
            bool isARM11 { get; }
        }

        /// <summary>
        /// Optional Format common to COFF Format
        /// </summary>
        interface OptionalFileHeader
        {
            Int32 versionStamp { get; }
        }

        /// <summary>
        /// Section Format common to COFF Format
        /// </summary>
        interface Section
        {
            bool hasData { get; }
            UInt32 dataSize { get; }
            string name { get; }
            UInt32 physicalAddress { get; }
            UInt32 rawDataPointer { get; }
            Byte[] data { get; }
        }
        #endregion
    }
}
