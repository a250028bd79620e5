/*
 * Turns streamed input into an OpenPGP message encrypted for passphrases and/or keyring keys.
 * Initialize does the setup. It picks or derives a session key and writes one session-key packet
 * per passphrase and per usable encryption key. It then sets up the cipher, puts the encrypted
 * random prefix in the internal buffer and starts the encrypted-data entity. After that, each
 * DataAvailable call reads up to 65536 bytes, and ProcessBlock encrypts each chunk into the
 * internal buffer, also hashing it when integrity protection is on. The entity pulls those bytes
 * through OnEntityRead and emits packet bytes through OnEntityWrite. FState 255 means finished and
 * stops further reading.
 */
namespace SBPGPStreams
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElPGPEncryptingStream : TElPGPStream, System.IDisposable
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
			
			public static TElPGPEncryptingStream.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			internal static readonly TElPGPEncryptingStream.MetaClass instance = new TElPGPEncryptingStream.MetaClass();
			
			public override System.Type  ActualType
			{
				get
				{
					return typeof(TElPGPEncryptingStream);
				}
			}
			
			public object  @new()
			{
				return (new TElPGPEncryptingStream());
			}
		}
		
		/// <summary>
		/// Source of recipients: each public key with an enabled, encryption-capable primary key or
		/// subkey gets a session-key packet. Dispose does not free it.
		/// </summary>
		public SBPGPKeys.TElPGPKeyring Keyring
		{
			get
			{
				return FKeyring;
			}
			set
			{
				TElPGPEncryptingStream self = this;
				self.SetKeyring(value);
			}
		}
		
		/// <summary>
		/// Each passphrase yields one passphrase-protected session-key packet. Exactly one
		/// passphrase and no keyring makes the message passphrase-only, with the session key
		/// derived from that passphrase.
		/// </summary>
		public SBStringList.TElStringList Passphrases
		{
			get
			{
				return FPassphrases;
			}
		}
		
		public bool IntegrityProtected
		{
			get
			{
				return FIntegrityProtected;
			}
			set
			{
				FIntegrityProtected = value;
			}
		}
		
		/// <summary>
		/// Identifier of the bulk data cipher; it also fixes the session key length and the block
		/// size used for the IV and the prefix.
		/// </summary>
		public int Algorithm
		{
			get
			{
				return FAlgorithm;
			}
			set
			{
				FAlgorithm = value;
			}
		}
		
		/// <summary>
		/// Cipher that wraps the session key under each passphrase-derived key, except in
		/// passphrase-only mode, where FAlgorithm is recorded instead.
		/// </summary>
		public int PassphraseAlgorithm
		{
			get
			{
				return FPassphraseAlgorithm;
			}
			set
			{
				FPassphraseAlgorithm = value;
			}
		}
		
		/// <summary>
		/// Selects the key-derivation variant for passphrase packets; Initialize turns ptNone into
		/// ptLow.
		/// </summary>
		public SBPGPConstants.TSBPGPProtectionType Protection
		{
			get
			{
				return FProtection;
			}
			set
			{
				FProtection = value;
			}
		}
		
		protected internal SBPGPKeys.TElPGPKeyring FKeyring;
		
		protected internal SBStringList.TElStringList FPassphrases;
		
		protected internal SBPGPEntities.TElPGPSymmetricallyEncrypted FSymEnc;
		
		/// <summary>
		/// Receives each read in DataAvailable; allocated at 65536 bytes to match the size
		/// requested there.
		/// </summary>
		protected internal byte[] FReadBuffer;
		
		protected internal bool FIntegrityProtected;
		
		protected internal int FAlgorithm;
		
		protected internal int FPassphraseAlgorithm;
		
		protected internal SBPGPConstants.TSBPGPProtectionType FProtection;
		
		protected internal SBSymmetricCrypto.TElSymmetricCrypto FEncryptionCrypto;
		
		/// <summary>
		/// Created only when integrity protection is on; it accumulates the plaintext prefix and
		/// every data chunk until FlushMDC.
		/// </summary>
		protected internal SBHashFunction.TElHashFunction FHashFunction;
		
		protected internal void  SetKeyring(SBPGPKeys.TElPGPKeyring Value)
		{
			FKeyring = Value;
		}
		
		/// <summary>
		/// Steps run in a fixed order: session-key packets go to output before the encrypted-data
		/// entity starts, and the cipher must exist before the prefix is encrypted. Throws when
		/// there is neither a keyring nor a passphrase, or when no packet was written at all.
		/// </summary>
		protected override void  Initialize()
		{
			byte[] SessionKey = null;
			byte[] EncryptedKey = null;
			byte[] TmpSalt = null;
			try
			{
				int PacketCount = 0;
				if ((FKeyring == null) && (FPassphrases.Count == 0))
					throw new SBPGPExceptions.EElPGPEncryptionStreamException("No suitable OpenPGP public key for encryption found");
				
				bool SymOnly = (FPassphrases.Count == 1) && (FKeyring == null);
				SBUtils.__Global.SBRndSeedTime();
				if (FProtection == SBPGPConstants.TSBPGPProtectionType.ptNone)
					FProtection = SBPGPConstants.TSBPGPProtectionType.ptLow;
				
				// A random session key sized for the data cipher; in passphrase-only mode it is
				// instead derived from the passphrase inside the loop.
				if (!SymOnly)
				{
					int KeySize = SBPGPUtils.__Global.SKGetKeySize(FAlgorithm);
					SBUtils.__Global.SetLength(ref SessionKey, KeySize);
					SBUtils.__Global.SBRndGenerate(ref SessionKey, KeySize);
				}
				
				// write the passphrase-protected session key packets
				FState = 0;
				
				int i;
				int stop;
				i = 0;
				stop = FPassphrases.Count - 1;
				if (i <= stop)
				{
					stop++;
					do 
					{
						SBPGPEntities.TElPGPSymmetricKeyEncryptedSessionKeyEntity SymEntity = new SBPGPEntities.TElPGPSymmetricKeyEncryptedSessionKeyEntity();
						SymEntity.OldPacket = FUseOldPackets;
						SymEntity.SymmetricAlgorithm = SymOnly ? FAlgorithm : FPassphraseAlgorithm;
						// Salted variants draw a fresh 8-byte random salt per packet, so two
						// packets for the same passphrase still derive different keys; ptHigh also
						// sets the encoded iteration count.
						switch (FProtection)
						{
							
							case SBPGPConstants.TSBPGPProtectionType.ptLow: 
								SymEntity.S2K.S2KType = 0;
								SymEntity.S2K.HashAlgorithm = 2;
								break;

							case SBPGPConstants.TSBPGPProtectionType.ptNormal: 
								SymEntity.S2K.S2KType = 1;
								SBUtils.__Global.SetLength(ref TmpSalt, 8);
								SBUtils.__Global.SBRndGenerate(ref TmpSalt, 8);
								SBUtils.__Global.Move(TmpSalt, 0, SymEntity.S2K.Salt, 0, 8);
								break;

							case SBPGPConstants.TSBPGPProtectionType.ptHigh: 
								SymEntity.S2K.S2KType = 3;
								SBUtils.__Global.SetLength(ref TmpSalt, 8);
								SBUtils.__Global.SBRndGenerate(ref TmpSalt, 8);
								SBUtils.__Global.Move(TmpSalt, 0, SymEntity.S2K.Salt, 0, 8);
								SymEntity.S2K.Count = 96;  // = 65536
								break;

						}
						SymEntity.S2K.HashAlgorithm = 2;
						
						// Passphrase-only mode carries no wrapped key, because the derived key is
						// the session key itself; the loop runs once here since the count is 1.
						if (SymOnly)
						{
							SymEntity.EncryptedKey = SBUtils.__Global.EmptyBuffer;
							SessionKey = SymEntity.S2K.GetSymmetricKey(FPassphrases[0], SBPGPUtils.__Global.SKGetKeySize(FAlgorithm));
						}
						else
						{
							// Derived key sized for the passphrase cipher; it is zeroed right
							// after it wraps the session key.
							EncryptedKey = SymEntity.S2K.GetSymmetricKey(FPassphrases[i], SBPGPUtils.__Global.SKGetKeySize(FPassphraseAlgorithm));
							SymEntity.EncryptedKey = EncryptWithPassphraseKey(SessionKey, EncryptedKey);
							SBUtils.__Global.FillChar(EncryptedKey, (EncryptedKey != null)?EncryptedKey.Length:0, (byte) (0), 0);
						}
						
						// Saving synchronously writes the packet straight to output through
						// OnEntityWrite.
						SymEntity.OnWrite += new SBPGPEntities.TSBPGPWriteEvent(OnEntityWrite);
						SymEntity.AsyncMode = false;
						SymEntity.Save(null, null);
						PacketCount++;
						i++;
					}
					while (i != stop);
				}
				
				
				// Plaintext for public-key wrapping: algorithm byte, session key, then a
				// big-endian 16-bit checksum; a 16-byte key gives 19 bytes.
				if ((!SymOnly) && (FKeyring != null))
				{
					SBUtils.__Global.SetLength(ref EncryptedKey, ((SessionKey != null)?SessionKey.Length:0) + 3);
					EncryptedKey[0] = (byte) (FAlgorithm);
					SBUtils.__Global.Move(SessionKey, 0, EncryptedKey, 1, (SessionKey != null)?SessionKey.Length:0);
					
					// Sum of the key bytes, wrapping at 16 bits; bytes 0xFF and 0x02 give 0x0101,
					// stored as 0x01, 0x01.
					ushort ChkSum = 0;
					
					int i1;
					int stop1;
					i1 = 0;
					stop1 = ((SessionKey != null)?SessionKey.Length:0) - 1;
					if (i1 <= stop1)
					{
						stop1++;
						do 
						{
							ChkSum += SessionKey[i1];
							i1++;
						}
						while (i1 != stop1);
					}
					
					EncryptedKey[EncryptedKey.Length - 2] = (byte) (ChkSum >> 8);
					EncryptedKey[EncryptedKey.Length - 1] = (byte) (ChkSum & 255);
					
					System.Collections.ArrayList PubKeys = new System.Collections.ArrayList();
					try
					{
						int stop2;
						i = 0;
						stop2 = FKeyring.PublicCount - 1;
						if (i <= stop2)
						{
							stop2++;
							do 
							{
								// CollectEncryptionKeys clears and refills PubKeys for each
								// keyring entry, so a key with two enabled encryption subkeys
								// produces two packets.
								CollectEncryptionKeys(FKeyring[i], PubKeys);
								
								int i2;
								int stop3;
								i2 = 0;
								stop3 = PubKeys.Count - 1;
								if (i2 <= stop3)
								{
									stop3++;
									do 
									{
										SBPGPKeys.TElPGPCustomPublicKey SubKey = ((SBPGPKeys.TElPGPCustomPublicKey) (PubKeys[i2]));

										SBPGPEntities.TElPGPPublicKeyEncryptedSessionKeyEntity PKEnc = new SBPGPEntities.TElPGPPublicKeyEncryptedSessionKeyEntity();
										PKEnc.OldPacket = FUseOldPackets;
										PKEnc.KeyID = SubKey.KeyID();
										PKEnc.PublicKeyAlgorithm = SubKey.PublicKeyAlgorithm;
										PKEnc.EncryptedKey = EncryptWithPublicKey(EncryptedKey, SubKey);
										PKEnc.OnWrite += new SBPGPEntities.TSBPGPWriteEvent(OnEntityWrite);
										PKEnc.AsyncMode = false;
										PKEnc.Save(null, null);
										PacketCount++;
										i2++;
									}
									while (i2 != stop3);
								}
								i++;
							}
							while (i != stop2);
						}
					}
					finally
					{
						object __folding_temp_20 = PubKeys;
						SBUtils.__Global.FreeAndNil(ref __folding_temp_20);
						PubKeys = __folding_temp_20 as System.Collections.ArrayList;
					}
				}
				
				
				// Reached when there are no passphrases and no keyring key has an enabled,
				// encryption-capable key or subkey.
				if (PacketCount == 0)
					throw new SBPGPExceptions.EElPGPEncryptionStreamException("No suitable OpenPGP public key for encryption found");
				
				// EncryptedKey is reused as an all-zero IV one cipher block long. Any previous
				// cipher is released before a new one is built from the session key, which is then
				// zeroed.
				int AlgSize = SBPGPUtils.__Global.SKGetBlockSize(FAlgorithm);
				SBUtils.__Global.SetLength(ref EncryptedKey, AlgSize);
				SBUtils.__Global.FillChar(EncryptedKey, (EncryptedKey != null)?EncryptedKey.Length:0, (byte) 0, 0);
				if (FEncryptionCrypto != null)
					SBPGPUtils.__Global.SymmetricFinalize(ref FEncryptionCrypto);
				SBPGPUtils.__Global.SymmetricInitialize(FAlgorithm, ref FEncryptionCrypto, SessionKey, EncryptedKey);
				SBUtils.__Global.FillChar(SessionKey, (SessionKey != null)?SessionKey.Length:0, (byte) 0, 0);
				
				
				// writing symmetric key encrypted data packet PRE
				SBUtils.__Global.SBRndGenerate(ref EncryptedKey, AlgSize);
				SBUtils.__Global.SetLength(ref EncryptedKey, AlgSize + 2);
				EncryptedKey[AlgSize] = EncryptedKey[AlgSize - 2];
				EncryptedKey[AlgSize + 1] = EncryptedKey[AlgSize - 1];
				int TotalLen;
				// With integrity protection, the cipher runs on continuously from the prefix into
				// the data, and the hash starts over the plaintext prefix.
				if (FIntegrityProtected)
				{
					FEncryptionCrypto.InitializeEncryption();
					TotalLen = AlgSize + 2;
					SBUtils.__Global.SetLength(ref SessionKey, TotalLen);
					FEncryptionCrypto.EncryptUpdate(EncryptedKey, 0, AlgSize + 2, ref SessionKey, 0, ref TotalLen);
					if (FHashFunction != null)
						SBPGPMD.__Global.MDFinalize(ref FHashFunction);
					SBPGPMD.__Global.MDInitialize(ref FHashFunction, 2);
					FHashFunction.Update(EncryptedKey, 0, AlgSize + 2);
				}
				else
				{
					// Without integrity protection, the prefix is encrypted in one call. The IV is
					// then reset to ciphertext bytes 2 through AlgSize+1 and encryption restarts;
					// with an 8-byte block that is bytes 2..9.
					TotalLen = AlgSize + 2;
					SBUtils.__Global.SetLength(ref SessionKey, TotalLen);
					FEncryptionCrypto.Encrypt(EncryptedKey, 0, AlgSize + 2, ref SessionKey, 0, ref TotalLen);
					FEncryptionCrypto.KeyMaterial.IV = SBUtils.__Global.Copy(SessionKey, 2, AlgSize);
					FEncryptionCrypto.InitializeEncryption();
				}
				// The encrypted prefix waits in the internal buffer until the data entity pulls it
				// through OnEntityRead.
				WriteToInternalBuffer(SessionKey, 0, TotalLen);
				object __folding_temp_22 = FSymEnc;
				SBUtils.__Global.FreeAndNil(ref __folding_temp_22);
				FSymEnc = __folding_temp_22 as SBPGPEntities.TElPGPSymmetricallyEncrypted;
				
				// The entity runs asynchronously: it reads buffered ciphertext via OnEntityRead,
				// writes packet bytes via OnEntityWrite and reports completion via OnEntityFinish.
				FSymEnc = new SBPGPEntities.TElPGPSymmetricallyEncrypted();
				FSymEnc.OldPacket = FUseOldPackets;
				FSymEnc.OnRead += new SBPGPEntities.TSBPGPReadEvent(OnEntityRead);
				FSymEnc.OnWrite += new SBPGPEntities.TSBPGPWriteEvent(OnEntityWrite);
				FSymEnc.OnFinish += new SBUtils.TNotifyEvent(OnEntityFinish);
				FSymEnc.OnTemporaryStream += new SBPGPEntities.TSBPGPTemporaryStreamEvent(OnEntityTempStream);
				FSymEnc.IntegrityProtected = FIntegrityProtected;
				FSymEnc.AsyncMode = true;
				FSymEnc.OldPacket = this.UseOldPackets;
				FSymEnc.WriteFixedLength = this.UseOldPackets;
				
				((SBPGPEntities.TElPGPStreamingEntity) FSymEnc).Save(null, null);
				// State 1 marks that the encrypted-data packet has started; 0 held while the
				// session-key packets were written.
				FState = 1;
			}
			finally
			{
				SessionKey = null;
				EncryptedKey = null;
				TmpSalt = null;
			}
		}
		
		/// <summary>
		/// Encrypts Size bytes from the start of Buffer. FTempBuffer grows to the largest chunk
		/// seen and never shrinks. On the final chunk of an integrity-protected stream, the trailer
		/// is appended before the entity is pumped.
		/// </summary>
		protected override void  ProcessBlock(byte[] Buffer, int Index, int Size)
		{
			TElPGPEncryptingStream self = this;
			int TotalLen = Size;
			if (FTempBufferSize < TotalLen)
			{
				SBUtils.__Global.SetLength(ref FTempBuffer, TotalLen);
				FTempBufferSize = (uint) TotalLen;
			}
			if (FIntegrityProtected)
				FHashFunction.Update(Buffer, 0, Size);
			FEncryptionCrypto.EncryptUpdate(Buffer, 0, Size, ref FTempBuffer, 0, ref TotalLen);
			self.WriteToInternalBuffer(FTempBuffer, 0, TotalLen);
			if (((FLastChunk) && (FIntegrityProtected)))
				self.FlushMDC();
			
			// Pumps the entity until the internal buffer drains; the FSymEnc test matters because
			// OnEntityFinish can free it mid-loop.
			if (FSymEnc != null)
			{
				do
					FSymEnc.DataAvailable();
				while (((FBuffer != null)?FBuffer.Length:0) > 0 && FSymEnc != null);
			}
		}
		
		protected override void  NFinalize()
		{
			object __folding_temp_24 = FSymEnc;
			SBUtils.__Global.FreeAndNil(ref __folding_temp_24);
			FSymEnc = __folding_temp_24 as SBPGPEntities.TElPGPSymmetricallyEncrypted;
		}
		
		/// <summary>
		/// Builds a 22-byte trailer: two header bytes, the second equal to the 20-byte digest
		/// length, then the digest. The hash is cloned and only the clone is finalized, so
		/// FHashFunction stays open; at most 20 digest bytes are copied.
		/// </summary>
		protected internal void  FlushMDC()
		{
			byte[] Packet = null;
			byte[] EncryptedPacket = null;
			byte[] Digest = null;
			try
			{
				SBUtils.__Global.SetLength(ref Packet, 22);
				SBUtils.__Global.SetLength(ref EncryptedPacket, 22);
				SBUtils.__Global.SetLength(ref Digest, 0);
				Packet[0] = 211;
				Packet[1] = 20;
				FHashFunction.Update(Packet, 0, 2);
				SBHashFunction.TElHashFunction HashCopy = FHashFunction.Clone();
				Digest = SBPGPMD.__Global.MDFinalize(ref HashCopy);
				SBUtils.__Global.Move(Digest, 0, Packet, 2, (int) SBUtils.__Global.Min(20L, (long) ((Digest != null)?Digest.Length:0)));
				FHashFunction.Update(Packet, 0, 2);
				int EncryptedLen = (EncryptedPacket != null)?EncryptedPacket.Length:0;
				// Encrypted with the running cipher so it continues the data stream, then pumped
				// until the internal buffer is empty.
				FEncryptionCrypto.EncryptUpdate(Packet, 0, (Packet != null)?Packet.Length:0, ref EncryptedPacket, 0, ref EncryptedLen);
				WriteToInternalBuffer(EncryptedPacket, 0, EncryptedLen);
				while (((FBuffer != null)?FBuffer.Length:0) > 0)
					FSymEnc.DataAvailable();
			}
			finally
			{
				Packet = null;
				EncryptedPacket = null;
				Digest = null;
			}
		}
		
		/// <summary>
		/// Gives the entity up to MaxSize bytes from the front of FBuffer and shifts the rest down.
		/// With 100 bytes buffered and MaxSize 64, Written is 64, 36 bytes remain and Last is
		/// false. Last is set only once the buffer empties and the final input chunk has been read.
		/// </summary>
		protected internal void  OnEntityRead(object Sender, object UserData, ref byte[] Buffer, int MaxSize, ref int Written, ref bool Last)
		{
			int BufferLen = (FBuffer != null)?FBuffer.Length:0;
			Written = (int) SBUtils.__Global.Min((long) BufferLen, (long) MaxSize);
			SBUtils.__Global.Move(FBuffer, 0, Buffer, 0, Written);
			SBUtils.__Global.Move(FBuffer, Written, FBuffer, 0, BufferLen - Written);
			SBUtils.__Global.SetLength(ref FBuffer, BufferLen - Written);
			if (((FBuffer != null)?FBuffer.Length:0) == 0)
				Last = FLastChunk;
			else
				Last = false;
		}
		
		protected internal void  OnEntityWrite(object Sender, object UserData, byte[] Buffer, int Index, int Size)
		{
			WriteToOutput(Buffer, Index, Size);
		}
		
		/// <summary>
		/// Marks the stream finished so DataAvailable stops reading, releases the entity, raises
		/// OnFinish and then lets the next chained stream pull data.
		/// </summary>
		protected internal void  OnEntityFinish(object Sender)
		{
			FState = 255;
			NFinalize();
			if (FOnFinish != null)
				FOnFinish(this);
			if (FPassTo != null)
				FPassTo.DataAvailable();
		}
		
		/// <summary>
		/// Defaults are algorithm 3 for both ciphers, ptNormal protection and no integrity
		/// protection; the keyring stays null until set.
		/// </summary>
		public TElPGPEncryptingStream():base()
		{
			unchecked
			{
				FPassphrases = new SBStringList.TElStringList();
				FSymEnc = null;
				FIntegrityProtected = false;
				FAlgorithm = 3;
				FPassphraseAlgorithm = 3;
				FProtection = SBPGPConstants.TSBPGPProtectionType.ptNormal;
				FHashFunction = null;
				FEncryptionCrypto = null;
				SBUtils.__Global.SetLength(ref FReadBuffer, 65536);
			}
		}
		
		/// <summary>
		/// Releases the cipher, the hash, the data entity and the passphrase list, but not the
		/// keyring.
		/// </summary>
		public virtual void  Dispose()
		{
			if (FEncryptionCrypto != null)
				SBPGPUtils.__Global.SymmetricFinalize(ref FEncryptionCrypto);
			if (FHashFunction != null)
				SBPGPMD.__Global.MDFinalize(ref FHashFunction);
			
			object __folding_temp_35 = FSymEnc;
			SBUtils.__Global.FreeAndNil(ref __folding_temp_35);
			FSymEnc = __folding_temp_35 as SBPGPEntities.TElPGPSymmetricallyEncrypted;
			object __folding_temp_36 = FPassphrases;
			SBUtils.__Global.FreeAndNil(ref __folding_temp_36);
			FPassphrases = __folding_temp_36 as SBStringList.TElStringList;
		}
		
		/// <summary>
		/// Records whether the input reported its last chunk; ProcessBlock and OnEntityRead rely on
		/// this to end the stream. Does nothing once FState is 255.
		/// </summary>
		public override void  DataAvailable()
		{
			TElPGPEncryptingStream self = this;
			if (FState != 255)
			{
				bool Last = false;
				int Count = self.ReadFromInput(ref FReadBuffer, 65536, ref Last);
				FLastChunk = Last;
				
				ProcessBlock(FReadBuffer, 0, Count);
			}
		}
		
		public override TElPGPStream.MetaClass GetMetaClass()
		{
			return TElPGPEncryptingStream.MetaClass.instance;
		}
		
		/// <summary>
		/// Wraps the algorithm byte plus the session key with the passphrase cipher under an
		/// all-zero, one-block IV; output length equals input, so a 16-byte key gives 17 bytes.
		/// Returns null when no cipher instance is created.
		/// </summary>
		private byte[] EncryptWithPassphraseKey(byte[] SessionKey, byte[] PassphraseKey)
		{
			SBSymmetricCrypto.TElSymmetricCrypto Crypto = null;
			byte[] DecryptedKey = null;
			byte[] IV = null;
			byte[] Result = null;
			try
			{
				SBUtils.__Global.SetLength(ref IV, SBPGPUtils.__Global.SKGetBlockSize(FPassphraseAlgorithm));
				SBUtils.__Global.FillChar(IV, (IV != null)?IV.Length:0, (byte) 0, 0);
				SBPGPUtils.__Global.SymmetricInitialize(FPassphraseAlgorithm, ref Crypto, PassphraseKey, IV);
				if (Crypto != null)
				{
					SBUtils.__Global.SetLength(ref DecryptedKey, ((SessionKey != null)?SessionKey.Length:0) + 1);
					DecryptedKey[0] = (byte) (FAlgorithm);
					SBUtils.__Global.Move(SessionKey, 0, DecryptedKey, 1, (((DecryptedKey != null)?DecryptedKey.Length:0)) - 1);
					int ResultSize = (DecryptedKey != null)?DecryptedKey.Length:0;
					SBUtils.__Global.SetLength(ref Result, ResultSize);
					Crypto.Encrypt(DecryptedKey, 0, (DecryptedKey != null)?DecryptedKey.Length:0, ref Result, 0, ref ResultSize);
					SBPGPUtils.__Global.SymmetricFinalize(ref Crypto);
				}
				else
					Result = null;
			}
			finally
			{
				DecryptedKey = null;
				IV = null;
			}
			return Result;
		}
		
		private SBPGPUtils.TSBPGPEncryptedSymmetricKey EncryptWithPublicKey(byte[] SessionKey, SBPGPKeys.TElPGPCustomPublicKey Key)
		{
			return Key.Encrypt(SessionKey);
		}
		
		/// <summary>
		/// Returns the primary key if it is enabled and encryption-capable, else the first such
		/// subkey, else null.
		/// </summary>
		private SBPGPKeys.TElPGPCustomPublicKey FindEncryptionKey(SBPGPKeys.TElPGPPublicKey Key)
		{
			SBPGPKeys.TElPGPCustomPublicKey Result;
			if (SBPGPUtils.__Global.IsPublicKeyEncryptionAlgorithm(Key.PublicKeyAlgorithm) && Key.Enabled)
				Result = Key;
			else
			{
				Result = null;
				
				int i;
				int stop;
				i = 0;
				stop = Key.SubkeyCount - 1;
				if (i <= stop)
				{
					stop++;
					do 
					{
						if (SBPGPUtils.__Global.IsPublicKeyEncryptionAlgorithm(Key[i].PublicKeyAlgorithm) && Key[i].Enabled)
						{
							Result = Key[i];
							break;
						}
						i++;
					}
					while (i != stop);
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Unlike FindEncryptionKey, this collects every qualifying key: the primary key first,
		/// then the subkeys in order.
		/// </summary>
		private void  CollectEncryptionKeys(SBPGPKeys.TElPGPPublicKey Key, System.Collections.ArrayList List)
		{
			List.Clear();
			
			if (SBPGPUtils.__Global.IsPublicKeyEncryptionAlgorithm(Key.PublicKeyAlgorithm) && Key.Enabled)
				List.Add(Key);
			
			int i;
			int stop;
			i = 0;
			stop = Key.SubkeyCount - 1;
			if (i <= stop)
			{
				stop++;
				do 
				{
					if (SBPGPUtils.__Global.IsPublicKeyEncryptionAlgorithm(Key[i].PublicKeyAlgorithm) && Key[i].Enabled)
						List.Add(Key[i]);
					i++;
				}
				while (i != stop);
			}
		}
	}
}
