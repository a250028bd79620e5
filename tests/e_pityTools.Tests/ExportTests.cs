using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using e_pityTools;
using Xunit;

public class ExportTests : IDisposable
{
   // P1: a taxpayer with contractors, employees and a variant; P2: one with variants only.
   private readonly string _dir = MakeInstall(
      "biuro.exe", "",
      "SPODAT.INI", "[nazwy]\nP1=Kowalski\nP2=Jan Nowak\n",
      "FORMUL.INI", "[operatorzy]\n1=Maria Wiśniewska\n2=Piotr Zieliński\n[operatorzy_tel]\n1=22 123 45 67\n2=601 234 567\n",
      "P1/PODATNIK.INI", "[podatnik]\nnazwa=Zakład Kowalski Sp. z o.o.\n",
      "P1/SKON.DTA", "[nazwy]\n5=Żółw\n",
      "P1/KONT.DTA", "[Kontr_5]\nnazwa=Hurtownia Żółw S.A.\nmiejsc=Łódź\n",
      "P1/DANEST.DTA", "[warianty]\n1=główny\n[wariant-1]\nNazwa=Zakład Kowalski Sp. z o.o.\nradio_nieFiz=1\ndataRozpDz=20-12-1991\nNIP=5250001009\nUS=US Łódź-Bałuty\npowiat=łódzki\nNIP_f=\n",
      "P1/SPRA.DTA", "[nazwy]\n1=Nowak Anna\n",
      "P1/PRAC.DTA", "[prac_1]\nnazwisko=Nowak\ndataUr=21-11-1963\ndataKCh=1999-01-01\nkodTytUa=01\nkodTytUb=10\nkodTytUc=0\nkodTytUd=0\n",
      "P2/DANEST.DTA", "[warianty]\n1=osoba\n2=druga\n[wariant-1]\nnazwisko=Nowak\npesel=80010112345\ndataUr=31-02-1980\nmiejsceUr=Gdańsk\n[wariant-2]\nnazwisko=Nowak\n");

   /// <summary>Writes the named files (Windows-1250, as the program writes them) under a new temp folder.</summary>
   internal static string MakeInstall(params string[] nameAndText)
   {
      string dir = Path.Combine(Path.GetTempPath(), "ips" + Guid.NewGuid().ToString("N"));
      for (int i = 0; i < nameAndText.Length; i += 2)
      {
         string file = Path.Combine(dir, nameAndText[i]);
         Directory.CreateDirectory(Path.GetDirectoryName(file));
         File.WriteAllText(file, nameAndText[i + 1], Encoding.GetEncoding(1250));
      }
      return dir;
   }

   public void Dispose() => Directory.Delete(_dir, true);

   private XElement Export()
   {
      IpsImporter importer = new IpsImporter();
      importer.setCustomDataPath(_dir);
      string file = Path.Combine(_dir, "data.xml");
      importer.GetAllData(file);
      return XElement.Parse(File.ReadAllText(file));
   }

   private static string Ms(int y, int m, int d) => (new DateTime(y, m, d) - new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();

   [Fact]
   public void WritesDataExport()
   {
      XElement x = Export();
      Assert.Single(x.Element("Profiles").Elements());
      Assert.Equal(new[] { "Maria Wiśniewska 22 123 45 67", "Piotr Zieliński 601 234 567" },
         x.Element("Operators").Elements().Select(o => o.Element("title").Value + " " + o.Element("phoneNumber").Value));
      Assert.Equal(2, x.Element("UnattachedPersonCompanyRecords").Elements().Count());
   }

   [Fact]
   public void TaxpayerWithContractorsAndEmployeesBecomesProfile()
   {
      XElement p = Export().Element("Profiles").Element("ProfileRecord");
      Assert.Equal("Zakład Kowalski Sp. z o.o.", p.Element("title").Value);
      XElement[] r = p.Element("PersonCompanyList").Elements().ToArray();
      Assert.Equal(new[] { "IPS_kontr_id P1_5", "IPS_prac_id P1_1", "IPS_person_id P1_1" },
         r.Select(e => e.Elements().First().Name + " " + e.Elements().First().Value));
      Assert.Equal("Hurtownia Żółw S.A.", r[0].Element("nazwaPelna").Value);
      Assert.Equal("Łódź", r[0].Element("Miejscowosc").Value);
      Assert.Equal("011000", r[1].Element("KodZUS").Value);
      Assert.Equal(Ms(1963, 11, 21), r[1].Element("dataUrodzenia").Value);
      Assert.Equal("1", r[2].Element("RodzajPodatnika").Value);
      Assert.Equal(Ms(1991, 12, 20), r[2].Element("dataRozpoczeciaDzial").Value);
      Assert.Equal(new[] { "5250001009", "US Łódź-Bałuty", "łódzki" }, new[] { "NIP", "USNazwa", "Powiat" }.Select(n => r[2].Element(n)?.Value));
   }

   [Fact]
   public void TaxpayerWithOnlyVariantsGivesUnattachedRecords()
   {
      XElement x = Export();
      Assert.DoesNotContain("Jan Nowak", x.ToString());
      XElement[] u = x.Element("UnattachedPersonCompanyRecords").Elements().ToArray();
      Assert.Equal(new[] { "P2_1", "P2_2" }, u.Select(e => e.Element("IPS_person_id").Value));
      Assert.All(u, e => Assert.Equal("2", e.Element("czyFirma").Value));
   }

   [Fact]
   public void MalformedDateLeavesOnlyItsFieldEmpty()
   {
      XElement x = Export();
      XElement variant = x.Element("UnattachedPersonCompanyRecords").Elements().First();
      Assert.Null(variant.Element("dataUrodzenia"));
      Assert.Equal("80010112345", variant.Element("PESEL").Value);
      Assert.Equal("Gdańsk", variant.Element("miejsceUrodzenia").Value);
      XElement employee = x.Descendants("PersonCompanyRecord").Single(e => e.Element("IPS_prac_id") != null);
      Assert.Null(employee.Element("KasaChorychDataPrzystap"));
      Assert.Equal(Ms(1963, 11, 21), employee.Element("dataUrodzenia").Value);
   }
}
