using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBDCDef
{
	/// <summary>Unit-level functions of the asynchronous (distributed) signing definitions.</summary>
	[ComVisible(true)]
	public sealed class __Global
	{
		private static readonly TElDCRequestFactory FDefaultFactory = new TElDCRequestFactory();

		public static TElDCRequestFactory DefaultDCRequestFactory()
		{
			return FDefaultFactory;
		}
	}

	/// <summary>A message carried by TElDCAsyncState between the party holding the data and the one holding the key.</summary>
	[ComVisible(true)]
	public abstract class TElDCMessage
	{
		public class MetaClass
		{
			protected internal MetaClass() { }
			public virtual Type ActualType { get { return typeof(TElDCMessage); } }
		}
	}

	/// <summary>A request to sign Hash (made with HashAlgorithm) with the PKCS#1 scheme.</summary>
	[ComVisible(true)]
	public class TElDCOperationRequestMessage : TElDCMessage
	{
		public string OperationID;
		public byte[] Hash;
		public int HashAlgorithm;
		/// <summary>True when Hash is already wrapped in a DigestInfo structure.</summary>
		public bool DigestInfoEncoded;
	}

	/// <summary>The result of a requested operation (for a signing request: the signature value).</summary>
	[ComVisible(true)]
	public class TElDCOperationResponseMessage : TElDCMessage
	{
		public byte[] OperationResult;

		public new class MetaClass : TElDCMessage.MetaClass
		{
			internal static readonly MetaClass instance = new MetaClass();
			public static MetaClass Instance { get { return instance; } }
			public override Type ActualType { get { return typeof(TElDCOperationResponseMessage); } }
		}
	}

	/// <summary>The state handed out by an asynchronous operation and handed back, with the response added, to complete it.</summary>
	[ComVisible(true)]
	public class TElDCAsyncState
	{
		private readonly ArrayList FMessages = new ArrayList();

		public void AddMessage(TElDCMessage Message)
		{
			FMessages.Add(Message);
		}

		/// <summary>Returns the first message of the given class (or a descendant), or null.</summary>
		public TElDCMessage FindMessageByType(TElDCMessage.MetaClass MessageType)
		{
			foreach (TElDCMessage m in FMessages)
				if (MessageType.ActualType.IsInstanceOfType(m))
					return m;
			return null;
		}
	}

	[ComVisible(true)]
	public class TElDCRequestFactory
	{
		public TElDCAsyncState CreatePKCS1SignRequest(string OperationID, byte[] Hash, int HashAlgorithm, bool DigestInfoEncoded)
		{
			TElDCOperationRequestMessage req = new TElDCOperationRequestMessage();
			req.OperationID = OperationID;
			req.Hash = Hash;
			req.HashAlgorithm = HashAlgorithm;
			req.DigestInfoEncoded = DigestInfoEncoded;
			TElDCAsyncState Result = new TElDCAsyncState();
			Result.AddMessage(req);
			return Result;
		}
	}
}
