/*
 * Decrypts an OpenPGP encrypted message as a push stream. A TElPGPStreamProcessor parses packets
 * and calls back into OnProcessorPacket for each header and OnProcessorWrite for body bytes.
 * Session-key packets are collected in FPKESKEntities and FSKESKEntities until the encrypted data
 * packet arrives. That packet moves FState to 3, so its body is buffered in FCFBPrefix until
 * InitializeDecryption can find a key that passes the quick check; then FState becomes 2 and
 * ciphertext is decrypted straight into WriteDecryptedData. For integrity-protected data the last
 * 22 plaintext bytes are held back and checked against a running hash in NFinalize when the
 * processor finishes.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using SBPGPKeys;
using SBPGPConstants;
using SBPGPEntities;
using SBUtils;
using SBRSA;
using SBHashFunction;
using SBPGPMD;
using SBPGPExceptions;
using SBSHA2;
using SBPGPUtils;
using SBCustomCertStorage;
using SBX509;
using SBASN1;
using SBSymmetricCrypto;
using SBConstants;
using static SBUtils.__Global;
using static SBPGPUtils.__Global;
using static SBPGPMD.__Global;

namespace SBPGPStreams
{
    /// <summary>
    /// FState values used here: 0 before the first DataAvailable, 1 while session-key packets are
    /// parsed, 3 while the encrypted prefix is buffered, 2 while decrypting, and 255 after
    /// finishing.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
    public class TElPGPDecryptingStream : TElPGPStream, IDisposable
    {
        /// <summary>
        /// Packet tags handled by OnProcessorPacket; a marker packet is skipped, and any tag not
        /// listed here makes it throw.
        /// </summary>
        private const byte BY_PACKET_PUBLIC_KEY_ENCRYPTED_SESSION_KEY = 1;
        private const byte BY_PACKET_SYMMETRIC_KEY_ENCRYPTED_SESSION_KEY = 3;
        private const byte BY_PACKET_SYMMETRICALLY_ENCRYPTED = 9;
        private const byte BY_PACKET_MARKER = 10;
        private const byte BY_PACKET_SYMMETRICALLY_ENCRYPTED_AND_INTEGRITY_PROTECTED = 18;

        protected internal TElPGPKeyring FKeyring;
        /// <summary>
        /// Entity created for the encrypted data packet; InitializeDecryption reads its Version,
        /// and NFinalize frees it.
        /// </summary>
        protected internal TElPGPSymmetricallyEncrypted FSymEnc;
        protected internal bool FIntegrityProtected;
        /// <summary>
        /// Cipher algorithm number of the session key that passed the quick check, set just before
        /// the body decrypter is created.
        /// </summary>
        protected internal int FAlgorithm;
        /// <summary>
        /// Set by how the session key was unlocked: ptNormal for a secret key, or from the S2K type
        /// of the matching passphrase packet.
        /// </summary>
        protected internal TSBPGPProtectionType FProtection;
        protected internal TElPGPStreamProcessor FStreamProcessor;
        protected internal TSBPGPPassphraseEvent FOnPassphrase;
        protected internal TSBPGPKeyPassphraseEvent FOnKeyPassphrase;
        protected internal TSBPGPKeyIDsEvent FOnKeyIDs;
        protected internal TNotifyEvent FOnDecryptionStart;
        /// <summary>
        /// Body bytes of the encrypted data packet, buffered while FState is 3; the first block
        /// size plus two bytes are the encrypted random prefix used for the key check, and anything
        /// after them is ciphertext still to be decrypted.
        /// </summary>
        protected internal byte[] FCFBPrefix;
        /// <summary>
        /// Decrypts the body once a key is found; it is created by InitializeDecryption(Alg, Key)
        /// and released in Dispose.
        /// </summary>
        protected internal TElSymmetricCrypto FDecryptionCrypto;
        /// <summary>
        /// Running hash over the plaintext, including the decrypted random prefix; it is used only
        /// for integrity-protected data.
        /// </summary>
        protected internal TElHashFunction FHashFunction;
        /// <summary>
        /// Holds back up to 22 of the latest plaintext bytes; at the end they must be the integrity
        /// trailer checked in NFinalize.
        /// </summary>
        protected internal byte[] FProtCache;
        /// <summary>
        /// True when at least one symmetric-key session packet existed, including the one
        /// synthesized for data that has no session packets.
        /// </summary>
        protected internal bool FSymmetricallyEncrypted;
        /// <summary>
        /// Tag of the most recent packet header, read by OnProcessorPacketProcessed to tell when
        /// the encrypted data packet is done.
        /// </summary>
        protected internal byte FLastPacket;
        /// <summary>
        /// Set once the encrypted data packet has been processed; it forces the key search even
        /// with a short prefix and stops forwarding DataAvailable.
        /// </summary>
        protected internal bool FNoMoreData;
        /// <summary>
        /// Called from Initialize and Dispose, so a reused stream starts without session-key
        /// packets from an earlier message.
        /// </summary>
        protected internal void  ClearESK()
        {
            FSKESKEntities.Clear();
            FPKESKEntities.Clear();
        }
        
        protected internal void  SetKeyring(TElPGPKeyring Value)
        {
            FKeyring = Value;
        }
        
        /// <summary>
        /// Asked for a message passphrase in each round of the symmetric-key search; setting
        /// BadPassphrase stops the rounds.
        /// </summary>
        public event TSBPGPPassphraseEvent OnPassphrase
        {
            add
            {
                FOnPassphrase = (TSBPGPPassphraseEvent) Delegate.Combine(FOnPassphrase, value);
            }

            remove
            {
                FOnPassphrase = (TSBPGPPassphraseEvent) Delegate.Remove(FOnPassphrase, value);
            }
        }
        
        /// <summary>
        /// Asked for a secret key's passphrase when that key is protected and not yet unlocked;
        /// setting BadPassphrase gives up on that key.
        /// </summary>
        public event TSBPGPKeyPassphraseEvent OnKeyPassphrase
        {
            add
            {
                FOnKeyPassphrase = (TSBPGPKeyPassphraseEvent) Delegate.Combine(FOnKeyPassphrase, value);
            }

            remove
            {
                FOnKeyPassphrase = (TSBPGPKeyPassphraseEvent) Delegate.Remove(FOnKeyPassphrase, value);
            }
        }
        
        /// <summary>
        /// Receives the key IDs of all public-key session packets when the encrypted data packet
        /// starts, before any key is tried.
        /// </summary>
        public event TSBPGPKeyIDsEvent OnKeyIDs
        {
            add
            {
                FOnKeyIDs = (TSBPGPKeyIDsEvent) Delegate.Combine(FOnKeyIDs, value);
            }

            remove
            {
                FOnKeyIDs = (TSBPGPKeyIDsEvent) Delegate.Remove(FOnKeyIDs, value);
            }
        }
        
        /// <summary>
        /// Raised once the session key is verified and the body decrypter is ready, before any
        /// plaintext is written.
        /// </summary>
        public event TNotifyEvent OnDecryptionStart
        {
            add
            {
                FOnDecryptionStart = (TNotifyEvent) Delegate.Combine(FOnDecryptionStart, value);
            }

            remove
            {
                FOnDecryptionStart = (TNotifyEvent) Delegate.Remove(FOnDecryptionStart, value);
            }
        }

/// <summary>
/// Returns to state 0 and drops the buffered prefix, the held-back trailer and the collected
/// session-key packets, so the next DataAvailable starts a fresh message.
/// </summary>
protected override void Initialize()
        {
            FState = 0;
            ClearESK();
            SetLength(ref FCFBPrefix, 0);
            SetLength(ref FProtCache, 0);
        }
        
        /// <summary>
        /// Receives body bytes of the encrypted data packet. In state 3 they are appended to
        /// FCFBPrefix until the key search can run; in state 2 they are decrypted and passed on; in
        /// any other state they are dropped.
        /// </summary>
        protected override void ProcessBlock(byte[] Buffer, int Index, int Size)
        {
            int i; int LengthBytes;
            
            if (FState == 3)
            {
                i = ((FCFBPrefix == null)? 0 : FCFBPrefix.Length);
                SetLength(ref FCFBPrefix, i + Size);
                
                Move(Buffer, Index, FCFBPrefix, i, Size);
                
                // Example: with a 16-byte block cipher the search waits for 18 bytes. If the
                // packet ends first, FNoMoreData makes it run anyway, and VerifyKey throws on the
                // short prefix, which the key search counts as a failed match.
                if (HasDataForDecryption() || FNoMoreData)
                {
                    if (InitializeDecryption())
                    {
                        // State 2 is set before the leftover bytes are decrypted, so blocks that
                        // arrive later go straight to the decrypter.
                        FState = 2;
                        
                        // InitializeDecryption has already removed the random prefix, so what
                        // remains in FCFBPrefix is body ciphertext that arrived in the same
                        // writes.
                        LengthBytes = ((FCFBPrefix == null)? 0 : FCFBPrefix.Length);
                        
                        // FTempBuffer is only grown, never shrunk, so its size follows the largest
                        // block seen so far.
                        if (FTempBufferSize < LengthBytes)
                        {
                            SetLength(ref FTempBuffer, LengthBytes);
                            FTempBufferSize = (uint) LengthBytes;
                        }
                        // DecryptUpdate continues from the cipher state left by
                        // InitializeDecryption(Alg, Key), so these leftover bytes must be
                        // decrypted before any later block.
                        FDecryptionCrypto.DecryptUpdate(FCFBPrefix, 0, LengthBytes, ref FTempBuffer, 0, ref LengthBytes);
                        /* pass through the decrypter to decrypt remaining data waiting in queue */
                        WriteDecryptedData(FTempBuffer, 0, LengthBytes);
                        SetLength(ref FCFBPrefix, 0);
                    }
                    else
                        throw new EElPGPDecryptionStreamException("No appropriate OpenPGP secret key for decryption found");
                }
            }
            else
            {
                if (FState == 2)
                {
                    // LengthBytes goes in as the input size and comes back as the number of
                    // plaintext bytes written to FTempBuffer.
                    LengthBytes = Size;
                    
                    if (FTempBufferSize < LengthBytes)
                    {
                        SetLength(ref FTempBuffer, LengthBytes);
                        FTempBufferSize = (uint) LengthBytes;
                    }
                    FDecryptionCrypto.DecryptUpdate(Buffer, Index, LengthBytes, ref FTempBuffer, 0, ref LengthBytes);
                    WriteDecryptedData(FTempBuffer, 0, LengthBytes);
                }
            }
        }
        
        /// <summary>
        /// Runs when the processor finishes: it verifies the integrity trailer if the data is
        /// protected, then frees FSymEnc.
        /// </summary>
        protected override void NFinalize()
        {
            byte[] Hash = new byte[0];
            try
            {
                if (FIntegrityProtected)
                {
                    SetLength(ref Hash, 0);
                    // The trailer must be exactly 22 bytes, two fixed header bytes followed by a
                    // 20-byte hash; fewer bytes mean the plaintext ended before a full trailer.
                    if (((FProtCache == null)? 0 : FProtCache.Length) != 22)
                    {
                        throw new EElPGPIntegrityViolationException("Message was tampered");
                    }
                    if ((FProtCache[0] != 0xD3) || (FProtCache[1] != 0x14))
                    {
                        throw new EElPGPIntegrityViolationException("Message was tampered");
                    }
                    
                    // The hash already covers the decrypted prefix and every byte written out. The
                    // two header bytes are added last, and the result must equal the 20 stored
                    // bytes.
                    FHashFunction.Update(FProtCache, 0, 2);
                    Hash = MDFinalize(ref FHashFunction);
                    if (((Hash == null)? 0 : Hash.Length) != 20 || !CompareMem(Hash, 0, FProtCache, 2, 20))
                    {
                        throw new EElPGPIntegrityViolationException("Message was tampered");
                    }
                }
            }
            finally
            {
                Hash = null;
            }
            // FreeAndNil takes an object reference, so the field is passed through tmp0 and read
            // back afterwards.
            object tmp0 = FSymEnc;
            FreeAndNil(ref tmp0);
            FSymEnc = tmp0 as TElPGPSymmetricallyEncrypted;
        }
        
        /// <summary>
        /// Feeds the processor from the base stream's input function; Written stays unchanged when
        /// no input function is set.
        /// </summary>
        protected internal void  OnProcessorRead(object Sender, object UserData, ref byte[] Buffer, int MaxSize, ref int Written, ref bool Last)
        {
            if (FInputFunc != null)
            {
                Written = FInputFunc(ref Buffer, MaxSize, ref Last);
            }
        }
        
        /// <summary>
        /// Packet body bytes from the processor go to ProcessBlock, which uses FState to decide
        /// whether they are buffered, decrypted or dropped.
        /// </summary>
        protected internal void  OnProcessorWrite(object Sender, object UserData, byte[] Buffer, int Index, int Size)
        {
            ProcessBlock(Buffer, Index, Size);
        }
        
        /// <summary>
        /// Called for each packet header; it creates the entity the processor should fill and
        /// records the tag in FLastPacket.
        /// </summary>
        protected internal void  OnProcessorPacket(object Sender, byte PacketType, ref TElPGPEntity Entity, ref bool Stop)
        {
            MemoryStream PktStream;
            object tmp;
            byte[] buf = new byte[0];
            try
            {
                FLastPacket = PacketType;
                switch (PacketType)
                {
                    
                    case BY_PACKET_SYMMETRICALLY_ENCRYPTED : 
                    case BY_PACKET_SYMMETRICALLY_ENCRYPTED_AND_INTEGRITY_PROTECTED : 
                        // Encrypted data with no session-key packet at all gets a symmetric-key
                        // session packet built from a fixed six-byte constant, so the passphrase
                        // path still has an entry to try.
                        if (FPKESKEntities.Count == 0 && FSKESKEntities.Count == 0)
                        {
                            Entity = new TElPGPSymmetricKeyEncryptedSessionKeyEntity();
                            PktStream = new MemoryStream();
                            SetLength(ref buf, 6);
                            buf[0] = 0x8C; buf[1] = 0x04; buf[2] = 0x04; buf[3] = 0x01; buf[4] = 0x00; buf[5] = 0x01;
                            PktStream.Write(buf, 0, 6);
                            PktStream.Position = 0;
                            try
                            {
                                ((TElPGPSymmetricKeyEncryptedSessionKeyEntity) Entity).LoadFromStream(PktStream);
                            }
                            finally
                            {
                                tmp = PktStream;
                                FreeAndNil(ref tmp);
                                PktStream = tmp as MemoryStream;
                            }
                            FSKESKEntities.Add(Entity);
                        }
                        // From here the processor fills FSymEnc, and its body reaches ProcessBlock
                        // in state 3.
                        FSymEnc = new TElPGPSymmetricallyEncrypted();
                        Entity = FSymEnc;
                        FState = 3;
                        FIntegrityProtected = (PacketType == BY_PACKET_SYMMETRICALLY_ENCRYPTED_AND_INTEGRITY_PROTECTED);
                        // Key IDs are reported in the order the packets arrived; the array is
                        // empty when there were only symmetric-key packets.
                        FSymmetricallyEncrypted = (FSKESKEntities.Count > 0);
                        byte[][] KeyIDs = new byte[FPKESKEntities.Count][];
                        for (int LoopVar0 = 0, LoopVar1 = FPKESKEntities.Count - 1; LoopVar0 <= LoopVar1; LoopVar0++)
                        {
                            KeyIDs[LoopVar0] = (byte[]) ((TElPGPPublicKeyEncryptedSessionKeyEntity) FPKESKEntities[LoopVar0]).KeyID;
                        }
                        if (FOnKeyIDs != null)
                        {
                            FOnKeyIDs(this, KeyIDs);
                        }
                        break;
                    
                    
                    // Session-key entities are only collected here; they are used once the
                    // encrypted data starts, in InitializeDecryption.
                    case BY_PACKET_SYMMETRIC_KEY_ENCRYPTED_SESSION_KEY : 
                        Entity = new TElPGPSymmetricKeyEncryptedSessionKeyEntity();
                        FSKESKEntities.Add(Entity);
                        break;
                    
                    
                    case BY_PACKET_PUBLIC_KEY_ENCRYPTED_SESSION_KEY : 
                        Entity = new TElPGPPublicKeyEncryptedSessionKeyEntity();
                        FPKESKEntities.Add(Entity);
                        break;
                    
                    
                    case BY_PACKET_MARKER : 
                        break;
                    
                    
                    default: 
                        throw new EElPGPDecryptionStreamException("Unexpected packet");
                }
            }
            finally
            {
                buf = null;
            }
        }
        
        /// <summary>
        /// Parsing stops after the encrypted data packet: Continue becomes false and FNoMoreData
        /// becomes true.
        /// </summary>
        protected internal void  OnProcessorPacketProcessed(object Sender, TElPGPEntity Entity, ref bool Continue)
        {
            Continue = !(FLastPacket == BY_PACKET_SYMMETRICALLY_ENCRYPTED_AND_INTEGRITY_PROTECTED 
                         || FLastPacket == BY_PACKET_SYMMETRICALLY_ENCRYPTED);
            FNoMoreData = FLastPacket == BY_PACKET_SYMMETRICALLY_ENCRYPTED_AND_INTEGRITY_PROTECTED 
                          || FLastPacket == BY_PACKET_SYMMETRICALLY_ENCRYPTED;
            // If the packet body was shorter than HasDataForDecryption needs, the stream is still
            // in state 3; an empty block forces the key search with whatever is buffered.
            if (FNoMoreData && FState == 3)
            {
                ProcessBlock(EmptyBuffer, 0, 0);
            }
        }
        
        /// <summary>
        /// Order matters: the integrity check in NFinalize can throw before FState becomes 255 and
        /// before FOnFinish fires.
        /// </summary>
        protected internal void  OnProcessorFinish(object Sender)
        {
            NFinalize();
            
            FState = 255;
            
            if (FOnFinish != null)
            {
                FOnFinish(this);
            }
        }
        
        /// <summary>
        /// Passes plaintext to the output. For integrity-protected data it keeps the latest 22
        /// bytes in FProtCache, because the stream's last 22 bytes are the trailer and must not be
        /// written or hashed as data.
        /// </summary>
        protected internal void  WriteDecryptedData(byte[] Buffer, int Index, int Size)
        {
            int i;
            int j;

            if (FIntegrityProtected)
            {
                byte[] rawProtCache = FProtCache;
                if (rawProtCache == null)
                    i = 0;
                else
                    i = rawProtCache.Length;
                
                // Fewer than 22 bytes so far in total: everything stays in the cache and nothing
                // is written yet.
                if (i + Size < 22)
                {
                    SetLength(ref FProtCache, i + Size);
                    Move(Buffer, Index, FProtCache, i, Size);
                }
                else
                {
                    j = Index;
                    // First the cache is topped up to 22 bytes from the buffer, advancing j and
                    // shrinking Size. Example: a cache of 10 and Size 30 takes 12 bytes, leaving
                    // Size 18.
                    if (i < 22)
                    {
                        SetLength(ref FProtCache, 22);
                        Move(Buffer, j, FProtCache, i, 22 - i);
                        j += (22 - i);
                        Size -= (22 - i);
                    }
                    // i becomes the number of cache bytes to keep. Example: a full cache and Size
                    // 5 give i 17, so the oldest 5 cache bytes are written and hashed, the other
                    // 17 move to the front, no buffer bytes are written directly, and the 5 new
                    // bytes fill the end.
                    i = (int) Math.Max(22 - Size, 0);
                    WriteToOutput(FProtCache, 0, 22 - i);
                    FHashFunction.Update(FProtCache, 0, 22 - i);
                    Move(FProtCache, 22 - i, FProtCache, 0, i);
                    
                    // When Size is at least 22, i is 0: the whole cache is flushed, all but the
                    // last 22 buffer bytes are written and hashed, and those 22 become the new
                    // cache.
                    WriteToOutput(Buffer, j, Size - 22 + i);
                    FHashFunction.Update(Buffer, j, Size - 22 + i);
                    j += (Size - 22 + i);
                    Move(Buffer, j, FProtCache, i, 22 - i);
                }
            }
            else
                WriteToOutput(Buffer, Index, Size);
        }
        
        /// <summary>
        /// The session-key lists and the processor are created here and freed in Dispose; the
        /// cipher and hash are created later by InitializeDecryption(Alg, Key).
        /// </summary>
        public TElPGPDecryptingStream()
        {
            FStreamProcessor = new TElPGPStreamProcessor();
            FStreamProcessor.AsyncMode = true;
            FPKESKEntities = new TSBDisposableObjectList();
            FSKESKEntities = new TSBDisposableObjectList();
            FHashFunction = null;
            FDecryptionCrypto = null;
        }
        
        /// <summary>
        /// ClearESK runs while the lists still exist; then the cipher and hash, if a key search
        /// created them, are released before the lists and the processor are freed.
        /// </summary>
        public virtual void  Dispose()
        {
            object tmp;
            
            ClearESK();
            
            /* finalize resources */
            if (FDecryptionCrypto != null)
            {
                SymmetricFinalize(ref FDecryptionCrypto);
            }
            
            if (FHashFunction != null)
            {
                MDFinalize(ref FHashFunction);
            }
            
            tmp = FPKESKEntities;
            FreeAndNil(ref tmp);
            FPKESKEntities = tmp as TSBDisposableObjectList;
            
            tmp = FSKESKEntities;
            FreeAndNil(ref tmp);
            FSKESKEntities = tmp as TSBDisposableObjectList;
            
            tmp = FStreamProcessor;
            FreeAndNil(ref tmp);
            FStreamProcessor = tmp as TElPGPStreamProcessor;
            
            FCFBPrefix = null;
        }
        
        /// <summary>
        /// The first call wires the processor's callbacks to this stream, moves to state 1 and
        /// starts processing. Later calls forward the notification only until the encrypted data
        /// packet has been processed.
        /// </summary>
        public override void  DataAvailable()
        {
            if (FState == 0)
            {
                FStreamProcessor.FOnRead = new TSBPGPReadEvent(OnProcessorRead);
                FStreamProcessor.FOnPacket = new TSBPGPPacketEvent(OnProcessorPacket);
                FStreamProcessor.FOnWrite = new TSBPGPWriteEvent(OnProcessorWrite);
                FStreamProcessor.FOnFinish = new TNotifyEvent(OnProcessorFinish);
                FStreamProcessor.FOnPacketProcessed = new TSBPGPPacketProcessedEvent(OnProcessorPacketProcessed);
                FState = 1;
                FStreamProcessor.Process(null, null);
                /* no finalization is performed here */
            }
            else
            {
                if (!FNoMoreData)
                {
                    FStreamProcessor.DataAvailable();
                }
            }
        }

        #region Some more .NET-related declarations 

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public new class MetaClass : TElPGPStream.MetaClass
        {
            protected internal MetaClass()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return MetaClass.instance;
                }
            }
            internal new static readonly MetaClass instance = new MetaClass();
            public override System.Type ActualType
            {
                get
                {
                    return typeof(TElPGPDecryptingStream);
                }
            }

            public object @new()
            {
                return new TElPGPDecryptingStream();
            }
        }

        #endregion
        /// <summary>
        /// Returns the shared MetaClass instance rather than creating a new one.
        /// </summary>
        public override TElPGPStream.MetaClass GetMetaClass()
        {
            return TElPGPDecryptingStream.MetaClass.instance;
        }
        #region Utility routines
        
        /// <summary>
        /// Tests a candidate key without touching FDecryptionCrypto. It decrypts the first block
        /// size plus two bytes of FCFBPrefix with a zero IV in a temporary cipher and checks that
        /// the two check bytes repeat the last two bytes of the random block. Returns false when no
        /// cipher could be created and throws when the prefix is too short.
        /// </summary>
        private bool VerifyKey(int Alg, byte[] Key)
        {
            int BlockSize;
            byte[] vector = new byte[0];
            TElSymmetricCrypto TempCrypto = default(TElSymmetricCrypto);
            byte[] Buf = new byte[0];
            int InOutLen;
            
            try
            {
                BlockSize = SKGetBlockSize(Alg);
                
                if (((FCFBPrefix == null)? 0 : FCFBPrefix.Length) < BlockSize + 2)
                {
                    throw new EElPGPInternalException(string.Format("Internal exception {0}", new object[]{6}));
                }
                
                SetLength(ref vector, BlockSize);
                FillChar(vector, BlockSize, (byte) 0, 0);
                // The zero IV matches the one InitializeDecryption(Alg, Key) uses, so a key that
                // passes here passes there too.
                SymmetricInitialize(Alg, ref TempCrypto, Key, vector);

                if (TempCrypto != null)
                {
                    SetLength(ref Buf, BlockSize + 2);
                    SetLength(ref vector, BlockSize + 2);
                    Move(FCFBPrefix, 0, Buf, 0, BlockSize + 2);
                    // Example: with an 8-byte block, decrypted bytes 6 and 7 must equal bytes 8
                    // and 9.
                    InOutLen = BlockSize + 2;
                    TempCrypto.Decrypt(Buf, 0, BlockSize + 2, ref vector, 0, ref InOutLen);
                    SymmetricFinalize(ref TempCrypto);
                    /* verify at least one octet key checksum */
                    return ((vector[BlockSize - 2] == vector[BlockSize]) && (vector[BlockSize - 1] == vector[BlockSize + 1]));
                }
                else
                {
                    InOutLen = 0;
                }
            }
            finally
            {
                vector = null;
                Buf = null;
            }
            return false;
        }
        
        /// <summary>
        /// Sets up FDecryptionCrypto for the body. It decrypts the prefix and, if the quick check
        /// matches, starts the hash (integrity-protected) or restarts the cipher (plain encrypted
        /// data), then drops the prefix from FCFBPrefix so only body ciphertext remains.
        /// </summary>
        private bool InitializeDecryption(int Alg, byte[] Key)
        {
            bool Result = false;
            int BlockSize;
            byte[] Vector = new byte[0];

            try
            {
                Result = false;
                BlockSize = SKGetBlockSize(Alg);
                
                SetLength(ref Vector, BlockSize);
                FillChar(Vector, BlockSize, (byte) 0, 0);
				  
                // A cipher left from an earlier call is released before a new one replaces it.
                if (FDecryptionCrypto != null)
                    SymmetricFinalize(ref FDecryptionCrypto);

                SymmetricInitialize(Alg, ref FDecryptionCrypto, Key, Vector);

                FDecryptionCrypto.InitializeDecryption();

                SetLength(ref Vector, BlockSize + 2);
                int OutputSize = BlockSize + 2;
                FDecryptionCrypto.DecryptUpdate(FCFBPrefix, 0, BlockSize + 2, ref Vector, 0, ref OutputSize);
                if ((Vector[BlockSize - 2] == Vector[BlockSize]) && (Vector[BlockSize - 1] == Vector[BlockSize + 1]))
                {
                    Result = true;
                    if (FIntegrityProtected)
                    {
                        // Only version 1 of the integrity-protected packet is accepted; this is
                        // checked only after the key is known to match.
                        if (FSymEnc.Version != 1)
                        {
                            throw new EElPGPDecryptionStreamException("Unsupported version");
                        }
                        if (FHashFunction != null)
                            MDFinalize(ref FHashFunction);
                        // The hash starts with the decrypted prefix, because NFinalize expects the
                        // trailer hash to cover it too.
                        MDInitialize(ref FHashFunction, 2);
                        FHashFunction.Update(Vector, 0, BlockSize + 2);
                    }
                    else
                    {
                        // Without integrity protection the cipher is restarted with ciphertext
                        // bytes 2 through block size plus one as the IV, so the body is decrypted
                        // from the block boundary after the two check bytes.
                        FDecryptionCrypto.KeyMaterial.IV = SBUtils.__Global.Copy(FCFBPrefix, 2, BlockSize);
                        FDecryptionCrypto.InitializeDecryption();
                    }
                    // Example: with a 16-byte block and 25 buffered bytes, the first 18 are
                    // removed and 7 remain for ProcessBlock to decrypt.
                    Move(FCFBPrefix, BlockSize + 2, FCFBPrefix, 0, ((FCFBPrefix != null)? FCFBPrefix.Length : 0) - BlockSize - 2);
                    SetLength(ref FCFBPrefix, ((FCFBPrefix != null)? FCFBPrefix.Length : 0) - BlockSize - 2);
                }
                else {
                  // On a failed check the cipher is released and false is returned.
                  SymmetricFinalize(ref FDecryptionCrypto);
                  Result = false;
                }
            }
            finally
            {
                Vector = null;
            }
            return Result;
        }
        
        /// <summary>
        /// Decrypts a symmetric-key packet's encrypted session key with the passphrase-derived key
        /// and a zero IV; the result begins with an algorithm byte that the caller strips. Returns
        /// EmptyArray when no cipher could be created for Alg.
        /// </summary>
        private byte[] DecryptSessionKey(int Alg, byte[] EncryptedKey, byte[] Key)
        {
            byte[] Result;
            byte[] Vector = new byte[0];
            TElSymmetricCrypto TempCrypto =  default(TElSymmetricCrypto);
            int OutputSize;
            byte[] Buffer = new byte[0];

            try
            {
                SetLength(ref Vector, SKGetBlockSize(Alg));
                FillChar(Vector, (Vector == null)? 0 : Vector.Length, (byte) 0, 0);
				
                SymmetricInitialize(Alg, ref TempCrypto, Key, Vector);

                if (TempCrypto != null)
                {
                    OutputSize = (EncryptedKey == null)? 0 : EncryptedKey.Length;
                    SetLength(ref Buffer, OutputSize);
                    TempCrypto.Decrypt(EncryptedKey, 0, OutputSize, ref Buffer, 0, ref OutputSize);
                    SymmetricFinalize(ref TempCrypto);
                }
                else
                {
                    Buffer = EmptyArray;
                }
            }
            finally
            {
                Vector = null;
            }
            Result = Buffer; Buffer = null;
            return Result;
        }

        /// <summary>
        /// Searches for the session key: first through each public-key session packet whose key ID
        /// is in FKeyring, asking for that key's passphrase as needed, then through the
        /// symmetric-key packets with passphrases from FOnPassphrase. A candidate is accepted only
        /// if VerifyKey passes; the match then sets up FDecryptionCrypto and fires
        /// FOnDecryptionStart.
        /// </summary>
        private bool InitializeDecryption()
        {
            bool Result = false;
            TElPGPPublicKeyEncryptedSessionKeyEntity SKEntity;
            TElPGPSymmetricKeyEncryptedSessionKeyEntity SymETEntity;
            string PassPhrase = "";
            byte[] KeyID = new byte[8];
            TElPGPCustomSecretKey key = default(TElPGPCustomSecretKey);
            int StreamCipher;
            int KeySize;
            byte[] SessionKey = new byte[0];
            bool Again;
            bool BadPassphrase;
            bool Unsupported;
            byte[] DeciphKey = new byte[0];
            int UnSuppAlg;
            int w;
            try
            {
                Result = false;
                Unsupported = false;
                UnSuppAlg = - 1;
                
                SetLength(ref SessionKey, 0);
                StreamCipher = 0xFF;
                /* try to decrypt with user's private key */
                if (FKeyring != null)
                {
                    for (int LoopVar0 = 0, LoopVar1 = FPKESKEntities.Count - 1; LoopVar0 <= LoopVar1; LoopVar0++)
                    {
                        SKEntity = (TElPGPPublicKeyEncryptedSessionKeyEntity) FPKESKEntities[LoopVar0];
                        KeyID = (byte[]) SKEntity.KeyID;
                        // Packets for keys that are not in the keyring are skipped.
                        if (FKeyring.FindSecretKeyByID(KeyID, ref key, 0) <= 0)
                        {
                            continue;
                        }
                        Again = false;
                        // Each pass tries the key once. The loop repeats while the callback
                        // supplies passphrases that fail, and ends on success or when
                        // BadPassphrase is set.
                        do
                        {
                            SetLength(ref PassPhrase, 0);
                            BadPassphrase = false;

                            if (!key.PassphraseValid())
                            {
                                // Without a callback, or for an unprotected key whose passphrase
                                // is not valid, the key is given up at once.
                                if ((FOnKeyPassphrase != null && key.Protection != TSBPGPProtectionType.ptNone) 
                                    && !key.PassphraseValid())
                                {
                                    FOnKeyPassphrase(this, key, ref PassPhrase, ref BadPassphrase);
                                    // An empty answer counts as giving up only on a retry; on the
                                    // first pass the empty passphrase is still tried.
                                    if (((PassPhrase== "")) && Again)
                                    {
                                        BadPassphrase = true;
                                    }
                                    if (!BadPassphrase)
                                    {
                                        Again = true;
                                    }
                                }
                                else
                                {
                                    BadPassphrase = true;
                                }
                                // The passphrase is set even when it is empty, and it is cleared
                                // again after the attempt.
                                key.Passphrase = PassPhrase;
                            }

                            if (key.PassphraseValid())
                            {
                                try
                                {
                                    // The decrypted value must be one algorithm byte, the key and
                                    // a two-byte checksum, so its length must be 3 plus the key
                                    // size.
                                    SessionKey = key.Decrypt(SKEntity.EncryptedKey);
                                    if (((SessionKey== null)? 0 : SessionKey.Length) < 1)
                                    {
                                        throw new EElPGPException("Bad decrypted key");
                                    }
                                    StreamCipher = SessionKey[0];
                                    KeySize = SKGetKeySize(StreamCipher);
                                    if (((SessionKey == null)? 0 : SessionKey.Length) != 3 + KeySize)
                                    {
                                        throw new EElPGPException("Bad decrypted key");
                                    }
                                    w = 0;
                                    // The checksum is the sum of the key bytes modulo 65536,
                                    // stored high byte first. Example: key bytes 0xFF and 0x02 sum
                                    // to 0x0101, so the last two bytes must be 0x01 and 0x01.
                                    for (int LoopVar2 = 1, LoopVar3 = KeySize; LoopVar2 <= LoopVar3; LoopVar2++)
                                    {
                                        w = (ushort) (w + SessionKey[LoopVar2]);
                                    }
                                    if ((((int) SessionKey[KeySize + 1] << 8) | SessionKey[KeySize + 2]) != w)
                                    {
                                        throw new EElPGPException("Bad decrypted key");
                                    }
                                    SetLength(ref DeciphKey, KeySize);
                                    Move(SessionKey, 1, DeciphKey, 0, KeySize);
                                    // Passing the checksum is not enough; VerifyKey also tests the
                                    // key against the encrypted prefix.
                                    Result = VerifyKey(StreamCipher, DeciphKey);
                                }
                                catch (Exception E)
                                {
                                    // An unsupported algorithm gives up this key and is remembered
                                    // for the error after the search. Other failures leave
                                    // BadPassphrase as the callback set it, so a protected key is
                                    // asked for again.
                                    if (E is EElPGPUnsupportedAlgorithmException)
                                    {
                                        BadPassphrase = true;
                                        Unsupported = true;
                                        UnSuppAlg = StreamCipher;
                                    }
                                    Result = false;
                                }
                            }
                            // An unprotected key cannot be retried with another passphrase, so a
                            // failed attempt ends the loop for this key.
                            if (!Result && key.Protection == TSBPGPProtectionType.ptNone)
                            {
                                BadPassphrase = true;
                            }
                            // Cleared after every attempt, so the passphrase is not kept on the
                            // key after this search.
                            key.Passphrase = "";
                        } 
                        while (!(BadPassphrase || Result));
                        if (Result)
                        {
                            // A match through a secret key always reports ptNormal, whatever
                            // protection the key itself has.
                            FProtection = TSBPGPProtectionType.ptNormal;
                            break;
                        }
                    }
                }
                /* try to decrypt with password */
                if (!Result && FSKESKEntities.Count > 0)
                {
                    // Each round asks for one passphrase and tries it on every symmetric-key
                    // packet. Rounds repeat until a packet verifies or BadPassphrase is set.
                    do
                    {
                        BadPassphrase = false;
                        SetLength(ref PassPhrase, 0);
                        if (FOnPassphrase != null)
                        {
                            FOnPassphrase(this, ref PassPhrase, ref BadPassphrase);
                        }
                        else
                        {
                            // With nobody to ask, the empty passphrase is tried once.
                            BadPassphrase = true;
                        }
                        for (int LoopVar4 = 0, LoopVar5 = FSKESKEntities.Count - 1; LoopVar4 <= LoopVar5; LoopVar4++)
                        {
                            SymETEntity = (TElPGPSymmetricKeyEncryptedSessionKeyEntity) FSKESKEntities[LoopVar4];
                            StreamCipher = SymETEntity.SymmetricAlgorithm;
                            KeySize = SKGetKeySize(StreamCipher);
                            SessionKey = SymETEntity.S2K.GetSymmetricKey((string) PassPhrase, KeySize);
                            // With no encrypted session key, the S2K output is itself the session
                            // key, for the algorithm named in the packet.
                            if (((SymETEntity.EncryptedKey== null)? 0 : SymETEntity.EncryptedKey.Length) == 0)
                            {
                                DeciphKey = SessionKey;
                            }
                            else
                            {
                                try
                                {
                                    DeciphKey = DecryptSessionKey(StreamCipher, SymETEntity.EncryptedKey, SessionKey);
                                }
                                catch
                                {
                                    SetLength(ref DeciphKey, 0);
                                }
                                // Otherwise the decrypted value begins with the algorithm byte,
                                // which replaces StreamCipher and is removed so only key bytes
                                // remain. A failed decryption leaves an empty key, and any
                                // exception from VerifyKey counts as no match.
                                if (((DeciphKey == null)? 0 : DeciphKey.Length) >= 1)
                                {
                                    StreamCipher = DeciphKey[0];
                                    Move(DeciphKey, 1, DeciphKey, 0, ((DeciphKey != null)? DeciphKey.Length : 0) - 1);
                                    SetLength(ref DeciphKey, ((DeciphKey != null)? DeciphKey.Length : 0) - 1);
                                }
                            }
                            try
                            {
                                Result = VerifyKey(StreamCipher, DeciphKey);
                            }
                            catch
                            {
                                Result = false;
                            }
                            if (Result)
                            {
                                // Protection follows the S2K type of the matching packet: simple,
                                // salted and iterated-salted map to low, normal and high; any
                                // other type leaves FProtection unchanged.
                                switch (SymETEntity.S2K.S2KType)
                                {
                                    case TSBPGPS2KType.s2kSimple: 
                                        FProtection = TSBPGPProtectionType.ptLow;
                                        break;
                                    
                                    
                                    case TSBPGPS2KType.s2kSalted: 
                                        FProtection = TSBPGPProtectionType.ptNormal;
                                        break;
                                    
                                    
                                    case TSBPGPS2KType.s2kIteratedSalted: 
                                        FProtection = TSBPGPProtectionType.ptHigh;
                                        break;
                                    }
                                break;
                            }
                        }
                        /* for */
                    } 
                    while (!(Result || BadPassphrase));
                }
                if (Result)
                {
                    // VerifyKey has already checked this key against the same prefix, so a failure
                    // here is reported as an internal error rather than as a wrong key.
                    FAlgorithm = StreamCipher;
                    if (!InitializeDecryption(StreamCipher, DeciphKey))
                    {
                        throw new EElPGPInternalException(string.Format("Internal exception {0}", new object[]{7}));
                    }
                    if (FOnDecryptionStart != null)
                    {
                        FOnDecryptionStart(this);
                    }
                }
                else if (Unsupported)
                {
                    // Reached only when no key matched: an unsupported cipher seen in the
                    // public-key path is reported instead of returning false.
                    throw new EElPGPDecryptionStreamException(string.Format("Unsupported stream cipher algorithm : {0}", new object[]{UnSuppAlg}));
                }
                return Result;
            }
            finally
            {
                // The key buffers are dropped on every exit path, including exceptions.
                SessionKey = null;
                DeciphKey = null;
            }
        }
        
        /// <summary>
        /// 18 bytes is enough for VerifyKey with block sizes up to 16; with an 8-byte block, the
        /// extra 8 bytes stay in FCFBPrefix as body ciphertext.
        /// </summary>
        private bool HasDataForDecryption()
        {
            return ((FCFBPrefix == null)? 0 : FCFBPrefix.Length) >= 18;
        }
        #endregion
        
        /// <summary>
        /// Secret keys searched for the public-key session packets; with none set, only passphrases
        /// are tried.
        /// </summary>
        public TElPGPKeyring Keyring
        {
            get
            {
                return FKeyring;
            }

            set
            {
                SetKeyring(value);
            }
        }

        /// <summary>
        /// Known only after the encrypted data packet header has been seen.
        /// </summary>
        public bool IntegrityProtected
        {
            get
            {
                return FIntegrityProtected;
            }
        }

        /// <summary>
        /// Meaningful only after a session key has been found.
        /// </summary>
        public int Algorithm
        {
            get
            {
                return FAlgorithm;
            }
        }

        public TSBPGPProtectionType Protection
        {
            get
            {
                return FProtection;
            }
        }

        /// <summary>
        /// Also true when the data had no session packets at all, because a symmetric-key packet is
        /// synthesized in that case.
        /// </summary>
        public bool SymmetricallyEncrypted
        {
            get
            {
                return FSymmetricallyEncrypted;
            }
        }
    }
}
