using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBPGPStreams
{
	/// <summary>Supplies up to MaxSize input bytes in Buffer (from index 0); Last tells that the input ends there.</summary>
	[ComVisible(true)]
	public delegate int TSBPGPInputFunc(ref byte[] Buffer, int MaxSize, ref bool Last);

	[ComVisible(true)]
	public delegate void TSBPGPOutputFunc(byte[] Buffer, int Index, int Size);

	/// <summary>Asks for the passphrase of passphrase-encrypted data; Cancel stops asking.</summary>
	[ComVisible(true)]
	public delegate void TSBPGPPassphraseEvent(object Sender, ref string Passphrase, ref bool Cancel);

	/// <summary>Asks for the passphrase of a secret key; Cancel stops asking for this key.</summary>
	[ComVisible(true)]
	public delegate void TSBPGPKeyPassphraseEvent(object Sender, SBPGPKeys.TElPGPCustomSecretKey Key, ref string Passphrase, ref bool Cancel);

	/// <summary>Reports the IDs of the keys the data was encrypted for.</summary>
	[ComVisible(true)]
	public delegate void TSBPGPKeyIDsEvent(object Sender, byte[][] KeyIDs);

	/// <summary>
	/// One step of OpenPGP processing. It pulls input through InputFunc and pushes its result
	/// through OutputFunc: Init starts it, then each DataAvailable call handles one block, until
	/// OnFinish fires. FPassTo names a next step to wake when this one finishes.
	/// </summary>
	[ComVisible(true)]
	public abstract class TElPGPStream
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			protected internal MetaClass()
			{
			}

			internal static readonly MetaClass instance = new MetaClass();

			public virtual Type ActualType
			{
				get { return typeof(TElPGPStream); }
			}
		}

		protected internal int FState;
		/// <summary>Bytes produced and not yet taken by the packet writer.</summary>
		protected internal byte[] FBuffer = SBUtils.__Global.EmptyArray;
		protected internal byte[] FTempBuffer;
		protected internal uint FTempBufferSize;
		protected internal bool FLastChunk;
		protected internal bool FUseOldPackets;
		protected internal TNotifyEvent FOnFinish;
		protected internal TElPGPStream FPassTo;
		protected internal TSBPGPInputFunc FInputFunc;
		protected internal TSBPGPOutputFunc FOutputFunc;
		protected internal TSBDisposableObjectList FPKESKEntities;
		protected internal TSBDisposableObjectList FSKESKEntities;

		protected abstract void Initialize();

		protected abstract void ProcessBlock(byte[] Buffer, int Index, int Size);

		protected abstract void NFinalize();

		public abstract void DataAvailable();

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		public void Init()
		{
			Initialize();
		}

		protected internal void WriteToInternalBuffer(byte[] Buffer, int Index, int Size)
		{
			int Len = FBuffer.Length;
			SBUtils.__Global.SetLength(ref FBuffer, Len + Size);
			SBUtils.__Global.Move(Buffer, Index, FBuffer, Len, Size);
		}

		protected internal void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			if (FOutputFunc != null && Size > 0)
				FOutputFunc(Buffer, Index, Size);
		}

		protected internal int ReadFromInput(ref byte[] Buffer, int MaxSize, ref bool Last)
		{
			if (FInputFunc == null)
			{
				Last = true;
				return 0;
			}
			return FInputFunc(ref Buffer, MaxSize, ref Last);
		}

		/// <summary>Gives packets that must know their length before writing a memory stream to gather in.</summary>
		protected internal void OnEntityTempStream(object Sender, ref Stream TempStream)
		{
			TempStream = new MemoryStream();
		}

		public TSBPGPInputFunc InputFunc
		{
			get { return FInputFunc; }
			set { FInputFunc = value; }
		}

		public TSBPGPOutputFunc OutputFunc
		{
			get { return FOutputFunc; }
			set { FOutputFunc = value; }
		}

		/// <summary>Write packets in the old format, with lengths known in advance.</summary>
		public bool UseOldPackets
		{
			get { return FUseOldPackets; }
			set { FUseOldPackets = value; }
		}

		public event TNotifyEvent OnFinish
		{
			add { FOnFinish = (TNotifyEvent)Delegate.Combine(FOnFinish, value); }
			remove { FOnFinish = (TNotifyEvent)Delegate.Remove(FOnFinish, value); }
		}
	}
}
