using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("e_pityTools.Tests")]

namespace e_pityTools
{
   static class Program
   {
      /// <summary>e_pityTools CONFIG.xml DATA.xml [INSTALL_FOLDER]</summary>
      static int Main(string[] args)
      {
         // Returns 1 only for missing arguments, and otherwise 0 once GetAllData returns.
         if (args.Length < 2)
         {
            Console.Error.WriteLine("usage: e_pityTools.exe CONFIG.xml DATA.xml [INSTALL_FOLDER]");
            return 1;
         }
         IpsImporter importer = new IpsImporter();
         importer.CheckIpsAndWriteConfigFile(args[0]);
         // The folder is set after the config step and before the data is read.
         if (args.Length > 2)
            importer.setCustomDataPath(args[2]);
         importer.GetAllData(args[1]);
         return 0;
      }
   }
}
