using System;
using System.IO;
using System.Text;
using SBXMLCore;
using SBXMLDefs;
using Xunit;
using U = SBXMLUtils.__Global;

namespace Security.Tests
{
	public class XmlParserTests
	{
		static TElXMLDOMDocument Load(string Xml)
		{
			return XmlDocumentTests.Load(Encoding.UTF8.GetBytes(Xml));
		}

		static string Save(TElXMLDOMDocument d)
		{
			MemoryStream ms = new MemoryStream();
			d.SaveToStream(ms, 0, "");
			return Encoding.UTF8.GetString(ms.ToArray()).TrimStart('\uFEFF');
		}

		[Theory]
		[InlineData("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?><?pi data?><r a='1' b=\"2\"><e/>x</r>")]
		[InlineData("<!DOCTYPE r SYSTEM \"r.dtd\"><r/>")]
		[InlineData("<!DOCTYPE r PUBLIC \"-//x\" \"r.dtd\"><r/>")]
		[InlineData("<!DOCTYPE r [<!ELEMENT r (#PCDATA)>]><r/>")]
		[InlineData("<r xmlns='urn:d'>&#65;&#x42;&lt;<![CDATA[<c>]]]><!--n--></r>")]
		[InlineData("<r/><!--after-->")]
		public void SavesWhatItLoaded(string Xml)
		{
			Assert.Equal(Xml, Save(Load(Xml)));
		}

		[Fact]
		public void NormalizesLineEnds()
		{
			Assert.Equal("a\nb\nc", Load("<r>a\r\nb\rc</r>").DocumentElement.TextContent);
		}

		[Fact]
		public void ReadsTheInternalSubset()
		{
			TElXMLDOMDocument d = Load("<!DOCTYPE r [<!ENTITY e \"val\"><!ENTITY x SYSTEM \"x.xml\"><!ENTITY f \"a&u;b\"><!ATTLIST r d CDATA \"def\">]><r z='1' xmlns='urn:x'><a/>&e;</r>");
			Assert.Equal("r", d.DocumentType.NodeName);
			Assert.Equal("val", d.LookupEntityByRef("e"));
			// an unknown reference in an entity value is kept, with the text before it
			Assert.Equal("a&u;b", d.LookupEntityByRef("f"));
			// Canonical form: entities expanded, DTD default attribute added, attributes sorted, empty tags opened.
			Assert.Equal("<r xmlns=\"urn:x\" d=\"def\" z=\"1\"><a></a>val</r>", d.DocumentElement.GetOuterXMLCanonical(1));
		}

		[Theory]
		[InlineData("<?xml version='1.0' standalone='maybe'?><r/>", "'yes' or 'no'")]
		[InlineData("<?xml version=1.0?><r/>", "quote expected")]
		[InlineData("<?xml version='1.0' extra='1'?><r/>", "'?>'")]
		[InlineData("<!DOCTYPE r><!DOCTYPE r><r/>", "duplicate DTD")]
		[InlineData("<r><?xml version='1.0'?></r>", "<?xml")]
		[InlineData("<r a></r>", "missing '='")]
		[InlineData("<r a=1/>", "quotes expected")]
		[InlineData("<r><a></r>", "closing tag name mismatch")]
		[InlineData("<r>&#xZZ;</r>", "';'")]
		[InlineData("<1r/>", "parsing error")]
		public void ReportsWhereParsingFailed(string Xml, string Message)
		{
			EXMLDOMSyntax e = Assert.Throws<EXMLDOMSyntax>(() => Load(Xml));
			Assert.Contains(Message, e.Message);
		}

		[Fact]
		public void EmptyInputEndsInAnEncodingError()
		{
			Assert.Throws<EElXMLEncodingError>(() => Load(""));
		}

		[Fact]
		public void NamespaceMapKeepsTheEmptyPrefixEmpty()
		{
			TElXMLNamespaceMap m = new TElXMLNamespaceMap();
			m.AddNamespace("a", "urn:1");
			m.AddNamespace("a", "urn:2");
			Assert.Equal("urn:2", m.FindNamespace("a"));
			Assert.Throws<EElXMLError>(() => m.AddNamespace("", "urn:x"));
			Assert.Throws<EElXMLError>(() => m.GetPrefix(9));
		}

		[Fact]
		public void UtilsConvertBase64DatesAndMethods()
		{
			byte[] b = { 1, 2, 3, 250 };
			Assert.Equal("AQID+g==", U.ConvertToBase64String(b));
			Assert.Equal(b, U.ConvertFromBase64String("AQID\r\n +g=="));
			Assert.Empty(U.ConvertFromBase64String(""));
			Assert.Throws<EElXMLError>(() => U.ConvertFromBase64String("A*=="));

			DateTime t = new DateTime(2020, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc);
			Assert.Equal("2020-05-06T07:08:09.123Z", U.DateTimeToXMLString(t));
			Assert.Equal("2020-05", U.DateTimeToXMLString(t, SBXMLUtils.TSBXMLDateTimeFormat.xdfYearMonth));
			Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), U.XMLStringToDateTime("2020-05-06T07:08:09Z"));

			Assert.Equal("http://www.w3.org/2001/10/xml-exc-c14n#WithComments", U.CanonicalizationMethodToURI(4));
			Assert.Equal(2, U.URIToCanonicalizationMethod("http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments"));
			Assert.Equal(3, U.URIToCanonicalizationMethod("http://www.w3.org/2001/10/xml-exc-c14n"));
			Assert.Throws<EElXMLSecurityError>(() => U.URIToCanonicalizationMethod("urn:none"));
		}
	}
}
