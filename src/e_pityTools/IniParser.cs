using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace e_pityTools
{
   /// <summary>
   /// Reads an INI-shaped file written by a Polish Windows program: Windows-1250 text unless a
   /// byte order mark says otherwise. Sections and keys match without regard to case, and the
   /// first of repeated keys wins, as with Windows' own INI functions.
   /// </summary>
   public class IniParser
   {
      private readonly Dictionary<string, List<string>> _sectionKeys = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
      private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

      public IniParser(string path)
      {
         string section = null;
         List<string> keys = null;
         foreach (string rawLine in File.ReadAllLines(path, Encoding.GetEncoding(1250)))
         {
            string line = rawLine.Trim();
            if (line.Length == 0 || line[0] == ';')
               continue;
            if (line[0] == '[' && line[line.Length - 1] == ']')
            {
               section = line.Substring(1, line.Length - 2).Trim();
               if (!_sectionKeys.TryGetValue(section, out keys))
                  _sectionKeys[section] = keys = new List<string>();
               continue;
            }
            int eq = line.IndexOf('=');
            if (keys == null || eq < 0)
               continue;
            string key = line.Substring(0, eq).Trim();
            string id = section + "\0" + key;
            if (_values.ContainsKey(id))
               continue;
            keys.Add(key);
            _values[id] = line.Substring(eq + 1).Trim();
         }
      }

      /// <summary>The keys of a section in file order; empty when the section is absent.</summary>
      public string[] EnumSection(string section)
      {
         List<string> keys;
         return _sectionKeys.TryGetValue(section, out keys) ? keys.ToArray() : new string[0];
      }

      /// <summary>The value of a key, or null when the section or key is absent.</summary>
      public string GetSetting(string section, string key)
      {
         string value;
         return _values.TryGetValue(section + "\0" + key, out value) ? value : null;
      }
   }
}
