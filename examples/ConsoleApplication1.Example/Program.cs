using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

// Signs a document kept in an Object element that the reference names by its Id ("#dane") and
// checks the signature through ExtendedSignedXml, before and after a change of the data.
namespace ConsoleApplication1.Example
{
	static class Program
	{
		static void Main()
		{
			XmlDocument Doc = new XmlDocument { PreserveWhitespace = true };
			Doc.LoadXml("<Faktura><Numer>1/2024</Numer><Kwota>100.00</Kwota></Faktura>");
			using (RSA Key = RSA.Create())
			{
				ExtendedSignedXml Signer = new ExtendedSignedXml { SigningKey = Key };
				Signer.AddObject(new DataObject { Id = "dane", Data = Doc.ChildNodes });
				Signer.AddReference(new Reference("#dane"));
				Signer.ComputeSignature();
				XmlDocument Signed = new XmlDocument { PreserveWhitespace = true };
				Signed.LoadXml(Signer.GetXml().OuterXml);
				Console.WriteLine(Signed.OuterXml);
				Console.WriteLine("Podpis poprawny: " + Check(Signed, Key));
				Signed.GetElementsByTagName("Kwota")[0].InnerText = "999.00";
				Console.WriteLine("Po zmianie kwoty: " + Check(Signed, Key));
			}
		}

		static bool Check(XmlDocument signed, RSA key)
		{
			ExtendedSignedXml Verifier = new ExtendedSignedXml();
			Verifier.LoadXml(signed.DocumentElement);
			return Verifier.CheckSignature(key);
		}
	}
}
