using System;
using System.IO;
using System.Text;
using SBPGPSFX;
using Xunit;

public class PgpSFXTests
{
	/// <summary>A PE32 console stub: DOS header, NT headers at 0x80, one .text section at 0x200.</summary>
	static byte[] Stub()
	{
		var m = new MemoryStream();
		var w = new BinaryWriter(m);
		// DOS header: "MZ" at offset 0, and e_lfanew at 0x3C points to the NT headers at 0x80.
		w.Write((ushort)0x5A4D);
		m.Position = 0x3C; w.Write(0x80);
		m.Position = 0x80; w.Write(0x4550u);
		// File header: i386 machine, one section, a 224-byte optional header and characteristics
		// 0x102. The optional header therefore starts at 0x98 and the section table at 0x98 + 224
		// = 0x178.
		w.Write((ushort)0x14C); w.Write((ushort)1); w.Write(0u); w.Write(0u); w.Write(0u); w.Write((ushort)224); w.Write((ushort)0x102);
		w.Write((ushort)0x10B); w.Write(new byte[26]); w.Write(0x400000u);
		// Section alignment 0x1000 and file alignment 0x200. These decide where the added section
		// lands in memory and how far the file is padded.
		w.Write(0x1000u); w.Write(0x200u); w.Write(new byte[16]);
		// SizeOfImage 0x2000 (headers page plus .text), SizeOfHeaders 0x200, console subsystem
		// (3).
		w.Write(0x2000u); w.Write(0x200u); w.Write(0u); w.Write((ushort)3); w.Write((ushort)0);
		w.Write(new byte[20]); w.Write(16u); w.Write(new byte[128]);
		w.Write(Encoding.ASCII.GetBytes(".text\0\0\0")); w.Write(0x10u); w.Write(0x1000u); w.Write(0x200u); w.Write(0x200u);
		w.Write(new byte[12]); w.Write(0x60000020u);
		// Pads the file to 0x400, so .text occupies exactly one file-aligned block at 0x200.
		m.SetLength(0x400);
		m.Position = 0x200; w.Write((byte)0xC3);
		return m.ToArray();
	}

	[Fact]
	public void ExecuteAddsSectionWithMagicTitleAndCopyright()
	{
		var output = new MemoryStream();
		var maker = new TElPGPSFXMaker(new MemoryStream(Stub()), output) { Title = "Box", Copyright = "(c) Me" };
		Assert.True(maker.Execute());
		output.Write(new byte[] { 1, 2, 3 }, 0, 3);
		// The 3 bytes written after Execute are the payload. Update records their count, so it has
		// to run after the payload is written.
		maker.Update();
		byte[] o = output.ToArray();
		Assert.Equal(2, BitConverter.ToUInt16(o, 0x86));
		Assert.Equal(".pgpdata", Encoding.ASCII.GetString(o, 0x178 + 40, 8));
		// PointerToRawData sits at offset 20 in a 40-byte section header; the new header is the
		// second entry, at 0x178 + 40.
		uint raw = BitConverter.ToUInt32(o, 0x178 + 40 + 20);
		Assert.Equal(0x400u, raw);
		Assert.Equal(0xC3, o[0x200]);
		Assert.Equal("SBPGPSFX", Encoding.ASCII.GetString(o, (int)raw, 8));
		Assert.Equal(3, o[raw + 8]);
		Assert.Equal("Box", Encoding.Unicode.GetString(o, (int)raw + 9, 6));
		Assert.Equal(6, o[raw + 15]);
		Assert.Equal("(c) Me", Encoding.Unicode.GetString(o, (int)raw + 16, 12));
		Assert.Equal(3L, BitConverter.ToInt64(o, (int)raw + 28));
		// 0x400 + 36 header bytes + 3 payload bytes, padded to the 0x200 file alignment, gives
		// 0x600.
		Assert.Equal(0x400 + 0x200, o.Length);
		Assert.Equal(0x2000u, BitConverter.ToUInt32(o, 0x178 + 40 + 12));
		// SizeOfImage sits at offset 56 of the optional header and grows by one 0x1000 section
		// alignment.
		Assert.Equal(0x3000u, BitConverter.ToUInt32(o, 0x80 + 24 + 56));
	}

	[Theory]
	[InlineData(0, 0x58, 13554)]
	[InlineData(0x80, 0x51, 13555)]
	[InlineData(0x85, 0x86, 13556)]
	[InlineData(0x97, 0x21, 13557)]
	[InlineData(0x99, 0x02, 13558)]
	[InlineData(0xDC, 0x01, 13559)]
	[InlineData(0x86, 0x00, 13560)]
	public void ExecuteRejectsInvalidStub(int offset, byte value, int code)
	{
		byte[] stub = Stub();
		stub[offset] = value;
		var e = Assert.Throws<EElPGPSFXMakerError>(() => new TElPGPSFXMaker(new MemoryStream(stub), new MemoryStream()).Execute());
		Assert.Equal(code, e.ErrorCode);
	}

	[Fact]
	public void MissingStubAndLongTitleAreRejected()
	{
		Assert.Equal(13553, Assert.Throws<EElPGPSFXMakerError>(() => new TElPGPSFXMaker(null, new MemoryStream()).Execute()).ErrorCode);
		var maker = new TElPGPSFXMaker(null, null);
		// The title length is stored in a single byte, so 256 characters cannot be represented.
		Assert.Equal(13561, Assert.Throws<EElPGPSFXMakerError>(() => maker.Title = new string('x', 256)).ErrorCode);
	}
}
