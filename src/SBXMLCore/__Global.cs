using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace SBXMLCore
{
	/// <summary>Character classes of the parser, qualified-name parts and node type codes.</summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public sealed partial class __Global
	{
		public const int ELEMENT_NODE = 1;
		public const int DOCUMENT_NODE = 9;
		public const int DOCUMENT_TYPE_NODE = 10;
		public const int XML_ELEMENT_NODE = 1;
		public const int XML_TEXT_NODE = 3;
		public const int XML_COMMENT_NODE = 8;

		private __Global()
		{
		}

		public static bool isdigit(char C)
		{
			return C >= '0' && C <= '9';
		}

		public static bool ishexdigit(char C)
		{
			return isdigit(C) || (C >= 'a' && C <= 'f') || (C >= 'A' && C <= 'F');
		}

		public static bool isletter(char C)
		{
			return (C >= 'a' && C <= 'z') || (C >= 'A' && C <= 'Z');
		}

		public static bool isXMLblank(char C)
		{
			return C == ' ' || C == '\t' || C == '\r' || C == '\n';
		}

		/// <summary>A character that may start a name.</summary>
		public static bool isXMLnmtok1(char C)
		{
			return C == '_' || C == ':' || (C > 127 ? char.IsLetter(C) : isletter(C));
		}

		/// <summary>A character that may continue a name.</summary>
		public static bool isXMLnmtok(char C)
		{
			if (isXMLnmtok1(C) || isdigit(C) || C == '.' || C == '-' || C == '\u00B7')
				return true;
			if (C <= 127)
				return false;
			UnicodeCategory cat = char.GetUnicodeCategory(C);
			return cat == UnicodeCategory.DecimalDigitNumber || cat == UnicodeCategory.NonSpacingMark
				|| cat == UnicodeCategory.SpacingCombiningMark || cat == UnicodeCategory.ModifierLetter;
		}

		/// <summary>Ends text inside a value quoted with ".</summary>
		public static bool isXMLattr1(char C)
		{
			return C == '"' || C == '&' || C == '<';
		}

		/// <summary>Ends text inside a value quoted with '.</summary>
		public static bool isXMLattr2(char C)
		{
			return C == '\'' || C == '&' || C == '<';
		}

		/// <summary>Ends character data: markup or a reference starts.</summary>
		public static bool isXMLref(char C)
		{
			return C == '<' || C == '&';
		}

		public static bool isXMLpubid_q1(char C)
		{
			return C != '\'';
		}

		public static bool isXMLpubid_q2(char C)
		{
			return C != '"';
		}

		public static bool isXMLverchars(char C)
		{
			return isletter(C) || isdigit(C) || C == '_' || C == '.' || C == ':' || C == '-';
		}

		public static bool isXMLencchars(char C)
		{
			return isletter(C) || isdigit(C) || C == '_' || C == '.' || C == '-';
		}

		/// <summary>"p" of "p:name", "" without a prefix.</summary>
		public static string nsGetPrefix(string QName)
		{
			int i = QName == null ? -1 : QName.IndexOf(':');
			return i < 0 ? "" : QName.Substring(0, i);
		}

		/// <summary>"name" of "p:name".</summary>
		public static string nsGetLocalName(string QName)
		{
			int i = QName == null ? -1 : QName.IndexOf(':');
			return i < 0 ? (QName ?? "") : QName.Substring(i + 1);
		}

		/// <summary>Fills Buffer from the stream; fails if the stream ends first.</summary>
		public static void ReadArr(Stream Stream, byte[] Buffer)
		{
			int done = 0, n;
			while (done < Buffer.Length && (n = Stream.Read(Buffer, done, Buffer.Length - done)) > 0)
				done += n;
			if (done < Buffer.Length)
				throw new EndOfStreamException();
		}
	}

	/// <summary>DOM node type codes.</summary>
	public static class TElXMLNodeType
	{
		public const int Element = 1;
		public const int TEXT_NODE = 3;
		public const int PROCESSING_INSTRUCTION_NODE = 7;
		public const int COMMENT_NODE = 8;
	}

	/// <summary>DOM node type codes.</summary>
	public static class TElXMLDOMNodeType
	{
		public const int ntElement = 1;
		public const int ntAttribute = 2;
		public const int ntEntityReference = 5;
	}

	/// <summary>Text pushed in front of the stream, as an expanded entity.</summary>
	internal class TPushedData
	{
		public string Data;
		public string Marker;
		public int Pos;
		public int LastPos;
		public int StoredPos;
	}

	/// <summary>An internal entity of the DTD.</summary>
	internal class TInternalEntity
	{
		public string Name;
		public string Value;
	}

	/// <summary>A default attribute of the DTD.</summary>
	internal class TDefaultAttribute
	{
		public string ElementName;
		public string AttributeName;
		public string Value;
	}
}
