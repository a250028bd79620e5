using System.Runtime.InteropServices;

namespace SBXMLDefs
{
	/// <summary>Algorithm URIs of the XML units and the DOM element type code.</summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public sealed class __Global
	{
		/// <summary>
		/// 1 is the DOM node type value for an element.
		/// </summary>
		public const int DOM_ELEMENT_NODE = 1;

		/// <summary>
		/// The W3C entries pass the same URI twice. Only the GOST entries give two different URIs.
		/// </summary>
		public static readonly TElVersionURI xmlCanonicalization = new TElVersionURI("http://www.w3.org/TR/2001/REC-xml-c14n-20010315", "http://www.w3.org/TR/2001/REC-xml-c14n-20010315", new string[0]);
		public static readonly TElVersionURI xmlCanonicalizationWithComments = new TElVersionURI(xmlCanonicalization, "#WithComments");
		public static readonly TElVersionURI xmlCanonicalization_v1_1 = new TElVersionURI("http://www.w3.org/2006/12/xml-c14n11", "http://www.w3.org/2006/12/xml-c14n11", new string[0]);
		public static readonly TElVersionURI xmlCanonicalizationWithComments_v1_1 = new TElVersionURI(xmlCanonicalization_v1_1, "#WithComments");
		/// <summary>
		/// Only this entry passes an extra URI, which is the same text without the trailing '#'.
		/// </summary>
		public static readonly TElVersionURI xmlCanonicalizationExcl = new TElVersionURI("http://www.w3.org/2001/10/xml-exc-c14n#", "http://www.w3.org/2001/10/xml-exc-c14n#", new string[] { "http://www.w3.org/2001/10/xml-exc-c14n" });
		public static readonly TElVersionURI xmlCanonicalizationExclWithComments = new TElVersionURI(xmlCanonicalizationExcl, "#WithComments");
		public static readonly TElVersionURI xmlXPath = new TElVersionURI("http://www.w3.org/TR/1999/REC-xpath-19991116", "http://www.w3.org/TR/1999/REC-xpath-19991116", new string[0]);
		public static readonly TElVersionURI xmlXPathFilter2 = new TElVersionURI("http://www.w3.org/2002/06/xmldsig-filter2", "http://www.w3.org/2002/06/xmldsig-filter2", new string[0]);
		// GOST: the draft URIs are the defaults, the registered URNs the latest.
		public static readonly TElVersionURI xmlDigestMethodGOSTR3411 = new TElVersionURI("http://www.w3.org/2001/04/xmldsig-more#gostr3411", "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr3411", new string[0]);
		public static readonly TElVersionURI xmlSignatureAlgorithmGOSTR34102001_GOSTR3411 = new TElVersionURI("http://www.w3.org/2001/04/xmldsig-more#gostr34102001-gostr3411", "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102001-gostr3411", new string[0]);
		public static readonly TElVersionURI xmlSignatureAlgorithmGOSTR341094_GOSTR3411 = new TElVersionURI("http://www.w3.org/2001/04/xmldsig-more#gostr341094-gostr3411", "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr341094-gostr3411", new string[0]);

		/// <summary>
		/// The class holds only constants and statics, and the private constructor blocks
		/// instances.
		/// </summary>
		private __Global()
		{
		}
	}

	public enum TElXMLNodeType
	{
		/// <summary>
		/// 2 is the DOM node type value for an attribute.
		/// </summary>
		ntAttribute = 2
	}
}
