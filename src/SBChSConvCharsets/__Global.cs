using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace SBChSConvCharsets
{
	[ComVisible(true)]
	public sealed class __Global
	{
		private __Global() { }

		/// <summary>
		/// These types register themselves in their static constructors; Initialize only forces
		/// those constructors to run.
		/// </summary>
		private static readonly Type[] Charsets =
		{
			typeof(SBChSConv.TPlUTF8), typeof(SBChSConv.TPlUTF7), typeof(SBChSConv.TPlUTF16), typeof(SBChSConv.TPlUTF16BE),
			typeof(TPlASCII), typeof(TPlISO_8859_1),
			typeof(SBChSCJK.TPlShiftJIS), typeof(SBChSCJK.TPlEUC_JP), typeof(SBChSCJK.TPlISO_2022_JP),
			typeof(SBChSCJK.TPlISO_2022_JP_2), typeof(SBChSCJK.TPlGBK), typeof(SBChSCJK.TPlHZ_GB_2312)
		};

		/// <summary>Registers every charset of the library (each class registers itself once).</summary>
		public static void Initialize()
		{
			// A static constructor runs at most once, so calling Initialize again does not
			// register these types twice.
			foreach (Type t in Charsets)
				RuntimeHelpers.RunClassConstructor(t.TypeHandle);
			// Code pages share one class and have no per-page static constructor, so they are
			// registered here on every call.
			foreach (TPlCodePageCharset.MetaClass mc in TPlCodePageCharset.CodePages)
				SBChSConvBase.__Global.RegisterCharset(mc);
		}
	}

	/// <summary>
	/// A single-byte code page whose lower half is ASCII; the upper half is read from the system's
	/// Encoding of that code page. Each code page has its own MetaClass object.
	/// </summary>
	[ComVisible(true)]
	public class TPlCodePageCharset : TPlTableCharset
	{
		/// <summary>
		/// Each entry is a separate MetaClass; its CodePage selects both the system Encoding and
		/// the cache key.
		/// </summary>
		internal static readonly MetaClass[] CodePages =
		{
			new MetaClass(1250, "windows-1250,cp1250,x-cp1250,1250", "Central European", "Central European (Windows)"),
			new MetaClass(1251, "windows-1251,cp1251,x-cp1251,1251", "Cyrillic", "Cyrillic (Windows)"),
			new MetaClass(1252, "windows-1252,cp1252,x-ansi,1252", "Latin", "Western European (Windows)"),
			new MetaClass(1253, "windows-1253,cp1253,1253", "Greek", "Greek (Windows)"),
			new MetaClass(1254, "windows-1254,cp1254,1254", "Turkish", "Turkish (Windows)"),
			new MetaClass(1255, "windows-1255,cp1255,1255", "Hebrew", "Hebrew (Windows)"),
			new MetaClass(1256, "windows-1256,cp1256,1256", "Arabic", "Arabic (Windows)"),
			new MetaClass(1257, "windows-1257,cp1257,1257", "Baltic", "Baltic (Windows)"),
			new MetaClass(1258, "windows-1258,cp1258,1258", "Vietnamese", "Vietnamese (Windows)"),
			new MetaClass(28592, "iso-8859-2,iso8859-2,latin2,l2,csISOLatin2,28592", "Central European", "Central European (ISO)"),
			new MetaClass(28593, "iso-8859-3,iso8859-3,latin3,l3,28593", "Latin", "Latin 3 (ISO)"),
			new MetaClass(28594, "iso-8859-4,iso8859-4,latin4,l4,28594", "Baltic", "Baltic (ISO)"),
			new MetaClass(28595, "iso-8859-5,iso8859-5,cyrillic,csISOLatinCyrillic,28595", "Cyrillic", "Cyrillic (ISO)"),
			new MetaClass(28597, "iso-8859-7,iso8859-7,greek,csISOLatinGreek,28597", "Greek", "Greek (ISO)"),
			new MetaClass(28599, "iso-8859-9,iso8859-9,latin5,l5,28599", "Turkish", "Turkish (ISO)"),
			new MetaClass(28605, "iso-8859-15,iso8859-15,latin-9,latin9,l9,28605", "Latin", "Latin 9 (ISO)"),
			new MetaClass(20866, "koi8-r,koi8,cskoi8r,20866", "Cyrillic", "Cyrillic (KOI8-R)"),
			new MetaClass(21866, "koi8-u,21866", "Cyrillic", "Cyrillic (KOI8-U)"),
			new MetaClass(866, "cp866,ibm866,866", "Cyrillic", "Cyrillic (DOS)"),
			new MetaClass(437, "ibm437,cp437,437", "Latin", "OEM United States"),
			new MetaClass(850, "ibm850,cp850,850", "Latin", "Western European (DOS)")
		};

		protected readonly MetaClass FMeta;

		/// <summary>
		/// base(true) stops the base constructor from loading the table before FMeta is set,
		/// because GetConversionTable reads FMeta.
		/// </summary>
		public TPlCodePageCharset(MetaClass Meta, bool NoInit) : base(true)
		{
			FMeta = Meta;
			if (!NoInit)
				fTable = GetConversionTable();
		}

		protected internal override TPlConversionTable GetConversionTable()
		{
			int cp = FMeta.CodePage;
			// All instances of one code page share this cached table, and DropTable uses the same
			// key.
			return TPlConversionTable.GetTable("cp" + cp, delegate
			{
				// Only 0x80..0xFF is decoded; 0..0x7F is direct. If the system lacks the code
				// page, the source is null and the upper half stays empty.
				return TPlConversionTable.FromEncoding(TPlConversionTable.GetSourceEncoding(cp), 0x7F, 0x80, 0xFF,
					TPlConversionTable.BytesOfCode, 0x3F);
			});
		}

		protected internal override void FinalizeCharset()
		{
			TPlConversionTable.DropTable("cp" + FMeta.CodePage);
		}

		protected internal override string GetAliases() { return FMeta.Aliases; }
		public override string GetCategory() { return FMeta.Category; }
		public override string GetDescription() { return FMeta.Description; }
		public override TPlCharset.MetaClass GetMetaClass() { return FMeta; }

		[ComVisible(true)]
		public new class MetaClass : TPlTableCharset.MetaClass
		{
			public readonly int CodePage;
			public readonly string Aliases, Category, Description;

			protected internal MetaClass(int CodePage, string Aliases, string Category, string Description)
			{
				this.CodePage = CodePage;
				this.Aliases = Aliases;
				this.Category = Category;
				this.Description = Description;
			}

			public override Type ActualType { get { return typeof(TPlCodePageCharset); } }
			public override object @new() { return new TPlCodePageCharset(this, false); }
			public override object @new(bool NoInit) { return new TPlCodePageCharset(this, NoInit); }
			/// <summary>
			/// The shift argument is ignored, so code page charsets are never shifted.
			/// </summary>
			public override object @new(int Shift) { return new TPlCodePageCharset(this, false); }
		}
	}
}
