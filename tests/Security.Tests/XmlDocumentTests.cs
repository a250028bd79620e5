using System.IO;
using System.Text;
using SBXMLCore;
using SBXMLDefs;
using Xunit;

namespace Security.Tests
{
	public class XmlDocumentTests
	{
		/// <summary>
		/// Body covers a prefixed namespace, an entity, non-ASCII letters, a comment, a
		/// single-quoted attribute and CDATA holding markup. It has no whitespace nodes, so
		/// AssertTree finds item as FirstChild and b as LastChild.
		/// </summary>
		const string Body = "<root xmlns:p=\"urn:p\" a=\"1\"><p:item Id=\"i1\">Hello &amp; \u0436\u0438\u0432</p:item><!--c--><b x='2'>t<![CDATA[<c>]]></b></root>";

		internal static TElXMLDOMDocument Load(byte[] Data)
		{
			TElXMLDOMDocument d = new TElXMLDOMDocument();
			d.LoadFromStream(new MemoryStream(Data));
			return d;
		}

		static byte[] Save(TElXMLDOMDocument d, string Charset)
		{
			MemoryStream ms = new MemoryStream();
			d.SaveToStream(ms, 0, Charset);
			return ms.ToArray();
		}

		/// <summary>
		/// The declaration names Charset, but the bytes come from Enc. The preamble is prepended
		/// only when Bom is set.
		/// </summary>
		static byte[] Declared(string Charset, Encoding Enc, bool Bom = false)
		{
			byte[] x = Enc.GetBytes("<?xml version=\"1.0\" encoding=\"" + Charset + "\"?>" + Body);
			return Bom ? CloneWith(Enc.GetPreamble(), x) : x;
		}

		static byte[] CloneWith(byte[] a, byte[] b)
		{
			byte[] r = new byte[a.Length + b.Length];
			a.CopyTo(r, 0);
			b.CopyTo(r, a.Length);
			return r;
		}

		static void AssertTree(TElXMLDOMDocument d)
		{
			TElXMLDOMElement root = d.DocumentElement;
			Assert.Equal("root", root.NodeName);
			TElXMLDOMElement item = (TElXMLDOMElement)root.FirstChild;
			Assert.Equal("item", item.LocalName);
			Assert.Equal("urn:p", item.NamespaceURI);
			Assert.Equal("Hello & \u0436\u0438\u0432", item.TextContent);
			Assert.Equal("2", ((TElXMLDOMElement)root.LastChild).GetAttribute("x"));
			// The text and the CDATA section merge into a single string.
			Assert.Equal("t<c>", ((TElXMLDOMElement)root.LastChild).TextContent);
		}

		[Fact]
		public void LoadsUtf8AndSavesTheSameTree()
		{
			TElXMLDOMDocument d = Load(Declared("UTF-8", new UTF8Encoding(false)));
			AssertTree(d);
			TElXMLDOMDocument d2 = Load(Save(d, ""));
			AssertTree(d2);
			// OuterXML is compared rather than bytes, so a declaration written on save does not
			// matter.
			Assert.Equal(d.DocumentElement.OuterXML, d2.DocumentElement.OuterXML);
		}

		[Theory]
		[InlineData("UTF-16", true, true)]
		[InlineData("UTF-16", false, true)]
		[InlineData("UTF-16BE", true, false)]
		[InlineData("UTF-16LE", false, false)]
		public void LoadsUtf16(string Charset, bool BigEndian, bool Bom)
		{
			// The BE and LE cases carry no BOM, so byte order comes from the declaration and the
			// bytes alone.
			AssertTree(Load(Declared(Charset, new UnicodeEncoding(BigEndian, true), Bom)));
		}

		[Theory]
		[InlineData("windows-1251", 1251)]
		[InlineData("KOI8-R", 20866)]
		[InlineData("Shift_JIS", 932)]
		public void LoadsLegacyAndCjkCharsetsNamedInTheDeclaration(string Charset, int CodePage)
		{
			// The Japanese text is used only for code page 932.
			string text = CodePage == 932 ? "\u65e5\u672c\u8a9e" : "\u0436\u0438\u0432";
			// On .NET Core these code pages exist only after CodePagesEncodingProvider is
			// registered.
			byte[] x = Encoding.GetEncoding(CodePage).GetBytes("<?xml version=\"1.0\" encoding=\"" + Charset + "\"?><r>" + text + "</r>");
			TElXMLDOMDocument d = Load(x);
			Assert.Equal(text, d.DocumentElement.TextContent);
			// Saved in the same charset, the bytes decode back to the text and reload the same tree.
			byte[] saved = Save(d, Charset);
			// Contains is used because the saved bytes may begin with a declaration.
			Assert.Contains(text, Encoding.GetEncoding(CodePage).GetString(saved));
			Assert.Equal(text, Load(saved).DocumentElement.TextContent);
		}

