using System.Collections.Generic;
using System.Text;
using SBXMLCore;
using SBXMLDefs;
using SBXMLPath;
using Xunit;

namespace Security.Tests
{
	public class XmlPathTests
	{
		static readonly TElXMLDOMDocument Doc = XmlDocumentTests.Load(Encoding.UTF8.GetBytes(
			"<lib xmlns:p=\"urn:p\"><book id=\"b1\" year=\"2001\"><title>Alpha</title><price>10</price></book>" +
			"<book id=\"b2\" year=\"1999\"><title>Beta</title><price>25.5</price></book>" +
			"<p:book id=\"b3\"><title>Gamma</title><price>7</price></p:book><!--note--></lib>"));

		static readonly TElXMLDOMDocument Shelves = XmlDocumentTests.Load(Encoding.UTF8.GetBytes(
			"<lib><shelf id=\"A\"><book id=\"b1\"><title>Alpha &amp; Omega</title><author>Kowalski</author><price>10</price></book>" +
			"<book id=\"b2\"><title>Beta</title><author>Jones</author><price>25</price></book></shelf>" +
			"<shelf id=\"B\"><book id=\"b3\"><title><![CDATA[Gamma]]></title><author>Nowak</author><price>7</price></book></shelf></lib>"));

		// Each node found, as its id attribute, its name or its text.
		static string Eval(string Expr, TElXMLDOMDocument D = null)
		{
			TElXMLNodeSet set = new TElXMLNodeSet(false);
			TElXMLNamespaceMap ns = new TElXMLNamespaceMap();
			ns.AddNamespace("p", "urn:p");
			TElXMLVarMap vars = new TElXMLVarMap();
			vars.AddNumber("y", 2001);
			vars.AddString("s", "b2");
			vars.AddBoolean("t", true);
			vars.AddNodeList("cheap", (D ?? Doc).SelectNodes("//book[price < 20]"));
			new TElXPath().ProcessQuery(Expr, set, D ?? Doc, ns, vars);
			List<string> r = new List<string>();
			for (int i = 0; i < set.Count; i++)
			{
				TElXMLDOMElement e = set[i] as TElXMLDOMElement;
				r.Add(e == null ? set[i].NodeValue : e.HasAttribute("id") ? e.GetAttribute("id") : e.NodeName);
			}
			return string.Join(",", r);
		}

		[Fact]
		public void SelectsNodesOfALoadedDocument()
		{
			TElXMLNodeSet set = Doc.DocumentElement.SelectNodes("book[2]/title");
			Assert.Equal(1, set.Count);
			Assert.Equal("Beta", ((TElXMLDOMElement)set[0]).TextContent);
		}

