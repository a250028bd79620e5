/*
 * Evaluates parsed XPath expressions over an XML DOM. TElXPathNode is the shared base, and its
 * typed entry points GetResult, GetResultList, GetResultNumber, GetResultBoolean and
 * GetResultString switch on m_iNodeType: they either cast this to the concrete node class or
 * convert one result kind into another. Static helpers scan query text for names and quoted
 * literals and classify characters by the XML character tables. The axis_ methods append one XPath
 * axis of a node to a caller-supplied ArrayList. The _func methods implement the XPath core
 * functions on TElNumber, TElString, TElBoolean and node lists, and NaN flags carry failed
 * conversions along.
 */
using SBUtils;
using SBXMLDefs;
using SBXMLCore;

namespace SBXMLPath
{
	/// <summary>
	/// XPath node representation. A node of this type encapsulates other types of nodes within itself.
	/// </summary> 
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class TElXPathNode
	{
		
		/// <summary>
		/// m_XPath contains reference to TElXPath object instance that owns the node.
		/// </summary>
		protected internal TElXPath m_XPath;
		/// <summary>
		/// m_iNodeType contains node type.
		/// </summary>
		protected internal short m_iNodeType;
		/// <summary>
		/// m_ListChields contains the list of chield nodes (subnodes).
		/// </summary>
		protected internal System.Collections.ArrayList m_listChields;
		
		/// <summary>
		/// Parses <c> sQuery </c> for the Names of XML objects.
		/// </summary>
		/// <param name="sQuery">String to parse.</param>
		/// <param name="sQueryTail">This parameter returns result (tail) of parsing.</param>
		/// <returns>Name of the XML object found.</returns>
		/// <remarks>
		/// This procedure treats it self as a helper procedure. The method is intended to parse 
		/// for the NCName defined at http://www.w3.org/TR/1999/REC-xpath-19991116 
		/// (6.2 QNames, Address names).
		/// </remarks>
		protected internal static string GetNCName(string sQuery, ref string sQueryTail)
		{
			// Scans an NCName from the front of sQuery. The first character must be a letter or an
			// underscore; later ones may also be digits, '.', '-', combining characters or
			// extenders, and the scan stops at the first other character. String positions in this
			// class count from 1, as every loop from 1 to ElLength shows.
			string Result;
			char c;
			int i;
			Result = "";
			// An empty query yields an empty name at once.
			if (__Global.ElLength(sQuery) == 0)
			{
				return Result;
			}
			if ((IsLetter(__Global.ElGetChar(sQuery, 1))) || (__Global.ElGetChar(sQuery, 1) == '_'))
			{
				Result = Result + new string(__Global.ElGetChar(sQuery, 1), 1);
			}
			else
			{
				// When the first character cannot start a name, the whole query comes back as the
				// tail with an empty name, so the caller can try another production on the same
				// text.
				sQueryTail = sQuery;
				return Result;
			}
			// Scanning starts at the second character because the first was already checked
			// against the narrower start rule.
			for (i = 2; i <= __Global.ElLength(sQuery); i++)
			{
				c = __Global.ElGetChar(sQuery, i);
				if ((((IsLetter(c)) || (IsDigit(c))) || (c == '.')) || (c == '-')
				  || (c == '_') || (IsCombiningChar(c)) || (IsExtender(c)))
				{
					Result = Result + new string(c, 1);
				}
				else
				{
					break;
				}
			}
			// The tail is everything after the name. For "abc:def" the name is "abc", so the copy
			// starts at position 4 with length 7 - 3 = 4, giving ":def".
			sQueryTail = __Global.ElCopy(sQuery, __Global.ElLength(Result) + 1, __Global.ElLength(sQuery) - __Global.ElLength(Result));
			return Result;
		}
		
		/// <summary>
		/// Parses <c> sQuery </c> for the Literal.
		/// </summary>
		/// <param name="sQuery">String to parse.</param>
		/// <param name="sQueryTail">This parameter returns result (tail) of parsing.</param>
		/// <returns>Literal found.</returns>
		protected internal static string GetLiteral(string sQuery, ref string sQueryTail)
		{
			string Result;
			int i;
			// Leading spaces are dropped before looking for a quote. A literal needs at least its
			// two quote characters, so shorter input returns an empty result.
			sQuery = CutSpaceHead(sQuery);
			Result = "";
			if (__Global.ElLength(sQuery) < 2)
			{
				return Result;
			}
			// A literal opened by an apostrophe ends at the next apostrophe. The other quote kind
			// may appear inside it, and no escape sequence is recognised.
			if (__Global.ElGetChar(sQuery, 1) == '\'')
			{
				for (i = 2; i <= __Global.ElLength(sQuery); i++)
				{
					if (__Global.ElGetChar(sQuery, i) == '\'')
					{
						// The value excludes both quotes: a closing quote at position i leaves i -
						// 2 characters starting at position 2. For "'ab' x" the closing quote is
						// at 4, so the value is "ab"; the tail starts at 2 + 3 = 5 and becomes "x"
						// once leading spaces are cut.
						Result = __Global.ElCopy(sQuery, 2, i - 2);
						sQueryTail = CutSpaceHead(__Global.ElCopy(sQuery, __Global.ElLength(Result) + 3, __Global.ElLength(sQuery) - __Global.ElLength(Result) + 2));
						break;
					}
				}
			}
			else if (__Global.ElGetChar(sQuery, 1) == '"')
			{
				// The same scan applies to a literal in double quotes.
				for (i = 2; i <= __Global.ElLength(sQuery); i++)
				{
					if (__Global.ElGetChar(sQuery, i) == '"')
					{
						Result = __Global.ElCopy(sQuery, 2, i - 2);
						sQueryTail = CutSpaceHead(__Global.ElCopy(sQuery, __Global.ElLength(Result) + 3, __Global.ElLength(sQuery) - __Global.ElLength(Result) + 2));
						break;
					}
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Cuts spaces from the head of the incoming string.
		/// </summary>
		/// <param name="sQuery">String to cut spaces from.</param>
		/// <returns>The string without spaces.</returns>
		protected internal static string CutSpaceHead(string sQuery)
		{
			string Result = null;
			int i;
			if (__Global.ElLength(sQuery) == 0)
			{
				Result = "";
				return Result;
			}
			// Only the space character counts, so tabs and line breaks are kept. The copy starts
			// at the first non-space and runs to the end: for "  ab" it starts at position 3 with
			// length 4 - 2 = 2, giving "ab".
			for (i = 1; i <= __Global.ElLength(sQuery); i++)
			{
				if (__Global.ElGetChar(sQuery, i) != ' ')
				{
					Result = __Global.ElCopy(sQuery, i, __Global.ElLength(sQuery) - (i - 1));
					return Result;
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Cuts spaces from the tail of the incoming string.
		/// </summary>
		/// <param name="sQuery">String to cut spaces from.</param>
		/// <returns>The string without spaces.</returns>
		protected internal static string CutSpaceTail(string sQuery)
		{
			string Result = null;
			int i;
			if (__Global.ElLength(sQuery) == 0)
			{
				Result = "";
				return Result;
			}
			// Searches backward for the last non-space and keeps positions 1 through it, so "ab  "
			// is copied with length 2. As in CutSpaceHead, only ' ' is trimmed.
			for (i = __Global.ElLength(sQuery); i >= 1; i--)
			{
				if (__Global.ElGetChar(sQuery, i) != ' ')
				{
					Result = __Global.ElCopy(sQuery, 1, i);
					return Result;
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Checks if incoming string contains only spaces.
		/// </summary>
		/// <param name="sQuery">String to check.</param>
		/// <returns><c>true</c> if string contains only spaces; otherwise, <c>false</c>.</returns>
		protected internal static bool IsSpace(string sQuery)
		{
			bool Result;
			int i;
			// Starts as true, so an empty string counts as all spaces; the first other character
			// returns false.
			Result = true;
			for (i = 1; i <= __Global.ElLength(sQuery); i++)
			{
				if (__Global.ElGetChar(sQuery, i) != ' ')
				{
					Result = false;
					return Result;
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Checks if the character is a letter as defined by the XML specification. 
		/// </summary>
		/// <param name="ch">Character to check.</param>
		/// <returns><c>true</c> if the provided character is a letter; otherwise, <c>false</c>.</returns>
		protected internal static bool IsLetter(char ch)
		{
			bool Result;
			// A letter is the union of the base-character table and the ideographic table below.
			Result = ((IsBaseChar(ch)) || (IsIdeographic(ch)));
			return Result;
		}
		
		/// <summary>
		/// Checks if the character is a base character as defined by the XML specification. 
		/// </summary>
		/// <param name="ch">Character to check.</param>
		/// <returns><c>true</c> if the provided character is a base character; otherwise, <c>false</c>.</returns>
		protected internal static bool IsBaseChar(char ch)
		{
			bool Result;
			Result = false;
			// The ranges are split across several if blocks, and each block returns true on a hit,
			// so Latin and other low code points are settled in the first block. The leading
			// (false) in each condition changes nothing; it lets every alternative line start with
			// ||.
			if ((false) || (Rng(ch, 'A', 'Z')) || (Rng(ch, 'a', 'z')) || (Rng(ch, '\u00C0', '\u00D6'))
			  || (Rng(ch, '\u00D8', '\u00F6')) || (Rng(ch, '\u00F8', '\u00FF')) || (Rng(ch, '\u0100', '\u0131'))
			  || (Rng(ch, '\u0134', '\u013E')) || (Rng(ch, '\u0141', '\u0148')) || (Rng(ch, '\u014A', '\u017E'))
			  || (Rng(ch, '\u0180', '\u01C3')) || (Rng(ch, '\u01CD', '\u01F0')) || (Rng(ch, '\u01F4', '\u01F5'))
			  || (Rng(ch, '\u01FA', '\u0217')) || (Rng(ch, '\u0250', '\u02A8')) || (Rng(ch, '\u02BB', '\u02C1'))
			  || (ch == '\u0386'))
			{
				Result = true;
				return Result;
			}
			if ((false) || (Rng(ch, '\u0388', '\u038A')) || (ch == '\u038C') || (Rng(ch, '\u038E', '\u03A1'))
			  || (Rng(ch, '\u03A3', '\u03CE')) || (Rng(ch, '\u03D0', '\u03D6')) || (ch == '\u03DA')
			  || (ch == '\u03DC') || (ch == '\u03DE') || (ch == '\u03E0') || (Rng(ch, '\u03E2', '\u03F3')) || (Rng(ch, '\u0401', '\u040C'))
			  || (Rng(ch, '\u040E', '\u044F')) || (Rng(ch, '\u0451', '\u045C')) || (Rng(ch, '\u045E', '\u0481'))
			  || (Rng(ch, '\u0490', '\u04C4')) || (Rng(ch, '\u04C7', '\u04C8')) || (Rng(ch, '\u04CB', '\u04CC'))
			  || (Rng(ch, '\u04D0', '\u04EB')) || (Rng(ch, '\u04EE', '\u04F5')) || (Rng(ch, '\u04F8', '\u04F9'))
			  || (Rng(ch, '\u0531', '\u0556')) || (ch == '\u0559'))
			{
				Result = true;
				return Result;
			}
			if ((false) || (Rng(ch, '\u0561', '\u0586')) || (Rng(ch, '\u05D0', '\u05EA'))
			  || (Rng(ch, '\u05F0', '\u05F2')) || (Rng(ch, '\u0621', '\u063A')) || (Rng(ch, '\u0641', '\u064A'))
			  || (Rng(ch, '\u0671', '\u06B7')) || (Rng(ch, '\u06BA', '\u06BE')) || (Rng(ch, '\u06C0', '\u06CE'))
			  || (Rng(ch, '\u06D0', '\u06D3')) || (ch == '\u06D5') || (Rng(ch, '\u06E5', '\u06E6')) || (Rng(ch, '\u0905', '\u0939'))
			  || (ch == '\u093D') || (Rng(ch, '\u0958', '\u0961')) || (Rng(ch, '\u0985', '\u098C')) || (Rng(ch, '\u098F', '\u0990'))
			  || (Rng(ch, '\u0993', '\u09A8')) || (Rng(ch, '\u09AA', '\u09B0')) || (ch == '\u09B2') || (Rng(ch, '\u09B6', '\u09B9'))
			  || (Rng(ch, '\u09DC', '\u09DD')) || (Rng(ch, '\u09DF', '\u09E1')) || (Rng(ch, '\u09F0', '\u09F1')))
			{
				Result = true;
				return Result;
			}
			if ((false) || (Rng(ch, '\u0A05', '\u0A0A'))
			  || (Rng(ch, '\u0A0F', '\u0A10')) || (Rng(ch, '\u0A13', '\u0A28')) || (Rng(ch, '\u0A2A', '\u0A30')) || (Rng(ch, '\u0A32', '\u0A33'))
			  || (Rng(ch, '\u0A35', '\u0A36')) || (Rng(ch, '\u0A38', '\u0A39')) || (Rng(ch, '\u0A59', '\u0A5C')) || (ch == '\u0A5E')
			  || (Rng(ch, '\u0A72', '\u0A74')) || (Rng(ch, '\u0A85', '\u0A8B')) || (ch == '\u0A8D') || (Rng(ch, '\u0A8F', '\u0A91'))
			  || (Rng(ch, '\u0A93', '\u0AA8')) || (Rng(ch, '\u0AAA', '\u0AB0')) || (Rng(ch, '\u0AB2', '\u0AB3')) || (Rng(ch, '\u0AB5', '\u0AB9'))
			  || (ch == '\u0ABD') || (ch == '\u0AE0') || (Rng(ch, '\u0B05', '\u0B0C')) || (Rng(ch, '\u0B0F', '\u0B10')) || (Rng(ch, '\u0B13', '\u0B28'))
			  || (Rng(ch, '\u0B2A', '\u0B30')) || (Rng(ch, '\u0B32', '\u0B33')) || (Rng(ch, '\u0B36', '\u0B39')) || (ch == '\u0B3D') || (Rng(ch, '\u0B5C', '\u0B5D'))
			  || (Rng(ch, '\u0B5F', '\u0B61')))
			{
				Result = true;
				return Result;
			}
			if ((false) || (Rng(ch, '\u0B85', '\u0B8A'))
			  || (Rng(ch, '\u0B8E', '\u0B90')) || (Rng(ch, '\u0B92', '\u0B95')) || (Rng(ch, '\u0B99', '\u0B9A')) || (ch == '\u0B9C')
			  || (Rng(ch, '\u0B9E', '\u0B9F')) || (Rng(ch, '\u0BA3', '\u0BA4')) || (Rng(ch, '\u0BA8', '\u0BAA')) || (Rng(ch, '\u0BAE', '\u0BB5'))
			  || (Rng(ch, '\u0BB7', '\u0BB9')) || (Rng(ch, '\u0C05', '\u0C0C')) || (Rng(ch, '\u0C0E', '\u0C10')) || (Rng(ch, '\u0C12', '\u0C28'))
			  || (Rng(ch, '\u0C2A', '\u0C33')) || (Rng(ch, '\u0C35', '\u0C39')) || (Rng(ch, '\u0C60', '\u0C61')) || (Rng(ch, '\u0C85', '\u0C8C'))
			  || (Rng(ch, '\u0C8E', '\u0C90')) || (Rng(ch, '\u0C92', '\u0CA8')) || (Rng(ch, '\u0CAA', '\u0CB3')) || (Rng(ch, '\u0CB5', '\u0CB9'))
			  || (ch == '\u0CDE') || (Rng(ch, '\u0CE0', '\u0CE1')) || (Rng(ch, '\u0D05', '\u0D0C')) || (Rng(ch, '\u0D0E', '\u0D10'))
			  || (Rng(ch, '\u0D12', '\u0D28')) || (Rng(ch, '\u0D2A', '\u0D39')) || (Rng(ch, '\u0D60', '\u0D61')) || (Rng(ch, '\u0E01', '\u0E2E'))
			  || (ch == '\u0E30') || (Rng(ch, '\u0E32', '\u0E33')) || (Rng(ch, '\u0E40', '\u0E45')) || (Rng(ch, '\u0E81', '\u0E82'))
			  || (ch == '\u0E84') || (Rng(ch, '\u0E87', '\u0E88')) || (ch == '\u0E8A') || (ch == '\u0E8D') || (Rng(ch, '\u0E94', '\u0E97'))
			  || (Rng(ch, '\u0E99', '\u0E9F')) || (Rng(ch, '\u0EA1', '\u0EA3')) || (ch == '\u0EA5') || (ch == '\u0EA7') || (Rng(ch, '\u0EAA', '\u0EAB'))
			  || (Rng(ch, '\u0EAD', '\u0EAE')) || (ch == '\u0EB0') || (Rng(ch, '\u0EB2', '\u0EB3')) || (ch == '\u0EBD') || (Rng(ch, '\u0EC0', '\u0EC4'))
			  || (Rng(ch, '\u0F40', '\u0F47')) || (Rng(ch, '\u0F49', '\u0F69')))
			{
				Result = true;
				return Result;
			}
			if ((false) || (Rng(ch, '\u10A0', '\u10C5'))
			  || (Rng(ch, '\u10D0', '\u10F6')) || (ch == '\u1100') || (Rng(ch, '\u1102', '\u1103')) || (Rng(ch, '\u1105', '\u1107'))
			  || (ch == '\u1109') || (Rng(ch, '\u110B', '\u110C')) || (Rng(ch, '\u110E', '\u1112')) || (ch == '\u113C') || (ch == '\u113E')
			  || (ch == '\u1140') || (ch == '\u114C') || (ch == '\u114E') || (ch == '\u1150') || (Rng(ch, '\u1154', '\u1155'))
			  || (ch == '\u1159') || (Rng(ch, '\u115F', '\u1161')) || (ch == '\u1163') || (ch == '\u1165') || (ch == '\u1167')
			  || (ch == '\u1169') || (Rng(ch, '\u116D', '\u116E')) || (Rng(ch, '\u1172', '\u1173')) || (ch == '\u1175') || (ch == '\u119E')
			  || (ch == '\u11A8') || (ch == '\u11AB') || (Rng(ch, '\u11AE', '\u11AF')) || (Rng(ch, '\u11B7', '\u11B8')) || (ch == '\u11BA')
			  || (Rng(ch, '\u11BC', '\u11C2')) || (ch == '\u11EB') || (ch == '\u11F0') || (ch == '\u11F9') || (Rng(ch, '\u1E00', '\u1E9B'))
			  || (Rng(ch, '\u1EA0', '\u1EF9')) || (Rng(ch, '\u1F00', '\u1F15')) || (Rng(ch, '\u1F18', '\u1F1D')) || (Rng(ch, '\u1F20', '\u1F45'))
			  || (Rng(ch, '\u1F48', '\u1F4D')) || (Rng(ch, '\u1F50', '\u1F57')) || (ch == '\u1F59') || (ch == '\u1F5B') || (ch == '\u1F5D')
			  || (Rng(ch, '\u1F5F', '\u1F7D')) || (Rng(ch, '\u1F80', '\u1FB4')) || (Rng(ch, '\u1FB6', '\u1FBC')) || (ch == '\u1FBE')
			  || (Rng(ch, '\u1FC2', '\u1FC4')) || (Rng(ch, '\u1FC6', '\u1FCC')) || (Rng(ch, '\u1FD0', '\u1FD3')) || (Rng(ch, '\u1FD6', '\u1FDB'))
			  || (Rng(ch, '\u1FE0', '\u1FEC')) || (Rng(ch, '\u1FF2', '\u1FF4')) || (Rng(ch, '\u1FF6', '\u1FFC')) || (ch == '\u2126')
			  || (Rng(ch, '\u212A', '\u212B')) || (ch == '\u212E') || (Rng(ch, '\u2180', '\u2182')) || (Rng(ch, '\u3041', '\u3094'))
			  || (Rng(ch, '\u30A1', '\u30FA')) || (Rng(ch, '\u3105', '\u312C')) || (Rng(ch, '\uAC00', '\uD7A3')))
			{
				Result = true;
			}
			return Result;
		}
		
		/// <summary>
		/// Checks if the character is an ideographic character as defined by the XML specification. 
		/// </summary>
		/// <param name="ch">Character to check.</param>
		/// <returns><c>true</c> if the provided character is a ideographic; otherwise, <c>false</c>.</returns>
		protected internal static bool IsIdeographic(char ch)
		{
			bool Result;
			Result = false;
			// Three spans make up the ideographic set, each tested inclusively through Rng.
			if ((Rng(ch, '\u4E00', '\u9FA5')) || (ch == '\u3007') || (Rng(ch, '\u3021', '\u3029')))
			{
				Result = true;
			}
			return Result;
		}
		
		/// <summary>
		/// Checks if the character is a digit as defined by the XML specification. 
		/// </summary>
		/// <param name="ch">Character to check.</param>
		/// <returns><c>true</c> if the provided character is a digit; otherwise, <c>false</c>.</returns>
		protected internal static bool IsDigit(char ch)
		{
			bool Result;
			Result = false;
			// ASCII '0' to '9' come first, followed by the digit ranges of other scripts. Only
			// these count as digits inside a name.
			if ((Rng(ch, '\u0030', '\u0039')) || (Rng(ch, '\u0660', '\u0669')) || (Rng(ch, '\u06F0', '\u06F9'))
			  || (Rng(ch, '\u0966', '\u096F')) || (Rng(ch, '\u09E6', '\u09EF')) || (Rng(ch, '\u0A66', '\u0A6F')) || (Rng(ch, '\u0AE6', '\u0AEF'))
			  || (Rng(ch, '\u0B66', '\u0B6F')) || (Rng(ch, '\u0BE7', '\u0BEF')) || (Rng(ch, '\u0C66', '\u0C6F')) || (Rng(ch, '\u0CE6', '\u0CEF'))
			  || (Rng(ch, '\u0D66', '\u0D6F')) || (Rng(ch, '\u0E50', '\u0E59')) || (Rng(ch, '\u0ED0', '\u0ED9')) || (Rng(ch, '\u0F20', '\u0F29')))
			{
				Result = true;
			}
			return Result;
		}
		
		/// <summary>
		/// Checks if the character is a combining character as defined by the XML specification. 
		/// </summary>
		/// <param name="ch">Character to check.</param>
		/// <returns><c>true</c> if the provided character is a combining character; otherwise, <c>false</c>.</returns>
		protected internal static bool IsCombiningChar(char ch)
		{
			bool Result;
			Result = false;
			// Combining characters may follow the first character of a name in GetNCName but can
			// never start one, since only IsLetter and '_' are accepted there.
			if ((false)
			  || (Rng(ch, '\u0300', '\u0345')) || (Rng(ch, '\u0360', '\u0361')) || (Rng(ch, '\u0483', '\u0486')) || (Rng(ch, '\u0591', '\u05A1'))
			  || (Rng(ch, '\u05A3', '\u05B9')) || (Rng(ch, '\u05BB', '\u05BD')) || (ch == '\u05BF') || (Rng(ch, '\u05C1', '\u05C2')) || (ch == '\u05C4')
			  || (Rng(ch, '\u064B', '\u0652')) || (ch == '\u0670') || (Rng(ch, '\u06D6', '\u06E4')) || (Rng(ch, '\u06E7', '\u06E8'))
			  || (Rng(ch, '\u06EA', '\u06ED')) || (Rng(ch, '\u0901', '\u0903')) || (ch == '\u093C') || (Rng(ch, '\u093E', '\u094D'))
			  || (Rng(ch, '\u0951', '\u0954')) || (Rng(ch, '\u0962', '\u0963')) || (Rng(ch, '\u0981', '\u0983')) || (ch == '\u09BC')
			  || (ch == '\u09BE') || (ch == '\u09BF') || (Rng(ch, '\u09C0', '\u09C4')) || (Rng(ch, '\u09C7', '\u09C8'))
			  || (Rng(ch, '\u09CB', '\u09CD')) || (ch == '\u09D7') || (Rng(ch, '\u09E2', '\u09E3')) || (ch == '\u0A02')
			  || (ch == '\u0A3C') || (ch == '\u0A3E') || (ch == '\u0A3F') || (Rng(ch, '\u0A40', '\u0A42')) || (Rng(ch, '\u0A47', '\u0A48'))
			  || (Rng(ch, '\u0A4B', '\u0A4D')) || (Rng(ch, '\u0A70', '\u0A71')) || (Rng(ch, '\u0A81', '\u0A83')) || (ch == '\u0ABC')
			  || (Rng(ch, '\u0ABE', '\u0AC5')) || (Rng(ch, '\u0AC7', '\u0AC9')) || (Rng(ch, '\u0ACB', '\u0ACD')) || (Rng(ch, '\u0B01', '\u0B03'))
			  || (ch == '\u0B3C') || (Rng(ch, '\u0B3E', '\u0B43')) || (Rng(ch, '\u0B47', '\u0B48')) || (Rng(ch, '\u0B4B', '\u0B4D')) || (Rng(ch, '\u0B56', '\u0B57'))
			  || (Rng(ch, '\u0B82', '\u0B83')) || (Rng(ch, '\u0BBE', '\u0BC2')) || (Rng(ch, '\u0BC6', '\u0BC8')) || (Rng(ch, '\u0BCA', '\u0BCD'))
			  || (ch == '\u0BD7') || (Rng(ch, '\u0C01', '\u0C03')) || (Rng(ch, '\u0C3E', '\u0C44')) || (Rng(ch, '\u0C46', '\u0C48'))
			  || (Rng(ch, '\u0C4A', '\u0C4D')) || (Rng(ch, '\u0C55', '\u0C56')) || (Rng(ch, '\u0C82', '\u0C83')) || (Rng(ch, '\u0CBE', '\u0CC4'))
			  || (Rng(ch, '\u0CC6', '\u0CC8')) || (Rng(ch, '\u0CCA', '\u0CCD')) || (Rng(ch, '\u0CD5', '\u0CD6')) || (Rng(ch, '\u0D02', '\u0D03'))
			  || (Rng(ch, '\u0D3E', '\u0D43')) || (Rng(ch, '\u0D46', '\u0D48')) || (Rng(ch, '\u0D4A', '\u0D4D')) || (ch == '\u0D57') || (ch == '\u0E31')
			  || (Rng(ch, '\u0E34', '\u0E3A')) || (Rng(ch, '\u0E47', '\u0E4E')) || (ch == '\u0EB1') || (Rng(ch, '\u0EB4', '\u0EB9'))
			  || (Rng(ch, '\u0EBB', '\u0EBC')) || (Rng(ch, '\u0EC8', '\u0ECD')) || (Rng(ch, '\u0F18', '\u0F19')) || (ch == '\u0F35')
			  || (ch == '\u0F37') || (ch == '\u0F39') || (Rng(ch, '\u0F3E', '\u0F3F')) || (Rng(ch, '\u0F71', '\u0F84')) || (Rng(ch, '\u0F86', '\u0F8B'))
			  || (Rng(ch, '\u0F90', '\u0F95')) || (ch == '\u0F97') || (Rng(ch, '\u0F99', '\u0FAD')) || (Rng(ch, '\u0FB1', '\u0FB7')) || (ch == '\u0FB9')
			  || (Rng(ch, '\u20D0', '\u20DC')) || (ch == '\u20E1') || (Rng(ch, '\u302A', '\u302F')) || (Rng(ch, '\u3099', '\u309A')))
			{
				Result = true;
			}
			return Result;
		}
		
		/// <summary>
		/// Checks if the character is an extender as defined by the XML specification. 
		/// </summary>
		/// <param name="ch">Character to check.</param>
		/// <returns><c>true</c> if the provided character is a extender; otherwise, <c>false</c>.</returns>
		protected internal static bool IsExtender(char ch)
		{
			bool Result;
			Result = false;
			// Like combining characters, extenders are accepted only after a name's first
			// character.
			if ((ch == '\u00B7') || (ch == '\u02D0') || (ch == '\u02D1') || (ch == '\u0387') || (ch == '\u0640') || (ch == '\u0E46')
			  || (ch == '\u0EC6') || (ch == '\u3005') || (Rng(ch, '\u3031', '\u3035')) || (Rng(ch, '\u309D', '\u309E')) || (Rng(ch, '\u30FC', '\u30FE')))
			{
				Result = true;
			}
			return Result;
		}
		
		/// <summary>
		/// Checks if character belongs to the set.
		/// </summary>
		/// <param name="ch">Character to check.</param>
		/// <param name="chStart">Character - set left bound.</param>
		/// <param name="chStop">Character - set right bound.</param>
		/// <returns><c>true</c> if character belongs to the set; otherwise, <c>false</c>.</returns>
		protected internal static bool Rng(char ch, char chStart, char chStop)
		{
			bool Result;
			// Both bounds are inclusive. A char is one UTF-16 code unit, so these tables can only
			// match characters of the Basic Multilingual Plane.
			Result = (ch >= chStart) && (ch <= chStop);
			return Result;
		}
		
		protected internal static void Log(string sQuery, bool Res)
		{
		}
		
		/// <summary>
		/// Returns a number of nodes with qualified name specified in the <c>Node</c> among the parents of the <c>Node</c>.
		/// </summary>
		/// <param name="NSNode">Namespace node.</param>
		/// <param name="Node">XML node.</param>
		/// <param name="List">List to store the resulting list into.</param>
		protected internal void SelectNSParentsStartFrom(TElXMLDOMNode NSNode, TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			// Collects the nodes over which the namespace declaration NSNode stays in scope. A
			// pre-order walk from Node adds each node and descends into its children. A node
			// holding an attribute with the same prefix and local name, declared on an element
			// other than NSNode's owner, is skipped along with its whole subtree, because that
			// redeclaration shadows NSNode there.
			int i;
			if (Node.Attributes != null)
			{
				for (i = 0; i <= (Node.Attributes.Length - 1); i++)
				{
					// The owner check keeps the starting element in the result: NSNode is one of
					// its attributes and matches by name, yet must not stop the walk. NSNode must
					// be a TElXMLDOMAttr for the cast to yield an owner.
					if ((Node.Attributes[i].Prefix == NSNode.Prefix) && (Node.Attributes[i].LocalName == NSNode.LocalName) && ((System.Object) (NSNode as TElXMLDOMAttr).OwnerElement != (System.Object) Node))
					{
						return ;
					}
				}
			}
			// Each node is added before its children, so the list comes out in document order.
			List.Add(Node);
			for (i = 0; i <= (Node.ChildNodes.Length - 1); i++)
			{
				SelectNSParentsStartFrom(NSNode, Node.ChildNodes[i], List);
			}
		}
		
		/// <summary>
		/// Appends the ancestors nearest first, leaving Node out. A non-attribute starts at its
		/// parent; an attribute starts at its owner element, which acts as its parent. A node that
		/// is its own ParentNode is treated as the root and adds nothing further.
		/// </summary>
		protected internal void axis_ancestor(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			if (Node == null)
			{
				return ;
			}
			if (Node.NodeType != (int) SBXMLDefs.TElXMLNodeType.ntAttribute)
			{
				if ((System.Object) Node.ParentNode != (System.Object) Node)
				{
					axis_ancestor_or_self(Node.ParentNode, List);
				}
			}
			else
			{
				axis_ancestor_or_self((Node as TElXMLDOMAttr).OwnerElement, List);
			}
		}
		
		protected internal void axis_ancestor_or_self(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			if (Node == null)
			{
				return ;
			}
			// Node goes in first, then the chain upward, with attributes continuing from their
			// owner element. The walk ends at a null parent or at a node whose ParentNode is
			// itself, which keeps a self-referencing root from looping forever.
			List.Add(Node);
			if (Node.NodeType == (int) SBXMLDefs.TElXMLNodeType.ntAttribute)
			{
				axis_ancestor_or_self((Node as TElXMLDOMAttr).OwnerElement, List);
			}
			else if (((System.Object) Node.ParentNode != (System.Object) Node) && (Node.ParentNode != null))
			{
				axis_ancestor_or_self(Node.ParentNode, List);
			}
		}
		
		protected internal void axis_attribute(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			int i;
			// Declarations with the xmlns prefix belong to the namespace axis and are left out
			// here. A null node, or one without an Attributes collection, adds nothing.
			if ((Node != null) && (Node.Attributes != null))
			{
				for (i = 0; i <= (Node.Attributes.Length - 1); i++)
				{
					if (Node.Attributes[i].Prefix != "xmlns")
					{
						List.Add(Node.Attributes[i]);
					}
				}
			}
		}
		
		protected internal void axis_child(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			int i;
			// Node must not be null. Its children are appended in their stored order.
			for (i = 0; i <= (Node.ChildNodes.Length - 1); i++)
			{
				List.Add(Node.ChildNodes[i]);
			}
		}
		
		protected internal void axis_descendant(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			int i;
			// Each child subtree is appended in pre-order. Node itself is left out, and the rest
			// follows document order.
			for (i = 0; i <= (Node.ChildNodes.Length - 1); i++)
			{
				axis_descendant_or_self(Node.ChildNodes[i], List);
			}
		}
		
		protected internal void axis_descendant_or_self(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			int i;
			// Recursion depth equals the depth of the tree below Node.
			List.Add(Node);
			for (i = 0; i <= (Node.ChildNodes.Length - 1); i++)
			{
				axis_descendant_or_self(Node.ChildNodes[i], List);
			}
		}
		
		protected internal void axis_following(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			System.Collections.ArrayList AncestorList;
			TElXMLDOMNode LocNode;
			object TempObject;
			int i;
			int j;
			// The ancestor chain is built root first: each parent is inserted at index 0, so
			// AncestorList[0] is the top and the last entry is Node.
			AncestorList = new System.Collections.ArrayList();
			LocNode = Node.ParentNode;
			AncestorList.Insert(0, Node);
			while (true)
			{
				if (LocNode == null)
				{
					break;
				}
				AncestorList.Insert(0, LocNode);
				if ((System.Object) LocNode == (System.Object) LocNode.ParentNode)
				{
					LocNode = null;
				}
				else
				{
					LocNode = LocNode.ParentNode;
				}
			}
			// Walking from the deepest pair upward, each level adds the subtrees of the siblings
			// after the chain member, using RelativeIndex as the member's position among its
			// parent's children. Example: root R has children A and B, and A has A1 and A2. For
			// Node A1 the chain is R, A, A1; the A level adds A2's subtree and the R level then
			// adds B's, so the output is in document order and contains no ancestors.
			for (i = AncestorList.Count - 2; i >= 0; i--)
			{
				for (j = ((AncestorList[i + 1]) as TElXMLDOMNode).RelativeIndex + 1; j <= (((AncestorList[i]) as TElXMLDOMNode).ChildNodes.Length - 1); j++)
				{
					axis_descendant_or_self(((AncestorList[i]) as TElXMLDOMNode).ChildNodes[j], List);
				}
			}
			// The temporary chain is handed to FreeAndNil; List belongs to the caller and holds
			// the result.
			TempObject = AncestorList;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			AncestorList = TempObject as System.Collections.ArrayList;
		}
		
		protected internal void axis_following_sibling(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			TElXMLDOMNode LocNode;
			// Node must not be null. Later siblings are appended nearest first, which for this
			// forward axis is document order.
			LocNode = Node;
			while (true)
			{
				if (LocNode.NextSibling == null)
				{
					break;
				}
				LocNode = LocNode.NextSibling;
				List.Add(LocNode);
			}
		}
		
		protected internal void axis_namespace(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			bool Found;
			TElXMLDOMNode LocNode;
			int i;
			int j;
			// Walks from Node up through its ancestors, collecting namespace declarations:
			// attributes with the xmlns prefix, or the default declaration named xmlns with no
			// prefix.
			LocNode = Node;
			while (true)
			{
				if (LocNode == null)
				{
					break;
				}
				// A node without an Attributes collection is passed over and the walk climbs to
				// its parent. A node that is its own parent ends the walk.
				if (LocNode.Attributes == null)
				{
					if ((System.Object) LocNode == (System.Object) LocNode.ParentNode)
					{
						LocNode = null;
					}
					else
					{
						LocNode = LocNode.ParentNode;
					}
					continue ;
				}
				for (i = 0; i <= (LocNode.Attributes.Length - 1); i++)
				{
					if ((LocNode.Attributes[i].Prefix == "xmlns") || ((string.IsNullOrEmpty(LocNode.Attributes[i].Prefix)) && (LocNode.Attributes[i].LocalName == "xmlns")))
					{
						// A declaration is added only if nothing in List already has the same
						// prefix and local name. Nearer elements are visited first, so an inner
						// declaration shadows an outer one for the same prefix. Entries that were
						// in List before the call take part in this check too.
						Found = false;
						for (j = 0; j <= (List.Count - 1); j++)
						{
							if ((LocNode.Attributes[i].Prefix == (List[j] as TElXMLDOMNode).Prefix) && (LocNode.Attributes[i].LocalName == (List[j] as TElXMLDOMNode).LocalName))
							{
								Found = true;
								break;
							}
						}
						if (!Found)
						{
							List.Add(LocNode.Attributes[i]);
						}
					}
				}
				if ((System.Object) LocNode == (System.Object) LocNode.ParentNode)
				{
					LocNode = null;
				}
				else
				{
					LocNode = LocNode.ParentNode;
				}
			}
			// After the walk, the document's XmlNS node is appended in every case, so the list
			// always gains at least this entry.
			List.Add(Node.OwnerDocument.XmlNS);
		}
		
		protected internal void axis_parent(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			// For a namespace declaration, the parent axis yields every node the declaration is in
			// scope for. SelectNSParentsStartFrom gathers them, starting at the owner element, or
			// at the owner document when the attribute has no owner element.
			if (Node.NodeType == (int) SBXMLDefs.TElXMLNodeType.ntAttribute)
			{
				if ((Node.Prefix == "xmlns") || ((string.IsNullOrEmpty(Node.Prefix)) && (Node.LocalName == "xmlns")))
				{
					if ((Node as TElXMLDOMAttr).OwnerElement != null)
					{
						SelectNSParentsStartFrom(Node, (Node as TElXMLDOMAttr).OwnerElement, List);
					}
					else
					{
						SelectNSParentsStartFrom(Node, Node.OwnerDocument, List);
					}
				}
			}
			else if (Node.ParentNode != null)
			{
				// Any non-attribute node adds its parent when it has one.
				List.Add(Node.ParentNode);
			}
		}
		
		protected internal void axis_preceding(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			System.Collections.ArrayList AncestorList;
			TElXMLDOMNode LocNode;
			object TempObject;
			int i;
			int j;
			// Builds the same root-first ancestor chain as axis_following.
			AncestorList = new System.Collections.ArrayList();
			LocNode = Node.ParentNode;
			AncestorList.Insert(0, Node);
			while (true)
			{
				if (LocNode == null)
				{
					break;
				}
				AncestorList.Insert(0, LocNode);
				if ((System.Object) LocNode == (System.Object) LocNode.ParentNode)
				{
					LocNode = null;
				}
				else
				{
					LocNode = LocNode.ParentNode;
				}
			}
			// Walking from the root downward, each level adds the whole subtrees of the children
			// before the chain member, in document order, and the ancestors themselves never enter
			// the list. Example: with root R having children A and B, and A having A1 and A2, Node
			// B gives A, A1, A2, which the reversal below turns into A2, A1, A.
			for (i = 0; i <= (AncestorList.Count - 2); i++)
			{
				for (j = 0; j <= ((AncestorList[i + 1]) as TElXMLDOMNode).RelativeIndex - 1; j++)
				{
					axis_descendant_or_self(((AncestorList[i]) as TElXMLDOMNode).ChildNodes[j], List);
				}
			}
			// Preceding is a reverse axis: as in axis_preceding_sibling the nodes go nearest first,
			// so positions count back from Node.
			List.Reverse();
			TempObject = AncestorList;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			AncestorList = TempObject as System.Collections.ArrayList;
		}
		
		protected internal void axis_preceding_sibling(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			TElXMLDOMNode LocNode;
			// Earlier siblings are appended nearest first, the same reverse-axis order that
			// axis_preceding produces.
			LocNode = Node;
			while (true)
			{
				if (LocNode.PreviousSibling == null)
				{
					break;
				}
				LocNode = LocNode.PreviousSibling;
				List.Add(LocNode);
			}
		}
		
		protected internal void axis_self(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			// A null node adds nothing.
			if (Node != null)
			{
				List.Add(Node);
			}
		}
		
		protected internal void ProcessType(int NodeType, System.Collections.ArrayList List)
		{
			int i;
			// Keeps only the nodes whose NodeType equals NodeType, filtering List in place. The
			// index advances only when an item is kept, because RemoveAt shifts later items down.
			// Example: filtering [element, text, element] for text removes index 0, the text moves
			// to 0 and is kept, and then the last element is removed.
			i = 0;
			while (i < List.Count)
			{
				if ((List[i] as TElXMLDOMNode).NodeType != NodeType)
				{
					List.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}
		
		protected internal TElNumber last_func(System.Collections.ArrayList List)
		{
			TElNumber Result;
			// last() is the size of the context list. A null list gives NaN instead of zero.
			Result = new TElNumber();
			if (List != null)
			{
				Result.m_bIsNaN = false;
				Result.SetReal(List.Count);
			}
			else
			{
				Result.m_bIsNaN = true;
			}
			return Result;
		}
		
		protected internal TElNumber position_func(TElXMLDOMNode Node, System.Collections.ArrayList List)
		{
			TElNumber Result;
			int i;
			Result = new TElNumber();
			// position() is Node's 1-based index in List, matched by reference, so a node at index
			// 2 gives 3. A null list, or a node that is not in it, leaves the NaN flag set.
			Result.m_bIsNaN = true;
			if (List == null)
			{
				return Result;
			}
			for (i = 0; i <= (List.Count - 1); i++)
			{
				if (List[i] == (object) Node)
				{
					Result.SetReal(i + 1);
					Result.m_bIsNaN = false;
					return Result;
				}
			}
			return Result;
		}
		
		protected internal TElNumber count_func(System.Collections.ArrayList List)
		{
			TElNumber Result;
			// count() returns the number of items as a number; a null list yields NaN.
			Result = new TElNumber();
			Result.m_bIsNaN = true;
			if (List == null)
			{
				return Result;
			}
			if (List != null)
			{
				Result.m_bIsNaN = false;
				Result.SetReal(List.Count);
			}
			else
			{
				Result.m_bIsNaN = true;
			}
			return Result;
		}
		
		protected internal System.Collections.ArrayList id_func(TElXMLDOMNode Context, TElNumber Value)
		{
			System.Collections.ArrayList Result;
			TElString sNode;
			// A number argument is turned into its string form and looked up like a string.
			Result = null;
			sNode = string_func(Value);
			if (sNode != null)
			{
				Result = id_func(Context, sNode);
			}
			return Result;
		}
		
		protected internal System.Collections.ArrayList id_func(TElXMLDOMNode Context, TElBoolean Value)
		{
			System.Collections.ArrayList Result;
			TElString sNode;
			// As with the number overload, true or false is converted to its string form first.
			Result = null;
			sNode = string_func(Value);
			if (sNode != null)
			{
				Result = id_func(Context, sNode);
			}
			return Result;
		}
		
		protected internal System.Collections.ArrayList id_func(TElXMLDOMNode Context, TElString Value)
		{
			System.Collections.ArrayList Result;
			System.Collections.ArrayList List;
			int i;
			int j;
			// Scans every node of the context's document in document order, descendant-or-self
			// from the owner document. A node matches when it has an attribute whose NodeName is
			// exactly "id" and whose value equals the whole argument string; the argument is not
			// split on spaces. Each matching node is added at most once, since the inner loop
			// stops at the first hit.
			Result = new System.Collections.ArrayList();
			List = new System.Collections.ArrayList();
			axis_descendant_or_self(Context.OwnerDocument, List);
			for (i = 0; i <= (List.Count - 1); i++)
			{
				if ((List[i] as TElXMLDOMNode).Attributes != null)
				{
					for (j = 0; j <= ((List[i]) as TElXMLDOMNode).Attributes.Length - 1; j++)
					{
						if ((((List[i]) as TElXMLDOMNode).Attributes[j].NodeName == "id") && (((List[i]) as TElXMLDOMNode).Attributes[j].NodeValue == Value.GetValue()))
						{
							Result.Add(List[i]);
							break;
						}
					}
				}
			}
			return Result;
		}
		
		protected internal System.Collections.ArrayList id_func(TElXMLDOMNode Context, System.Collections.ArrayList Value)
		{
			System.Collections.ArrayList Result;
			TNodesSortFunc Sort;
			System.Collections.ArrayList strList;
			object TempObject;
			int i;
			int j;
			// Each node of the argument set is looked up by its string value, the hits are
			// concatenated, and the result is sorted with a TNodesSortFunc comparer. Hits found
			// through several argument nodes are not merged here.
			Result = new System.Collections.ArrayList();
			for (i = 0; i <= (Value.Count - 1); i++)
			{
				strList = id_func(Context, Value[i] as TElXMLDOMNode);
				if (strList == null)
				{
					// If any lookup returns null, the partial result goes through FreeAndNil,
					// whatever comes back is returned, and the loop ends early.
					TempObject = Result;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					Result = TempObject as System.Collections.ArrayList;
					return Result;
				}
				for (j = 0; j <= (strList.Count - 1); j++)
				{
					Result.Add(strList[j]);
				}
			}
			Sort = new TNodesSortFunc();
			Result.Sort(Sort);
			return Result;
		}
		
		protected internal System.Collections.ArrayList id_func(TElXMLDOMNode Context, TElXMLDOMNode Value)
		{
			System.Collections.ArrayList Result;
			TElString sNode;
			// The id looked up is the node's string value from string_func.
			Result = null;
			sNode = string_func(Value);
			if (sNode != null)
			{
				Result = id_func(Context, sNode);
			}
			return Result;
		}
		
		protected internal TElString local_name_func(TElXMLDOMNode Context, System.Collections.ArrayList List)
		{
			TElString Result;
			Result = new TElString();
			// This function and the two below use the first node of List when List is non-empty,
			// and the context node otherwise; List must not be null. The NaN flag of the result is
			// always cleared.
			Result.m_bIsNaN = false;
			if (List.Count > 0)
			{
				Result.m_sValue = (List[0] as TElXMLDOMNode).LocalName;
			}
			else
			{
				Result.m_sValue = Context.LocalName;
			}
			return Result;
		}
		
		protected internal TElString namespace_uri_func(TElXMLDOMNode Context, System.Collections.ArrayList List)
		{
			TElString Result;
			Result = new TElString();
			Result.m_bIsNaN = false;
			if (List.Count > 0)
			{
				// Reads the namespace URI under the same first-node-or-context rule as
				// local_name_func.
				Result.m_sValue = (List[0] as TElXMLDOMNode).NamespaceURI;
			}
			else
			{
				Result.m_sValue = Context.NamespaceURI;
			}
			return Result;
		}
		
		protected internal TElString name_func(TElXMLDOMNode Context, System.Collections.ArrayList List)
		{
			TElString Result;
			Result = new TElString();
			Result.m_bIsNaN = false;
			if (List.Count > 0)
			{
				// Reads NodeName under the same first-node-or-context rule as local_name_func.
				Result.m_sValue = (List[0] as TElXMLDOMNode).NodeName;
			}
			else
			{
				Result.m_sValue = Context.NodeName;
			}
			return Result;
		}
		
		protected internal TElString string_func(TElNumber Value)
		{
			TElString Result;
			Result = new TElString();
			// Builds the text from the number's sign flag and its integer and fraction digit
			// strings rather than formatting the double. NaN gives "NaN", and zero gives "0"
			// whatever the sign. Example: a negative value with empty integer digits and fraction
			// "5" yields "-0.5"; integer "12" with no fraction yields "12".
			Result.m_bIsNaN = false;
			if (Value.IsNaN())
			{
				Result.m_sValue = "NaN";
				return Result;
			}
			if (Value.GetReal() == 0)
			{
				Result.m_sValue = "0";
			}
			else
			{
				if (Value.m_bIsNegatif)
				{
					Result.m_sValue = "-";
				}
				if (__Global.ElLength(Value.m_sInt) == 0)
				{
					Result.m_sValue = Result.m_sValue + "0";
				}
				else
				{
					Result.m_sValue = Result.m_sValue + Value.m_sInt;
				}
				if (__Global.ElLength(Value.m_sFraction) != 0)
				{
					Result.m_sValue = Result.m_sValue + "." + Value.m_sFraction;
				}
			}
			return Result;
		}
		
		protected internal TElString string_func(TElBoolean Value)
		{
			TElString Result;
			Result = new TElString();
			// BooleanStrings is indexed with 1 for true and 0 for false. The input's NaN flag is
			// carried over.
			Result.m_sValue = SBUtils.__Global.BooleanStrings[(Value.GetValue())?1:0];
			Result.m_bIsNaN = Value.IsNaN();
			return Result;
		}
		
		protected internal TElString string_func(TElXMLDOMNode Value)
		{
			TElString Result;
			Result = new TElString();
			// Elements take their TextContent; every other node starts from its NodeValue.
			Result.m_sValue = (Value is TElXMLDOMElement) ? (Value as TElXMLDOMElement).TextContent : Value.NodeValue;
			// Text, CDATA and entity references next to each other are one text node; its value is
			// the whole run, each reference read as its character (as InnerText reads it).
			if ((Value.NodeType >= 3) && (Value.NodeType <= 5))
			{
				// Steps back to the first node of the run of adjacent text, CDATA and
				// entity-reference siblings; the loop below then concatenates forward until the
				// run ends.
				while ((Value.PreviousSibling != null) && (Value.PreviousSibling.NodeType >= 3) && (Value.PreviousSibling.NodeType <= 5))
					Value = Value.PreviousSibling;
				// Entity references named amp, lt, gt, quot or apos map to their characters. A
				// name that parses as a non-negative integer becomes the character with that code,
				// and any other name is written back as &name;.
				for (Result.m_sValue = ""; (Value != null) && (Value.NodeType >= 3) && (Value.NodeType <= 5); Value = Value.NextSibling)
					Result.m_sValue += (Value.NodeType != 5) ? Value.NodeValue : (Value.NodeValue == "amp") ? "&" : (Value.NodeValue == "lt") ? "<"
						: (Value.NodeValue == "gt") ? ">" : (Value.NodeValue == "quot") ? "\"" : (Value.NodeValue == "apos") ? "'"
						: (SBUtils.__Global.StrToIntDef(Value.NodeValue, -1) >= 0) ? new string((char) SBUtils.__Global.StrToInt(Value.NodeValue), 1) : "&" + Value.NodeValue + ";";
			}
			Result.m_bIsNaN = false;
			return Result;
		}
		
		protected internal TElString string_func(System.Collections.ArrayList Value)
		{
			TElString Result;
			Result = new TElString();
			// A node list's string value is the string value of its first node.
			if (Value.Count > 0)
			{
				Result.m_sValue = string_func(Value[0] as TElXMLDOMNode).GetValue();
			}
			else
			{
				Result.m_sValue = "false";
			}
			Result.m_bIsNaN = false;
			return Result;
		}
		
		protected internal TElString concat_func(System.Collections.ArrayList List)
		{
			TElString Result;
			int i;
			Result = new TElString();
			// Items must be TElString. Strings are appended left to right; the first NaN item
			// stops the loop and marks the whole result NaN.
			Result.m_bIsNaN = false;
			for (i = 0; i <= (List.Count - 1); i++)
			{
				if ((List[i] as TElString).IsNaN())
				{
					Result.m_bIsNaN = true;
					return Result;
				}
				Result.m_sValue = Result.m_sValue + (List[i] as TElString).m_sValue;
			}
			return Result;
		}
		
		protected internal TElBoolean starts_with_func(TElString sValue1, TElString sValue2)
		{
			TElBoolean Result;
			Result = new TElBoolean();
			// A NaN argument gives false rather than NaN.
			Result.m_bIsNaN = false;
			Result.m_bValue = false;
			if ((!sValue1.IsNaN()) && (!sValue2.IsNaN()))
			{
				// Copies as many leading characters of the first string as the second string has,
				// then compares. For "abc" and "ab" the copy is "ab", so the result is true. An
				// empty second string compares "" with "" and is also true.
				Result.m_bValue = __Global.ElCopy(sValue1.m_sValue, 1, __Global.ElLength(sValue2.m_sValue)) == sValue2.m_sValue;
			}
			return Result;
		}
		
		protected internal TElBoolean contains_func(TElString sValue1, TElString sValue2)
		{
			TElBoolean Result;
			Result = new TElBoolean();
			Result.m_bIsNaN = false;
			Result.m_bValue = false;
			if ((!sValue1.IsNaN()) && (!sValue2.IsNaN()))
			{
				// ElPos takes the searched-for text first and the text to search second, and the
				// code reads 0 as not found.
				Result.m_bValue = __Global.ElPos(sValue2.GetValue(), sValue1.GetValue()) != 0;
			}
			return Result;
		}
		
		protected internal TElString substring_before_func(TElString sValue1, TElString sValue2)
		{
			TElString Result;
			int iPos;
			Result = new TElString();
			Result.m_bIsNaN = false;
			// A NaN argument gives a non-NaN result with no value assigned.
			if ((sValue1.IsNaN()) || (sValue2.IsNaN()))
			{
				return Result;
			}
			// Keeps the iPos - 1 characters before the first match. For "key=val" and "=" the
			// match is at 4, so the copy is "key". With no match, no value is assigned.
			iPos = __Global.ElPos(sValue2.GetValue(), sValue1.GetValue());
			if (iPos > 0)
			{
				Result.m_sValue = __Global.ElCopy(sValue1.GetValue(), 1, iPos - 1);
			}
			return Result;
		}
		
		protected internal TElString substring_after_func(TElString sValue1, TElString sValue2)
		{
			TElString Result;
			int iPos;
			Result = new TElString();
			Result.m_bIsNaN = false;
			if ((sValue1.IsNaN()) || (sValue2.IsNaN()))
			{
				return Result;
			}
			iPos = __Global.ElPos(sValue2.GetValue(), sValue1.GetValue());
			if (iPos > 0)
			{
				// The copy starts right after the first match and runs to the end. For "key=val"
				// and "=", iPos is 4 and the separator length is 1, so the copy starts at 5 with
				// length 7 - 5 + 1 = 3, giving "val".
				Result.m_sValue = __Global.ElCopy(sValue1.GetValue(), iPos + __Global.ElLength(sValue2.GetValue()), __Global.ElLength(sValue1.GetValue()) - (iPos + __Global.ElLength(sValue2.GetValue())) + 1);
			}
			return Result;
		}
		
		protected internal TElString substring_func(TElString sValue, TElNumber nValue1, TElNumber nValue2)
		{
			TElString Result;
			TElNumber Pos;
			TElNumber Length;
			Result = new TElString();
			Result.m_bIsNaN = false;
			// A NaN string or a NaN start position gives a non-NaN result with no value assigned.
			if ((sValue.IsNaN()) || (nValue1.IsNaN()))
			{
				return Result;
			}
			// Start and length are rounded with round_func first, so 1.5 becomes 2.
			Pos = round_func(nValue1);
			Length = null;
			if (nValue2 != null)
			{
				Length = round_func(nValue2);
			}
			// Without a length, the copy runs from Pos to the end of the string; a NaN length copies
			// nothing. Positions before the first character count but yield none.
			if ((Length != null) && (nValue2.IsNaN()))
			{
				return Result;
			}
			// First is clamped to the first character. Count runs to the smaller of the end
			// position and one past the string's last character. substring("12345", 1.5, 2.6)
			// rounds to 2 and 3, so First is 2 and Count is min(5, 6) - 2 = 3, giving "234". With
			// start 0 and length 3, First is 1 and Count is min(3, 6) - 1 = 2, giving "12".
			double First = System.Math.Max(Pos.GetReal(), 1);
			double Count = System.Math.Min(Length == null ? double.PositiveInfinity : Pos.GetReal() + Length.GetReal(), __Global.ElLength(sValue.m_sValue) + 1) - First;
			if (Count > 0)
			{
				Result.m_sValue = __Global.ElCopy(sValue.m_sValue, (int)First, (int)Count);
			}
			return Result;
		}
		
		protected internal TElNumber string_length_func(TElXMLDOMNode Context, TElString sValue)
		{
			TElNumber Result;
			Result = new TElNumber();
			Result.m_bIsNaN = false;
			// Without a usable argument, the length of the context node's NodeValue is measured
			// instead.
			if ((sValue == null) || (sValue.m_bIsNaN))
			{
				Result.SetReal(__Global.ElLength(Context.NodeValue));
			}
			else
			{
				Result.SetReal(__Global.ElLength(sValue.m_sValue));
			}
			return Result;
		}
		
		protected internal TElString normalize_space_func(TElXMLDOMNode Context, TElString sValue)
		{
			TElString Result;
			bool bIsSpace;
			string trueStr;
			int i;
			Result = new TElString();
			Result.m_bIsNaN = false;
			// With no argument, or a NaN one, the context node's NodeValue is normalized instead.
			if ((sValue == null) || (sValue.m_bIsNaN))
			{
				trueStr = CutSpaceHead(CutSpaceTail(Context.NodeValue));
			}
			else
			{
				trueStr = CutSpaceHead(CutSpaceTail(sValue.m_sValue));
			}
			// After trimming both ends, characters are copied but only the first space of each run
			// gets through, tracked by bIsSpace. So "  a   b " becomes "a b". Only the space
			// character is treated as whitespace.
			bIsSpace = false;
			for (i = 1; i <= __Global.ElLength(trueStr); i++)
			{
				if (__Global.ElGetChar(trueStr, i) == ' ')
				{
					if (!bIsSpace)
					{
						Result.m_sValue = Result.m_sValue + new string(__Global.ElGetChar(trueStr, i), 1);
						bIsSpace = true;
					}
				}
				else
				{
					if (bIsSpace)
					{
						bIsSpace = false;
					}
					Result.m_sValue = Result.m_sValue + new string(__Global.ElGetChar(trueStr, i), 1);
				}
			}
			return Result;
		}
		
		protected internal TElString translate_func(TElString sValue1, TElString sValue2, TElString sValue3)
		{
			TElString Result;
			bool bChanged;
			int i;
			int j;
			Result = new TElString();
			Result.m_bIsNaN = false;
			// Each character of the first string is looked up in the second, and its first
			// occurrence decides. If the third string has a character at that position, it
			// replaces the original; otherwise the character is dropped. Characters absent from
			// the second string are copied unchanged. translate("--aaa--", "abc-", "ABC") gives
			// "AAA": 'a' maps to 'A', and '-' sits at position 4, past the end of "ABC".
			for (i = 1; i <= __Global.ElLength(sValue1.m_sValue); i++)
			{
				bChanged = false;
				for (j = 1; j <= __Global.ElLength(sValue2.m_sValue); j++)
				{
					if (__Global.ElGetChar(sValue1.m_sValue, i) == __Global.ElGetChar(sValue2.m_sValue, j))
					{
						if (j <= __Global.ElLength(sValue3.m_sValue))
						{
							Result.m_sValue = Result.m_sValue + new string(__Global.ElGetChar(sValue3.m_sValue, j), 1);
						}
						bChanged = true;
						break;
					}
				}
				if (!bChanged)
				{
					Result.m_sValue = Result.m_sValue + new string(__Global.ElGetChar(sValue1.m_sValue, i), 1);
				}
			}
			return Result;
		}
		
		protected internal TElBoolean boolean_func(TElNumber Value)
		{
			TElBoolean Result;
			Result = new TElBoolean();
			// Any nonzero value is true. The NaN flag is copied, so a NaN number yields a NaN
			// boolean.
			Result.m_bValue = Value.GetReal() != 0;
			Result.m_bIsNaN = Value.IsNaN();
			return Result;
		}
		
		protected internal TElBoolean boolean_func(TElString Value)
		{
			TElBoolean Result;
			Result = new TElBoolean();
			// A string is true when it is non-empty; its NaN flag carries over.
			Result.m_bValue = __Global.ElLength(Value.GetValue()) > 0;
			Result.m_bIsNaN = Value.IsNaN();
			return Result;
		}
		
		protected internal TElBoolean boolean_func(TElXMLDOMNode Value)
		{
			TElBoolean Result;
			Result = new TElBoolean();
			// A single node is true when its NodeValue is non-empty.
			Result.m_bValue = __Global.ElLength(Value.NodeValue) > 0;
			Result.m_bIsNaN = false;
			return Result;
		}
		
		protected internal TElBoolean boolean_func(System.Collections.ArrayList Value)
		{
			TElBoolean Result;
			Result = new TElBoolean();
			// A node list is true when it holds at least one item.
			Result.m_bValue = Value.Count != 0;
			Result.m_bIsNaN = false;
			return Result;
		}
		
		protected internal TElBoolean true_func()
		{
			TElBoolean Result;
			Result = new TElBoolean();
			// A constant result with the NaN flag cleared; false_func below mirrors it.
			Result.m_bValue = true;
			Result.m_bIsNaN = false;
			return Result;
		}
		
		protected internal TElBoolean false_func()
		{
			TElBoolean Result;
			Result = new TElBoolean();
			Result.m_bValue = false;
			Result.m_bIsNaN = false;
			return Result;
		}
		
		protected internal TElBoolean lang_func(TElXMLDOMNode Context, TElString sValue)
		{
			TElBoolean Result;
			int i;
			Result = new TElBoolean();
			// Checks the context node's own attributes first, then its parent's. The first
			// attribute named exactly "xml:lang" decides, by plain string equality with the
			// argument. If neither node has one, the result is false.
			Result.m_bIsNaN = false;
			Result.m_bValue = false;
			if (Context.Attributes != null)
			{
				for (i = 0; i <= (Context.Attributes.Length - 1); i++)
				{
					if (Context.Attributes[i].NodeName == "xml:lang")
					{
						Result.m_bValue = Context.Attributes[i].NodeValue == sValue.GetValue();
						return Result;
					}
				}
			}
			if ((Context.ParentNode != null) && (Context.ParentNode.Attributes != null))
			{
				for (i = 0; i <= (Context.ParentNode.Attributes.Length - 1); i++)
				{
					if (Context.ParentNode.Attributes[i].NodeName == "xml:lang")
					{
						Result.m_bValue = Context.ParentNode.Attributes[i].NodeValue == sValue.GetValue();
						return Result;
					}
				}
			}
			return Result;
		}
		
		protected internal TElNumber number_func(TElBoolean Value)
		{
			TElNumber Result;
			Result = new TElNumber();
			// true becomes integer digits "1" and false becomes "0", each with an empty fraction;
			// the NaN flag carries over.
			Result.m_sFraction = "";
			if (Value.GetValue())
			{
				Result.m_sInt = "1";
			}
			else
			{
				Result.m_sInt = "0";
			}
			Result.m_bIsNaN = Value.IsNaN();
			return Result;
		}
		
		protected internal TElNumber number_func(TElString Value)
		{
			TElNumber Result;
			string Str;
			TElXPathNode Node;
			object TempObject;
			Result = new TElNumber();
			// A NaN string stays NaN and is not parsed.
			Result.m_bIsNaN = Value.m_bIsNaN;
			if (Result.m_bIsNaN)
			{
				return Result;
			}
			// Spaces are trimmed at both ends and a leading '-' moves into the sign flag, so
			// TElNumberNode.CreateNode parses only the unsigned rest. A null node means the text
			// did not parse and makes the result NaN. Otherwise the integer and fraction digit
			// strings are copied and the temporary node is released.
			Str = CutSpaceTail(CutSpaceHead(Value.GetValue()));
			if ((__Global.ElLength(Str) > 0) && (__Global.ElGetChar(Str, 1) == '-'))
			{
				Result.m_bIsNegatif = true;
				Str = __Global.ElCopy(Str, 2, __Global.ElLength(Str) - 1);
			}
			Node = TElNumberNode.CreateNode(Str, null);
			if (Node != null)
			{
				Result.m_sInt = (Node as TElNumberNode).Number.m_sInt;
				Result.m_sFraction = (Node as TElNumberNode).Number.m_sFraction;
				TempObject = Node;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Node = TempObject as TElXPathNode;
			}
			else
			{
				Result.m_bIsNaN = true;
			}
			return Result;
		}
		
		protected internal TElNumber number_func(TElXMLDOMNode Value)
		{
			TElNumber Result;
			TElString sValue;
			object TempObject;
			// A node converts through its string value, and the temporary string is released after
			// parsing.
			sValue = string_func(Value);
			Result = number_func(sValue);
			TempObject = sValue;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			sValue = TempObject as TElString;
			return Result;
		}
		
		protected internal TElNumber number_func(System.Collections.ArrayList Value)
		{
			TElNumber Result;
			TElString sValue;
			object TempObject;
			// A list converts through the string value of its first node, by way of string_func.
			sValue = string_func(Value);
			Result = number_func(sValue);
			TempObject = sValue;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			sValue = TempObject as TElString;
			return Result;
		}
		
		protected internal TElNumber sum_func(System.Collections.ArrayList List)
		{
			TElNumber Result;
			int i;
			TElNumber TempNumber;
			object TempObject;
			Result = new TElNumber();
			// Starts at zero, so an empty list sums to 0. Each node is converted with number_func,
			// and the first NaN makes the whole sum NaN and ends the loop. Values are added as
			// doubles through GetReal and SetReal.
			Result.m_bIsNaN = false;
			Result.SetReal(0);
			for (i = 0; i <= (List.Count - 1); i++)
			{
				TempNumber = number_func(List[i] as TElXMLDOMNode);
				if (TempNumber.m_bIsNaN)
				{
					Result.m_bIsNaN = true;
					TempObject = TempNumber;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					TempNumber = TempObject as TElNumber;
					return Result;
				}
				Result.SetReal(Result.GetReal() + TempNumber.GetReal());
				TempObject = TempNumber;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				TempNumber = TempObject as TElNumber;
			}
			return Result;
		}
		
		protected internal TElNumber floor_func(TElNumber nValue)
		{
			TElNumber Result;
			Result = new TElNumber();
			// NaN input gives NaN output without further work; ceiling_func and round_func do the
			// same.
			Result.m_bIsNaN = nValue.m_bIsNaN;
			if (Result.m_bIsNaN)
			{
				return Result;
			}
			// Integers pass through unchanged. Otherwise a negative value steps one below its
			// truncation. For example, -2.3 truncates to -2, so the floor is -3.
			if (nValue.IsInteger())
			{
				Result.SetReal(nValue.GetReal());
			}
			else
			{
				if (nValue.m_bIsNegatif)
				{
					Result.SetReal(System.Math.Truncate(nValue.GetReal()) - 1);
				}
				else
				{
					Result.SetReal(System.Math.Truncate(nValue.GetReal()));
				}
			}
			return Result;
		}
		
		protected internal TElNumber ceiling_func(TElNumber nValue)
		{
			TElNumber Result;
			Result = new TElNumber();
			Result.m_bIsNaN = nValue.m_bIsNaN;
			if (Result.m_bIsNaN)
			{
				return Result;
			}
			if (nValue.IsInteger())
			{
				Result.SetReal(nValue.GetReal());
			}
			else
			{
				// For a negative non-integer, the truncation is already the ceiling. A positive one
				// moves up by one, so 2.3 truncates to 2 and the result is 3.
				if (nValue.m_bIsNegatif)
				{
					Result.SetReal(System.Math.Truncate(nValue.GetReal()));
				}
				else
				{
					Result.SetReal(System.Math.Truncate(nValue.GetReal()) + 1);
				}
			}
			return Result;
		}
		
		protected internal TElNumber round_func(TElNumber nValue)
		{
			TElNumber Result;
			Result = new TElNumber();
			Result.m_bIsNaN = nValue.m_bIsNaN;
			if (Result.m_bIsNaN)
			{
				return Result;
			}
			if (nValue.m_bIsNegatif)
			{
				// Halves round toward positive infinity: the part cut off by truncation is compared
				// with one half. For 2.5, 2.5 - 2 >= 0.5 and the result is 3. On the negative side,
				// for -2.5, -2.5 - -2 >= -0.5 holds and the result is -2. For an infinity the
				// difference is NaN, so the value itself is kept.
				if (nValue.GetReal() - System.Math.Truncate(nValue.GetReal()) >= - 0.50)
				{
					Result.SetReal(System.Math.Truncate(nValue.GetReal()));
				}
				else
				{
					Result.SetReal(System.Math.Truncate(nValue.GetReal()) - 1);
				}
			}
			else
			{
				// For a positive value, 2.4 - 2 is below 0.5, so the result stays 2.
				if (nValue.GetReal() - System.Math.Truncate(nValue.GetReal()) >= 0.50)
				{
					Result.SetReal(System.Math.Truncate(nValue.GetReal()) + 1);
				}
				else
				{
					Result.SetReal(System.Math.Truncate(nValue.GetReal()));
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Instantiates an instance of TElXPathNode class.
		/// </summary>
		/// <param name="XPath">TElXPath object instance that is to own this node.</param>
		public TElXPathNode(TElXPath XPath)
		{
			// Every dispatcher below switches on m_iNodeType. A node left at ntNone reaches the
			// default branches, which give NaN values, or in GetResult an error; GetResultList
			// returns null for it.
			m_XPath = XPath;
			m_iNodeType = (short) TNodeType.ntNone;
			m_listChields = new System.Collections.ArrayList();
		}
		
		/// <summary>
		/// Destroys the specified node. The method performs no action.
		/// </summary>
		/// <param name="Node">The node being destroyed.</param>
		public static void DestroyNode(TElXPathNode Node)
		{
		}
		
		/// <summary>
		/// Evaluates a node and returns the result as a nodeset.
		/// </summary>
		/// <param name="List">An XPath parent nodeset.</param>
		/// <returns>Resulting nodeset.</returns>
		public System.Collections.ArrayList GetResultList(System.Collections.ArrayList List)
		{
			// Only nodeset-producing types are dispatched here, by casting this to the concrete
			// class and calling its GetResList; any other type returns null.
			System.Collections.ArrayList Result;
			Result = null;
			switch (m_iNodeType)
			{
				case (short) TNodeType.ntUnionExprNode: 
					Result = (this as TElUnionExprNode).GetResList(List);
					break;
				
				case (short) TNodeType.ntPathExprNode: 
					Result = (this as TElPathExprNode).GetResList(List);
					break;
				
				case (short) TNodeType.ntFilterExprNode: 
					Result = (this as TElFilterExprNode).GetResList(List);
					break;
				
				case (short) TNodeType.ntAbsoluteLocationPathNode: 
					Result = (this as TElAbsoluteLocationPathNode).GetResList(List);
					break;
				
				case (short) TNodeType.ntRelativeLocationPathNode: 
					Result = (this as TElRelativeLocationPathNode).GetResList(List);
					break;
				
				case (short) TNodeType.ntPredicateNode: 
					Result = (this as TElPredicateNode).GetResList(List);
					break;
				
				case (short) TNodeType.ntFunctionCallNode: 
				case (short) TNodeType.ntVariableReferenceNode: 
					TElString sString;
					TElBoolean Bool;
					TElNumber Num;
					int iType;
					object TempObject;
					// Function calls and variable references go through GetResult, with the first
					// item of List as context and the whole List as input. Only the nodeset output
					// is kept in Result; any boolean, number or string output is released.
					iType = 0;
					sString = null;
					Bool = null;
					Num = null;
					GetResult((List[0] as TElXMLDOMNode), List, ref iType, ref Result, ref Bool, ref Num, ref sString);
					TempObject = Bool;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					Bool = TempObject as TElBoolean;
					TempObject = Num;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					Num = TempObject as TElNumber;
					TempObject = sString;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					sString = TempObject as TElString;
					break;
			}
			return Result;
		}
		
		/// <summary>
		/// Evaluates node using resulting node set. Provides result as a TElNumber.
		/// </summary>
		/// <param name="Context">Context node.</param>
		/// <param name="List">Nodeset defining current node.</param>
		/// <returns>Resulting TElNumber object.</returns>
		public TElNumber GetResultNumber(TElXMLDOMNode Context, System.Collections.ArrayList List)
		{
			TElNumber Result;
			int iType;
			TElString sString;
			TElBoolean bBool;
			System.Collections.ArrayList ArList;
			object TempObject;
			// Additive, multiplicative and unary nodes, and number literals, compute their numbers
			// directly. They must stay out of the generic branch, because GetResult sends exactly
			// those types back to this method.
			Result = null;
			switch (m_iNodeType)
			{
				case (short) TNodeType.ntAdditiveExprNode: 
					Result = (this as TElAdditiveExprNode).GetResNumber(Context, List);
					break;
				
				case (short) TNodeType.ntMultiplicativeExprNode: 
					Result = (this as TElMultiplicativeExprNode).GetResNumber(Context, List);
					break;
				
				case (short) TNodeType.ntUnaryExprNode: 
					Result = (this as TElUnaryExprNode).GetResNumber(Context, List);
					break;
				
				case (short) TNodeType.ntOrExprNode: 
				case (short) TNodeType.ntAndExprNode: 
				case (short) TNodeType.ntEqualityExprNode: 
				case (short) TNodeType.ntRelationalExprNode: 
				case (short) TNodeType.ntUnionExprNode: 
				case (short) TNodeType.ntPathExprNode: 
				case (short) TNodeType.ntFilterExprNode: 
				case (short) TNodeType.ntAbsoluteLocationPathNode: 
				case (short) TNodeType.ntRelativeLocationPathNode: 
				case (short) TNodeType.ntPredicateNode: 
				case (short) TNodeType.ntLiteralNode: 
				case (short) TNodeType.ntFunctionCallNode: 
					Result = null;
					sString = null;
					bBool = null;
					ArList = null;
					iType = 0;
					// A number result arrives straight in Result through the ref parameter.
					// Otherwise the output named by iType is converted: a nodeset through the
					// string value of its first node, a boolean to 1 or 0, a string by parsing.
					// The converted source is then released.
					GetResult(Context, List, ref iType, ref ArList, ref bBool, ref Result, ref sString);
					if (iType == (int) TResultType.rtNodeset)
					{
						if (ArList != null)
						{
							Result = number_func(ArList);
							TempObject = ArList;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							ArList = TempObject as System.Collections.ArrayList;
						}
						else
						{
							Result = new TElNumber();
							Result.m_bIsNaN = true;
						}
					}
					else if (iType == (int) TResultType.rtBoolean)
					{
						if (bBool != null)
						{
							Result = number_func(bBool);
							TempObject = bBool;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							bBool = TempObject as TElBoolean;
						}
						else
						{
							Result = new TElNumber();
							Result.m_bIsNaN = true;
						}
					}
					else if (iType == (int) TResultType.rtString)
					{
						if (sString != null)
						{
							Result = number_func(sString);
							TempObject = sString;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							sString = TempObject as TElString;
						}
						else
						{
							Result = new TElNumber();
							Result.m_bIsNaN = true;
						}
					}
					// If GetResult reported some other type, or a number output came back null,
					// the result becomes NaN.
					if (Result == null)
					{
						Result = new TElNumber();
						Result.m_bIsNaN = true;
					}
					break;
				
				
				case (short) TNodeType.ntNumberNode: 
					// A number literal returns its own parsed value.
					Result = (this as TElNumberNode).GetResNumber();
					break;
				
				default: 
					Result = new TElNumber();
					Result.m_bIsNaN = true;
					break;
			}
			return Result;
		}
		
		/// <summary>
		/// Evaluates node using resulting node set. Provides result as a TElBoolean.
		/// </summary>
		/// <param name="Context">Context node.</param>
		/// <param name="List">Nodeset defining current node.</param>
		/// <returns>Resulting TElBoolean object.</returns>
		public TElBoolean GetResultBoolean(TElXMLDOMNode Context, System.Collections.ArrayList List)
		{
			TElBoolean Result;
			int iType;
			System.Collections.ArrayList ArList;
			object TempObject;
			// Or, and, equality and relational nodes compute a boolean directly. They are kept out
			// of the generic branch because GetResult routes them back here.
			Result = null;
			switch (m_iNodeType)
			{
				case (short) TNodeType.ntOrExprNode: 
					Result = (this as TElOrExprNode).GetResBoolean(Context, List);
					break;
				
				case (short) TNodeType.ntAndExprNode: 
					Result = (this as TElAndExprNode).GetResBoolean(Context, List);
					break;
				
				case (short) TNodeType.ntEqualityExprNode: 
					Result = (this as TElEqualityExprNode).GetResBoolean(Context, List);
					break;
				
				case (short) TNodeType.ntRelationalExprNode: 
					Result = (this as TElRelationalExprNode).GetResBoolean(Context, List);
					break;
				
				case (short) TNodeType.ntAdditiveExprNode: 
				case (short) TNodeType.ntMultiplicativeExprNode: 
				case (short) TNodeType.ntUnaryExprNode: 
				case (short) TNodeType.ntUnionExprNode: 
				case (short) TNodeType.ntPathExprNode: 
				case (short) TNodeType.ntFilterExprNode: 
				case (short) TNodeType.ntAbsoluteLocationPathNode: 
				case (short) TNodeType.ntRelativeLocationPathNode: 
				case (short) TNodeType.ntPredicateNode: 
				case (short) TNodeType.ntLiteralNode: 
				case (short) TNodeType.ntNumberNode: 
				case (short) TNodeType.ntFunctionCallNode: 
					TElString sString;
					TElNumber Num;
					ArList = null;
					Result = null;
					Num = null;
					sString = null;
					iType = 0;
					// A boolean result lands directly in Result. A nodeset is true when non-empty,
					// a number when nonzero, a string when non-empty, and a missing output gives a
					// NaN boolean.
					GetResult(Context, List, ref iType, ref ArList, ref Result, ref Num, ref sString);
					if (iType == (int) TResultType.rtNodeset)
					{
						if (ArList != null)
						{
							Result = boolean_func(ArList);
							TempObject = ArList;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							ArList = TempObject as System.Collections.ArrayList;
						}
						else
						{
							Result = new TElBoolean();
							Result.m_bIsNaN = true;
						}
					}
					else if (iType == (int) TResultType.rtNumber)
					{
						if (Num != null)
						{
							Result = boolean_func(Num);
							TempObject = Num;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							Num = TempObject as TElNumber;
						}
						else
						{
							Result = new TElBoolean();
							Result.m_bIsNaN = true;
						}
					}
					else if (iType == (int) TResultType.rtString)
					{
						if (sString != null)
						{
							Result = boolean_func(sString);
							TempObject = sString;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							sString = TempObject as TElString;
						}
						else
						{
							Result = new TElBoolean();
							Result.m_bIsNaN = true;
						}
					}
					if (Result == null)
					{
						Result = new TElBoolean();
						Result.m_bIsNaN = true;
					}
					break;
				
				default: 
					Result = new TElBoolean();
					Result.m_bIsNaN = true;
					break;
			}
			return Result;
		}
		
		/// <summary>
		/// Evaluates node using resulting node set. Provides result as a string.
		/// </summary>
		/// <param name="Context">Context node.</param>
		/// <param name="List">Nodeset defining current node.</param>
		/// <returns>Resulting string.</returns>
		public TElString GetResultString(TElXMLDOMNode Context, System.Collections.ArrayList List)
		{
			TElString Result;
			int iType;
			System.Collections.ArrayList ArList;
			object TempObject;
			// A literal node's string is its stored sLiteral. This case sits outside the generic
			// branch because GetResult sends literals back to this method.
			Result = null;
			switch (m_iNodeType)
			{
				case(short) TNodeType.ntLiteralNode:
					Result = new TElString();
					Result.m_bIsNaN = false;
					Result.m_sValue = (this as TElLiteralNode).sLiteral;
					break;
				
				case (short) TNodeType.ntAdditiveExprNode: 
				case (short) TNodeType.ntMultiplicativeExprNode: 
				case (short) TNodeType.ntUnaryExprNode: 
				case (short) TNodeType.ntOrExprNode: 
				case (short) TNodeType.ntAndExprNode: 
				case (short) TNodeType.ntEqualityExprNode: 
				case (short) TNodeType.ntRelationalExprNode: 
				case (short) TNodeType.ntUnionExprNode: 
				case (short) TNodeType.ntPathExprNode: 
				case (short) TNodeType.ntFilterExprNode: 
				case (short) TNodeType.ntAbsoluteLocationPathNode: 
				case (short) TNodeType.ntRelativeLocationPathNode: 
				case (short) TNodeType.ntPredicateNode: 
				case (short) TNodeType.ntNumberNode: 
				case (short) TNodeType.ntFunctionCallNode: 
					TElNumber Num;
					TElBoolean Bool;
					Result = null;
					ArList = null;
					Num = null;
					Bool = null;
					iType = 0;
					// A string result lands directly in Result. A nodeset gives the string value
					// of its first node, and numbers and booleans are formatted by string_func.
					// The null check after the switch turns any unset result into a NaN string.
					GetResult(Context, List, ref iType, ref ArList, ref Bool, ref Num, ref Result);
					if (iType == (int) TResultType.rtNodeset)
					{
						if (ArList != null)
						{
							Result = string_func(ArList);
							TempObject = ArList;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							ArList = TempObject as System.Collections.ArrayList;
						}
						else
						{
							Result = new TElString();
							Result.m_bIsNaN = true;
						}
					}
					else if (iType == (int) TResultType.rtNumber)
					{
						if (Num != null)
						{
							Result = string_func(Num);
							TempObject = Num;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							Num = TempObject as TElNumber;
						}
						else
						{
							Result = new TElString();
							Result.m_bIsNaN = true;
						}
					}
					else if (iType == (int) TResultType.rtBoolean)
					{
						if (Bool != null)
						{
							Result = string_func(Bool);
							TempObject = Bool;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							Bool = TempObject as TElBoolean;
						}
						else
						{
							Result = new TElString();
							Result.m_bIsNaN = true;
						}
					}
					break;
				
				default: 
					Result = new TElString();
					Result.m_bIsNaN = true;
					break;
			}
			if (Result == null)
			{
				Result = new TElString();
				Result.m_bIsNaN = true;
			}
			return Result;
		}
		
		/// <summary>
		/// Evaluates node using resulting node set. The result depends on node type. The result 
		/// is returned via the output parameters.
		/// </summary>
		/// <param name="Context">Context node.</param>
		/// <param name="InList">Nodeset defining current node.</param>
		/// <param name="iType">Result type.</param> 
		/// <param name="List">Resulting list.</param> 
		/// <param name="Boolean">Resulting TElBoolean object.</param> 
		/// <param name="Number">Resulting TElNumber object.</param> 
		/// <param name="sString">Resulting string.</param> 
		public void GetResult(TElXMLDOMNode Context, System.Collections.ArrayList InList, ref int iType, ref System.Collections.ArrayList List, ref TElBoolean Boolean, ref TElNumber Number, ref TElString sString)
		{
			// All outputs are cleared and iType is set to -1 before dispatch, so a caller should
			// read only the output that matches iType.
			List = null;
			Boolean = null;
			Number = null;
			sString = null;
			iType = - 1;
			switch (m_iNodeType)
			{
				case (short) TNodeType.ntUnionExprNode: 
				case (short) TNodeType.ntPathExprNode: 
				case (short) TNodeType.ntAbsoluteLocationPathNode: 
				case (short) TNodeType.ntRelativeLocationPathNode: 
				case (short) TNodeType.ntFilterExprNode: 
					// Path-like nodes ignore InList and are evaluated from a fresh one-item list
					// that holds only Context.
					iType = (int) SBXMLPath.TResultType.rtNodeset;
					System.Collections.ArrayList TempList;
					TempList = new System.Collections.ArrayList();
					TempList.Add(Context);
					List = GetResultList(TempList);
					break;
				
				case (short) TNodeType.ntAdditiveExprNode: 
				case (short) TNodeType.ntMultiplicativeExprNode: 
				case (short) TNodeType.ntUnaryExprNode: 
				case (short) TNodeType.ntNumberNode: 
					// Arithmetic nodes and number literals pass InList on to GetResultNumber.
					iType = (int) SBXMLPath.TResultType.rtNumber;
					Number = GetResultNumber(Context, InList);
					break;
				
				case (short) TNodeType.ntOrExprNode: 
				case (short) TNodeType.ntAndExprNode: 
				case (short) TNodeType.ntEqualityExprNode: 
				case (short) TNodeType.ntRelationalExprNode: 
					// Logical and comparison nodes go through GetResultBoolean.
					iType = (int) SBXMLPath.TResultType.rtBoolean;
					Boolean = GetResultBoolean(Context, InList);
					break;
				
				case ((short) TNodeType.ntLiteralNode):
					// A literal always yields a string.
					iType = (int) SBXMLPath.TResultType.rtString;
					sString = GetResultString(Context, List);
					break;
				
				// Variable references and function calls set iType and fill the outputs themselves
				// through the subclass GetResultLocal.
				case (short) TNodeType.ntVariableReferenceNode: 
					(this as TElVariableReferenceNode).GetResultLocal(Context, InList, ref iType, ref List, ref Boolean, ref Number, ref sString);
					break;
				
				case (short) TNodeType.ntFunctionCallNode: 
					(this as TElFunctionCallNode).GetResultLocal(Context, InList, ref iType, ref List, ref Boolean, ref Number, ref sString);
					break;
				
				// Any other node type, ntNone included, raises EElXMLPathError.
				default: 
					throw new SBXMLDefs.EElXMLPathError("Invalid node type");
			}
		}
	}
}
