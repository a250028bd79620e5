using System.Collections.Generic;

namespace e_pityTools
{
   /// <summary>The data export that GetAllData serializes.</summary>
   public class ImportData
   {
      public List<ProfileRecord> Profiles;
      public List<OperatorRecord> Operators;
      /// <summary>
      /// Records that are in no profile's PersonCompanyList.
      /// </summary>
      public List<PersonCompanyRecord> UnattachedPersonCompanyRecords;
   }

   /// <summary>A taxpayer with its contractors, employees and variants.</summary>
   public class ProfileRecord
   {
      public string title;
      /// <summary>
      /// This list starts empty, so records can be added without a null check. The lists of
      /// ImportData and Spodat start as null.
      /// </summary>
      public List<PersonCompanyRecord> PersonCompanyList = new List<PersonCompanyRecord>();
   }

   public class OperatorRecord
   {
      public string title;
      public string phoneNumber;
   }

   /// <summary>A contractor, an employee or a taxpayer's variant; dates are milliseconds since 1970-01-01.</summary>
   public class PersonCompanyRecord
   {
      /// <summary>
      /// Every field is a string, numbers and flags included, so values pass through unparsed. A
      /// field that is never set stays null.
      /// </summary>
      public string IPS_kontr_id, IPS_prac_id, IPS_person_id;
      public string czyFirma, RodzajPodatnika, nazwa, nazwaPelna, NIP, REGON, PESEL;
      public string nazwisko, pierwszeImie, drugieImie, nazwiskoRodowe, imieOjca, imieMatki, plec, obywatelstwo;
      public string dataUrodzenia, miejsceUrodzenia, DONumer, PaszportNumer;
      public string Kraj, Wojewodztwo, Powiat, Gmina, Ulica, NrDomu, NrLokalu, Miejscowosc, KodPocztowy, Poczta, SkrPoczt, Telefon, Faks;
      public string krajZameldowanie, WojewodztwoZameldowanie, PowiatZameldowanie, GminaZameldowanie, UlicaZameldowanie, NrDomuZameldowanie,
         NrLokaluZameldowanie, MiejscowoscZameldowanie, KodPocztowyZameldowanie, PocztaZameldowanie;
      public string SkrPocztZamieszkania, TelefonZamieszkania, FaxZamieszkania;
      public string dataRozpoczeciaDzial, KodKrajuDzial, WojewodztwoDzial, GminaDzial, UlicaDzial, NrDomuDzial, NrLokaluDzial,
         MiejscowoscDzial, KodPocztowyDzial, PocztaDzial, TelefonDzial;
      public string USNazwa, USKonto, NazwaBanku, Rachunek, PosiadaczRachunku;
      public string OrganRejestrowy, Rejestr, DataRejestracji, NumerWRej, KodRodzUpraw, Sad;
      public string RodzajDzialalnosci, KGN, EKD, KGN2, EKD2, pkd1, pkd2;
      public string Zastawnik, Zastawca, SkarbPanstwa, InnyPodmiot, NKP, OddzialZUS, OddzialGus, CzyJestReprezentant;
      public string KodZUS, WymiarCzasuPrA, WymiarCzasuPrB, KasaChorychKod, KasaChorychNazwa, KasaChorychDataPrzystap;
   }

   /// <summary>A taxpayer as read from SPODAT.INI and its folder's files.</summary>
   public class Spodat
   {
      public string key, Nazwa, Param, Rodzaj, Kod, KodProg;
      /// <summary>
      /// Not initialised, so each list is null until it is assigned.
      /// </summary>
      public List<PersonCompanyRecord> kontrahenci, pracownicy, mainDataList;
   }
}