		[Theory]
		[InlineData("utf-16")]
		[InlineData("utf-16be")]
		[InlineData("windows-1251")]
		public void SavesInTheChosenCharsetAndReloads(string Charset)
		{
			TElXMLDOMDocument d = Load(Declared("UTF-8", new UTF8Encoding(false)));
			TElXMLDOMDocument d2 = Load(Save(d, Charset));
			AssertTree(d2);
			Assert.Equal(d.DocumentElement.OuterXML, d2.DocumentElement.OuterXML);
		}

		[Fact]
		public void SaveClosesTheLastUtf7Run()
		{
			// The CJK character is written as a shifted base64 run. The decoded output must give
			// back both that character and the closing tag.
			Assert.Equal("<r>\u65e5</r>", Encoding.UTF7.GetString(Save(Load(Encoding.UTF8.GetBytes("<r>\u65e5</r>")), "utf-7")));
		}

		[Fact]
		public void SaveReplacesWhatTheCharsetLacksAndRejectsUnknownCharsets()
		{
			TElXMLDOMDocument d = Load(Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><r>\u65e5 \u0436</r>"));
			// windows-1251 has no code for the CJK character, which becomes '?'. The Cyrillic
			// letter survives.
			Assert.Equal("? \u0436", Load(Save(d, "windows-1251")).DocumentElement.TextContent);
			Assert.Throws<EElXMLEncodingError>(() => Save(d, "no-such-charset"));
		}

		[Fact]
		public void KeepsEscapeSequencesSurrogatePairsAndCreatedPIs()
		{
			// ISO-2022-JP escape sequences give no character.
			TElXMLDOMDocument d = Load(Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"ISO-2022-JP\"?><p a=\"\x1b$BF|K\\\x1b(B\">\x1b$B8l\x1b(B</p>"));
			Assert.Equal("\u65e5\u672c", d.DocumentElement.GetAttribute("a"));
			Assert.Equal("\u8a9e", d.DocumentElement.TextContent);
			// Saving in iso-2022-jp and reloading must give the same tree.
			Assert.Equal(d.DocumentElement.OuterXML, Load(Save(d, "iso-2022-jp")).DocumentElement.OuterXML);
			// The last bytes of a document are read, with and without a trailing newline.
			d = Load(Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"ISO-2022-JP\"?>\n<doc>x</doc>\n"));
			Assert.Equal("x", d.DocumentElement.TextContent);
			d = Load(Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"ISO-2022-JP\"?>\n<doc a=\"\x1b$B4A;z\x1b(B\">x<b>\x1b$B$+$J\x1b(B</b>y</doc>"));
			Assert.Equal("\u6f22\u5b57", d.DocumentElement.GetAttribute("a"));
			Assert.Equal("x\u304b\u306ay", d.DocumentElement.TextContent);

			// Both units of a character above U+FFFF are read and written, also at the cache window's last offset.
			foreach (string x in new[] { "", new string('x', 4092) })
			{
				string text = x + "\U0001F600 Gr\u00fc\u00dfe \U0001D11E";
				d = Load(Encoding.UTF8.GetBytes("<r>" + text + "</r>"));
				Assert.Equal(text, d.DocumentElement.TextContent);
				// Substring(1) drops the single character the save writes before "<r>".
				Assert.Equal("<r>" + text + "</r>", Encoding.UTF8.GetString(Save(d, "utf-8")).Substring(1));
			}

