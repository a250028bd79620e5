using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using ConsoleApplication1;
using Xunit;

namespace signXML.Tests
{
	public class ExtendedSignedXmlTests
	{
		static bool Check(XmlDocument signed, RSA key)
		{
			ExtendedSignedXml Verifier = new ExtendedSignedXml();
			Verifier.LoadXml(signed.DocumentElement);
			return Verifier.CheckSignature(key);
		}

		[Fact]
		public void SignsAndChecksReferenceById()
		{
			XmlDocument Doc = new XmlDocument { PreserveWhitespace = true };
			Doc.LoadXml("<Faktura><Kwota>100.00</Kwota></Faktura>");
			using (RSA Key = RSA.Create())
			{
				ExtendedSignedXml Signer = new ExtendedSignedXml { SigningKey = Key };
				// The document is signed as an enveloped Object whose Id "dane" the reference
				// "#dane" points to.
				Signer.AddObject(new DataObject { Id = "dane", Data = Doc.ChildNodes });
				Signer.AddReference(new Reference("#dane"));
				Signer.ComputeSignature();
				XmlDocument Signed = new XmlDocument { PreserveWhitespace = true };
				// Reloaded from its XML text, so the check depends on nothing but the serialized
				// signature.
				Signed.LoadXml(Signer.GetXml().OuterXml);
				Assert.True(Check(Signed, Key));
				// Changing signed content must make the check fail.
				Signed.GetElementsByTagName("Kwota")[0].InnerText = "999.00";
				Assert.False(Check(Signed, Key));
			}
		}

		[Fact]
		public void GetIdElementFindsElementOrNull()
		{
			XmlDocument Doc = new XmlDocument();
			Doc.LoadXml("<a><b Id=\"x\"/></a>");
			// Found by its "Id" attribute; an unknown id gives null.
			Assert.Same(Doc.DocumentElement.FirstChild, new ExtendedSignedXml().GetIdElement(Doc, "x"));
			Assert.Null(new ExtendedSignedXml().GetIdElement(Doc, "y"));
		}
	}
}
