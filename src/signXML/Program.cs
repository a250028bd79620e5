using System;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;

// podpisuje plik XML algorytmem RSA SHA256
// Sygnatariusz może być wskazany
// - tworzy plik z rozszerzeniem XMLS
//       nazwa pliku z parametru -f w linii poleceń
//       nazwa katalogu z parametru -d - program podpisuje pliki z rozszerzeniem XML
// - bez odcisku SHA certyfikatu pokazuje wybór cert. do kryptografii 
namespace signXML
{
    /// <summary>
    /// jedyna klasa w tym programie 
    /// zawiera Main i pozostałe metody statyczne
    /// </summary>
    class Program
    {
		/// <summary>
		/// "*" is the default used when -o is absent.
		/// </summary>
		static public string odciskSHA = "*";
		static public bool czy_show = false;
		static public bool czy_test = false;
		static public bool czy_cert = false;
		static public string PlikXML;
		static public string Katalog;

		
		/// <summary>
		/// metoda podpisująca plik XML
		/// </summary>
		/// <param name="key">klucz RSA certyfikatu</param> 
		/// <param name="cert">certyfikat X509</param> 
		public static void SignXmlDocument( RSA key, X509Certificate cert)
		{
			XmlDocument xmlDoc;
			SignedXml signedXml;
			KeyInfo keyInfo;
			RSAKeyValue rsaKeyVal;
			Reference reference;
			XmlDsigEnvelopedSignatureTransform env;
			XmlElement xmlDigitalSignature;
			DirectoryInfo	di;
			FileInfo[]		rgFiles;
						
			if ( key == null )
			{
				Console.WriteLine("BRAK KLUCZA RSA!");
				Console.Write("Press any key to continue . . . ");
                Console.ReadKey(true);
			}
			if ( cert == null )
			{
				Console.WriteLine("BRAK CERTYFIKATU X509!");
				Console.Write("Press any key to continue . . . ");
                Console.ReadKey(true);
			}
			if ( czy_test ) 
			{ Console.WriteLine("6. przed załadowaniem pliku: "+PlikXML); 
              Console.Write("Press any key to continue . . . ");
              Console.ReadKey(true);
			}
			// Katalog stays "$" unless -d was given; that value picks single-file mode, and any
			// other value is read as a folder path.
			if ( Katalog == "$")
			{
				// Create a new XML document.
				xmlDoc = new XmlDocument();

				// Preserve whitespace for readability.
				xmlDoc.PreserveWhitespace = true;
				// With no resolver, Load does not fetch external DTDs or entities that the input
				// file names.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(PlikXML);
				if ( czy_test ) 
				{ Console.WriteLine("7. po załadowaniu pliku"); 
                  Console.Write("Press any key to continue . . . ");
                  Console.ReadKey(true);
				}
				// Create a SignedXml object.
				signedXml = new SignedXml(xmlDoc);	
				
				// ustawienia standardow dla przeznaczenia do Bilety budżetowe
				signedXml.SignedInfo.CanonicalizationMethod=SignedXml.XmlDsigExcC14NTransformUrl;
				// This value, together with exclusive canonicalization, sets the SignedInfo
				// algorithms the budget-document workflow expects.
				signedXml.SignedInfo.SignatureMethod=SignedXml.XmlDsigRSASHA256Url;
							
				// Add the key to the SignedXml document.
				signedXml.SigningKey = key;
				if ( czy_test ) 
				{ Console.WriteLine("8. po pobraniu klucza i pliku do podpisu"); 
                  Console.Write("Press any key to continue . . . ");
                  Console.ReadKey(true);
				}

				// Include keyinformation (razem z certyfikatem): private and public key
				keyInfo = new KeyInfo();
				// This clause carries the modulus and exponent of the key. The next clause adds
				// the certificate itself, so a verifier can use either one.
				rsaKeyVal=new RSAKeyValue(key);
				keyInfo.AddClause(rsaKeyVal);
				// The certificate is embedded here so the signed file carries the identity of the
				// signer.
				keyInfo.AddClause(new KeyInfoX509Data(cert));
				signedXml.KeyInfo = keyInfo;
				if ( czy_test ) 
				{ Console.WriteLine("9. po wstawieniu inform. z cert"); 
                  Console.Write("Press any key to continue . . . ");
                  Console.ReadKey(true);
				}

				// IMPORTANT: For the transformation to work correctly, the XmlDocument object that is passed to the SignedXml constructor must have the
				// PreserveWhitespace property set to true; otherwise, the method returns an incorrect value.

				reference = new Reference();
				// An empty Uri references the whole document. The enveloped transform drops the
				// Signature element from the digest, so appending it after signing keeps the
				// digest valid.
				reference.Uri = String.Empty;

				env = new XmlDsigEnvelopedSignatureTransform();
				reference.AddTransform(env);

				// Add the reference to the SignedXml object.
				signedXml.AddReference(reference);
				if ( czy_test ) 
				{ Console.WriteLine("10.0 przed podpisaniem"); 
                  Console.Write("Press any key to continue . . . ");
                  Console.ReadKey(true); 
				}
				// Compute the signature.
				signedXml.ComputeSignature();
				if ( czy_test ) 
				{ Console.WriteLine("10.1 po compute"); 
                  Console.Write("Press any key to continue . . . ");
                  Console.ReadKey(true);
				}

				// Get the XML representation of the signature and save
				// it to an XmlElement object.
				xmlDigitalSignature = signedXml.GetXml();
				if ( czy_test ) 
				{ Console.WriteLine("11. po podpisaniu"); 
                  Console.Write("Press any key to continue . . . ");
                  Console.ReadKey(true);
				}
			
				// Append the element to the XML document.
				xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
				
				// Remove XML declaration <?xml version="1.0" encoding="utf-8"?>
				if (xmlDoc.FirstChild is XmlDeclaration)
				{
					// The declaration is removed after the signature is computed. This is safe
					// because canonicalization never includes the XML declaration in the digest.
					xmlDoc.RemoveChild(xmlDoc.FirstChild);
				}

				if ( czy_test ) 
				{ Console.WriteLine("13. po kanonizacji"); 
                  Console.Write("Press any key to continue . . . ");
                  Console.ReadKey(true);
				}

				// Wtyworzy plik XMLS	
				xmlDoc.Save(PlikXML+ "s");
				// The output name is the input plus "s", e.g. "test.xml" gives "test.xmls" next to
				// the original.
				if ( czy_show || czy_test )
				{	Console.WriteLine("przekazany plik: "+PlikXML); 
					Console.WriteLine("odcisk SHA: "+ odciskSHA); 
					Console.Write("Press any key to continue . . . ");
                    Console.ReadKey(true);
				}
			}
			else
			{
				if ( czy_test ) Console.WriteLine("6.1");
				di = new DirectoryInfo(Katalog);
				if ( czy_test ) Console.WriteLine("6.2");
				// GetFiles lists only the top folder. Subfolders are never searched.
				rgFiles = di.GetFiles();
				if ( czy_test ) Console.WriteLine("6.3");

				foreach (FileInfo fi in rgFiles)
				{ 
					// The extension test is case-sensitive, so "A.XML" is skipped. Already signed
					// ".xmls" files are skipped too, which stops a rerun from signing its own
					// output.
					if ( fi.Extension==".xml" )
					{
					if ( czy_test ) Console.WriteLine("6.4");
					// PlikXML is overwritten for each file, so after the loop it holds the last
					// file that was processed.
					PlikXML = fi.FullName; // nazwa z path na katalog
					if ( czy_test ) Console.WriteLine("6.5: plik XML: "+PlikXML);
					// Create a new XML document.
					xmlDoc = new XmlDocument();

					// Preserve whitespace for readability.
					xmlDoc.PreserveWhitespace = true;
					xmlDoc.XmlResolver = null;
					if ( czy_test ) Console.WriteLine("6.6");
					xmlDoc.Load(PlikXML);
					if ( czy_test ) Console.WriteLine("6.7");
					if ( czy_test ) 
					{ Console.WriteLine("7. po załadowaniu pliku"); 
					  Console.Write("Press any key to continue . . . ");
					  Console.ReadKey(true);
					}
					// Create a SignedXml object.
					signedXml = new SignedXml(xmlDoc);	
				
					// ustawienia standardow dla przeznaczenia do Bilety budżetowe
					signedXml.SignedInfo.CanonicalizationMethod=SignedXml.XmlDsigExcC14NTransformUrl;
					signedXml.SignedInfo.SignatureMethod=SignedXml.XmlDsigRSASHA256Url;
							
					// Add the key to the SignedXml document.
					signedXml.SigningKey = key;
					if ( czy_test ) 
					{ Console.WriteLine("8. po pobraniu klucza i pliku do podpisu"); 
					  Console.Write("Press any key to continue . . . ");
					  Console.ReadKey(true);
					}

					// Include keyinformation (razem z certyfikatem): private and public key
					keyInfo = new KeyInfo();
					rsaKeyVal=new RSAKeyValue(key);
					keyInfo.AddClause(rsaKeyVal);
					keyInfo.AddClause(new KeyInfoX509Data(cert));
					signedXml.KeyInfo = keyInfo;
					if ( czy_test ) 
					{ Console.WriteLine("9. po wstawieniu inform. z cert"); 
					  Console.Write("Press any key to continue . . . ");
					  Console.ReadKey(true);
					}

					// IMPORTANT: For the transformation to work correctly, the XmlDocument object that is passed to the SignedXml constructor must have the
					// PreserveWhitespace property set to true; otherwise, the method returns an incorrect value.

					reference = new Reference();
					reference.Uri = String.Empty;

					env = new XmlDsigEnvelopedSignatureTransform();
					reference.AddTransform(env);

					// Add the reference to the SignedXml object.
					signedXml.AddReference(reference);
					if ( czy_test ) 
					{ Console.WriteLine("10. przed podpisaniem"); 
					  Console.Write("Press any key to continue . . . ");
					  Console.ReadKey(true);
					}
					// Compute the signature.
					signedXml.ComputeSignature();

					// Get the XML representation of the signature and save
					// it to an XmlElement object.
					xmlDigitalSignature = signedXml.GetXml();
					if ( czy_test ) 
					{ Console.WriteLine("11. po podpisaniu"); 
					  Console.Write("Press any key to continue . . . ");
					  Console.ReadKey(true);
					}
			
					// Append the element to the XML document.
					xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
				
					// Remove XML declaration <?xml version="1.0" encoding="utf-8"?>
					if (xmlDoc.FirstChild is XmlDeclaration)
					{
						xmlDoc.RemoveChild(xmlDoc.FirstChild);
					}

					if ( czy_test ) 
					{ Console.WriteLine("13. po kanonizacji"); 
					  Console.Write("Press any key to continue . . . ");
					  Console.ReadKey(true);
					}

					// Tworzy plik XMLS	
					xmlDoc.Save(PlikXML+ "s");
					Console.WriteLine(PlikXML + "s");
					// Each file adds a three second pause, so a folder of 10 files takes at least
					// 30 s longer.
					System.Threading.Thread.Sleep(3000);
					if ( czy_show || czy_test )
					{	Console.WriteLine("przekazany plik: "+PlikXML); 
						Console.WriteLine("odcisk SHA: "+ odciskSHA); 
						Console.Write("Press any key to continue . . . ");
						Console.ReadKey(true);
					}
					} // if pliku z rozszerzeniem XML
				} 
			}


		}


