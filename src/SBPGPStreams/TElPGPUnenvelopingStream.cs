/*
 * Extracts the literal data from an OpenPGP stream. A stream processor made in the constructor
 * reads through the input callback and reports each packet to OnProcessorPacket. It writes decoded
 * content to OnProcessorWrite, which feeds any hashing pools and then the output callback. When
 * the literal header is parsed, its file name and timestamp are copied out and OnInfo fires.
 * Processing stops after the literal packet, and completion runs NFinalize.
 */
namespace SBPGPStreams
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElPGPUnenvelopingStream : TElPGPStream, System.IDisposable
	{
		/// <summary>
		/// Per-class descriptor with one shared instance, the runtime type and a factory;
		/// GetMetaClass returns the shared instance.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : TElPGPStream.MetaClass
		{
			protected internal MetaClass()
				: base()
				{
			}
			
			public static TElPGPUnenvelopingStream.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			internal static readonly TElPGPUnenvelopingStream.MetaClass instance = new TElPGPUnenvelopingStream.MetaClass();
			
			public override System.Type  ActualType
			{
				get
				{
					return typeof(TElPGPUnenvelopingStream);
				}
			}
			
			public object  @new()
			{
				return (new TElPGPUnenvelopingStream());
			}
		}
		
		/// <summary>
		/// Raised once the literal packet header is parsed; Filename and Timestamp hold its values
		/// at that point.
		/// </summary>
		public event SBUtils.TNotifyEvent OnInfo
		{
			add
			{
			    FOnInfo = (SBUtils.TNotifyEvent) System.Delegate.Combine(FOnInfo, value);
			}
			remove
			{
			    FOnInfo = (SBUtils.TNotifyEvent) System.Delegate.Remove(FOnInfo, value);
			}
		}
		
		public string Filename
		{
			get
			{
				return FFilename;
			}
		}
		
		public System.DateTime Timestamp
		{
			get
			{
				return FTimestamp;
			}
			set
			{
				FTimestamp = value;
			}
		}
		
		/// <summary>
		/// Optional pools; each one that is set receives every decoded content byte before output
		/// does.
		/// </summary>
		public SBPGPMD.TElPGPHashingPool HashingPool
		{
			get
			{
				return FHashingPool;
			}
			set
			{
				FHashingPool = value;
			}
		}
		
		public SBPGPMD.TElPGPHashingPool TextHashingPool
		{
			get
			{
				return FTextHashingPool;
			}
			set
			{
				FTextHashingPool = value;
			}
		}
		
		public SBPGPMD.TElPGPHashingPool BuggyTextHashingPool
		{
			get
			{
				return FBuggyTextHashingPool;
			}
			set
			{
				FBuggyTextHashingPool = value;
			}
		}
		
		protected internal string FFilename;
		
		protected internal System.DateTime FTimestamp;
		
		protected internal SBPGPEntities.TElPGPLiteral FLiteral;
		
		protected internal SBPGPEntities.TElPGPStreamProcessor FProcessor;
		
		protected internal byte FLastPacket;
		
		protected internal SBUtils.TNotifyEvent FOnInfo;
		
		protected internal SBPGPMD.TElPGPHashingPool FHashingPool;
		
		protected internal SBPGPMD.TElPGPHashingPool FTextHashingPool;
		
		protected internal SBPGPMD.TElPGPHashingPool FBuggyTextHashingPool;
		
		/// <summary>
		/// Frees any literal entity left over, wires the processor callbacks and starts the
		/// processor in asynchronous mode, so later DataAvailable calls drive it.
		/// </summary>
		protected override void  Initialize()
		{
			object __folding_temp_0 = FLiteral;
			SBUtils.__Global.FreeAndNil(ref __folding_temp_0);
			FLiteral = __folding_temp_0 as SBPGPEntities.TElPGPLiteral;
			FProcessor.OnRead += new SBPGPEntities.TSBPGPReadEvent(OnProcessorRead);
			FProcessor.OnWrite += new SBPGPEntities.TSBPGPWriteEvent(OnProcessorWrite);
			FProcessor.OnPacket += new SBPGPEntities.TSBPGPPacketEvent(OnProcessorPacket);
			FProcessor.OnFinish += new SBUtils.TNotifyEvent(OnProcessorFinish);
			FProcessor.OnPacketProcessed += new SBPGPEntities.TSBPGPPacketProcessedEvent(OnProcessorPacketProcessed);
			FProcessor.AsyncMode = true;
			FProcessor.Process(null, null);
			FLastPacket = 0;
		}
		
		protected override void  ProcessBlock(byte[] Buffer, int Index, int Size)
		{
			TElPGPUnenvelopingStream self = this;
			self.WriteToInternalBuffer(Buffer, Index, Size);
		}
		
		protected override void  NFinalize()
		{
			object __folding_temp_1 = FLiteral;
			SBUtils.__Global.FreeAndNil(ref __folding_temp_1);
			FLiteral = __folding_temp_1 as SBPGPEntities.TElPGPLiteral;
			if (FOnFinish != null)
				FOnFinish(this);
		}
		
		protected internal void  OnProcessorRead(object Sender, object UserData, ref byte[] Buffer, int MaxSize, ref int Written, ref bool Last)
		{
			if (FInputFunc != null)
				Written = FInputFunc(ref Buffer, MaxSize, ref Last);
		}
		
		/// <summary>
		/// Hashing pools see the bytes before the output callback, in the order plain, text, buggy
		/// text.
		/// </summary>
		protected internal void  OnProcessorWrite(object Sender, object UserData, byte[] Buffer, int Index, int Size)
		{
			if (FHashingPool != null)
				FHashingPool.Update(Buffer, Index, Size);
			if (FTextHashingPool != null)
				FTextHashingPool.Update(Buffer, Index, Size);
			if (FBuggyTextHashingPool != null)
				FBuggyTextHashingPool.Update(Buffer, Index, Size);
			if (FOutputFunc != null)
				FOutputFunc(Buffer, Index, Size);
		}
		
		/// <summary>
		/// Type 11 is given a new literal entity to decode; type 10 passes without an entity being
		/// set; any other type stops processing.
		/// </summary>
		protected internal void  OnProcessorPacket(object Sender, byte PacketType, ref SBPGPEntities.TElPGPEntity Entity, ref bool Stop)
		{
			FLastPacket = PacketType;
			switch (PacketType)
			{
				
				case 11: 
					FLiteral = new SBPGPEntities.TElPGPLiteral();
					FLiteral.OnHeaderProcessed += new SBUtils.TNotifyEvent(OnEntityHeaderProcessed);
					Entity = FLiteral;
					break;
				
				case 10: 
					break;
				
				default: 
					Stop = true;
					break;
				
			}
		}
		
		protected internal void  OnProcessorFinish(object Sender)
		{
			NFinalize();
		}
		
		/// <summary>
		/// Halts once the literal packet has been processed; after other allowed packets,
		/// processing goes on.
		/// </summary>
		protected internal void  OnProcessorPacketProcessed(object Sender, SBPGPEntities.TElPGPEntity Entity, ref bool Continue)
		{
			Continue = FLastPacket != 11;
		}
		
		/// <summary>
		/// Copies the header fields out of the literal entity before OnInfo fires, so handlers can
		/// read them.
		/// </summary>
		protected internal void  OnEntityHeaderProcessed(object Sender)
		{
			FFilename = FLiteral.Filename;
			FTimestamp = FLiteral.Timestamp;
			if (FOnInfo != null)
				FOnInfo(this);
		}
		
		public TElPGPUnenvelopingStream():base()
		{
			unchecked
			{
				FLiteral = null;
				FProcessor = new SBPGPEntities.TElPGPStreamProcessor();
			}
		}
		
		public virtual void  Dispose()
		{
			object __folding_temp_6 = FProcessor;
			SBUtils.__Global.FreeAndNil(ref __folding_temp_6);
			FProcessor = __folding_temp_6 as SBPGPEntities.TElPGPStreamProcessor;
			object __folding_temp_7 = FLiteral;
			SBUtils.__Global.FreeAndNil(ref __folding_temp_7);
			FLiteral = __folding_temp_7 as SBPGPEntities.TElPGPLiteral;
		}
		
		public override void  DataAvailable()
		{
			FProcessor.DataAvailable();
		}
		
		/// <summary>
		/// True when nothing is being decoded or the current entity has no bytes left.
		/// </summary>
		public bool DataCompleted()
		{
			if (FProcessor == null || FProcessor.CurrentEntity == null)
				return true;
			else
				return FProcessor.CurrentEntity.BytesLeft == 0;
		}
		
		public override TElPGPStream.MetaClass GetMetaClass()
		{
			return TElPGPUnenvelopingStream.MetaClass.instance;
		}
	}
}