		[Theory]
		// location paths and axes
		[InlineData("/lib/book", "b1,b2")]
		[InlineData("//title/text()", "Alpha,Beta,Gamma")]
		[InlineData("//p:book", "b3")]
		[InlineData("//*[self::title][.='Beta']/..", "b2")]
		[InlineData("//book[1]/following-sibling::*", "b2,b3")]
		[InlineData("/descendant::book[2]/attribute::year", "1999")]
		[InlineData("//comment()", "note")]
		[InlineData("//title | //price[.>20]", "title,title,price,title")]
		// predicates, comparisons and arithmetic
		[InlineData("//book[@year>2000]", "b1")]
		[InlineData("//book[@year <= 1999]", "b2")]
		[InlineData("//book[@year != 1999]", "b1")]
		[InlineData("//book[title='Beta']/@id", "b2")]
		[InlineData("//book[price*2=20]", "b1")]
		[InlineData("//book[price+1>26]", "b2")]
		[InlineData("//book[price div 2 = 5]", "b1")]
		[InlineData("//book[-@year < -2000]", "b1")]
		[InlineData("//book[@year=1999 or @year=2001][last()]", "b2")]
		[InlineData("//book[(position() = last()) = true()]", "b2")]
		[InlineData("//*[@year and @id='b1']", "b1")]
		[InlineData("//book[1+1]", "b2")]
		[InlineData("//book[3-1][4 - 2.5-0.5]", "b2")]
		[InlineData("//book[@year-1]", "")]                    // "year-1" is a name
		[InlineData("/lib[25.5 mod 3 = 1.5]", "lib")]
		[InlineData("/lib[1 = 2 = false()][3 > 2 > 1 = false()]", "lib")] // left to right
		[InlineData("/lib[3 > 2 > 1]", "")]
		[InlineData("/lib[number('x') < 1 < 2][1 != 1 = 0]", "lib")]
		[InlineData("/lib[string(1 div 0)='Infinity'][string(-1 div 0)='-Infinity'][string(0 div 0)='NaN'][string(1 div 0 * 0)='NaN']", "lib")]
		[InlineData("/lib[substring('12345', 0, 3)='12'][substring('12345', 1.5, 2.6)='234'][substring('12345', -42, 1 div 0)='12345'][substring('12345', 1, 0 div 0)='']", "lib")]
		[InlineData("/lib[2 * -1 = -2][4 div -2 = -2][5 mod -3 = 2][1 - -1 = 2]", "lib")]
		// numbers are IEEE doubles; string() gives the shortest digits that read back the same
		[InlineData("/lib[1 div 3 > 0][3000000000 + 1 = 3000000001][string(3000000000 * 2)='6000000000']", "lib")]
		[InlineData("/lib[string(1 div 3)='0.3333333333333333'][string(-2 div 3)='-0.6666666666666666']", "lib")]
		[InlineData("/lib[string(100000000000 * 1000000000)='100000000000000000000'][string(1 div 10000000)='0.0000001']", "lib")]
		[InlineData("/lib[floor(2.5)=2][round(2.5)=3][round(-2.5)=-2][floor(-2.5)=-3][ceiling(-2.5)=-2]", "lib")]
		[InlineData("/lib[round(1 div 0)=1 div 0][round(-1 div 0)=-1 div 0][floor(3000000000.5)=3000000000][round(3000000000.5)=3000000001]", "lib")]
		[InlineData("//book[3000000000]", "")]
		[InlineData("//book[2.0][string(007)='7'][string(number(' -12.50 '))='-12.5'][number(concat(1,'000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000')) = 1 div 0]", "b2")]
		[InlineData("/lib/book/price[self::* - 1 = 9][. * -1 = -10][2*-1 = -2][1 div -0 < 0]", "price")]
		// a node set compares true when any of its nodes does
		[InlineData("/lib[book/price = 25.5][book/price > 20]", "lib")]
		[InlineData("/lib[book/@id = //@id][book/price != //book/price]", "lib")]
		[InlineData("//book[title = //p:book/title]", "")]
		[InlineData("/lib[book/@none = false()][book/@none < true()]", "lib")]
		[InlineData("/lib[book/@none != 1 or book/@none < 1]", "")]
		// functions
		[InlineData("//book[position()<2]", "b1")]
		[InlineData("//*[count(*)=3]", "lib")]
		[InlineData("//*[local-name()='book'][namespace-uri()='urn:p']", "b3")]
		[InlineData("//*[name()='p:book']", "b3")]
		[InlineData("//book[contains(title,'lph')]", "b1")]
		[InlineData("//book[starts-with(title,'B')]", "b2")]
		[InlineData("//book[substring(@id,2,1)='2']", "b2")]
		[InlineData("//book[concat(@id,'!')='b2!']", "b2")]
		[InlineData("//book[translate(@id,'b','B')='B2']", "b2")]
		[InlineData("//book[normalize-space(' Beta ')=title]", "b2")]
		[InlineData("//book[string-length(title)=4]", "b2")]
		[InlineData("//book[floor(@year div 10)=199]", "b2")]
		[InlineData("//book[round(price)=26][ceiling(1.2)=2]", "b2")]
		[InlineData("//book[sum(price)=10]", "b1")]
		[InlineData("//book[number(@year)=1999][string(@year)='1999']", "b2")]
		[InlineData("//book[not(@year=2001)][boolean(@id)]", "b2")]
		[InlineData("id('b2')", "b2")]
		// variables
		[InlineData("//book[@year=$y]", "b1")]
		[InlineData("//book[@id=$s]", "b2")]
		[InlineData("//book[$t]", "b1,b2")]
		// nothing found
		[InlineData("//book[false()]", "")]
		[InlineData("//book[@year=$unknown]", "")]
		[InlineData("//book[", "")]
		public void EvaluatesExpressions(string Expr, string Expected)
		{
			Assert.Equal(Expected, Eval(Expr));
		}

		// each as .NET's XPathNavigator selects it
		[Theory]
		[InlineData("//book[@id = \"b2\"]\n| //book[@id = 'b3']", "b2,b3")]
		[InlineData("//title[text()='Alpha & Omega']/..", "b1")]      // text, entity references and CDATA are one text node
		[InlineData("//book[count(title/text()) = 1]", "b1,b2,b3")]
		[InlineData("//title/node()[not(self::text())]", "")]
		[InlineData("//price/ancestor::*", "lib,A,b1,b2,B,b3")]       // each node once, in document order
		[InlineData("//book[@id='b3']/preceding::book[1]", "b2")]     // a reverse axis counts from the context node
		[InlineData("(//book[@id='b1'] | //book[@id='b2'])/title", "title,title")]
		[InlineData("(//*[starts-with(name(), 'a')])[1]", "author")]
		[InlineData("(//book)[2][1]", "b2")]
		[InlineData("$cheap", "b1,b3")]                               // a variable holding a node set
		[InlineData("//title[../@id = $cheap/@id]/..", "b1,b3")]
		public void SelectsAsNetOnBooksOnShelves(string Expr, string Expected)
		{
			Assert.Equal(Expected, Eval(Expr, Shelves));
		}

		[Fact]
		public void VariableMapAcceptsOnlyXPathValues()
		{
			Assert.Throws<EElXMLPathError>(() => new TElXMLVarMap().Add("x", 1));
		}

		[Fact]
		public void UnknownFunctionsGoToTheCustomHandler()
		{
			TElXPath q = new TElXPath();
			q.OnCustomFunction += delegate (object Sender, string Name, ref System.Collections.ArrayList List)
			{
				if (Name == "here")
					List = new System.Collections.ArrayList(new object[] { Doc.DocumentElement });
			};
			TElXMLNodeSet set = new TElXMLNodeSet(false);
			q.ProcessQuery("//book[here()]", set, Doc, new TElXMLNamespaceMap(), null);
			q.ProcessQuery("//book[nothere()]", set, Doc, new TElXMLNamespaceMap(), null);
			q.ProcessQuery("//book[my:here()]", set, Doc, new TElXMLNamespaceMap(), null);
			Assert.Equal(4, set.Count);
		}
	}
}
