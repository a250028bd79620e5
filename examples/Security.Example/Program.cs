using System;
using System.IO;
using System.Text;
using SBPGPKeys;
using SBPGPStreams;
using SBXMLCore;
using SBXMLSig;

/// <summary>
/// Library example: loads an XML file, evaluates an XPath expression over it, writes its canonical
/// form (C14N 1.0), encrypts the file to an OpenPGP public key, decrypts it with the secret key and
/// asks the XML signer for a signature.
/// </summary>
static class Program
{
	static int Main(string[] args)
	{
		if (args.Length != 5)
		{
			Console.WriteLine("usage: Security.Example.exe FILE.xml XPATH PUBLIC-KEY SECRET-KEY KEY-PASSPHRASE");
			return 1;
		}
		try
		{
			Example(args);
			return 0;
		}
		catch (Exception e)
		{
			Console.WriteLine(e.GetType().FullName + ": " + e.Message);
			return 2;
		}
	}

	static void Example(string[] args)
	{
		TElXMLDOMDocument doc = new TElXMLDOMDocument();
		using (FileStream f = File.OpenRead(args[0]))
			doc.LoadFromStream(f);
		Console.WriteLine("Loaded " + args[0] + ", root element: " + doc.DocumentElement.NodeName);

		TElXMLNodeSet found = doc.SelectNodes(args[1]);
		Console.WriteLine("XPath " + args[1] + ": " + found.Count + " node(s)");
		for (int i = 0; i < found.Count; i++)
			Console.WriteLine("  " + found[i].OuterXML.Trim());

		// Method 1: canonical XML 1.0 without comments, of the document element (the document
		// node itself would be written with an XML declaration).
		string canon = doc.DocumentElement.GetOuterXMLCanonical(1);
		File.WriteAllText(args[0] + ".c14n", canon, new UTF8Encoding(false));
		Console.WriteLine("Canonical form (" + args[0] + ".c14n):");
		Console.WriteLine(canon);

		byte[] data = File.ReadAllBytes(args[0]);
		TElPGPKeyring pub = new TElPGPKeyring(), sec = new TElPGPKeyring();
		using (FileStream f = File.OpenRead(args[2]))
			pub.Load(f, null);
		using (FileStream f = File.OpenRead(args[3]))
			sec.Load(null, f);
		Console.WriteLine("Public key " + BitConverter.ToString(pub[0].KeyID()).Replace("-", "") + ", " + pub.PublicCount + " public key(s) loaded");

		TElPGPEncryptingStream enc = new TElPGPEncryptingStream();
		enc.Keyring = pub;
		enc.IntegrityProtected = true;
		byte[] encrypted = Run(enc, Literal(Path.GetFileName(args[0]), data));
		File.WriteAllBytes(args[0] + ".pgp", encrypted);
		Console.WriteLine("Encrypted " + data.Length + " bytes to " + args[0] + ".pgp (" + encrypted.Length + " bytes)");

		TElPGPDecryptingStream dec = new TElPGPDecryptingStream();
		dec.Keyring = sec;
		int asked = 0;
		// the stream asks again after a wrong passphrase: give it once, then cancel
		dec.OnKeyPassphrase += (object sender, TElPGPCustomSecretKey key, ref string pass, ref bool cancel) =>
		{
			if (asked++ == 0)
				pass = args[4];
			else
				cancel = true;
		};
		TElPGPUnenvelopingStream lit = new TElPGPUnenvelopingStream();
		byte[] plain = Run(lit, Run(dec, encrypted));
		Console.WriteLine("Decrypted " + plain.Length + " bytes, file name " + lit.Filename + ", same as input: " + Equal(plain, data));

		Console.WriteLine("XML signer: " + Sign(doc));
	}

	/// <summary>Builds an enveloped signature of the document; the signer checks the licence first.</summary>
	static string Sign(TElXMLDOMDocument doc)
	{
		TElXMLSigner signer = new TElXMLSigner(null);
		try
		{
			signer.GenerateSignature();
			TElXMLDOMNode root = doc.DocumentElement;
			signer.Save(ref root);
			return "signed";
		}
		catch (Exception e)
		{
			return e.GetType().FullName;
		}
	}

	/// <summary>Literal data packet (tag 11): binary format, file name, date, content.</summary>
	static byte[] Literal(string name, byte[] content)
	{
		MemoryStream body = new MemoryStream();
		byte[] n = Encoding.UTF8.GetBytes(name);
		uint t = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		body.WriteByte((byte)'b');
		body.WriteByte((byte)n.Length);
		body.Write(n, 0, n.Length);
		body.Write(new byte[] { (byte)(t >> 24), (byte)(t >> 16), (byte)(t >> 8), (byte)t }, 0, 4);
		body.Write(content, 0, content.Length);
		byte[] header = SBPGPEntities.__Global.PacketHeader(11, body.Length, false);
		MemoryStream packet = new MemoryStream();
		packet.Write(header, 0, header.Length);
		body.WriteTo(packet);
		return packet.ToArray();
	}

	/// <summary>Feeds input to an OpenPGP stream and gathers its output until it finishes.</summary>
	static byte[] Run(TElPGPStream s, byte[] input)
	{
		MemoryStream inp = new MemoryStream(input), outp = new MemoryStream();
		bool done = false;
		s.InputFunc = (ref byte[] b, int max, ref bool last) =>
		{
			int n = inp.Read(b, 0, max);
			last = inp.Position == inp.Length;
			return n;
		};
		s.OutputFunc = (b, i, n) => outp.Write(b, i, n);
		s.OnFinish += sender => done = true;
		s.Init();
		for (int k = 0; !done; k++)
			if (k == 100000)
				throw new InvalidOperationException("OpenPGP stream did not finish");
			else
				s.DataAvailable();
		return outp.ToArray();
	}

	static bool Equal(byte[] a, byte[] b)
	{
		if (a.Length != b.Length)
			return false;
		for (int i = 0; i < a.Length; i++)
			if (a[i] != b[i])
				return false;
		return true;
	}
}
