using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;
using SBStreams;

namespace SBPGPSFX
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElPGPSFXMaker : TSBDisposableBase
	{
		/// <summary>
		/// Set by a progress handler through its ref argument; once true, Execute and Update return
		/// at once until a handler clears it again.
		/// </summary>
		internal bool FCancelled;
		internal string FCopyright;
		/// <summary>
		/// Output offsets recorded by Execute and used by Update to seek back and patch, so Update
		/// only makes sense after Execute has returned true.
		/// </summary>
		internal long FDataStartPosition;
		internal TImageNtHeaders FHeader;
		internal long FHeaderPosition;
		internal Stream FOutput;
		internal TImageSectionHeader FSectionHeader;
		internal long FSectionHeaderPosition;
		internal long FSectionStartPosition;
		internal Stream FStub;
		internal string FTitle;
		internal TSBProgressEvent FOnProgress;
		/// <summary>
		/// Rounds Value up to the next multiple of AlignTo, e.g. Align(1000, 512) = 1511 / 512 *
		/// 512 = 1024, while an exact multiple stays the same; AlignTo must be nonzero.
		/// </summary>
		internal uint Align(uint Value, uint AlignTo)
		{
			return ((((Value + AlignTo) - 1) / AlignTo) * AlignTo);
		}

		internal void WriteData(Stream Stream)
		{
			string Title;
			string Copyright;
			byte DataSize;
			byte[] Data = default(byte[]);
			try
			{
				// The defaults are used only when both fields are empty; if just one is set, the
				// other is written as an empty entry.
				if (((FTitle == null) || (FTitle.Length == 0)) && ((FCopyright == null) || (FCopyright.Length == 0)))
				{
					Title = "SecureBlackbox OpenPGP Self-Extractable file";
					Copyright = "Copyright (c) 2002-2011 MivaZo Corporation";
				}
				else
				{
					Title = FTitle;
					Copyright = FCopyright;
				}

				// For values set through the properties the byte cast cannot truncate, because the
				// setters reject more than 255 characters; the count is characters, so a
				// 10-character title is followed by 20 bytes.
				DataSize = (byte)((Title == null) ? 0 : (Title.Length));
				FOutput.WriteByte(DataSize);
				if (DataSize > 0)
				{
					Data = Encoding.Unicode.GetBytes(Title);
					FOutput.Write(Data, 0, Data.Length);
				}

				DataSize = (byte)((Copyright == null) ? 0 : (Copyright.Length));
				FOutput.WriteByte(DataSize);
				if (DataSize > 0)
				{
					Data = Encoding.Unicode.GetBytes(Copyright);
					FOutput.Write(Data, 0, Data.Length);
				}
			}
			finally
			{
				Data = null;
			}
		}

		internal void SetCopyright(string Value)
		{
			if (((Value == null) ? 0 : (Value.Length)) > 255)
			{
				throw new EElPGPSFXMakerError("Copyright could not be more than 255 characters length", 13562, 0);
			}
			else
			{
				FCopyright = Value;
			}
		}

		/// <summary>
		/// Same 255-character limit as SetCopyright, reported with the title-too-long code.
		/// </summary>
		internal void SetTitle(string Value)
		{
			if (((Value == null) ? 0 : (Value.Length)) > 255)
			{
				throw new EElPGPSFXMakerError("Title could not be more than 255 characters length", 13561, 0);
			}
			else
			{
				FTitle = Value;
			}
		}

		/// <summary>
		/// Calls every subscribed handler with the running byte counts, letting each one set
		/// FCancelled through the ref argument, and returns that flag so callers stop when it is
		/// true.
		/// </summary>
		protected virtual bool DoProgress(long Total, long Current)
		{
			if (FOnProgress != null)
			{
				FOnProgress(this, Total, Current, ref FCancelled);
			}

			return FCancelled;
		}

		/// <summary>
		/// Only stores the streams and prepares the new section header's name and its read,
		/// not-cached and not-paged flags; neither stream is touched until Execute.
		/// </summary>
		public TElPGPSFXMaker(Stream AStub, Stream AOutput)
			: base()
		{
			FCancelled = false;
			FStub = AStub;
			FOutput = AOutput;
			FHeader = new TImageNtHeaders();
			FSectionHeader = new TImageSectionHeader();
			SBUtils.__Global.Move(__Global.SectionName, 0, FSectionHeader.Name, 0, 8);
			FSectionHeader.Characteristics = (uint)(__Global.IMAGE_SCN_MEM_NOT_CACHED | __Global.IMAGE_SCN_MEM_NOT_PAGED | __Global.IMAGE_SCN_MEM_READ);
		}

		/// <summary>
		/// Returns false when cancelled before or during the copy and true once the whole stub and
		/// the section prefix are written; validation failures throw, and anything already written
		/// stays in FOutput.
		/// </summary>
		public bool Execute()
		{
			byte[] Buffer = null;
			TImageSectionHeader SH = null;
			bool Result = false;
			if (FCancelled)
			{
				return Result;
			}

			if (FStub == null)
			{
				throw new EElPGPSFXMakerError("No stub stream specified", 13553, 0);
			}

			try
			{
				// Progress is measured from the stub's current position, so Total is the number of
				// bytes still to read.
				long StubPosition = FStub.Position;
				long Total = FStub.Length - StubPosition;
				long Current = 0;
				if (DoProgress(Total, Current))
				{
					return Result;
				}

				TImageDosHeader DosHeader = new TImageDosHeader();
				DosHeader.Load(FStub);
				Current += TImageDosHeader.Size;
				if (DosHeader.e_magic != __Global.IMAGE_DOS_SIGNATURE)
				{
					throw new EElPGPSFXMakerError(string.Format("Invalid DOS signature value: 0x{0:X4} (expected 'MZ' - $5A4D)", new object[] { DosHeader.e_magic }), 13554, 0);
				}

				DosHeader.Save(FOutput);
				if (DoProgress(Total, Current))
				{
					return Result;
				}

				// The bytes between the end of the DOS header and the NT headers are copied
				// unchanged.
				uint SLen = (uint)(((int)(DosHeader._lfanew)) - TImageDosHeader.Size);
				if (SLen > 0)
				{
					SBUtils.__Global.SetLength(ref Buffer, (int)SLen);
					FStub.Read(Buffer, 0, (int)SLen);
					FOutput.Write(Buffer, 0, (int)SLen);
				}

				Current += SLen;
				if (DoProgress(Total, Current))
				{
					return Result;
				}

				FHeader.Load(FStub);
				Current += TImageNtHeaders.Size;
				if (FHeader.Signature != __Global.IMAGE_NT_SIGNATURE)
				{
					throw new EElPGPSFXMakerError(string.Format("Invalid PE signature value: 0x{0:X8} (expected 'PE\\0\\0' - $00004550)", new object[] { FHeader.Signature }), 13555, 0);
				}

				if (FHeader.FileHeader.Machine != __Global.IMAGE_FILE_MACHINE_I386)
				{
					throw new EElPGPSFXMakerError(string.Format("Invalid machine specifier: 0x{0:X4} (expected x86 - $014C)", new object[] { FHeader.FileHeader.Machine }), 13556, 0);
				}

				// Accepts only images that have the executable bit set and neither the system bit
				// nor the DLL bit.
				if (!((((FHeader.FileHeader.Characteristics & __Global.IMAGE_FILE_EXECUTABLE_IMAGE) != 0) && ((FHeader.FileHeader.Characteristics & __Global.IMAGE_FILE_SYSTEM) == 0)) && ((FHeader.FileHeader.Characteristics & __Global.IMAGE_FILE_DLL) == 0)))
				{
					throw new EElPGPSFXMakerError(string.Format("Invalid characteristics: 0x{0:X4} (either EXE bit is not set or DLL or driver bits are set)", new object[] { FHeader.FileHeader.Characteristics }), 13557, 0);
				}

				if (FHeader.OptionalHeader.Magic != __Global.IMAGE_NT_OPTIONAL_HDR_MAGIC)
				{
					throw new EElPGPSFXMakerError(string.Format("Invalid optional signature value: 0x{0:X4} (expected PE32 - $010B)", new object[] { FHeader.OptionalHeader.Magic }), 13558, 0);
				}

				if ((FHeader.OptionalHeader.Subsystem != __Global.IMAGE_SUBSYSTEM_WINDOWS_GUI) && (FHeader.OptionalHeader.Subsystem != __Global.IMAGE_SUBSYSTEM_WINDOWS_CUI))
				{
					throw new EElPGPSFXMakerError(string.Format("Invalid subsystem specifier: 0x{0:X4} (expected Win32 GUI = 2 or Win32 Console = 3)", new object[] { FHeader.OptionalHeader.Subsystem }), 13559, 0);
				}

				if (FHeader.FileHeader.NumberOfSections == 0)
				{
					throw new EElPGPSFXMakerError("There must be at least one section defined", 13560, 0);
				}

				// Stamps the current UTC time and zeroes the checksum, since the added section
				// means the stub's old checksum would no longer match.
				FHeader.FileHeader.TimeDateStamp = SBPGPUtils.__Global.DateTimeToTimestamp(SBUtils.__Global.UTCNow());
				FHeader.OptionalHeader.CheckSum = 0;
				// NumberOfSections keeps the stub's own count for the copy loop below, while the
				// saved header announces one more for the appended section.
				int NumberOfSections = FHeader.FileHeader.NumberOfSections;
				FHeader.FileHeader.NumberOfSections++;
				// ExtraSpace is the stub's whole header size; SLen becomes the free bytes left
				// after the existing section table, the room available for the new header.
				uint ExtraSpace = FHeader.OptionalHeader.SizeOfHeaders;
				SLen = (uint)((((int)(ExtraSpace - DosHeader._lfanew)) - TImageNtHeaders.Size) - (NumberOfSections * TImageSectionHeader.Size));
				// When that room is smaller than one section header, the header area has to grow:
				// SizeOfHeaders is recomputed for the longer table and rounded up to
				// FileAlignment, and each section's file offset is recomputed to follow it.
				bool IsCopy = SLen < TImageSectionHeader.Size;
				if (IsCopy)
				{
					SLen = (uint)(((int)(DosHeader._lfanew)) + TImageNtHeaders.Size + (FHeader.FileHeader.NumberOfSections * TImageSectionHeader.Size));
					FHeader.OptionalHeader.SizeOfHeaders = Align(SLen, FHeader.OptionalHeader.FileAlignment);
				}

				// Remembered so Update can rewrite the NT headers once SizeOfImage is known.
				FHeaderPosition = FOutput.Position;
				FHeader.Save(FOutput);
				if (DoProgress(Total, Current))
				{
					return Result;
				}

				uint R = 0;
				uint S = 0;
				// With IsCopy the sections are laid out back to back, the first at SizeOfHeaders
				// and each later one at Align(R + S); e.g. with FileAlignment 512, a section at
				// 1024 holding 3000 raw bytes puts the next at Align(4024, 512) = 4096.
				for (int I = 0; I < NumberOfSections; I++)
				{
					SH = new TImageSectionHeader();
					SH.Load(FStub);
					Current += TImageSectionHeader.Size;
					if (IsCopy)
					{
						if (I == 0)
						{
							SH.PointerToRawData = FHeader.OptionalHeader.SizeOfHeaders;
						}
						else
						{
							SH.PointerToRawData = Align(R + S, FHeader.OptionalHeader.FileAlignment);
						}
					}

					// R and S track the last section written, so the new section can be placed
					// after it.
					R = SH.PointerToRawData;
					S = SH.SizeOfRawData;
					SH.Save(FOutput);
					if (DoProgress(Total, Current))
					{
						return Result;
					}
				}

				FSectionHeaderPosition = FOutput.Position;
				// The new section follows the last entry in the stub's section table, e.g.
				// VirtualAddress 0x3000 with VirtualSize 0x1200 and SectionAlignment 0x1000 gives
				// 0x5000; its size fields are filled in later by Update.
				FSectionHeader.VirtualAddress = Align(SH.VirtualAddress + SH.Misc.VirtualSize, FHeader.OptionalHeader.SectionAlignment);
				FSectionHeader.PointerToRawData = Align(R + S, FHeader.OptionalHeader.FileAlignment);
				FSectionHeader.Save(FOutput);
				// Current counts the stub bytes read so far, so this relative seek skips to the
				// end of the stub's header area and the copy below starts at the section data.
				if (Current < ExtraSpace)
				{
					FStub.Seek(ExtraSpace - Current, SeekOrigin.Current);
				}

				// Zero padding then fills out the output header area: up to the new SizeOfHeaders
				// when it grew, otherwise the original free room minus the bytes the new header
				// took.
				if (IsCopy)
				{
					SLen = (uint)(FHeader.OptionalHeader.SizeOfHeaders - SLen);
				}
				else
				{
					SLen = (uint)(((int)(SLen)) - TImageSectionHeader.Size);
				}

				if (SLen > 0)
				{
					SBUtils.__Global.SetLength(ref Buffer, (int)SLen);
					Array.Clear(Buffer, 0, Buffer.Length);
					FOutput.Write(Buffer, 0, (int)SLen);
				}

				// Copies everything left in the stub after its header area.
				SBStreams.__Global.CopyStream(FStub, FOutput, (FStub.Length - FStub.Position));
				FSectionStartPosition = FOutput.Position;
				FOutput.Write(__Global.SectionMagic, 0, __Global.SectionMagic.Length);
				WriteData(FOutput);
				// Eight zero bytes reserve room for the archive length, which Update fills in; the
				// archive bytes are counted from just after them.
				FDataStartPosition = FOutput.Position;
				SBUtils.__Global.SetLength(ref Buffer, 8);
				Array.Clear(Buffer, 0, Buffer.Length);
				FOutput.Write(Buffer, 0, Buffer.Length);
				Result = true;
			}
			finally
			{
				Buffer = null;
			}

			return Result;
		}

		/// <summary>
		/// Finishes the file after the archive has been appended to FOutput: it pads the section,
		/// then seeks back to write the length and the headers. It does nothing if cancelled and
		/// leaves FOutput positioned just after the rewritten NT headers.
		/// </summary>
		public void Update()
		{
			if (FCancelled)
			{
				return;
			}

			// DataSize runs from the marker to the current end of output; the padding added below
			// is not counted in it.
			uint DataSize = (uint)(FOutput.Position - FSectionStartPosition);
			FSectionHeader.SizeOfRawData = Align(DataSize, FHeader.OptionalHeader.FileAlignment);
			byte[] Buffer = default(byte[]);
			try
			{
				if (DataSize < FSectionHeader.SizeOfRawData)
				{
					uint S = FSectionHeader.SizeOfRawData - DataSize;
					SBUtils.__Global.SetLength(ref Buffer, (int)S);
					Array.Clear(Buffer, 0, (int)S);
					FOutput.Write(Buffer, 0, (int)S);
				}

				FSectionHeader.Misc.VirtualSize = Align(FSectionHeader.SizeOfRawData, FHeader.OptionalHeader.SectionAlignment);
				// The length counts only the bytes after the placeholder, e.g. section start 8192,
				// DataSize 1022 and data start 8206 give 8192 + 1022 - 8206 - 8 = 1000;
				// BitConverter writes it as 8 bytes in the machine's byte order.
				long ArchiveLength = FSectionStartPosition + DataSize - FDataStartPosition - 8;
				FOutput.Position = FDataStartPosition;
				Buffer = BitConverter.GetBytes(ArchiveLength);
				FOutput.Write(Buffer, 0, Buffer.Length);
				FOutput.Position = FSectionHeaderPosition;
				FSectionHeader.Save(FOutput);
				// SizeOfImage ends at the new section's aligned end, e.g. 0x5000 + 0x2000 =
				// 0x7000.
				FHeader.OptionalHeader.SizeOfImage = FSectionHeader.VirtualAddress + FSectionHeader.Misc.VirtualSize;
				FOutput.Position = FHeaderPosition;
				FHeader.Save(FOutput);
			}
			finally
			{
				Buffer = null;
			}
		}

		/// <summary>
		/// Handlers are combined into one multicast delegate, so all of them run and share the same
		/// cancel flag.
		/// </summary>
		public event TSBProgressEvent OnProgress
		{
			add
			{
				FOnProgress = (TSBProgressEvent)(Delegate.Combine(FOnProgress, value));
			}

			remove
			{
				FOnProgress = (TSBProgressEvent)(Delegate.Remove(FOnProgress, value));
			}
		}

		public string Copyright
		{
			get
			{
				return FCopyright;
			}

			set
			{
				SetCopyright(value);
			}
		}

		public string Title
		{
			get
			{
				return FTitle;
			}

			set
			{
				SetTitle(value);
			}
		}
	}
}
