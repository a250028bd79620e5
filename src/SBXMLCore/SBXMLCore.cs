
namespace SBXMLCore
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLDOMText : TElXMLDOMCharacterData
	{
		protected internal TElXMLDOMText(TElXMLDOMDocument aOwner) : base(aOwner)
		{
			fNodeType = (short)System.Xml.XmlNodeType.Text;
			fNodeName = "#text";
			fModeType = 4;
		}

		public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			// Load a lazily parsed node only for this copy, then drop the value again so this node
			// keeps its unloaded state.
			bool nonloaded = false;
			if (!fLoaded) {
				ReloadData(7);
				nonloaded = true;
			}
			TElXMLDOMNode Result = new TElXMLDOMText(aCloneOwner);
			Result.fNodeValue = fNodeValue;
			if (nonloaded) {
				fNodeValue = "";
				fLoaded = false;
			}
			return Result;
		}

		public TElXMLDOMText SplitText(int ofs)
		{
			// ofs equal to Length is allowed and yields an empty trailing node; a negative ofs is
			// left to Substring to reject.
			if (ofs > this.Length)
			{
				throw new EXMLDOMIndexSize("Text.SplitText");
			}
			TElXMLDOMText Result = new TElXMLDOMText(fOwnerDocument);
			// For "abcdef" with ofs 2, the new node holds "cdef" and this node keeps "ab".
			Result.fNodeValue = fNodeValue.Substring(ofs, this.Length - ofs);
			fNodeValue = fNodeValue.Substring(0, ofs);
			if (fParentNode != null)
			{
				// The tail goes straight after this node; fNextSibling null puts it last.
				fParentNode.InsertBefore(Result, fNextSibling);
			}
			return Result;
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLDOMComment : TElXMLDOMCharacterData
	{
		protected internal TElXMLDOMComment(TElXMLDOMDocument aOwner) : base(aOwner)
		{
			fNodeType = (short)System.Xml.XmlNodeType.Comment;
			fNodeName = "#comment";
			fModeType = 2;
		}

		protected internal override bool ParseFromStream(short Mode, bool aReload)
		{
			bool Result = false;
			if (aReload)
			{
				// Reload pass with bit 2 clear in Mode: the node stays unloaded and the stream
				// position is left untouched.
				if ((Mode & 2) != 2)
				{
					Result = true;
					return Result;
				}
				// On reload, rewind the parser to where this node began so the "<!--" signature is
				// matched again.
				Parser().sPos = fPosInStream;
				Parser().NextChar();
			} else
			{
				// First parse: remember where the node starts so ReloadData can come back to it
				// later.
				fPosInStream = (int)Parser().LastPos;
			}
			if (Parser().CheckFor("<!--", false))
			{
				// Bit 2 clear: skip the body but keep position and length, so the text can be
				// loaded on demand.
				if ((Mode & 2) != 2)
				{
					Parser().UntilStringSkip("-->");
					fLoaded = false;
				} else
				{
					fNodeValue = Parser().UntilString("-->", false);
					fLoaded = true;
				}
				Result = true;
			} else
			{
				Parser().RaiseExc("TElXMLDOMComment: invalid comment signature");
			}
			// Span in the stream from the start mark to just past "-->", used for later reloads.
			fLenInStream = (int)(Parser().LastPos - fPosInStream);
			SBUtils.__Global.SetLength(ref fRawData, 0);
			return Result;
		}

		protected internal override void InternalSaveToStream(short aMethod)
		{
			if (aMethod == 0 || aMethod == 5 || aMethod == 2 || aMethod == 7 || aMethod == 4)
			{
				bool nonloaded = false;
				if (!fLoaded)
				{
					ReloadData(7);
					nonloaded = true;
				}
				TElXMLDOMElement de = null;
				if (ParentNode is TElXMLDOMDocument) {
					de = (ParentNode as TElXMLDOMDocument).DocumentElement;
				}

				// In the modes other than 0, a comment after the document element gets a newline
				// before it, and one before the document element gets a newline after it.
				if (aMethod != 0 && de != null && de.RelativeIndex < this.RelativeIndex) {
					Parser().Write("\n");
				}
				Parser().Write("<!--" + fNodeValue + "-->");
				if (aMethod != 0 && de != null && de.RelativeIndex > this.RelativeIndex) {
					Parser().Write("\n");
				}
				if (nonloaded)
				{
					fNodeValue = "";
					fLoaded = false;
				}
			}
		}

		public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			bool nonloaded = false;
			if (!fLoaded)
			{
				ReloadData(7);
				nonloaded = true;
			}
			TElXMLDOMNode Result = new TElXMLDOMComment(aCloneOwner);
			Result.fNodeValue = fNodeValue;
			if (nonloaded)
			{
				fNodeValue = "";
				fLoaded = false;
			}
			return Result;
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLDOMCDATASection : TElXMLDOMText
	{
		protected internal TElXMLDOMCDATASection(TElXMLDOMDocument aOwner) : base(aOwner)
		{
			fNodeType = (short)System.Xml.XmlNodeType.CDATA;
			fNodeName = "#CDATA-section";
			fModeType = 1;
		}

		protected internal override bool ParseFromStream(short Mode, bool aReload)
		{
			bool Result = false;
			if (aReload)
			{
				// Reload pass with bit 1 clear in Mode: nothing is loaded and the stream is not
				// touched.
				if ((Mode & 1) != 1)
				{
					Result = true;
					return Result;
				}
				Parser().sPos = fPosInStream;
				Parser().NextChar();
			} else
			{
				fPosInStream = (int)Parser().LastPos;
			}
			if (Parser().CheckFor("<![CDATA[", false))
			{
				// Bit 1 clear: skip to "]]>" and leave the content to be loaded on demand.
				if ((Mode & 1) != 1)
				{
					Parser().UntilStringSkip("]]>");
					fLoaded = false;
				} else
				{
					fNodeValue = Parser().UntilString("]]>", false);
					fLoaded = true;
				}
				Result = true;
			} else
			{
				Parser().RaiseExc("TElXMLDOMCDATASection: invalid CDATA signature");
			}
			fLenInStream = (int)(Parser().LastPos - fPosInStream);
			SBUtils.__Global.SetLength(ref fRawData, 0);
			return Result;
		}

		protected internal override void InternalSaveToStream(short aMethod)
		{
			bool nonloaded = false;
			if (!fLoaded)
			{
				ReloadData(7);
				nonloaded = true;
			}
			// Only modes 0 and 5 keep the CDATA wrapper; every other mode writes the content as
			// normalized text.
			if (aMethod == 0 || aMethod == 5)
			{
				Parser().Write("<![CDATA[" + fNodeValue + "]]>");
			} else
			{
				Parser().Write(NormalizeText(fNodeValue));
			}
			if (nonloaded)
			{
				fNodeValue = "";
				fLoaded = false;
			}
		}

		public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			bool nonloaded = false;
			if (!fLoaded)
			{
				ReloadData(7);
				nonloaded = true;
			}
			TElXMLDOMNode Result = new TElXMLDOMCDATASection(aCloneOwner);
			Result.fNodeValue = fNodeValue;
			if (nonloaded)
			{
				fNodeValue = "";
				fLoaded = false;
			}
			return Result;
		}
	}
}
