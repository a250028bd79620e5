using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SBStringList
{
	/// <summary>An ordered list of strings.</summary>
	[ComVisible(true)]
	public class TElStringList : List<string>
	{
		/// <summary>The items joined by line breaks; setting it splits at CR LF, CR or LF.</summary>
		public string Text
		{
			get
			{
				return Count == 0 ? "" : string.Join("\r\n", ToArray()) + "\r\n";
			}
			set
			{
				Clear();
				if (string.IsNullOrEmpty(value))
					return;
				string[] lines = value.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
				int n = lines.Length;
				if (lines[n - 1].Length == 0)
					n--;
				for (int i = 0; i < n; i++)
					Add(lines[i]);
			}
		}
	}
}
