using System.Runtime.InteropServices;
using SBXMLDefs;

namespace SBXMLCore
{
	/// <summary>Malformed XML, or a name the DOM cannot take.</summary>
	[ComVisible(true)]
	public class EXMLDOMSyntax : EElXMLError
	{
		public EXMLDOMSyntax(string Message) : base(Message) { }
	}

	/// <summary>
	/// These classes carry only a message, so callers tell DOM failures apart by exception type.
	/// </summary>
	[ComVisible(true)]
	public class EXMLDOMIndexSize : EElXMLError
	{
		public EXMLDOMIndexSize(string Message) : base(Message) { }
	}

	[ComVisible(true)]
	public class EXMLDOMNotFound : EElXMLError
	{
		public EXMLDOMNotFound(string Message) : base(Message) { }
	}

	[ComVisible(true)]
	public class EXMLDOMNotSupported : EElXMLError
	{
		public EXMLDOMNotSupported(string Message) : base(Message) { }
	}

	[ComVisible(true)]
	public class EXMLDOMHierarchyRequest : EElXMLError
	{
		public EXMLDOMHierarchyRequest(string Message) : base(Message) { }
	}

	[ComVisible(true)]
	public class EXMLDOMWrongDocument : EElXMLError
	{
		public EXMLDOMWrongDocument(string Message) : base(Message) { }
	}

	[ComVisible(true)]
	public class EXMLDOMInUseAttribute : EElXMLError
	{
		public EXMLDOMInUseAttribute(string Message) : base(Message) { }
	}
}
