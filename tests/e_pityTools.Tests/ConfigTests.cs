using System;
using System.IO;
using e_pityTools;
using Microsoft.Win32;
using Xunit;

/// <summary>Sets LastPath in HKLM (Mono: /etc/mono/registry, so run as root) and puts the old value back.</summary>
public class ConfigTests : IDisposable
{
   private const string ParamsKey = @"SOFTWARE\IPSPI\FromIPS\Params";
   /// <summary>
   /// Read before any test changes the key, so Dispose can put the value back; null when the key or
   /// the value is absent.
   /// </summary>
   private readonly string _oldLastPath = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ParamsKey, "LastPath", null);
   private readonly string _dir = ExportTests.MakeInstall("biuro.exe", "", "P1/PODATNIK.INI", "");

   public void Dispose()
   {
      // false: no throw when the key is already gone, as after NotInstalledWithoutRegistryKey. The
      // value is restored only if one existed.
      Registry.LocalMachine.DeleteSubKey(ParamsKey, false);
      if (_oldLastPath != null)
         SetLastPath(_oldLastPath);
      Directory.Delete(_dir, true);
   }

   private static void SetLastPath(string value)
   {
      using (RegistryKey k = Registry.LocalMachine.CreateSubKey(ParamsKey))
         k.SetValue("LastPath", value);
   }

   private string Config()
   {
      string file = Path.Combine(_dir, "config.xml");
      new IpsImporter().CheckIpsAndWriteConfigFile(file);
      return File.ReadAllText(file);
   }

   [Fact]
   public void WritesConfigFile()
   {
      SetLastPath(Path.Combine(_dir, "P1"));
      // IpsInstallPath is the folder holding biuro.exe, one level above the LastPath folder P1.
      Assert.Equal("<IpsConfig>\n\t<IsInstalled>True</IsInstalled>\n\t<IpsInstallPath>" + _dir + "</IpsInstallPath>\n</IpsConfig>" + Environment.NewLine, Config());
   }

   [Fact]
   public void NotInstalledWhenLastPathFolderHasNoBiuroExe()
   {
      File.Delete(Path.Combine(_dir, "biuro.exe"));
      SetLastPath(Path.Combine(_dir, "P1"));
      Assert.Equal("<IpsConfig>\n\t<IsInstalled>False</IsInstalled>\n</IpsConfig>" + Environment.NewLine, Config());
   }

   [Fact]
   public void NotInstalledWithoutRegistryKey()
   {
      // Covers both an absent key and a key without LastPath.
      Registry.LocalMachine.DeleteSubKey(ParamsKey, false);
      Assert.Contains("<IsInstalled>False</IsInstalled>", Config());
      // the key without its LastPath value
      Registry.LocalMachine.CreateSubKey(ParamsKey).Dispose();
      Assert.Contains("<IsInstalled>False</IsInstalled>", Config());
   }
}
