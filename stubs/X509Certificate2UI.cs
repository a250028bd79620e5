// Stand-in for the Windows certificate dialog (X509Certificate2UI), which Mono does not have:
// lists the certificates on the console and reads the chosen number from standard input.
using System;
using System.Security.Cryptography.X509Certificates;

namespace signXML
{
	static class X509Certificate2UI
	{
		public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
		{
			X509Certificate2Collection Result = new X509Certificate2Collection();
			Console.WriteLine(title);
			Console.WriteLine(message);
			for (int i = 0; i < certificates.Count; i++)
				Console.WriteLine((i + 1) + ". " + certificates[i].Subject + " " + certificates[i].Thumbprint);
			int Choice;
			if (int.TryParse(Console.ReadLine(), out Choice) && Choice >= 1 && Choice <= certificates.Count)
				Result.Add(certificates[Choice - 1]);
			return Result;
		}
	}
}
