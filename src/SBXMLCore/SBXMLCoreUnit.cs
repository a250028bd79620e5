/*
 * Reads and writes two kinds of XML DOM node, entity or character references and processing
 * instructions, on top of a character reader that pulls one lookahead character at a time from the
 * owning document's codec. Each node's ParseFromStream records where it started in the stream and
 * its length, so a later reload can rewind the reader to that spot. InternalSaveToStream writes
 * back through the same reader, which sends output to an override codec when one is set. The
 * reader also keeps a stack of pushed strings that are read before the stream resumes, and several
 * of its scanning helpers share one character buffer. A namespace map keeps prefixes and URIs in
 * two parallel lists, and two abstract classes declare hooks for formatting elements and for
 * custom objects that load from and save to elements.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBXMLCharsets;
using SBXMLDefs;

namespace SBXMLCore
{
	// ==================== TElXMLDOMEntityReference =====================

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLDOMEntityReference : TElXMLDOMNode
	{
		// methods
		
		protected internal TElXMLDOMEntityReference(TElXMLDOMDocument aOwner) : base(aOwner)
		{
			// Node type 5 is the DOM code for an entity reference; the processing instruction
			// below uses 7.
			fNodeType = 5;
		}

		#region ParseFromStream
		/// <summary>
		/// Reads a reference starting at the current character. On reload the reader is moved back
		/// to the stored start and NextChar re-reads the first character there; on a first load the
		/// start is taken from LastPos, the position of the character now in Last. If the current
		/// character is not '&amp;', nothing is consumed and false is returned, yet the node is
		/// still marked loaded.
		/// </summary>
		protected internal override bool ParseFromStream(short Mode, bool aReload)
		{
			TElXMLDOMEntityReference node = this;
			bool parsed = false;

			if (aReload)
			{
				// rewind
				node.Parser().sPos = fPosInStream;
				node.Parser().NextChar();
			}
			else
			{
				fPosInStream = (int)node.Parser().LastPos;
			}

			if (node.Parser().CheckFor("&", false))
			{
				if (node.Parser().CheckFor("#", false))
				{
					// char ref
					if (node.Parser().CheckFor("x", false))
					{
						// A hexadecimal reference is stored with a '$' prefix. For example,
						// "&#x1F;" is kept as "$1F". StrToIntDef and StrToInt on the save path
						// then read it as a number, and the '$' marks it as hex so it is written
						// back as "#x".
						fNodeValue = "$" + node.Parser().GetWhile(new TElXMLValidationFunc(__Global.ishexdigit));
					}
					else
					{
						// A decimal reference keeps only its digits, so "&#65;" is stored as "65".
						fNodeValue = node.Parser().GetWhile(new TElXMLValidationFunc(__Global.isdigit));
					}

					// An empty decimal reference such as "&#;" raises here.
					if (fNodeValue.Length < 1)
					{
						node.Parser().RaiseExc("TElXMLDOMEntityReference: entity is empty");
					}
				}
				else
				{
					// regular named entity
					if (!node.Parser().GetNMtok(ref fNodeValue))
					{
						node.Parser().RaiseExc("TElXMLDOMEntityReference: entity name expected");
					}
				}
				// A missing ';' raises through ExpectString; after it, Last holds the character
				// following the reference.
				node.Parser().ExpectString(";");
				parsed = true;
			}
			// The stored length runs from the start position to the position of the character now
			// in Last, measured in the positions the codec reports.
			fLenInStream = (int)(node.Parser().LastPos - fPosInStream);
			SBUtils.__Global.SetLength(ref fRawData, 0);

			fLoaded = true;
			
			return parsed;
		}
		#endregion

		#region InternalSaveToStream
		/// <summary>
		/// Methods 0 and 5 write the reference back in its escaped form. Every other method writes
		/// the value it stands for, with a few characters kept as references depending on whether
		/// the parent is an attribute.
		/// </summary>
		protected internal override void InternalSaveToStream(short aMethod)
		{
			TElXMLDOMEntityReference node = this;
			string text;

			if ((aMethod == 0) || (aMethod == 5))
			{
				// A numeric value, including a '$'-prefixed hex one, makes this a character
				// reference; a name such as "amp" gives -1 and is written as "&amp;".
				if (SBUtils.__Global.StrToIntDef(fNodeValue, -1) >= 0)
				{
					// character reference
					if (fNodeValue[0] == '$')
					{
						// For example "$1F" becomes "#x1F", while "65" takes the other branch and
						// becomes "#65".
						text = "#x" + fNodeValue.Substring(1, (fNodeValue != null ? fNodeValue.Length : 0) - 1);
					}
					else
					{
						text = "#" + fNodeValue;
					}
				}
				else
				{
					text = fNodeValue;
				}
				node.Parser().Write("&" + text + ";");
				return;
			}

			// value mode
			if (SBUtils.__Global.StrToIntDef(fNodeValue, -1) >= 0)
			{
				// Line feed and tab stay as references inside an attribute value, so they survive
				// XML attribute-value normalisation, which turns raw ones into spaces; elsewhere
				// they are written raw.
				int code = SBUtils.__Global.StrToInt(fNodeValue);
				if (code == 10)
				{
					if ((fParentNode != null) && (fParentNode is TElXMLDOMAttr))
					{
						text = "&#xA;";
					}
					else
					{
						text = "\n";
					}
				}
				else if (code == 9)
				{
					if ((fParentNode != null) && (fParentNode is TElXMLDOMAttr))
					{
						text = "&#x9;";
					}
					else
					{
						text = "\t";
					}
				}
				else if (code < 32)
				{
					// Any other control character is always written as an uppercase hex reference.
					// For example, code 13 becomes "&#xD;".
					text = "&#x" + SBUtils.__Global.IntToHex(code, 0).ToUpper() + ";";
				}
				else
				{
					// Codes from 32 up are written as the character itself, so "65" gives "A".
					text = new string((char)(short)code, 1);
				}
			}
			else if (fNodeValue == "apos")
			{
				// The predefined names are resolved here: apos becomes a raw quote, amp and lt
				// stay as references, and quot and gt depend on the parent.
				text = "'";
			}
			else if ((fNodeValue == "amp") || (fNodeValue == "lt"))
			{
				text = "&" + fNodeValue + ";";
			}
			else if (fNodeValue == "quot")
			{
				// Inside an attribute a double quote stays escaped and '>' is written raw; in text
				// the reverse holds.
				if ((fParentNode != null) && (fParentNode is TElXMLDOMAttr))
				{
					text = "&quot;";
				}
				else
				{
					text = "\"";
				}
			}
			else if (fNodeValue == "gt")
			{
				if ((fParentNode != null) && (fParentNode is TElXMLDOMAttr))
				{
					text = ">";
				}
				else
				{
					text = "&gt;";
				}
			}
			else
			{
				// Any other name is replaced by the text the owning document returns for it from
				// LookupEntityByRef.
				text = fOwnerDocument.LookupEntityByRef(fNodeValue);
			}
			node.Parser().Write(text);
		}
		#endregion

		#region CloneNode
		/// <summary>
		/// The copy gets only the stored value and belongs to aCloneOwner; Deep is not used.
		/// </summary>
		public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			TElXMLDOMNode aCloneSource;
			aCloneSource = new TElXMLDOMEntityReference(aCloneOwner);
			aCloneSource.fNodeValue = fNodeValue;

			return aCloneSource;
		}
		#endregion
	}


	// ==================== TElXMLDOMProcessingInstruction =====================

	#region TElXMLDOMProcessingInstruction
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLDOMProcessingInstruction : TElXMLDOMNode
	{
		// methods
		protected internal TElXMLDOMProcessingInstruction(TElXMLDOMDocument aOwner) : base(aOwner)
		{
			fNodeType = 7;
		}

		#region ParseFromStream
		/// <summary>
		/// Reads "&lt;?" and everything up to the next "?&gt;", storing the whole content with the
		/// terminator removed as the value. A missing "&lt;?" or content starting with "xml "
		/// raises.
		/// </summary>
		protected internal override bool ParseFromStream(short Mode, bool aReload)
		{
			TElXMLDOMProcessingInstruction node = this;
			bool parsed = false;
			if (aReload)
			{
				// rewind
				node.Parser().sPos = fPosInStream;
				node.Parser().NextChar();
			}
			else
			{
				fPosInStream = (int)node.Parser().LastPos;
			}

			if (node.Parser().CheckFor("<?", false))
			{
				fNodeValue = node.Parser().UntilString("?>", false);

				// The check is ordinal and needs the trailing space, so a target like
				// "xml-stylesheet" passes.
				if ((fNodeValue != null) && fNodeValue.StartsWith("xml ", StringComparison.Ordinal))
				{
					node.Parser().RaiseExc("you can't use \"<?xml\" here");
				}
				parsed = true;
			}
			else
			{
				node.Parser().RaiseExc("TElXMLDOMProcessingInstruction: invalid PI signature");
			}
			
			fLenInStream = (int)(node.Parser().LastPos - fPosInStream);
			SBUtils.__Global.SetLength(ref fRawData, 0);
			
			fLoaded = true;
			
			return parsed;
		}
		#endregion

		#region InternalSaveToStream
		/// <summary>
		/// Outside method 0, a line break separates an instruction from the document element,
		/// judged by RelativeIndex: it is written before an instruction that follows the root and
		/// after one that precedes it. Instructions not directly under the document get no extra
		/// breaks.
		/// </summary>
		protected internal override void InternalSaveToStream(short aMethod)
		{
			TElXMLDOMProcessingInstruction node = this;
			TElXMLDOMElement root;

			if (node.ParentNode is TElXMLDOMDocument)
			{
				root = (node.ParentNode as TElXMLDOMDocument).DocumentElement;
			}
			else
			{
				root = null;
			}

			if ((aMethod != 0) && (root != null) && (root.RelativeIndex < node.RelativeIndex))
			{
				node.Parser().Write("\n");
			}

			// A name of a single space means no target is written, so only the value sits between
			// the delimiters; otherwise name "a" and value "b" give "<?a b?>".
			node.Parser().Write("<?" + (fNodeName != " " ? fNodeName + " " : "") + fNodeValue + "?>");

			if ((aMethod != 0) && (root != null) && (root.RelativeIndex > node.RelativeIndex))
			{
				node.Parser().Write("\n");
			}
		}
		#endregion

		#region CloneNode
		public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			TElXMLDOMNode aCloneSource;
			aCloneSource = new TElXMLDOMProcessingInstruction(aCloneOwner);
			// Both target and data are copied; Deep is not used.
			aCloneSource.fNodeName = fNodeName;
			aCloneSource.fNodeValue = fNodeValue;

			return aCloneSource;
		}
		#endregion

		// properties
		public string Target
		{
			get
			{
				return fNodeName;
			}
		}

		public string Data
		{
			get
			{
				return fNodeValue;
			}

		}

	}
	#endregion

	// ==================== TElXMLParser =====================

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLParser
	{
		// fields
		protected TElXMLDOMDocument fDoc;
		/// <summary>
		/// The current lookahead character; every scanning method tests it before deciding whether
		/// to consume it with NextChar.
		/// </summary>
		protected char fLast;
		/// <summary>
		/// Shared accumulation buffer for bufInit, bufAddChar and bufFlush; only one collecting
		/// method can use it at a time, because each one starts with bufInit.
		/// </summary>
		protected char[] fBuf;
		protected int fBufPtr;
		/// <summary>
		/// Stream position before the character in fLast was read from the codec; reads from pushed
		/// data leave it unchanged, so it refers to the stream.
		/// </summary>
		protected long fLastPos;
		/// <summary>
		/// Stack of TPushedData entries read ahead of the stream, topmost last; exhausted entries
		/// may stay in the list and are reused by PushData.
		/// </summary>
		protected ArrayList FPushedList;
		/// <summary>
		/// When true, NextChar turns a carriage return, alone or followed by a line feed, into a
		/// single line feed.
		/// </summary>
		protected bool FNormalizeNEL;

		/// <summary>
		/// Output codec that Write uses instead of the document codec when it is set.
		/// </summary>
		protected internal TElXMLCodec fOEnc;

		/// <summary>
		/// The read position lives in the document's codec, not in the parser, so moving it here
		/// moves the codec; both accessors are virtual and may be overridden.
		/// </summary>
		protected virtual long getSPos()
		{
			return fDoc.fEnc.sPos;
		}

		protected virtual void setSPos(long aPos)
		{
			fDoc.fEnc.sPos = aPos;
		}

		// methods
		public TElXMLParser(TElXMLDOMDocument aDoc, [DefaultParameterValue(true)] bool DoInitStream, [DefaultParameterValue("")] string DefaultEncoding, [DefaultParameterValue(false)] bool NormNEL)
		{
			TElXMLParser parser = this;

			fDoc = aDoc;
			FNormalizeNEL = NormNEL;
			FPushedList = new ArrayList();
			
			// Without DoInitStream the codec is left as it is and Last is not primed, so
			// InitStream has to run before any reading.
			if (DoInitStream)
			{
				parser.InitStream(DefaultEncoding);
			}
		}

		/// <summary>
		/// Always throws; the message gives the codec position in decimal and hex, so position 255
		/// appears as "255 (0xFF)".
		/// </summary>
		public void RaiseExc(string aMsg)
		{
			throw new EXMLDOMSyntax("XML parse error at position "+SBUtils.__Global.IntToStr(fDoc.fEnc.sPos)+" (0x"+SBUtils.__Global.IntToHex((int)fDoc.fEnc.sPos,0)+"): "+aMsg);
		}

		#region InitStream
		/// <summary>
		/// Passes DefaultEncoding to Detect and calls MigrateTo on the current codec with the
		/// detected one before the old codec is released and the new one installed. The final
		/// NextChar primes Last, so callers can test it straight away.
		/// </summary>
		public void InitStream([DefaultParameterValue("")] string DefaultEncoding)
		{
			TElXMLParser parser = this;
			
			TElXMLCodec codec = fDoc.fEnc.Detect(DefaultEncoding);
			codec.Stream = null;
			fDoc.fEnc.MigrateTo(codec);
			object oldCodec = fDoc.fEnc;
			SBUtils.__Global.FreeAndNil(ref oldCodec);
			fDoc.fEnc = oldCodec as TElXMLCodec;
			fDoc.fEnc = codec;

			parser.NextChar();
		}
		#endregion

		#region Buffer
		/// <summary>
		/// Allocates a 10240-character buffer, resets the fill count and empties aArg; this has to
		/// run before bufAddChar.
		/// </summary>
		public void bufInit(ref string aArg)
		{
			SBUtils.__Global.SetLength(ref fBuf, 10240);
			fBufPtr = 0;
			aArg = "";
		}

		/// <summary>
		/// When the buffer is full, its content is appended to aArg first, so strings longer than
		/// 10240 characters are built in chunks.
		/// </summary>
		public void bufAddChar(ref string aArg, char c)
		{
			TElXMLParser parser = this;
			int bufLen = fBuf != null ? fBuf.Length : 0;

			if (fBufPtr >= bufLen)
			{
				parser.bufFlush(ref aArg);
			}
			fBuf[fBufPtr] = c;
			fBufPtr++;
		}

		/// <summary>
		/// Appends the buffered characters to aArg and empties the buffer; collectors call it once
		/// more at the end, or the last chunk would be lost.
		/// </summary>
		public void bufFlush(ref string aArg)
		{
			aArg = aArg + new string(fBuf, 0, fBufPtr);
			fBufPtr = 0;
		}

		/// <summary>
		/// Drops the buffer storage; bufInit must run again before the next bufAddChar.
		/// </summary>
		public void bufFree()
		{
			SBUtils.__Global.SetLength(ref fBuf, 0);
			fBufPtr = 0;
		}
		#endregion

		public bool sEOF()
		{
			return fDoc.fEnc.sEOF;
		}

		#region NextChar
		/// <summary>
		/// Pushed strings are read before the stream. Entries are checked from the top down, each
		/// one's LastPos is set to its Pos so CheckFor can rewind it, and the first with characters
		/// left supplies the next character. Only when every entry is exhausted does the codec
		/// supply it, with fLastPos recording the stream position first.
		/// </summary>
		public void NextChar()
		{
			TElXMLParser parser = this;

			int stop = 0;
			int index = FPushedList.Count - 1;
			if (index >= stop)
			{
				stop--;
				do { 
					TPushedData pushed = FPushedList[index] as TPushedData;
					pushed.LastPos = pushed.Pos;

					int pos = pushed.Pos;
					string data = pushed.Data;
					
					int dataLen;
					if (data != null)
					{
						dataLen = data.Length;
					}
					else
					{
						dataLen = 0;
					}

					if (pos < dataLen)
					{
						fLast = pushed.Data[pushed.Pos + 0];
						pushed.Pos++;
						return;
					}
				index--;
				} while (index != stop);
			}

			fLastPos = parser.sPos;

			fLast = fDoc.fEnc.NextChar();

			// With normalization on, "\r\n" becomes one '\n' and a lone '\r' also becomes '\n'.
			// The position is restored when the next character is not '\n', so that character is
			// read again later.
			if (FNormalizeNEL && (fLast == '\r'))
			{
				if (!parser.sEOF())
				{
					long savedPos = parser.sPos;
					fLast = fDoc.fEnc.NextChar();
					if (fLast != '\n')
					{
						parser.sPos = savedPos;
					}
				}
				fLast = '\n';
			}
		}
		#endregion

		#region PushData
		/// <summary>
		/// Pushes with an empty marker, which skips the marker check, and ignores the result.
		/// </summary>
		public void PushData(string Data)
		{
			TElXMLParser parser = this;
			parser.PushData(Data, "");
		}

		/// <summary>
		/// Makes Data the next text to read. Exhausted entries at the top are not counted as
		/// active. A non-empty Marker that matches any active entry makes the call return false
		/// without pushing, so the same marker cannot be pushed while it is still being read.
		/// </summary>
		public bool PushData(string Data, string Marker)
		{
			TElXMLParser parser = this;
			bool result = true;
			int activeCount = FPushedList.Count;

			do
			{
				int exhausted;
				if (activeCount > 0)
				{
					int pos = (FPushedList[activeCount - 1] as TPushedData).Pos;
					string data = (FPushedList[activeCount - 1] as TPushedData).Data;
					
					int dataLen;
					if (data != null) dataLen = data.Length;
					else dataLen = 0;

					exhausted = (pos >= dataLen) ? 1 : 0;
				}
				else
				{
					exhausted = 0;
				}
				if (exhausted == 0)
				{
					break;
				}
				activeCount--;
			} while (true);
			
			string marker = Marker;
			
			int upper, i;
			if ((marker != null ? marker.Length : 0) > 0)
			{
				upper = activeCount - 1;
				i = 0;
				if (i <= upper)
				{
					upper++;
					do
					{
						if ((FPushedList[i] as TPushedData).Marker == Marker)
						{
							result = false;
							return result;
						}
						i++;
					} while (i != upper);
				}
			}

			TPushedData pushed;
			// With no exhausted entry on top, a new one is added; otherwise all but one exhausted
			// entry are removed and the remaining one is reused. For example, with three entries
			// whose top two are exhausted, activeCount is 1, the third entry is removed and the
			// second takes the new data.
			if (activeCount == FPushedList.Count)
			{
				pushed = new TPushedData();
				pushed.Data = Data;
				pushed.Marker = Marker;
				pushed.Pos = 0;
				FPushedList.Add(pushed);
			}
			else
			{
				do
				{
					if (activeCount >= (FPushedList.Count - 1))
					{
						break;
					}
					FPushedList.RemoveAt(FPushedList.Count - 1);
				} while (true);
				pushed = FPushedList[FPushedList.Count - 1] as TPushedData;
				pushed.Data = Data;
				pushed.Marker = Marker;
				pushed.Pos = 0;
				pushed.LastPos = 0;
				pushed.StoredPos = 0;
			}
			
			// When Last came from the stream, rewinding to LastPos makes the stream re-read that
			// character once the pushed text runs out; NextChar then loads the first pushed
			// character.
			parser.sPos = parser.LastPos;
			parser.NextChar();

			return result;
		}
		#endregion

		#region Write
		/// <summary>
		/// Each character goes to the override codec when one is set, otherwise to the document
		/// codec; a null or empty string writes nothing.
		/// </summary>
		public void Write(string aArg)
		{
			string str = aArg;
			
			int len;
			
			if (aArg != null)
				len = str.Length;
			else
				len = 0;

			int upper = len - 1;
			int i = 0;
			if (i <= upper)
			{
				upper++;
				do
				{
					if (fOEnc != null)
					{
						fOEnc.WriteChar(aArg[i]);
					}
					else
					{
						fDoc.fEnc.WriteChar(aArg[i]);
					}
					i++;
				} while (i != upper);
			}
		}
		#endregion

		#region SkipBlank
		/// <summary>
		/// Returns true only if at least one character was consumed. At the end of the stream, a
		/// blank Last is left in place without advancing.
		/// </summary>
		public bool SkipBlank()
		{
			TElXMLParser parser = this;
			bool skipped = false;

			do
			{
				if (!__Global.isXMLblank(fLast))
				{
					break;
				}

				if (parser.sEOF())
				{
					break;
				}
				parser.NextChar();
				skipped = true;
			} while (true);

			return skipped;
		}
		#endregion

		#region ExpectBlank
		public void ExpectBlank()
		{
			TElXMLParser parser = this;
			if (!parser.SkipBlank())
			{
				parser.RaiseExc("blanks expected");
			}
		}
		#endregion

		#region ExpectString
		/// <summary>
		/// CheckFor restores the position on a mismatch before the exception is raised.
		/// </summary>
		public void ExpectString(string aArg)
		{
			TElXMLParser parser = this;
			if (!parser.CheckFor(aArg, false))
			{
				parser.RaiseExc("got unexpected string instead of '"+aArg+"'");
			}
		}
		#endregion

		#region UntilString
		/// <summary>
		/// Collects characters until aArg has been read, using the shared buffer. On success the
		/// terminator is cut from the result and Last holds the character after it, so "abc?&gt;"
		/// with "?&gt;" gives "abc". If the stream ends first, the reader goes back to where it
		/// started and the result keeps all the text read, untrimmed. aArg must not be empty, since
		/// aArg[matched] is read before any length test.
		/// </summary>
		public string UntilString(string aArg, [DefaultParameterValue(false)] bool LeaveString)
		{
			TElXMLParser parser = this;
			string result = "";
			parser.bufInit(ref result);
			int startPos = (int)parser.LastPos;
			int matchPos = -1;
			int matched = 0;

			int current, argLen;
			do
			{
				if (fLast == aArg[matched + 0])
				{
					if (matched == 0)
					{
						// matchPos is set only when a match starts from zero; LeaveString later
						// rewinds to it.
						matchPos = (int)parser.LastPos;
					}
					matched++;
				}
				else
				{
					// Falls back to the longest start of aArg that the text read ends with, so
					// "]]]>" ends at "]]>".
					string seen = aArg.Substring(0, matched) + fLast;
					for (matched = seen.Length - 1; matched > 0 && !aArg.StartsWith(seen.Substring(seen.Length - matched), System.StringComparison.Ordinal); matched--) ;
				}
				parser.bufAddChar(ref result, fLast);

				if (parser.sEOF())
				{
					break;
				}
				parser.NextChar();
				current = matched;
				string str = aArg;
				
				if (aArg != null)
					argLen = str.Length;
				else
					argLen = 0;
			} while (current < argLen);

			parser.bufFlush(ref result);
			int finalMatched = matched;
			string str1 = aArg;
			int argLen1;
			if (aArg != null) argLen1 = str1.Length;
			else argLen1 = 0;

			if (finalMatched < argLen1)
			{
				parser.sPos = startPos;
				parser.NextChar();
			}
			else
			{
				string str2 = result;
				
				int resultLen;
				if (str2 != null) resultLen = str2.Length;
				else resultLen = 0;
				

				string str3 = aArg;
				int argLen3;
				if (aArg != null) argLen3 = str3.Length;
				else argLen3 = 0;
				
				// Removes the terminator, which was appended along with the text before it.
				SBUtils.__Global.SetLength(ref result, resultLen - argLen3);
				
				if (LeaveString && (matchPos > -1))
				{
					parser.sPos = matchPos;
					parser.NextChar();
				}
			}
			return result;
		}
		#endregion

		#region UntilStringSkip
		/// <summary>
		/// Same scan as UntilString, but nothing is collected. On success Last is the character
		/// after aArg; if the stream ends first, the position before the call is restored.
		/// </summary>
		public void UntilStringSkip(string aArg)
		{
			TElXMLParser parser = this;
			int startPos = (int)parser.LastPos;
			int matched = 0;

			int current, argLen;
			do
			{
				if (fLast == aArg[matched + 0])
				{
					matched++;
				}
				else
				{
					string seen = aArg.Substring(0, matched) + fLast;
					for (matched = seen.Length - 1; matched > 0 && !aArg.StartsWith(seen.Substring(seen.Length - matched), System.StringComparison.Ordinal); matched--) ;
				}
				if (parser.sEOF())
				{
					break;
				}
				parser.NextChar();
				current = matched;
				string str = aArg;
				if (aArg != null) argLen = str.Length;
				else argLen = 0;
			} while (current < argLen);
			int finalMatched = matched;
			string str1 = aArg;
			int argLen1;
			if (aArg != null) argLen1 = str1.Length;
			else argLen1 = 0;
			if (finalMatched < argLen1)
			{
				parser.sPos = startPos;
				parser.NextChar();
			}
		}
		#endregion

		#region CheckFor
		/// <summary>
		/// Compares aArg with the characters starting at Last, consuming them as they match; the
		/// stream position and each pushed entry's LastPos are saved first. With
		/// RecallPosIfMismatch false, the position is restored only on a mismatch; with it true, it
		/// is restored in every case, so the call only peeks. An empty aArg returns false.
		/// </summary>
		public bool CheckFor(string aArg, [DefaultParameterValue(false)] bool RecallPosIfMismatch)
		{
			TElXMLParser parser = this;
			long savedPos = parser.LastPos;
			int upper, i, lastIndex;
			upper = FPushedList.Count - 1;
			i = 0;
			if (i <= upper)
			{
				upper++;
				do
				{
					(FPushedList[i] as TPushedData).StoredPos = (FPushedList[i] as TPushedData).LastPos;
					i++;
				} while (i != upper);
			}
			
			bool matched = false;
			
			string str = aArg;
			int argLen;
			if (aArg != null) argLen = str.Length;
			else argLen = 0;
			lastIndex = argLen - 1;
			i = 0;
			
			if (i <= lastIndex)
			{
				lastIndex++;
				do
				{
					matched = false;
					if (fLast != aArg[i])
					{
						break;
					}
					// At the end of the stream the current character is not consumed; the match
					// counts only if it is the last character of aArg.
					if (parser.sEOF())
					{
						int index = i;
						string str2 = aArg;
						int argLen2;
						if (aArg != null) argLen2 = str2.Length;
						else argLen2 = 0;
						if (index == argLen2 - 1)
						{
							matched = true;
						}
						break;
					}
					matched = true;
					parser.NextChar();
					i++;
				} while (i != lastIndex);
			}
			// Restoring sets the stream back, winds each pushed entry back to its saved position,
			// and calls NextChar to reload Last from there.
			if (!RecallPosIfMismatch ? !matched : true)
			{
				parser.sPos = savedPos;
				int pushedUpper = FPushedList.Count - 1;
				i = 0;
				if (i <= pushedUpper)
				{
					pushedUpper++;
					do
					{
						(FPushedList[i] as TPushedData).Pos = (FPushedList[i] as TPushedData).StoredPos;
						i++;
					} while (i != pushedUpper);
				}
				parser.NextChar();
			}
			return matched;
		}
		#endregion

		#region GetWhile
		/// <summary>
		/// Collects characters while aFunc accepts Last and stops on the first one it rejects,
		/// leaving that one in Last; the result is empty if Last is rejected. At the end of the
		/// stream, the last character is collected but also stays in Last.
		/// </summary>
		public string GetWhile(TElXMLValidationFunc aFunc)
		{
			TElXMLParser parser = this;
			string result = "";
			parser.bufInit(ref result);

			do
			{
				if (!aFunc(fLast)) break;
				parser.bufAddChar(ref result, fLast);
				if (parser.sEOF()) 
					break;
				parser.NextChar();

			} while (true);

			parser.bufFlush(ref result);

			return result;
		}

		#endregion

		#region GetUntil
		/// <summary>
		/// Mirror of GetWhile: collects until aFunc accepts a character, which stays in Last.
		/// </summary>
		public string GetUntil(TElXMLValidationFunc aFunc)
		{
			TElXMLParser parser = this;
			string result = "";
			parser.bufInit(ref result);

			do
			{
				if (aFunc(fLast)) break;
				parser.bufAddChar(ref result, fLast);
				if (parser.sEOF()) break;
				parser.NextChar();

			} while (true);

			parser.bufFlush(ref result);

			return result;
		}
		#endregion

		#region GetUntilSkip

		/// <summary>
		/// Skips the way GetUntil collects, without building a string or touching the shared
		/// buffer.
		/// </summary>
		public void GetUntilSkip(TElXMLValidationFunc aFunc)
		{
			TElXMLParser parser = this;
			do
			{
				if (aFunc(fLast))
					break;
				if (parser.sEOF())
					break;
				parser.NextChar();
			} while (true);
		}
		#endregion

		#region GetNMtok
		/// <summary>
		/// Returns false and leaves aArg and the position untouched unless Last may start a name;
		/// otherwise aArg gets that character plus every following one that isXMLnmtok accepts.
		/// </summary>
		public bool GetNMtok(ref string aArg)
		{
			TElXMLParser parser = this;
			bool result = false;

			if (!__Global.isXMLnmtok1(fLast))
			{
				return result;
			}

			aArg = new string(fLast, 1);
			parser.NextChar();
			aArg = aArg + parser.GetWhile(new TElXMLValidationFunc(__Global.isXMLnmtok));
			
			return true;
		}
		#endregion

		// properties
		public long sPos
		{
			get
			{
				return getSPos();
			}

			set
			{
				setSPos(value);
			}
		}

		public long LastPos
		{
			get
			{
				return fLastPos;
			}
		}

		public char Last
		{
			get
			{
				return fLast;
			}
		}

		public bool NormalizeNEL
		{
			get
			{
				return FNormalizeNEL;
			}

			set
			{
				FNormalizeNEL = value;
			}

		}

		public TElXMLCodec OEnc
		{
			get
			{
				return fOEnc;
			}
			set
			{
				fOEnc = value;
			}
		}
	}

	#region TElXMLNamespaceMap
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLNamespaceMap
	{
		// fields
		protected internal SBStringList.TElStringList FPrefixes;
		/// <summary>
		/// FURIs[i] is the URI for FPrefixes[i]; every add and remove keeps both lists in step.
		/// </summary>
		protected internal SBStringList.TElStringList FURIs;

		// methods
		protected internal int GetCount()
		{
			return FPrefixes.Count;
		}

		/// <summary>
		/// Both getters throw EElXMLError for an index below zero or not less than the list count.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string GetPrefix(int Index)
		{
			string result;
			if ((Index >= 0) && (Index < FPrefixes.Count))
			{
				result = FPrefixes[Index];
			}
			else
			{
				throw new EElXMLError(string.Format("Index out of bounds ({0}).", Index));
			}
			return result;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public string GetURI(int Index)
		{
			string result;
			if ((Index >= 0) && (Index < FURIs.Count))
			{
				result = FURIs[Index];
			}
			else
			{
				throw new EElXMLError(string.Format("Index out of bounds ({0}).", Index));
			}
			return result;
		}

		/// <summary>
		/// Every map starts with the empty default prefix bound to an empty URI, and the xml prefix
		/// bound to the standard XML namespace URI.
		/// </summary>
		public TElXMLNamespaceMap()
		{
			TElXMLNamespaceMap map = this;

			FPrefixes = new SBStringList.TElStringList();
			FURIs = new SBStringList.TElStringList();

			map.AddNamespace("", "");
			map.AddNamespace("xml", "http://www.w3.org/XML/1998/namespace");
		}

		/// <summary>
		/// Adding a prefix that already exists replaces its URI and keeps its position. A null or
		/// empty prefix may only be given an empty URI; any other URI for it throws.
		/// </summary>
		public void AddNamespace(string Prefix, string URI)
		{
			string prefix = Prefix;
			int prefixLen = prefix != null ? prefix.Length : 0;

			if (((prefixLen == 0) && ((URI != null ? URI.Length : 0) > 0)))
			{
				throw new EElXMLError("Cannot override default prefix");
			}
			
			int index = FPrefixes.IndexOf(Prefix);
			
			if (index >= 0)
			{
				FURIs[index] = URI;
			}
			else
			{
				FPrefixes.Add(Prefix);
				FURIs.Add(URI);
			}
		}

		/// <summary>
		/// Removing an unknown prefix does nothing; the default and xml entries can be removed like
		/// any other.
		/// </summary>
		public void RemoveNamespace(string Prefix)
		{
			int index = FPrefixes.IndexOf(Prefix);
			
			if (index >= 0)
			{
				FPrefixes.RemoveAt(index);
				FURIs.RemoveAt(index);
			}
		}

		/// <summary>
		/// An unknown prefix yields an empty string, the same value the default prefix maps to, so
		/// the result alone cannot tell them apart.
		/// </summary>
		public string FindNamespace(string Prefix)
		{
			int index = FPrefixes.IndexOf(Prefix);
			string result;
			
			if (index >= 0)
				result = FURIs[index];
			else
				result = "";
			
			return result;
		}

		// properties
		public int Count
		{
			get
			{
				TElXMLNamespaceMap map = this;
				return map.GetCount();
			}
		}

		/// <summary>
		/// The default indexer returns prefixes and is exposed under the name Prefix; URIs are read
		/// through get_URI.
		/// </summary>
		[IndexerName("Prefix")]
		public string this[int Index]
		{
			get
			{
				TElXMLNamespaceMap map = this;
				return map.GetPrefix(Index);
			}
		}

		[SpecialName]
		public string get_URI(int Index)
		{
			TElXMLNamespaceMap map = this;
			return map.GetURI(Index);
		}
	}
	#endregion

	#region TElXMLCustomFormatter
	// ==================== TElXMLCustomFormatter =====================

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public abstract class TElXMLCustomFormatter
	{
		// methods
		protected TElXMLCustomFormatter()
		{
		}

		/// <summary>
		/// Implementations receive the parent element and the child to attach; the overload taking
		/// a TElXMLCustomElement also gets the document and returns a TElXMLDOMElement.
		/// </summary>
		public abstract void AppendElement(TElXMLDOMElement Parent, TElXMLDOMElement Child);

		public abstract TElXMLDOMElement AppendElement(TElXMLDOMElement Parent, TElXMLCustomElement Child, TElXMLDOMDocument Document);

		public abstract void AppendElementWithText(TElXMLDOMElement Parent, TElXMLDOMElement Child, string ChildText, short ChildTextType);

		public abstract void AppendText(TElXMLDOMElement Parent, string Text, short TextType);

		public abstract void InsertBefore(TElXMLDOMElement Parent, TElXMLDOMNode ChildRef, TElXMLCustomElement Child, TElXMLDOMDocument Document);

		public abstract void Clear();

		public abstract void Push(TElXMLDOMElement Element);

		public abstract void Pop();
	}
	#endregion

	#region TElXMLCustomElement
	// ==================== TElXMLCustomElement =====================

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public abstract class TElXMLCustomElement
	{
		// fields
		protected TElXMLDOMElement FXMLElement;

		// methods
		protected TElXMLCustomElement()
		{
		}

		public abstract void LoadFromXML(TElXMLDOMElement Element);

		/// <summary>
		/// Forwards with a null formatter, so every implementation of the two-argument overload has
		/// to accept a null Formatter.
		/// </summary>
		public TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document)
		{
			return SaveToXML(Document, (TElXMLCustomFormatter)null);
		}

		public abstract TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter);

		#region Clear
		/// <summary>
		/// The base only clears the associated element reference.
		/// </summary>
		public virtual void Clear()
		{
			FXMLElement = null;
		}
		#endregion

		public TElXMLDOMElement XMLElement
		{
			get
			{
				return FXMLElement;
			}

			set
			{
				FXMLElement = value;
			}
		}
	}
	#endregion
}
