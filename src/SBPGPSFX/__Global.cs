/*
 * Holds the constants the self-extractor maker uses: the name and marker bytes of the appended
 * section, error codes and messages, and PE header values that Execute checks and the constructor
 * writes. The class cannot be instantiated, and its static constructor fills both byte arrays
 * before any member is used.
 */
using System;
using System.Runtime.InteropServices;

namespace SBPGPSFX
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public sealed class __Global
	{
		/// <summary>
		/// Eight bytes that the maker's constructor copies into the new section header's fixed
		/// 8-byte name field.
		/// </summary>
		internal static readonly byte[] SectionName;
		internal static readonly byte[] SectionMagic;
		public const int SB_PGPSFX_ERROR_BASE = 13312;
		public const int SB_PGPSFX_MAKER_ERROR_BASE = 13552;
		/// <summary>
		/// Each error code is the maker base plus 1 to 10, e.g. 13552 + 1 = 13553 for a missing
		/// stub.
		/// </summary>
		public const int SB_PGPSFX_NO_STUB = 13553;
		public const int SB_PGPSFX_INVALID_DOS_SIGNATURE = 13554;
		public const int SB_PGPSFX_INVALID_PE_SIGNATURE = 13555;
		public const int SB_PGPSFX_INVALID_MACHINE_SPECIFIER = 13556;
		public const int SB_PGPSFX_INVALID_CHARACTERISTICS = 13557;
		public const int SB_PGPSFX_INVALID_OPTIONAL_SIGNATURE = 13558;
		public const int SB_PGPSFX_INVALID_SUBSYSTEM = 13559;
		public const int SB_PGPSFX_NO_SECTIONS = 13560;
		public const int SB_PGPSFX_TITLE_TOO_LONG = 13561;
		public const int SB_PGPSFX_COPYRIGHT_TOO_LONG = 13562;
		/// <summary>
		/// The maker builds its exceptions from identical literal text rather than from these
		/// constants, so changing a message here does not change what is thrown.
		/// </summary>
		public const string SErrNoStubStreamSpecified = "No stub stream specified";
		public const string SErrInvalidDOSSignature = "Invalid DOS signature value: 0x{0:X4} (expected 'MZ' - $5A4D)";
		public const string SErrInvalidPESignature = "Invalid PE signature value: 0x{0:X8} (expected 'PE\\0\\0' - $00004550)";
		public const string SErrInvalidMachineSpecifier = "Invalid machine specifier: 0x{0:X4} (expected x86 - $014C)";
		public const string SErrInvalidCharacteristics = "Invalid characteristics: 0x{0:X4} (either EXE bit is not set or DLL or driver bits are set)";
		public const string SErrInvalidOptionalSignature = "Invalid optional signature value: 0x{0:X4} (expected PE32 - $010B)";
		public const string SErrInvalidSubsystem = "Invalid subsystem specifier: 0x{0:X4} (expected Win32 GUI = 2 or Win32 Console = 3)";
		public const string SErrNoSections = "There must be at least one section defined";
		public const string SErrTitleTooLong = "Title could not be more than 255 characters length";
		public const string SErrCopyrightTooLong = "Copyright could not be more than 255 characters length";
		/// <summary>
		/// PE format values compared against header fields in Execute; the section flags below are
		/// OR-ed into the new section's characteristics by the constructor.
		/// </summary>
		internal const int IMAGE_DOS_SIGNATURE = 23117;
		internal const int IMAGE_NT_SIGNATURE = 17744;
		internal const int IMAGE_FILE_MACHINE_I386 = 332;
		internal const int IMAGE_FILE_EXECUTABLE_IMAGE = 2;
		internal const int IMAGE_FILE_SYSTEM = 4096;
		internal const int IMAGE_FILE_DLL = 8192;
		internal const int IMAGE_NT_OPTIONAL_HDR_MAGIC = 267;
		internal const int IMAGE_SUBSYSTEM_WINDOWS_GUI = 2;
		internal const int IMAGE_SUBSYSTEM_WINDOWS_CUI = 3;
		internal const int IMAGE_SCN_MEM_NOT_CACHED = 67108864;
		internal const int IMAGE_SCN_MEM_NOT_PAGED = 134217728;
		internal const int IMAGE_SCN_MEM_READ = 1073741824;
		private __Global()
			: base()
		{
		}

		static __Global()
		{
			SectionName = new byte[8] { 46, 112, 103, 112, 100, 97, 116, 97 };
			SectionMagic = new byte[8] { 83, 66, 80, 71, 80, 83, 70, 88 };
		}
	}
}
