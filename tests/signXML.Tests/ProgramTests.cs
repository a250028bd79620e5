using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace signXML.Tests
{
	// Puts the test certificate (test.pfx, made by openssl) into the current user's store "MY", the
	// one signXML opens. Mono's X509Store.Add keeps no private key, so the key goes, as certmgr puts
	// it, into the key container that Mono names after the certificate (~/.config/.mono/keypairs).
	public sealed class StoreCert : IDisposable
	{
		public readonly X509Certificate2 Cert;
		readonly string MonoStore = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs", "MY");
		readonly bool HadMonoStore;

		public StoreCert()
		{
			// Dispose removes Mono's store folder only if this fixture created it and it is empty
			// again.
			HadMonoStore = Directory.Exists(MonoStore);
			using (Stream Pfx = typeof(StoreCert).Assembly.GetManifestResourceStream("test.pfx"))
			{
				byte[] Data = new byte[Pfx.Length];
				Pfx.Read(Data, 0, Data.Length);
				// Exportable is needed so ExportParameters(true) below can read the private key.
				Cert = new X509Certificate2(Data, "test", X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
			}
			using (RSACryptoServiceProvider Key = Container())
			{
				Key.ImportParameters(Cert.GetRSAPrivateKey().ExportParameters(true));
				// Keeps the key in the container after Key is disposed; Dispose sets it back to
				// false to remove it.
				Key.PersistKeyInCsp = true;
			}
			X509Store Store = new X509Store(StoreLocation.CurrentUser);
			Store.Open(OpenFlags.ReadWrite);
			Store.Add(Cert);
			Store.Close();
		}

		// Mono's container name: hex SHA-256 (the test certificate's signature hash) of the DER
		// to-be-signed part.
		RSACryptoServiceProvider Container()
		{
			byte[] Der = Cert.RawData;
			// The first call skips the outer SEQUENCE header. The second reads the header of the
			// to-be-signed element, so the hash covers that element's header and content.
			int Start = Content(Der, 0, out int Len);
			int TbsEnd = Content(Der, Start, out Len) + Len;
			byte[] Hash = SHA256.Create().ComputeHash(Der, Start, TbsEnd - Start);
			// BitConverter gives "AB-CD-..."; removing the hyphens leaves uppercase hex.
			return new RSACryptoServiceProvider(new CspParameters { KeyContainerName = BitConverter.ToString(Hash).Replace("-", "") });
		}

		static int Content(byte[] der, int pos, out int len)
		{
			// A length byte below 0x80 is the length itself, e.g. 0x2A is 42 with content at pos +
			// 2. Otherwise its low 7 bits count the big-endian length bytes that follow: 0x82 0x03
			// 0x0A gives 778, content at pos + 4.
			len = der[pos + 1];
			if (len < 0x80)
				return pos + 2;
			int N = len & 0x7f;
			len = 0;
			for (int i = 0; i < N; i++)
				len = (len << 8) | der[pos + 2 + i];
			return pos + 2 + N;
		}

		public void Dispose()
		{
			X509Store Store = new X509Store(StoreLocation.CurrentUser);
			Store.Open(OpenFlags.ReadWrite);
			Store.Remove(Cert);
			Store.Close();
			using (RSACryptoServiceProvider Key = Container())
				Key.PersistKeyInCsp = false;
			if (!HadMonoStore && Directory.Exists(MonoStore) && Directory.GetFileSystemEntries(MonoStore).Length == 0)
				Directory.Delete(MonoStore);
		}
	}

	public class ProgramTests : IClassFixture<StoreCert>, IDisposable
	{
		readonly StoreCert Fixture;
		readonly string Dir = Path.Combine(Path.GetTempPath(), "signxml-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Saved so Dispose can restore them even if Main throws.
		/// </summary>
		readonly string OldDir = Environment.CurrentDirectory;
		readonly TextWriter OldOut = Console.Out;
		readonly TextReader OldIn = Console.In;
		readonly StringWriter Output = new StringWriter();

		public ProgramTests(StoreCert fixture)
		{
			Fixture = fixture;
			Directory.CreateDirectory(Dir);
			// signXML writes cert.txt to the working directory, and the tests look for it in Dir.
			Environment.CurrentDirectory = Dir;
		}

		public void Dispose()
		{
			Console.SetOut(OldOut);
			Console.SetIn(OldIn);
			Environment.CurrentDirectory = OldDir;
			Directory.Delete(Dir, true);
		}

		// Runs Program.Main with fresh option fields; input feeds the certificate choice.
		string Run(string input, params string[] args)
		{
			// The option fields are static and keep a previous run's values, so each run starts
			// from the same settings.
			Type P = Assembly.Load("signXML").GetType("signXML.Program");
			P.GetField("odciskSHA").SetValue(null, "*");
			foreach (string Name in new[] { "czy_show", "czy_test", "czy_cert" })
				P.GetField(Name).SetValue(null, false);
			Console.SetIn(new StringReader(input));
			Console.SetOut(Output);
			P.GetMethod("Main", BindingFlags.Static | BindingFlags.Public).Invoke(null, new object[] { args });
			// Restored here as well as in Dispose, so test runner output is not captured after
			// Main returns.
			Console.SetOut(OldOut);
			return Output.ToString();
		}

		string WriteXml(string name)
		{
			string Xml = Path.Combine(Dir, name);
			File.WriteAllText(Xml, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<doc>\n  <a>zażółć</a>\n</doc>\n");
			return Xml;
		}

		static bool Verifies(string path)
		{
			XmlDocument Doc = new XmlDocument { PreserveWhitespace = true };
			Doc.Load(path);
			SignedXml Signed = new SignedXml(Doc);
			// No key is passed, so the certificate carried in the signature's KeyInfo is used.
			Signed.LoadXml((XmlElement)Doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
			return Signed.CheckSignature();
		}

		// The number the stand-in dialog shows for the test certificate.
		string Choice()
		{
			X509Store Store = new X509Store(StoreLocation.CurrentUser);
			Store.Open(OpenFlags.ReadOnly);
			X509Certificate2Collection All = Store.Certificates;
			// The dialog numbers certificates from 1 in store order; an empty string means no
			// choice.
			for (int i = 0; i < All.Count; i++)
				if (All[i].Thumbprint == Fixture.Cert.Thumbprint)
					return (i + 1).ToString();
			return "";
		}

		[Fact]
		public void SignsFileWithThumbprint()
		{
			string Xml = WriteXml("a.xml");
			Run("", "-f" + Xml, "-o" + Fixture.Cert.Thumbprint);
			// The signed copy is the input path with "s" appended: a.xml gives a.xmls.
			Assert.True(Verifies(Xml + "s"));
			XmlDocument Doc = new XmlDocument();
			Doc.Load(Xml + "s");
			Assert.Equal(Convert.ToBase64String(Fixture.Cert.RawData), Doc.GetElementsByTagName("X509Certificate", SignedXml.XmlDsigNamespaceUrl)[0].InnerText);
		}

		[Fact]
		public void SignsXmlFilesOfFolder()
		{
			string Sub = Path.Combine(Dir, "in");
			Directory.CreateDirectory(Sub);
			File.Move(WriteXml("b.xml"), Path.Combine(Sub, "b.xml"));
			File.WriteAllText(Path.Combine(Sub, "c.txt"), "<doc/>");
			Run("", "-d" + Sub, "-o" + Fixture.Cert.Thumbprint);
			Assert.True(Verifies(Path.Combine(Sub, "b.xmls")));
			string[] Names = Array.ConvertAll(Directory.GetFiles(Sub), f => Path.GetFileName(f));
			Array.Sort(Names, StringComparer.Ordinal);
			// Only .xml files are signed; c.txt gets no signed copy.
			Assert.Equal(new[] { "b.xml", "b.xmls", "c.txt" }, Names);
		}

		[Fact]
		public void CertWritesChosenThumbprint()
		{
			string Text = Run(Choice() + "\n", "-cert");
			Assert.Contains(Fixture.Cert.Thumbprint, Text);
			Assert.Equal(Fixture.Cert.Thumbprint, File.ReadAllText(Path.Combine(Dir, "cert.txt")).Trim());
		}

		[Fact]
		public void SignsFileWithChosenCertificate()
		{
			string Xml = WriteXml("d.xml");
			Run(Choice() + "\n", "-f" + Xml);
			Assert.True(Verifies(Xml + "s"));
		}

		[Fact]
		public void NoChoiceSignsNothing()
		{
			string Xml = WriteXml("e.xml");
			// Neither a thumbprint that matches no certificate with an empty answer, nor an
			// out-of-range number, may write any file.
			Assert.Contains("NIE WYBRANO CERTYFIKATU", Run("\n", "-f" + Xml, "-o0000"));
			Assert.False(File.Exists(Xml + "s"));
			Assert.Contains("NIE WYBRANO CERTYFIKATU", Run("999\n", "-cert"));
			Assert.False(File.Exists(Path.Combine(Dir, "cert.txt")));
		}

		// The usage ends in Console.ReadKey, which under Mono returns at once when output is
		// redirected, as in the test host.
		[Fact]
		public void NoArgumentsPrintsUsage()
		{
			Assert.StartsWith("Użycie:", Run(""));
		}
	}
}
