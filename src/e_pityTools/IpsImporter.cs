/*
 * Locates a folder containing biuro.exe, either from the registry or from a folder the caller
 * supplies, and exports what it finds there as XML. ReadRegistry and setCustomDataPath both set
 * the same two fields, the folder path and the found flag, and the other methods read them.
 * CheckIpsAndWriteConfigFile writes a small file saying whether the folder was found. GetAllData
 * reads the keys in SPODAT.INI and builds one Spodat per key through GetSpodatObject, which reads
 * the INI and DTA files in the subfolder named after that key. It then sorts the resulting records
 * into profiles or unattached records, adds operators from FORMUL.INI and serializes an ImportData
 * object. GetAllData never reads the registry itself, so one of the two setters must run first on
 * the same instance, or the export contains only empty lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace e_pityTools
{
   /// <summary>
   /// An instance keeps the located folder between calls, so GetAllData must run on the same
   /// instance that ran ReadRegistry or setCustomDataPath.
   /// </summary>
   class IpsImporter
   {
      /// <summary>
      /// Base folder for every INI and DTA path built below. When ReadRegistry sets it, it is a
      /// DirectoryInfo.FullName, which has no trailing separator for a non-root folder, so the path
      /// joins below add exactly one.
      /// </summary>
      private string _ipsInstallPath;
      /// <summary>
      /// Gates both the config content and the whole import in GetAllData. It is false by default,
      /// so an instance on which neither setter ran exports only empty lists.
      /// </summary>
      private bool _foundBiuroExe;
      /// <summary>
      /// Takes the folder containing the path stored in the registry value LastPath; for example,
      /// LastPath C:\A\B gives C:\A. The folder is accepted only when C:\A\biuro.exe exists. A
      /// missing key or value leaves the flag false and the path null.
      /// </summary>
      public void ReadRegistry()
      {
         // Opens the local machine's HKLM hive in the default view (Mono keeps it under its
         // registry folder, e.g. /etc/mono/registry/LocalMachine).
         RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
         // Returns null when the key is absent, which the next line checks. The value is fetched
         // twice, once to test it for null and once to convert it.
         RegistryKey rs = rk.OpenSubKey(@"SOFTWARE\IPSPI\FromIPS\Params");
         string val = null;
         if (rs != null && rs.GetValue("LastPath") != null) val = rs.GetValue("LastPath").ToString();
         // Only the parent of LastPath is used, so whatever entry LastPath names, its containing
         // folder is the candidate.
         string dir = val != null ? Directory.GetParent(val).FullName : null;
         // When dir is null the concatenation still yields a string holding only the file name.
         // The dir check on the next line keeps that from counting as a hit.
         string fileName = dir + "\\biuro.exe";
         this._foundBiuroExe = (dir  != null && File.Exists(fileName));
         // Path and flag are set together, so after this call a non-null path always goes with a
         // true flag.
         _ipsInstallPath = _foundBiuroExe ? dir : null;
      }

      /// <summary>
      /// Accepts the folder without checking for biuro.exe. A later ReadRegistry, including the one
      /// inside CheckIpsAndWriteConfigFile, overwrites both fields.
      /// </summary>
      public void setCustomDataPath(string path)
      {
         this._foundBiuroExe = true;
         _ipsInstallPath = path;
      }

      /// <summary>
      /// Always re-reads the registry first, so a folder given through setCustomDataPath is
      /// replaced before this file is written.
      /// </summary>
      public void CheckIpsAndWriteConfigFile(String xmlFilePath)
      {
         ReadRegistry();
         // The old file is removed so the new content fully replaces it.
         if (File.Exists(xmlFilePath))
         {
            File.Delete(xmlFilePath);
         }

         String data = "";
         // Builds the XML by string concatenation. Each bool becomes its ToString form, "True" or
         // "False", and the path is inserted as it stands. Without a found folder, the path
         // element is left out.
         if (_foundBiuroExe)
         {
            data += "<IpsConfig>\n";
            data += "\t<IsInstalled>" + true + "</IsInstalled>\n";
            data += "\t<IpsInstallPath>" + _ipsInstallPath + "</IpsInstallPath>\n";
            data += "</IpsConfig>";
         }
         else
         {
            data += "<IpsConfig>\n";
            data += "\t<IsInstalled>" + false + "</IsInstalled>\n";
            data += "</IpsConfig>";
         }

         // WriteLine adds a newline after the closing tag. Flush and Close push everything to disk
         // before the method returns.
         StreamWriter file = new StreamWriter(xmlFilePath);
         file.WriteLine(data);
         file.Flush();
         file.Close();
      }

      /// <summary>
      /// Always writes filePath, even when nothing is found; in that case ImportData holds three
      /// empty lists. Each stage has its own catch, so a failure while reading subjects still lets
      /// operators and the file be written.
      /// </summary>
      public void GetAllData(string filePath)
      {

         Log.LogMsg("Rozpoczynam import z IPS: IpsImporter.GetAllData()");
         ImportData profileData = new ImportData();
         // The lists are created up front so that the Add calls below have a target, and so that
         // the serializer receives lists rather than nulls when nothing is imported.
         profileData.Profiles = new List<ProfileRecord>();
         profileData.Operators = new List<OperatorRecord>();
         profileData.UnattachedPersonCompanyRecords = new List<PersonCompanyRecord>();

         /*
          * PODATNICY:
          */
         if (_foundBiuroExe)
         {
            Log.LogMsg("znaleziono plik biuro.exe");
            List<Spodat> sPodatnikList = new List<Spodat>();
            // Each key in the "nazwy" section of this file names one subject, whose files sit in a
            // subfolder with the same name.
            string spodatIniFile = _ipsInstallPath + "/SPODAT.INI";
            // An exception while reading keys ends this loop but keeps the subjects collected so
            // far. The log records the failing method, the message and the stack.
            try
            {
               if (File.Exists(spodatIniFile))
               {
                  IniParser spodatIniParser = new IniParser(spodatIniFile);
                  string[] enumKeys = spodatIniParser.EnumSection("nazwy");
                  Log.LogMsg("Znaleziono " + enumKeys.Length + "nazwy podmoiotów w pliku SPODAT.INI");

                  foreach (string enumKey in enumKeys)
                  {
                     Spodat spodatObj = GetSpodatObject(spodatIniParser, enumKey);
                     // GetSpodatObject returns null when any of its reads threw, so that key is
                     // dropped entirely.
                     if (spodatObj != null)
                     {
                        sPodatnikList.Add(spodatObj);
                     }
                  }
               }
               else
               {
                  Log.LogMsg("NIE ZNALEZIONO PLIKU SPODAT.INI:" + spodatIniFile);
               }
            }
            catch (Exception e)
            {
               Log.LogMsg("Błąd parsowania danych podatnika: " + e.TargetSite + " " + e.Message + " " + e.StackTrace);
            }

            Log.LogMsg("Znaleziono dane " + sPodatnikList.Count + "podmoiotów");
            // The inner try blocks keep one bad subject or record from aborting the rest; the
            // outer catch only covers a failure of the loop itself.
            try
            {
               foreach (Spodat spodatObj in sPodatnikList)
               {
                  try
                  {
                     // A subject becomes a profile only when it has at least one kontrahenci or
                     // pracownicy record. A subject with only DANEST.DTA variants goes to the else
                     // branch.
                     if ((spodatObj.kontrahenci != null && spodatObj.kontrahenci.Count > 0) ||
                   (spodatObj.pracownicy != null && spodatObj.pracownicy.Count > 0))
                     {
                        try
                        {
                           ProfileRecord profile = new ProfileRecord();
                           // The title is the subject's final Nazwa: the PODATNIK.INI value when
                           // that file exists, otherwise the one from SPODAT.INI.
                           profile.title = @spodatObj.Nazwa;
                           // PersonCompanyList is filled in this order: kontrahenci, then
                           // pracownicy, then DANEST.DTA variants. The list is added to without
                           // being created here; if it were null, the catch below drops this
                           // profile.
                           if (spodatObj.kontrahenci != null && spodatObj.kontrahenci.Count > 0)
                              foreach (var kontrahent in spodatObj.kontrahenci)
                              {
                                 PersonCompanyRecord proccessedPersonCompany = kontrahent;
                                 profile.PersonCompanyList.Add(proccessedPersonCompany);
                              }
                           if (spodatObj.pracownicy != null && spodatObj.pracownicy.Count > 0)
                              foreach (var pracownik in spodatObj.pracownicy)
                              {
                                 PersonCompanyRecord proccessedPersonCompany = pracownik;
                                 profile.PersonCompanyList.Add(proccessedPersonCompany);
                              }
                           if (spodatObj.mainDataList != null)
                              foreach (var mainData in spodatObj.mainDataList)
                              {
                                 PersonCompanyRecord proccessedPersonCompany = mainData;
                                 profile.PersonCompanyList.Add(proccessedPersonCompany);
                              }
                           // The profile is added only after all three lists are copied, so a
                           // failure midway leaves no partial profile in Profiles.
                           profileData.Profiles.Add(profile);
                        }
                        catch (Exception e)
                        {
                           Log.LogMsg("Błąd podczas przygotowywania sparsowanych danych: " + e.TargetSite + " " + e.Message + " " + e.StackTrace);
                        }
                     }
                     else
                     {
                        // A subject without kontrahenci or pracownicy still contributes its
                        // variants, each as a standalone record with no profile title.
                        if (spodatObj != null && spodatObj.mainDataList != null)
                        {
                           foreach (var mainData in spodatObj.mainDataList)
                           {
                              PersonCompanyRecord proccessedPersonCompany = mainData;
                              try
                              {

                                 profileData.UnattachedPersonCompanyRecords.Add(proccessedPersonCompany);
                              }
                              catch (Exception ex)
                              {
                                 Log.LogMsg("Błąd 1417: " + ex.Message + " " + ex.StackTrace);
                              }
                           }
                        }

                     }
                  }
                  catch (Exception e)
                  {
                     Log.LogMsg("Błąd podczas przygotowywania struktury danych do exportu xml: " + e.Message + " " + e.StackTrace);
                  }
               }
            }
            catch (Exception e)
            {
               Log.LogMsg("Błąd podczas przygotowywania struktury danych do exportu xml: " + e.Message + " " + e.StackTrace);
            }



            try
            {
               // FORMUL.INI is optional; without it, Operators stays empty.
               string formulIniFile = this._ipsInstallPath + "\\FORMUL.INI";
               if (File.Exists(formulIniFile))
               {
                  IniParser formulIniParser = new IniParser(formulIniFile);
                  // Each key in "operatorzy" holds a name, and the phone number is looked up under
                  // the same key in "operatorzy_tel". The two sections are paired by key alone:
                  // key 3 takes its title from operatorzy/3 and its phone from operatorzy_tel/3.
                  string[] enumHeaders = formulIniParser.EnumSection("operatorzy");

                  foreach (string key in enumHeaders)
                  {
                     OperatorRecord operatorRecord = new OperatorRecord();
                     operatorRecord.title = formulIniParser.GetSetting("operatorzy", key);
                     operatorRecord.phoneNumber = formulIniParser.GetSetting("operatorzy_tel", key);
                     profileData.Operators.Add(operatorRecord);
                  }
               }
            }
            catch (Exception e)
            {
               Log.LogMsg("Błąd podczas parsowania danych operatorów: " + e.TargetSite + " " + e.Message + " " + e.StackTrace);
            }

         }
         else
         {
            Log.LogMsg("NIE znaleziono pliku biuro.exe");
         }

         // The XML is built fully in memory and then written in one piece. StreamWriter overwrites
         // any existing file at filePath.
         StringWriter xmlHolder = new StringWriter(new StringBuilder());
         // The serializer is built from the runtime type, so the public members of ImportData and
         // its record types decide the element layout.
         XmlSerializer serializer = new XmlSerializer(profileData.GetType());
         var ns = new XmlSerializerNamespaces();
         serializer.Serialize(xmlHolder, profileData, ns);
         StreamWriter file = new StreamWriter(filePath);
         file.WriteLine(xmlHolder.ToString());
         file.Flush();
         file.Close();
      }

      /// <summary>
      /// Builds one subject from the folder &lt;install&gt;\&lt;key&gt;. For example, key 5 under
      /// C:\A reads C:\A\5\PODATNIK.INI, SKON.DTA, KONT.DTA, DANEST.DTA, SPRA.DTA and PRAC.DTA,
      /// each through IniParser. Each file or pair of files is optional, and a missing one leaves
      /// its list null. Any exception discards the whole subject by returning null.
      /// </summary>
      private Spodat GetSpodatObject(IniParser spodatIniParser, string key)
      {
         Spodat spodat = new Spodat();
         try
         {
            spodat.key = key;
            // These starting values come from SPODAT.INI; PODATNIK.INI replaces Nazwa below when
            // that file exists.
            spodat.Nazwa = spodatIniParser.GetSetting("nazwy", key);
            spodat.Param = spodatIniParser.GetSetting("param", key);

            //PODATNIK.INI
            string podatnikIniFile = string.Format("{0}\\{1}\\{2}", _ipsInstallPath, key, @"PODATNIK.INI");
            if (File.Exists(podatnikIniFile))
            {
               IniParser podatnikIniParser = new IniParser(podatnikIniFile);
               // Assigned unconditionally, so whatever GetSetting returns here replaces the name
               // taken from SPODAT.INI.
               spodat.Nazwa = podatnikIniParser.GetSetting("podatnik", "nazwa");
               spodat.Rodzaj = podatnikIniParser.GetSetting("podatnik", "rodzaj");
               spodat.Kod = podatnikIniParser.GetSetting("podatnik", "kod");
               spodat.KodProg = podatnikIniParser.GetSetting("podatnik", "kodProg");
            }
            //SKON.DTA KONT.DTA
            string skonDtaFile = string.Format("{0}\\{1}\\{2}", _ipsInstallPath, key, @"SKON.DTA");
            string kontDtaFile = string.Format("{0}\\{1}\\{2}", _ipsInstallPath, key, @"KONT.DTA");
            // Both files are required. SKON.DTA lists the record keys, and KONT.DTA holds each
            // record's details in the section Kontr_<k>.
            if (File.Exists(skonDtaFile) && File.Exists(kontDtaFile))
            {
               spodat.kontrahenci = new List<PersonCompanyRecord>();
               IniParser skonDtaParser = new IniParser(skonDtaFile);
               IniParser kontDtaParser = new IniParser(kontDtaFile);
               //pobranie listy kluczy
               string[] kontkeys = skonDtaParser.EnumSection("nazwy");
               foreach (string k in kontkeys)
               {
                  PersonCompanyRecord kontrahent = new PersonCompanyRecord();
                  // The id joins the subject key and the record key; for example, subject 5 and
                  // record 12 give "5_12", which keeps records from different subjects distinct.
                  kontrahent.IPS_kontr_id = spodat.key
                               + "_" + k;
                  // Provisional name from SKON.DTA; the nazwa entry from KONT.DTA overwrites it
                  // below.
                  kontrahent.nazwaPelna = skonDtaParser.GetSetting("nazwy", k);

                  // The record is added before its fields are filled. The list holds the same
                  // object, so the later assignments still show up in it.
                  spodat.kontrahenci.Add(kontrahent);
                  // Every kontrahent gets "1" in both fields, whereas DANEST.DTA variants derive
                  // these values from their data.
                  kontrahent.czyFirma = "1";
                  kontrahent.RodzajPodatnika = "1";

                  //parse kontaktu
                  kontrahent.NIP = kontDtaParser.GetSetting("Kontr_" + k, "NIP");
                  kontrahent.nazwaPelna = kontDtaParser.GetSetting("Kontr_" + k, "nazwa");
                  kontrahent.Ulica = kontDtaParser.GetSetting("Kontr_" + k, "ulica");
                  kontrahent.NrDomu = kontDtaParser.GetSetting("Kontr_" + k, "nrDomu");
                  kontrahent.NrLokalu = kontDtaParser.GetSetting("Kontr_" + k, "nrLok");
                  kontrahent.Miejscowosc = kontDtaParser.GetSetting("Kontr_" + k, "miejsc");
                  kontrahent.KodPocztowy = kontDtaParser.GetSetting("Kontr_" + k, "kodPoczt");
                  kontrahent.Poczta = kontDtaParser.GetSetting("Kontr_" + k, "poczta");
                  kontrahent.Telefon = kontDtaParser.GetSetting("Kontr_" + k, "telefon");
                  kontrahent.Faks = kontDtaParser.GetSetting("Kontr_" + k, "faks");
                  kontrahent.REGON = kontDtaParser.GetSetting("Kontr_" + k, "regon");
                  kontrahent.NazwaBanku = kontDtaParser.GetSetting("Kontr_" + k, "bank");
                  kontrahent.Rachunek = kontDtaParser.GetSetting("Kontr_" + k, "kontoBank");
               }
            }



            //DANEST.DTA
            string danestDtaFile = string.Format("{0}\\{1}\\{2}", _ipsInstallPath, key, @"DANEST.DTA");
            if (File.Exists(danestDtaFile))
            {
               IniParser danestDtaParser = new IniParser(danestDtaFile);
               // The "warianty" section lists the variant keys, and each variant's data sits in
               // the section wariant-<key>.
               string[] datakeys = danestDtaParser.EnumSection("warianty");
               spodat.mainDataList = new List<PersonCompanyRecord>();
               foreach (string warKey in datakeys)
               {
                  PersonCompanyRecord danestWariant = new PersonCompanyRecord();

                  // Same "<subject>_<record>" id format as for kontrahenci, but stored in
                  // IPS_person_id.
                  danestWariant.IPS_person_id = spodat.key
                     + "_" + warKey;
                  danestWariant.NIP = danestDtaParser.GetSetting("wariant-" + warKey, "NIP");
                  danestWariant.nazwaPelna = danestDtaParser.GetSetting("wariant-" + warKey, "Nazwa");
                  string isNotFiz = danestDtaParser.GetSetting("wariant-" + warKey, "radio_nieFiz");
                  string isFiz = danestDtaParser.GetSetting("wariant-" + warKey, "radio_Fiz");
                  // A non-empty Nazwa gives czyFirma "1", and RodzajPodatnika is "1" only when
                  // radio_nieFiz is exactly "1", otherwise "2". A missing or empty Nazwa gives "2"
                  // for both. For example, Nazwa set with radio_nieFiz "0" gives "1" and "2".
                  if (danestWariant.nazwaPelna != null && danestWariant.nazwaPelna != "")
                  {
                     danestWariant.czyFirma = "1";

                     danestWariant.RodzajPodatnika = (isNotFiz == "1") ? "1" : "2";
                  }
                  else
                  {
                     danestWariant.czyFirma = "2";
                     danestWariant.RodzajPodatnika = "2";
                  }



                  //Dane fiskalne:
                  danestWariant.nazwaPelna = danestDtaParser.GetSetting("wariant-" + warKey, "Nazwa");
                  danestWariant.nazwa = danestDtaParser.GetSetting("wariant-" + warKey, "skrot");
                  danestWariant.REGON = danestDtaParser.GetSetting("wariant-" + warKey, "regon");
                  // The date is parsed strictly as dd-MM-yyyy and stored as text holding
                  // milliseconds since 1970-01-01, with no time-zone conversion. For example,
                  // 20-12-1991 is 8023 days after that date, giving "693187200000". A missing or
                  // differently formatted value throws and leaves the field null.
                  try
                  {
                     //20-12-1991
                     string sDate = danestDtaParser.GetSetting("wariant-" + warKey, "dataRozpDz");
                     DateTime valueDate = DateTime.ParseExact(sDate, "dd-MM-yyyy", System.Globalization.CultureInfo.CurrentCulture);
                     danestWariant.dataRozpoczeciaDzial = valueDate.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();
                  }
                  catch (Exception e)
                  {
                     danestWariant.dataRozpoczeciaDzial = null;
                  }
                  danestWariant.KodKrajuDzial = danestDtaParser.GetSetting("wariant-" + warKey, "kraj");
                  danestWariant.WojewodztwoDzial = danestDtaParser.GetSetting("wariant-" + warKey, "woj");
                  danestWariant.GminaDzial = danestDtaParser.GetSetting("wariant-" + warKey, "gmina");
                  danestWariant.UlicaDzial = danestDtaParser.GetSetting("wariant-" + warKey, "ulica");
                  danestWariant.NrDomuDzial = danestDtaParser.GetSetting("wariant-" + warKey, "nrDomu");
                  danestWariant.NrLokaluDzial = danestDtaParser.GetSetting("wariant-" + warKey, "NrLok");
                  danestWariant.MiejscowoscDzial = danestDtaParser.GetSetting("wariant-" + warKey, "miejsc");
                  danestWariant.KodPocztowyDzial = danestDtaParser.GetSetting("wariant-" + warKey, "kodPoczt");
                  danestWariant.PocztaDzial = danestDtaParser.GetSetting("wariant-" + warKey, "poczta");
                  danestWariant.TelefonDzial = danestDtaParser.GetSetting("wariant-" + warKey, "telefon");
                  // USNazwa is taken from "US" here; US_f may replace it further down.
                  danestWariant.USNazwa = danestDtaParser.GetSetting("wariant-" + warKey, "US");
                  danestWariant.Powiat = danestDtaParser.GetSetting("wariant-" + warKey, "powiat");
                  danestWariant.USKonto = danestDtaParser.GetSetting("wariant-" + warKey, "konto_bank_us");




                  //Dane ogóle osób FIZYCZNYCH i firmy:
                  danestWariant.nazwisko = danestDtaParser.GetSetting("wariant-" + warKey, "nazwisko");
                  danestWariant.pierwszeImie = danestDtaParser.GetSetting("wariant-" + warKey, "imie1");
                  danestWariant.drugieImie = danestDtaParser.GetSetting("wariant-" + warKey, "imie2");
                  danestWariant.Ulica = danestDtaParser.GetSetting("wariant-" + warKey, "ulica_f");
                  danestWariant.NrDomu = danestDtaParser.GetSetting("wariant-" + warKey, "nrDomu_f");
                  danestWariant.NrLokalu = danestDtaParser.GetSetting("wariant-" + warKey, "nrLok_f");
                  danestWariant.Miejscowosc = danestDtaParser.GetSetting("wariant-" + warKey, "miejsc_f");
                  danestWariant.KodPocztowy = danestDtaParser.GetSetting("wariant-" + warKey, "kodPoczt_f");
                  danestWariant.Poczta = danestDtaParser.GetSetting("wariant-" + warKey, "poczta_f");
                  danestWariant.Telefon = danestDtaParser.GetSetting("wariant-" + warKey, "telefon_f");
                  // The _f entries replace USNazwa, Powiat and NIP only when non-empty, so the
                  // earlier values remain as fallbacks. These overrides must stay after the first
                  // assignments of those fields.
                  if (!string.IsNullOrEmpty(danestDtaParser.GetSetting("wariant-" + warKey, "US_f")))
                     danestWariant.USNazwa = danestDtaParser.GetSetting("wariant-" + warKey, "US_f");
                  try
                  {  //21-11-1963
                     // Uses the same millisecond conversion as dataRozpDz. A birth date before
                     // 1970, such as the one in the comment above, gives a negative count.
                     string sDate = danestDtaParser.GetSetting("wariant-" + warKey, "dataUr");
                     DateTime valueDate = DateTime.ParseExact(sDate, "dd-MM-yyyy", System.Globalization.CultureInfo.CurrentCulture);
                     danestWariant.dataUrodzenia = valueDate.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();

                  }
                  catch (Exception e)
                  {
                     danestWariant.dataUrodzenia = null;
                  }
                  danestWariant.miejsceUrodzenia = danestDtaParser.GetSetting("wariant-" + warKey, "miejsceUr");
                  danestWariant.Kraj = danestDtaParser.GetSetting("wariant-" + warKey, "kraj_f");
                  danestWariant.Wojewodztwo = danestDtaParser.GetSetting("wariant-" + warKey, "woj_f");
                  danestWariant.Gmina = danestDtaParser.GetSetting("wariant-" + warKey, "gmina_f");
                  if (!string.IsNullOrEmpty(danestDtaParser.GetSetting("wariant-" + warKey, "powiat_f")))
                     danestWariant.Powiat = danestDtaParser.GetSetting("wariant-" + warKey, "powiat_f");
                  // For a variant that has both entries, the NIP_f value is the one exported.
                  if (!string.IsNullOrEmpty(danestDtaParser.GetSetting("wariant-" + warKey, "NIP_f")))
                     danestWariant.NIP = danestDtaParser.GetSetting("wariant-" + warKey, "NIP_f");
                  danestWariant.PESEL = danestDtaParser.GetSetting("wariant-" + warKey, "pesel");
                  danestWariant.DONumer = danestDtaParser.GetSetting("wariant-" + warKey, "dowOsob");
                  danestWariant.PaszportNumer = danestDtaParser.GetSetting("wariant-" + warKey, "paszport");
                  danestWariant.obywatelstwo = danestDtaParser.GetSetting("wariant-" + warKey, "obywatelstwo");
                  danestWariant.nazwiskoRodowe = danestDtaParser.GetSetting("wariant-" + warKey, "nazwRodowe");
                  danestWariant.imieOjca = danestDtaParser.GetSetting("wariant-" + warKey, "imieOjca");
                  danestWariant.imieMatki = danestDtaParser.GetSetting("wariant-" + warKey, "imieMatki");
                  danestWariant.plec = danestDtaParser.GetSetting("wariant-" + warKey, "plec");
                  danestWariant.OrganRejestrowy = danestDtaParser.GetSetting("wariant-" + warKey, "organRej");
                  danestWariant.Rejestr = danestDtaParser.GetSetting("wariant-" + warKey, "rejestr");
                  // DataRejestracji is copied as raw text and is not converted to milliseconds
                  // like the other dates.
                  danestWariant.DataRejestracji = danestDtaParser.GetSetting("wariant-" + warKey, "dataRej"); ;
                  danestWariant.NumerWRej = danestDtaParser.GetSetting("wariant-" + warKey, "numerWRej"); ;
                  danestWariant.KodRodzUpraw = danestDtaParser.GetSetting("wariant-" + warKey, "kodRodzUpraw");
                  danestWariant.NazwaBanku = danestDtaParser.GetSetting("wariant-" + warKey, "bank");
                  danestWariant.Rachunek = danestDtaParser.GetSetting("wariant-" + warKey, "kontoBank");
                  danestWariant.PosiadaczRachunku = danestDtaParser.GetSetting("wariant-" + warKey, "posiadaczKontaBank");

                  //sekcja –  Rodzaj działalności, jeżeli działalność to ....
                  danestWariant.RodzajDzialalnosci = danestDtaParser.GetSetting("wariant-" + warKey, "rodzDzial");
                  // rodzDzial_2 is used only when rodzDzial is missing or empty.
                  if (string.IsNullOrEmpty(danestWariant.RodzajDzialalnosci))
                     danestWariant.RodzajDzialalnosci = danestDtaParser.GetSetting("wariant-" + warKey, "rodzDzial_2");
                  danestWariant.KGN = danestDtaParser.GetSetting("wariant-" + warKey, "KGN");
                  danestWariant.EKD = danestDtaParser.GetSetting("wariant-" + warKey, "EKD");

                  danestWariant.KGN2 = danestDtaParser.GetSetting("wariant-" + warKey, "KGN_2");
                  danestWariant.EKD2 = danestDtaParser.GetSetting("wariant-" + warKey, "EKD_2");

                  danestWariant.pkd1 = danestDtaParser.GetSetting("wariant-" + warKey, "PKD");
                  danestWariant.pkd2 = danestDtaParser.GetSetting("wariant-" + warKey, "PKD_2");

                  //Podmiot –  Zarejestrowany w Sądzie jako
                  danestWariant.Sad = danestDtaParser.GetSetting("wariant-" + warKey, "sad");
                  // The radio_ entries here are copied as raw strings, unlike radio_nieFiz, which
                  // drives the classification above.
                  danestWariant.Zastawnik = danestDtaParser.GetSetting("wariant-" + warKey, "radio_zastawnik");
                  danestWariant.Zastawca = danestDtaParser.GetSetting("wariant-" + warKey, "radio_zastawca");
                  danestWariant.SkarbPanstwa = danestDtaParser.GetSetting("wariant-" + warKey, "radio_skarbPanstwa");
                  danestWariant.InnyPodmiot = danestDtaParser.GetSetting("wariant-" + warKey, "radio_innyPodmiot");
                  danestWariant.NKP = danestDtaParser.GetSetting("wariant-" + warKey, "NKP");

                  danestWariant.OddzialZUS = danestDtaParser.GetSetting("wariant-" + warKey, "oddzialZUS");
                  danestWariant.OddzialGus = danestDtaParser.GetSetting("wariant-" + warKey, "oddzialGUS");

                  danestWariant.CzyJestReprezentant = danestDtaParser.GetSetting("wariant-" + warKey, "radio_czyOsobaRepr");

                  // The variant is added only after all its fields are set. Any exception skips it
                  // and, through the catch at the end of the method, drops the whole subject.
                  spodat.mainDataList.Add(danestWariant);
               }
            }

            //PRACOWNICY  SPRA.DTA PRAC.DTA
            string spraDtaFile = string.Format("{0}\\{1}\\{2}", _ipsInstallPath, key, @"SPRA.DTA");
            string pracDtaFile = string.Format("{0}\\{1}\\{2}", _ipsInstallPath, key, @"PRAC.DTA");
            // Both files are required. SPRA.DTA lists the keys in "nazwy", and PRAC.DTA holds each
            // one in the section prac_<key>.
            if (File.Exists(spraDtaFile) && File.Exists(pracDtaFile))
            {
               IniParser spraDtaParser = new IniParser(spraDtaFile);
               IniParser pracDtaParser = new IniParser(pracDtaFile);
               string[] sprakeys = spraDtaParser.EnumSection("nazwy");
               spodat.pracownicy = new List<PersonCompanyRecord>();
               foreach (string keyPrac in sprakeys)
               {
                  PersonCompanyRecord pracownik = new PersonCompanyRecord();
                  // The record is added first and filled afterwards; it is the same object, so the
                  // list sees every field.
                  spodat.pracownicy.Add(pracownik);

                  // Same "<subject>_<record>" id format, stored in IPS_prac_id; for example,
                  // subject 5 and record 3 give "5_3".
                  pracownik.IPS_prac_id = spodat.key + "_" + keyPrac;

                  pracownik.USNazwa = pracDtaParser.GetSetting("prac_" + keyPrac, "US_f");
                  pracownik.NIP = pracDtaParser.GetSetting("prac_" + keyPrac, "NIP_f");
                  pracownik.nazwisko = pracDtaParser.GetSetting("prac_" + keyPrac, "nazwisko");
                  pracownik.drugieImie = pracDtaParser.GetSetting("prac_" + keyPrac, "imie2");
                  pracownik.pierwszeImie = pracDtaParser.GetSetting("prac_" + keyPrac, "imie1");

                  pracownik.imieOjca = pracDtaParser.GetSetting("prac_" + keyPrac, "imieOjca");
                  pracownik.imieMatki = pracDtaParser.GetSetting("prac_" + keyPrac, "imieMatki");
                  // Same dd-MM-yyyy to milliseconds conversion as in the variants; a missing or
                  // malformed dataUr leaves the field null.
                  try
                  {
                     string sDate = pracDtaParser.GetSetting("prac_" + keyPrac, "dataUr");
                     DateTime valueDate = DateTime.ParseExact(sDate, "dd-MM-yyyy", System.Globalization.CultureInfo.CurrentCulture);
                     pracownik.dataUrodzenia = valueDate.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();
                  }
                  catch (Exception e)
                  {
                     pracownik.dataUrodzenia = null;
                  }
                  pracownik.miejsceUrodzenia = pracDtaParser.GetSetting("prac_" + keyPrac, "miejsce_ur");

                  pracownik.PESEL = pracDtaParser.GetSetting("prac_" + keyPrac, "pesel");

                  //------------ZAMIESZKANIE FIRMA
                  pracownik.Kraj = pracDtaParser.GetSetting("prac_" + keyPrac, "kraj_f");
                  pracownik.Wojewodztwo = pracDtaParser.GetSetting("prac_" + keyPrac, "woj_f");
                  pracownik.Gmina = pracDtaParser.GetSetting("prac_" + keyPrac, "gmina_f");
                  pracownik.Ulica = pracDtaParser.GetSetting("prac_" + keyPrac, "ulica_f");
                  pracownik.NrDomu = pracDtaParser.GetSetting("prac_" + keyPrac, "nrDomu_f");
                  pracownik.NrLokalu = pracDtaParser.GetSetting("prac_" + keyPrac, "nrLok_f");
                  pracownik.Miejscowosc = pracDtaParser.GetSetting("prac_" + keyPrac, "miejsc_f");
                  pracownik.KodPocztowy = pracDtaParser.GetSetting("prac_" + keyPrac, "kodPoczt_f");
                  pracownik.Poczta = pracDtaParser.GetSetting("prac_" + keyPrac, "poczta_f");
                  pracownik.SkrPoczt = pracDtaParser.GetSetting("prac_" + keyPrac, "skr_f");
                  pracownik.Telefon = pracDtaParser.GetSetting("prac_" + keyPrac, "telefon_f");
                  pracownik.Faks = pracDtaParser.GetSetting("prac_" + keyPrac, "faks_f");
                  pracownik.Powiat = pracDtaParser.GetSetting("prac_" + keyPrac, "powiat_f");

                  //adres zameldowania
                  pracownik.krajZameldowanie = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_kraj_f");
                  pracownik.WojewodztwoZameldowanie = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_woj_f");
                  pracownik.PowiatZameldowanie = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_powiat_f");


                  pracownik.nazwiskoRodowe = pracDtaParser.GetSetting("prac_" + keyPrac, "nazwRodowe");
                  pracownik.DONumer = pracDtaParser.GetSetting("prac_" + keyPrac, "dowOsob");
                  pracownik.plec = pracDtaParser.GetSetting("prac_" + keyPrac, "plec");
                  pracownik.obywatelstwo = pracDtaParser.GetSetting("prac_" + keyPrac, "obywatelstwo");
                  pracownik.USKonto = pracDtaParser.GetSetting("prac_" + keyPrac, "konto_bank_us_f");
                  //------------ZAMIESZKANIE F-FIRMA
                  pracownik.UlicaZameldowanie = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_ulica_f");
                  pracownik.NrDomuZameldowanie = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_nrDomu_f");
                  pracownik.NrLokaluZameldowanie = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_nrLok_f");
                  pracownik.MiejscowoscZameldowanie = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_miejsc_f");
                  pracownik.KodPocztowyZameldowanie = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_kodPoczt_f");
                  pracownik.PocztaZameldowanie = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_poczta_f");
                  pracownik.SkrPocztZamieszkania = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_skr_f");
                  pracownik.TelefonZamieszkania = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_telefon_f");
                  pracownik.FaxZamieszkania = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_faks_f");
                  pracownik.GminaZameldowanie = pracDtaParser.GetSetting("prac_" + keyPrac, "_w2_gmina_f");

                  // The four parts are joined in order a, b, c, d with no separator. In C# a null
                  // part adds nothing, so "01", "10", "0" and null give "01100".
                  pracownik.KodZUS = pracDtaParser.GetSetting("prac_" + keyPrac, "kodTytUa") +
                             pracDtaParser.GetSetting("prac_" + keyPrac, "kodTytUb") +
                             pracDtaParser.GetSetting("prac_" + keyPrac, "kodTytUc") +
                             pracDtaParser.GetSetting("prac_" + keyPrac, "kodTytUd");

                  pracownik.WymiarCzasuPrA = pracDtaParser.GetSetting("prac_" + keyPrac, "wymiarCzasuA");
                  pracownik.WymiarCzasuPrB = pracDtaParser.GetSetting("prac_" + keyPrac, "wymiarCzasuB");

                  //kasa chorych
                  pracownik.KasaChorychKod = pracDtaParser.GetSetting("prac_" + keyPrac, "kodKCh");
                  pracownik.KasaChorychNazwa = pracDtaParser.GetSetting("prac_" + keyPrac, "nazwaKCh");
                  // Same millisecond conversion for dataKCh, with null on failure.
                  try
                  {
                     string sDate = pracDtaParser.GetSetting("prac_" + keyPrac, "dataKCh");
                     DateTime valueDate = DateTime.ParseExact(sDate, "dd-MM-yyyy", System.Globalization.CultureInfo.CurrentCulture);
                     pracownik.KasaChorychDataPrzystap = valueDate.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();
                  }
                  catch (Exception e)
                  {
                     pracownik.KasaChorychDataPrzystap = null;
                  }

                  pracownik.NazwaBanku = pracDtaParser.GetSetting("prac_" + keyPrac, "bank");
                  pracownik.Rachunek = pracDtaParser.GetSetting("prac_" + keyPrac, "kontoBank");
               }
            }
         }
         catch (Exception e)
         {
            // Any failure returns null, discarding the partly filled lists along with the subject;
            // GetAllData skips null results.
            Log.LogMsg("Błąd parsowania danych: " + e.Message + " " + e.StackTrace);
            return null;
         }
         // Lists whose files were not found stay null, and GetAllData checks each one for null
         // before reading it.
         return spodat;
      }
   }
}