		/// <summary>
		/// metoda obsługująca wybór certyfikatu (bez podpisywania pliku)
		/// </summary>
		public static void OnlyChoiceCert()
		{
			if ( czy_test )
			{ Console.WriteLine("1. wejście w ChoiceCert"); 
              Console.Write("Press any key to continue . . . ");
              Console.ReadKey(true);
			}
			X509Store			store;
			X509Certificate2Collection	allvalid;
			X509Certificate2Collection	selvalid;
			X509Certificate2		cert;
			RSA	skey;

			store = new X509Store(StoreLocation.CurrentUser);
			// This constructor opens the personal "My" store of the current user. OpenExistingOnly
			// stops an empty store from being created.
			store.Open(OpenFlags.OpenExistingOnly);
			allvalid = store.Certificates;
			// The default "*" matches no thumbprint. Leaving out -o therefore always falls through
			// to the selection dialog. Passing false means expired or untrusted certificates can
			// still be found.
			selvalid = allvalid.Find(X509FindType.FindByThumbprint, odciskSHA, false);
			if ( czy_test ) 
			{ Console.WriteLine("2. przed wyborem cert."); 
              Console.Write("Press any key to continue . . . ");
              Console.ReadKey(true);
			}			
			// The dialog runs only when the thumbprint found nothing. If the user cancels, the
			// collection comes back empty and the next check reports that no certificate was
			// chosen.
			if ( selvalid.Count == 0 )
			{
				X509Certificate2Collection	read = allvalid;
				selvalid = X509Certificate2UI.SelectFromCollection(read, "Wybór certyfikatu", "Wybierz certyfkat do podpisu", X509SelectionFlag.SingleSelection);
			}
			if ( czy_test ) 
			{ Console.WriteLine("3. po wyborze cert."); 
              Console.Write("Press any key to continue . . . ");
              Console.ReadKey(true);
			}
			if ( selvalid.Count != 0 )
			{	
				// With single selection or a thumbprint match, only the first certificate is used.
				cert = selvalid[0];
				if ( czy_test ) 
				{ Console.WriteLine("4. przed pobraniem private key"); 
                  Console.Write("Press any key to continue . . . ");
                  Console.ReadKey(true);
				}
				skey = cert.GetRSAPrivateKey();
				if ( czy_test ) 
				{ Console.WriteLine("5. po pobraniu private key"); 
                  Console.Write("Press any key to continue . . . ");
                  Console.ReadKey(true);
				}


				if (czy_cert)
				{
						// cert.txt is written to the current working directory. Any earlier file
						// with that name is replaced.
						using (StreamWriter outputFile = File.CreateText("cert.txt"))
							outputFile.WriteLine(cert.Thumbprint);

				}
			}
			else Console.WriteLine("NIE WYBRANO CERTYFIKATU");
		}
		/// <summary>
		/// metoda podpisująca plik i obsługuję wybór certyfikatu
		/// </summary>
		public static void ChoiceCert()
		{
			if ( czy_test ) 
			{ Console.WriteLine("1. wejście w ChoiceCert"); 
              Console.Write("Press any key to continue . . . ");
              Console.ReadKey(true);
			}			
			X509Store			store;
			X509Certificate2Collection	allvalid;
			X509Certificate2Collection	selvalid;
			X509Certificate2		cert;
			RSA	skey;

			store = new X509Store(StoreLocation.CurrentUser);
			store.Open(OpenFlags.OpenExistingOnly);
			allvalid = store.Certificates;
			selvalid = allvalid.Find(X509FindType.FindByThumbprint, odciskSHA, false);
			if ( czy_test ) 
			{ Console.WriteLine("2. przed wyborem cert."); 
              Console.Write("Press any key to continue . . . ");
              Console.ReadKey(true);
			}			
			if ( selvalid.Count == 0 )
			{
				X509Certificate2Collection	read = allvalid;
				selvalid = X509Certificate2UI.SelectFromCollection(read, "Wybór certyfikatu", "Wybierz certyfkat do podpisu", X509SelectionFlag.SingleSelection);
			}
			if ( czy_test ) 
			{ Console.WriteLine("3. po wyborze cert."); 
              Console.Write("Press any key to continue . . . ");
              Console.ReadKey(true);
			}
			if ( selvalid.Count != 0 )
			{	
				cert = selvalid[0];
				if ( czy_test ) 
				{ Console.WriteLine("4. przed pobraniem private key"); 
                  Console.Write("Press any key to continue . . . ");
                  Console.ReadKey(true);
				}
				skey = cert.GetRSAPrivateKey();
				if ( czy_test ) 
				{ Console.WriteLine("5. po pobraniu private key"); 
                  Console.Write("Press any key to continue . . . ");
                  Console.ReadKey(true);
				}


				if (czy_cert)
				{
						using (StreamWriter outputFile = File.CreateText("cert.txt"))
							outputFile.WriteLine(cert.Thumbprint);

				}

				// The chosen key and certificate are used for every file when Katalog names a
				// folder.
				SignXmlDocument(skey, cert);
			} else { Console.WriteLine("NIE WYBRANO CERTYFIKATU");}
		}
        /// <summary>
        /// Main z parametrami z linii poleceń
        /// - przekazuje nazwę pliku (-f) lub katalogu (-d)
        /// - przekazuje odcisk SHA certyfikatu (-o) lub pokazuje wybór certyfikatu
        /// 
        /// if a directory was supplied, sign all XML files in it, 
        /// otherwise sign the specified file
        /// </summary>
        /// <param name="args">nazwa pliku XML i opcjonalnie odcisk SHA certyfikatu</param>
        static public void Main( String [] args)
        {
                      
			// czyta parametry uruchomienia programu
			if ( args.Length < 1 )
			{
				Console.WriteLine("Użycie:");
				Console.WriteLine("  signXML [-f<nazwa pliku>] [-d<nazwa katalogu do podpisania>] [-o][odcisk sha bez spacji] [-show] [-test]");
				Console.WriteLine("  np. signXML -ftest.xml -o8fad4315ce1d2322733cfc9368f599eb39ef232X");
				Console.WriteLine("-show - pokazuje wynik działania");
				Console.WriteLine("-test - pokazuje wynik działania poszczególnych etapów");
				Console.WriteLine("-cert - wyświetla wybor i tworzy plik cert.txt zawierjący odcisk SHA");
				Console.WriteLine("Wynik:");
				Console.WriteLine("  podpisany plik z rozszerzeniem XMLS");
				Console.Write("Press any key to continue . . . ");
                Console.ReadKey(true);
			}
			else // one or more arguments were supplied
			{
				// This is set before the loop so that -d can override it. Without -d, PlikXML from
				// -f must be set, or the load fails.
				Katalog = "$";
				for (int nextarg = 0; nextarg < args.Length; nextarg++)
				{
					// Values are glued to their option, as in "-ftest.xml". If an option repeats,
					// the last one wins.
					if (args[nextarg].StartsWith("-f"))
						PlikXML = args[nextarg].Substring(2);
					if (args[nextarg].StartsWith("-d"))
						Katalog = args[nextarg].Substring(2);
					// The thumbprint must follow "-o" with no space. Otherwise odciskSHA becomes
					// empty and the dialog is shown.
					if (args[nextarg].StartsWith("-o"))
						odciskSHA = args[nextarg].Substring(2);
					if (args[nextarg] == "-show")
						czy_show = true;
					if (args[nextarg] == "-test")
						czy_test = true;
					if (args[nextarg] == "-cert")
						czy_cert = true;
				}
				// obsługa wyboru certyfikatów
				if (czy_cert)
				{
					// -cert only picks the certificate and exports its thumbprint. No file is
					// signed in this mode.
					OnlyChoiceCert();
				}
				else
				{
					ChoiceCert();
				}
			}




        }
    }
}
