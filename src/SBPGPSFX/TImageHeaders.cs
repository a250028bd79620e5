using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SBPGPSFX
{
	/// <summary>Little-endian reads and writes of the PE header fields.</summary>
	internal static class TImageIO
	{
		public static BinaryReader Reader(Stream S, int Size)
		{
			byte[] Buf = new byte[Size];
			int Done = 0, R;
			// Stream.Read may return fewer bytes than asked, so reading loops. At end of stream it
			// stops early and the unread tail stays zero, so a short file yields zero fields
			// instead of an exception.
			while (Done < Size && (R = S.Read(Buf, Done, Size - Done)) > 0)
				Done += R;
			// BinaryReader reads little-endian, which matches the PE on-disk layout.
			return new BinaryReader(new MemoryStream(Buf));
		}
	}

	/// <summary>IMAGE_DOS_HEADER: 64 bytes, the MZ signature first and the PE header offset last.</summary>
	[ComVisible(true)]
	public class TImageDosHeader
	{
		/// <summary>
		/// The layout is 2 + 58 + 4 = 64 bytes. Load and Save must keep this field order for a file
		/// to round-trip.
		/// </summary>
		public const int Size = 64;
		public ushort e_magic;
		/// <summary>e_cblp through e_res2, kept as they are.</summary>
		public byte[] e_rest = new byte[58];
		/// <summary>
		/// File offset of the IMAGE_NT_HEADERS, i.e. where TImageNtHeaders.Load should start
		/// reading.
		/// </summary>
		public int _lfanew;

		public void Load(Stream S)
		{
			BinaryReader R = TImageIO.Reader(S, Size);
			e_magic = R.ReadUInt16();
			e_rest = R.ReadBytes(58);
			_lfanew = R.ReadInt32();
		}

		public void Save(Stream S)
		{
			// Writes at the stream's current position. The writer is flushed but not disposed, so
			// S stays open for the caller.
			BinaryWriter W = new BinaryWriter(S);
			W.Write(e_magic);
			W.Write(e_rest);
			W.Write(_lfanew);
			W.Flush();
		}
	}

	/// <summary>IMAGE_FILE_HEADER (20 bytes).</summary>
	[ComVisible(true)]
	public struct TImageFileHeader
	{
		public ushort Machine;
		public ushort NumberOfSections;
		/// <summary>
		/// Seconds since 1970-01-01 UTC, the form DateTimeToTimestamp produces.
		/// </summary>
		public uint TimeDateStamp;
		public uint PointerToSymbolTable;
		public uint NumberOfSymbols;
		public ushort SizeOfOptionalHeader;
		public ushort Characteristics;
	}

	[ComVisible(true)]
	public struct TImageDataDirectory
	{
		public uint VirtualAddress;
		public uint Size;
	}

	/// <summary>IMAGE_OPTIONAL_HEADER32 (224 bytes with its 16 data directories).</summary>
	[ComVisible(true)]
	public struct TImageOptionalHeader
	{
		public ushort Magic;
		public byte MajorLinkerVersion;
		public byte MinorLinkerVersion;
		public uint SizeOfCode;
		public uint SizeOfInitializedData;
		public uint SizeOfUninitializedData;
		public uint AddressOfEntryPoint;
		public uint BaseOfCode;
		public uint BaseOfData;
		public uint ImageBase;
		public uint SectionAlignment;
		public uint FileAlignment;
		public ushort MajorOperatingSystemVersion;
		public ushort MinorOperatingSystemVersion;
		public ushort MajorImageVersion;
		public ushort MinorImageVersion;
		public ushort MajorSubsystemVersion;
		public ushort MinorSubsystemVersion;
		public uint Win32VersionValue;
		public uint SizeOfImage;
		public uint SizeOfHeaders;
		public uint CheckSum;
		public ushort Subsystem;
		public ushort DllCharacteristics;
		public uint SizeOfStackReserve;
		public uint SizeOfStackCommit;
		public uint SizeOfHeapReserve;
		public uint SizeOfHeapCommit;
		public uint LoaderFlags;
		public uint NumberOfRvaAndSizes;
		public TImageDataDirectory[] DataDirectory;
	}

	/// <summary>IMAGE_NT_HEADERS32: the PE signature, the file header and the optional header (248 bytes).</summary>
	[ComVisible(true)]
	public class TImageNtHeaders
	{
		/// <summary>
		/// The layout is 4 (signature) + 20 (file header) + 224 (optional header) = 248 bytes. The
		/// optional header is 96 bytes of fields plus 16 directories of 8 bytes.
		/// </summary>
		public const int Size = 248;
		public uint Signature;
		public TImageFileHeader FileHeader;
		public TImageOptionalHeader OptionalHeader;

		public void Load(Stream S)
		{
			BinaryReader R = TImageIO.Reader(S, Size);
			Signature = R.ReadUInt32();
			FileHeader.Machine = R.ReadUInt16();
			FileHeader.NumberOfSections = R.ReadUInt16();
			FileHeader.TimeDateStamp = R.ReadUInt32();
			FileHeader.PointerToSymbolTable = R.ReadUInt32();
			FileHeader.NumberOfSymbols = R.ReadUInt32();
			FileHeader.SizeOfOptionalHeader = R.ReadUInt16();
			FileHeader.Characteristics = R.ReadUInt16();
			// Fields follow the PE32 layout, where BaseOfData exists and ImageBase is 32 bits.
			// Load and Save assume that layout.
			TImageOptionalHeader O = new TImageOptionalHeader();
			O.Magic = R.ReadUInt16();
			O.MajorLinkerVersion = R.ReadByte();
			O.MinorLinkerVersion = R.ReadByte();
			O.SizeOfCode = R.ReadUInt32();
			O.SizeOfInitializedData = R.ReadUInt32();
			O.SizeOfUninitializedData = R.ReadUInt32();
			O.AddressOfEntryPoint = R.ReadUInt32();
			O.BaseOfCode = R.ReadUInt32();
			O.BaseOfData = R.ReadUInt32();
			O.ImageBase = R.ReadUInt32();
			O.SectionAlignment = R.ReadUInt32();
			O.FileAlignment = R.ReadUInt32();
			O.MajorOperatingSystemVersion = R.ReadUInt16();
			O.MinorOperatingSystemVersion = R.ReadUInt16();
			O.MajorImageVersion = R.ReadUInt16();
			O.MinorImageVersion = R.ReadUInt16();
			O.MajorSubsystemVersion = R.ReadUInt16();
			O.MinorSubsystemVersion = R.ReadUInt16();
			O.Win32VersionValue = R.ReadUInt32();
			O.SizeOfImage = R.ReadUInt32();
			O.SizeOfHeaders = R.ReadUInt32();
			O.CheckSum = R.ReadUInt32();
			O.Subsystem = R.ReadUInt16();
			O.DllCharacteristics = R.ReadUInt16();
			O.SizeOfStackReserve = R.ReadUInt32();
			O.SizeOfStackCommit = R.ReadUInt32();
			O.SizeOfHeapReserve = R.ReadUInt32();
			O.SizeOfHeapCommit = R.ReadUInt32();
			O.LoaderFlags = R.ReadUInt32();
			O.NumberOfRvaAndSizes = R.ReadUInt32();
			// Exactly 16 directories are always read, whatever NumberOfRvaAndSizes says, because
			// the 224-byte layout is fixed.
			O.DataDirectory = new TImageDataDirectory[16];
			for (int i = 0; i < 16; i++)
			{
				O.DataDirectory[i].VirtualAddress = R.ReadUInt32();
				O.DataDirectory[i].Size = R.ReadUInt32();
			}
			OptionalHeader = O;
		}

		public void Save(Stream S)
		{
			BinaryWriter W = new BinaryWriter(S);
			W.Write(Signature);
			W.Write(FileHeader.Machine);
			W.Write(FileHeader.NumberOfSections);
			W.Write(FileHeader.TimeDateStamp);
			W.Write(FileHeader.PointerToSymbolTable);
			W.Write(FileHeader.NumberOfSymbols);
			W.Write(FileHeader.SizeOfOptionalHeader);
			W.Write(FileHeader.Characteristics);
			TImageOptionalHeader O = OptionalHeader;
			W.Write(O.Magic);
			W.Write(O.MajorLinkerVersion);
			W.Write(O.MinorLinkerVersion);
			W.Write(O.SizeOfCode);
			W.Write(O.SizeOfInitializedData);
			W.Write(O.SizeOfUninitializedData);
			W.Write(O.AddressOfEntryPoint);
			W.Write(O.BaseOfCode);
			W.Write(O.BaseOfData);
			W.Write(O.ImageBase);
			W.Write(O.SectionAlignment);
			W.Write(O.FileAlignment);
			W.Write(O.MajorOperatingSystemVersion);
			W.Write(O.MinorOperatingSystemVersion);
			W.Write(O.MajorImageVersion);
			W.Write(O.MinorImageVersion);
			W.Write(O.MajorSubsystemVersion);
			W.Write(O.MinorSubsystemVersion);
			W.Write(O.Win32VersionValue);
			W.Write(O.SizeOfImage);
			W.Write(O.SizeOfHeaders);
			W.Write(O.CheckSum);
			W.Write(O.Subsystem);
			W.Write(O.DllCharacteristics);
			W.Write(O.SizeOfStackReserve);
			W.Write(O.SizeOfStackCommit);
			W.Write(O.SizeOfHeapReserve);
			W.Write(O.SizeOfHeapCommit);
			W.Write(O.LoaderFlags);
			W.Write(O.NumberOfRvaAndSizes);
			for (int i = 0; i < 16; i++)
			{
				// A header not filled by Load has DataDirectory null. Sixteen zero entries are
				// then written so the output still takes 248 bytes.
				TImageDataDirectory D = O.DataDirectory == null ? new TImageDataDirectory() : O.DataDirectory[i];
				W.Write(D.VirtualAddress);
				W.Write(D.Size);
			}
			W.Flush();
		}
	}

	[ComVisible(true)]
	public struct TImageSectionMisc
	{
		/// <summary>PhysicalAddress in object files; VirtualSize in images.</summary>
		public uint VirtualSize;
	}

	/// <summary>IMAGE_SECTION_HEADER (40 bytes).</summary>
	[ComVisible(true)]
	public class TImageSectionHeader
	{
		/// <summary>
		/// The layout is 8 (name) + 6 × 4 + 2 × 2 + 4 = 40 bytes.
		/// </summary>
		public const int Size = 40;
		/// <summary>
		/// Name must hold at least 8 bytes, because Save writes exactly the first 8. By PE
		/// convention names are zero-padded and need not end in a zero.
		/// </summary>
		public byte[] Name = new byte[8];
		public TImageSectionMisc Misc;
		public uint VirtualAddress;
		public uint SizeOfRawData;
		public uint PointerToRawData;
		public uint PointerToRelocations;
		public uint PointerToLinenumbers;
		public ushort NumberOfRelocations;
		public ushort NumberOfLinenumbers;
		public uint Characteristics;

		public void Load(Stream S)
		{
			BinaryReader R = TImageIO.Reader(S, Size);
			Name = R.ReadBytes(8);
			Misc.VirtualSize = R.ReadUInt32();
			VirtualAddress = R.ReadUInt32();
			SizeOfRawData = R.ReadUInt32();
			PointerToRawData = R.ReadUInt32();
			PointerToRelocations = R.ReadUInt32();
			PointerToLinenumbers = R.ReadUInt32();
			NumberOfRelocations = R.ReadUInt16();
			NumberOfLinenumbers = R.ReadUInt16();
			Characteristics = R.ReadUInt32();
		}

		public void Save(Stream S)
		{
			BinaryWriter W = new BinaryWriter(S);
			W.Write(Name, 0, 8);
			W.Write(Misc.VirtualSize);
			W.Write(VirtualAddress);
			W.Write(SizeOfRawData);
			W.Write(PointerToRawData);
			W.Write(PointerToRelocations);
			W.Write(PointerToLinenumbers);
			W.Write(NumberOfRelocations);
			W.Write(NumberOfLinenumbers);
			W.Write(Characteristics);
			W.Flush();
		}
	}

	/// <summary>Raised by TElPGPSFXMaker; ErrorCode is one of the SB_PGPSFX_* numbers.</summary>
	[ComVisible(true)]
	public class EElPGPSFXMakerError : SBUtils.ESecureBlackboxError
	{
		public EElPGPSFXMakerError(string Message, int Code, int Dummy) : base(Message, Code, Dummy)
		{
		}
	}
}