			// A created PI is saved with its target; a read one as it was read.
			d = Load(Encoding.UTF8.GetBytes("<r><?a b?></r>"));
			d.DocumentElement.AppendChild(d.CreateProcessingInstruction("render", "mode=fast"));
			Assert.Equal("<r><?a b?><?render mode=fast?></r>", Encoding.UTF8.GetString(Save(d, "utf-8")).Substring(1));
		}

		[Fact]
		public void SavesToFile()
		{
			string f = Path.GetTempFileName();
			try
			{
				// The input here starts with a UTF-8 BOM.
				Load(Declared("UTF-8", Encoding.UTF8, true)).SaveToFile(f);
				AssertTree(Load(File.ReadAllBytes(f)));
			}
			finally
			{
				// The temporary file is deleted even when an assertion fails.
				File.Delete(f);
			}
		}

		[Theory]
		[InlineData("<a><b></a>")]
		[InlineData("<a x='1></a>")]
		[InlineData("<a>&#;</a>")]
		[InlineData("text")]
		[InlineData("<a")]
		[InlineData("<a/><!--x")]
		[InlineData("<a><![CDATA[x</a>")]
		[InlineData("<?xml version=\"1.0\" encoding=\"no-such-charset\"?><a/>")]
		public void MalformedXmlFailsWithTheLibraryError(string Xml)
		{
			// Every case must raise an EElXMLError subclass. The unterminated comment and CDATA
			// cases must raise EXMLDOMSyntax specifically.
			Assert.ThrowsAny<EElXMLError>(() => Load(Encoding.UTF8.GetBytes(Xml)));
			if (Xml.Contains("<!"))
				Assert.Throws<EXMLDOMSyntax>(() => Load(Encoding.UTF8.GetBytes(Xml)));
		}

		[Fact]
		public void EditsTheDom()
		{
			TElXMLDOMDocument d = Load(Encoding.UTF8.GetBytes("<r><a Id='x'><c/></a><b/></r>"));
			TElXMLDOMElement r = d.DocumentElement;
			TElXMLDOMElement n = d.CreateElementNS("urn:n", "n:new");
			n.SetAttribute("k", "v<\"");
			n.SetAttributeNS("urn:n", "n:q", "1");
			// The text holds every character that needs escaping, plus "]]>" and CRLF, all of
			// which must survive save and reload.
			n.AppendChild(d.CreateTextNode("a & b <c> ]]>\r\n"));
			r.InsertBefore(n, r.LastChild);
			// This removes the element with Id 'x', so the reloaded document finds no such Id.
			r.RemoveChild(r.FirstChild);
			// The deep copy is made before any further edit, so its OuterXML must equal n's.
			TElXMLDOMElement copy = (TElXMLDOMElement)n.CloneNode(true);
			r.AppendChild(copy);
			r.AppendChild(d.CreateComment("end"));

			TElXMLDOMDocument d2 = Load(Save(d, ""));
			TElXMLDOMElement r2 = d2.DocumentElement;
			// The four children are n, b, the copy and the comment.
			Assert.Equal(4, r2.ChildNodes.Length);
			TElXMLDOMElement n2 = (TElXMLDOMElement)r2.FirstChild;
			Assert.Equal("urn:n", n2.NamespaceURI);
			Assert.Equal("n", n2.Prefix);
			Assert.Equal("v<\"", n2.GetAttribute("k"));
			Assert.Equal("1", n2.GetAttributeNS("urn:n", "q"));
			Assert.Equal("a & b <c> ]]>\r\n", n2.TextContent);
			Assert.Equal("b", r2.ChildNodes[1].NodeName);
			Assert.Equal(n2.OuterXML, r2.ChildNodes[2].OuterXML);
			Assert.Equal("end", r2.LastChild.NodeValue);
			Assert.Null(d2.GetElementByID("x"));

			n2.RemoveAttribute("k");
			Assert.False(n2.HasAttribute("k"));
			TElXMLDOMAttr a = Load(Encoding.UTF8.GetBytes("<r a='x&amp;y'/>")).DocumentElement.GetAttributeNode("a");
			Assert.Equal("x&y", a.Value);
			a.Value = "z";
			Assert.Equal("z", a.Value);
			// Both lookups must return the same node object, not an equal copy.
			Assert.Same(r2.ChildNodes[1], d2.GetElementsByTagName("r")[0].ChildNodes[1]);
		}

		[Fact]
		public void FindsElementsById()
		{
			TElXMLDOMDocument d = Load(Encoding.UTF8.GetBytes("<r><a><b Id='x'/></a><c Id='y'/></r>"));
			Assert.Equal("b", d.GetElementByID("x").NodeName);
			Assert.Equal("c", d.GetElementByID("y").NodeName);
			Assert.Null(d.GetElementByID("z"));
		}

		[Fact]
		public void DomRejectsWrongEdits()
		{
			TElXMLDOMDocument d = Load(Encoding.UTF8.GetBytes("<r><a/></r>"));
			TElXMLDOMDocument other = new TElXMLDOMDocument();
			Assert.Throws<EXMLDOMSyntax>(() => d.CreateElement(""));
			Assert.Throws<EXMLDOMWrongDocument>(() => d.DocumentElement.AppendChild(other.CreateElement("x")));
			// Appending an element to its own descendant must be refused.
			Assert.Throws<EXMLDOMHierarchyRequest>(() => d.DocumentElement.FirstChild.AppendChild(d.DocumentElement));
		}
	}
}
