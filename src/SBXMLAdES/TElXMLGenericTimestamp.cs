/*
 * Models a generic XAdES time-stamp element and a DigestAlgAndValue element, and each one loads
 * from and saves to XML DOM elements. To stamp, data goes in through the AddTimestampData
 * overloads or through the Include references. It is fed into a shared list of hash functions, one
 * for each distinct hash algorithm among the configured TSP clients. Timestamp then finishes those
 * hashes, gives each client the digest for its algorithm and stores each returned CMS blob as an
 * encapsulated time-stamp. To verify, StartTimestampCheck sets up one hash from a time-stamp's
 * message imprint, the same AddTimestampData calls feed it, and FinishTimestampCheck compares the
 * digests. CheckTimestamp and the single-client Timestamp overload hash only the Include
 * references, with a local hash function.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBConstants;

namespace SBXMLAdES
{
	
	
	[StructLayout( LayoutKind.Auto, CharSet = CharSet.Auto )]
[ComVisible(true)]
	public partial class TElXMLGenericTimestamp : TElXMLCustomTimestamp
	{
		
		
		/// <summary>
		/// Clients used by the parameterless Timestamp; their hash algorithms decide which hash
		/// functions CreateHashFuncs builds, so they must be set before data is added.
		/// </summary>
		protected TElCustomTSPClientList FTSPClients;
		

		protected String FID;
		
		
		
		

		/// <summary>
		/// Numeric canonicalization code used to serialize nodes before hashing and written out as
		/// the CanonicalizationMethod Algorithm URI; the constructor, Clear and a load without that
		/// child all set it to 1.
		/// </summary>
		protected short FCanonicalizationMethod;
		
		
		
		

		/// <summary>
		/// Time-stamp tokens kept as raw data; each successful client call in Timestamp appends
		/// one, and GetTimestampInfo parses them as CMS.
		/// </summary>
		protected TElXMLEncapsulatedPKIDataList FEncapsulatedTimestamps;
		
		
		
		

		/// <summary>
		/// XML time-stamps are only loaded and saved here; no method in this class creates or
		/// checks them.
		/// </summary>
		protected TElXMLAnyTypeList FXMLTimestamps;
		
		

		/// <summary>
		/// Include references, hashed by Timestamp when no data was added explicitly, and always by
		/// CheckTimestamp and the single-client Timestamp.
		/// </summary>
		protected TElXMLIncludeList FIncludes;
		
		

		/// <summary>
		/// Shared hashing state: null until CreateHashFuncs or StartTimestampCheck fills it, and
		/// null again after FreeHashFuncs. The AddTimestampData overloads, Timestamp and
		/// FinishTimestampCheck all read it, so creating, feeding and finishing must happen in that
		/// order on one instance.
		/// </summary>
		protected ArrayList FHashFuncs;
		

		/// <summary>
		/// Expected digest taken from the message imprint by StartTimestampCheck and compared by
		/// FinishTimestampCheck.
		/// </summary>
		protected byte[] FSrcDigestData;
		
		

		/// <summary>
		/// Passed to every hash function created for FHashFuncs; CheckTimestamp and the
		/// single-client Timestamp use their own Manager argument instead.
		/// </summary>
		protected SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		
		
		

		

		
		/// <summary>
		/// Builds one hash function per distinct client algorithm, in first-seen order, and frees
		/// any earlier set first. For example, clients using algorithms A, B, A give two hash
		/// functions, A then B. With no clients the list is empty but not null.
		/// </summary>
		protected void CreateHashFuncs()
		{
			if ( FHashFuncs != null )
			{
				this.FreeHashFuncs();
			}
			FHashFuncs = new ArrayList();
			int i = 0;
			int upTo = FTSPClients.Count - 1;
			if ( i <= upTo )
			{
				upTo ++;
				do
				{
					// Linear search for an existing hash function with this client's algorithm;
					// found stays false when the list is still empty, as it is for the first
					// client.
					bool found = false;
					int j = 0;
					int upTo1 = FHashFuncs.Count - 1;
					if ( j <= upTo1 )
					{
						upTo1 ++;
						do
						{
							found = (FHashFuncs[ j ] as SBHashFunction.TElHashFunction).Algorithm == FTSPClients[ i ].HashAlgorithm;
							if ( found )
							{
								break;
							}
							j ++;
						} while ( j != upTo1 );
					}
					if ( !found )
					{
						SBHashFunction.TElHashFunction hashFunc = new SBHashFunction.TElHashFunction
							(
							FTSPClients[ i ].HashAlgorithm, 
							null, 
							FCryptoProviderManager, 
							null
							);
						FHashFuncs.Add( hashFunc );
					}
					i ++;
				} while ( i != upTo );
			}
		}
		
		
		
		


		/// <summary>
		/// Disposes every hash function and then drops the list, so FHashFuncs becomes null again;
		/// the AddTimestampData overloads and Timestamp read null as "not yet created".
		/// </summary>
		protected void FreeHashFuncs()
		{
			if ( FHashFuncs == null )
			{
				return;
			}
			
			int i = 0;
			int upTo = FHashFuncs.Count - 1;
			if ( i <= upTo )
			{
				upTo ++;
				do
				{
					(FHashFuncs[ i ] as SBHashFunction.TElHashFunction).Dispose();
					FHashFuncs[ i ] = null;
					i ++;
				} while ( i != upTo );
			}
			FHashFuncs.Clear();
			{
				// FreeAndNil takes an Object reference, so the list goes through a temporary and
				// the resulting null is copied back into FHashFuncs.
				Object tmp = FHashFuncs;
				SBUtils.__Global.FreeAndNil( ref tmp );
				FHashFuncs = tmp as ArrayList;
			}
		}
		
		
		
		/// <summary>
		/// Counts only encapsulated time-stamps; XML time-stamps are not included.
		/// </summary>
		protected int GetTimestampInfoCount()
		{
			return FEncapsulatedTimestamps.Count;
		}
				
		
		
		
		/// <summary>
		/// Starts with an empty ID, canonicalization code 1, empty lists and no hash functions, so
		/// IsEmpty is true for a new instance.
		/// </summary>
		public TElXMLGenericTimestamp(short AVersion, String AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			{
				FID = "";
				FCanonicalizationMethod = 1;
				FEncapsulatedTimestamps = new TElXMLEncapsulatedPKIDataList();
				FXMLTimestamps = new TElXMLAnyTypeList();
				FIncludes = new TElXMLIncludeList();
				FTSPClients = new TElCustomTSPClientList(false);
				
			}
		}
		
		/// <summary>
		/// Clears the object.
		/// </summary>
		
		public override void  Clear()
		{
			base.Clear();
			{
				// FTSPClients and FCryptoProviderManager are kept, so a cleared instance can be
				// stamped again with the same clients.
				FID = "";
				FCanonicalizationMethod = 1;
				FEncapsulatedTimestamps.Clear();
				FXMLTimestamps.Clear();
				FIncludes.Clear();
				// Drops any partly fed hashing state so the next AddTimestampData starts from
				// fresh hash functions.
				this.FreeHashFuncs();
				
			}
		}
		
		/// <summary>
		/// Use this method to check whether the object is empty.
		/// Returns true if the object is empty, otherwise it returns false.
		/// </summary>
		
		public override bool IsEmpty()
		{
			
			// The canonicalization method and the TSP clients are ignored here; a null ID counts
			// as empty.
			return ( FID == null ? 0 : FID.Length ) == 0 && FEncapsulatedTimestamps.Count == 0 && FXMLTimestamps.Count == 0 && FIncludes.Count == 0;
		}
		
		/// <summary>
		/// Use this method to load the object from the XML element.
		/// </summary>
		
		public override void  LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			// Clearing first means a load never merges with earlier contents.
			this.Clear();
			
			if (Element == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("No XML element available.");
			}
			
			// The local name is compared without regard to case, but the namespace must match
			// exactly.
			if (!(Element is SBXMLCore.TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName) || Element.NamespaceURI != FNamespaceURI)
			{
				throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");
			}
			
			FXMLElement = Element;
			
			FID = Element[ "Id" ];
			// If no CanonicalizationMethod child is found, the code falls back to 1.
			SBXMLCore.TElXMLDOMElement tmpElement = SBXMLSec.__Global.FindChildElementSig( Element, "CanonicalizationMethod" );
			if ( tmpElement != null )
			{
				FCanonicalizationMethod = SBXMLUtils.__Global.URIToCanonicalizationMethod( tmpElement[ "Algorithm" ] );
			}
			else
			{
				FCanonicalizationMethod = 1;
			}
			// Children are scanned in document order and matched only by lower-cased local name,
			// with no namespace check. Each kind keeps its document order within its own list.
			SBXMLCore.TElXMLDOMNode node = Element.FirstChild;
			while ( node != null )
			{
				
				if ( ( node.NodeType == SBXMLCore.__Global.ELEMENT_NODE ) && ( SBUtils.__Global.LowerCase( node.LocalName ) == "include" ) )
				{
					TElXMLInclude include = new TElXMLInclude( FVersion );
					// If a child fails to load, it is freed and the exception is rethrown;
					// children loaded before it stay in the lists.
					try
					{
						include.LoadFromXML( node as SBXMLCore.TElXMLDOMElement );
						FIncludes.Add( include );
					}
					catch
					{
						{
							Object tmp = include;
							SBUtils.__Global.FreeAndNil( ref tmp );
							include = tmp as TElXMLInclude;
						}
						throw;
					}
				}
				
				if ( ( node.NodeType == SBXMLCore.__Global.ELEMENT_NODE ) && ( SBUtils.__Global.LowerCase( node.LocalName ) == "encapsulatedtimestamp" ) )
				{
					// The child is created with the fixed name EncapsulatedTimeStamp whatever the
					// casing of the source element.
					TElXMLEncapsulatedPKIData ts = new TElXMLEncapsulatedPKIData( FVersion, "EncapsulatedTimeStamp" );
					try
					{
						ts.LoadFromXML( node as SBXMLCore.TElXMLDOMElement );
						FEncapsulatedTimestamps.Add( ts );
					}
					catch
					{
						{
							Object tmp = ts;
							SBUtils.__Global.FreeAndNil( ref tmp );
							ts = tmp as TElXMLEncapsulatedPKIData;
						}
						throw;
					}
				}
				if ( ( node.NodeType == SBXMLCore.__Global.ELEMENT_NODE ) && ( SBUtils.__Global.LowerCase( node.LocalName ) == "xmltimestamp" ) )
				{
					TElXMLAnyType ts = new TElXMLAnyType( FVersion, "XMLTimeStamp" );
					try
					{
						ts.LoadFromXML( node as SBXMLCore.TElXMLDOMElement );
						FXMLTimestamps.Add( ts );
					}
					catch
					{
						{
							Object tmp = ts;
							SBUtils.__Global.FreeAndNil( ref tmp );
							ts = tmp as TElXMLAnyType;
						}
						throw;
					}
				}
				node = node.NextSibling;
			}
		}
		
		/// <summary>
		/// Use this method to save the object to the XML element with a specific formatter.
		/// </summary>
		
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("No XML document available.");
			}
			
			// Output order is fixed: Includes, then one CanonicalizationMethod, then encapsulated
			// time-stamps, then XML time-stamps.
			SBXMLCore.TElXMLDOMElement result = Document.CreateElementNS( FNamespaceURI, FName );
			FXMLElement = result;
			// The Id attribute is written only when the ID is non-empty.
			if ( !( ( FID == null ? 0 : FID.Length ) == 0 ) )
			{
				result[ "Id" ] = FID;
			}
			int i = 0;
			int upTo = FIncludes.Count - 1;
			if ( i <= upTo )
			{
				upTo ++;
				do
				{
					// Without a formatter the child is serialized and appended directly.
					if ( Formatter != null )
					{
						Formatter.AppendElement( result, FIncludes[ i ], Document );
					}
					else
					{
						SBXMLCore.TElXMLDOMElement el = FIncludes[ i ].SaveToXML( Document );
						result.AppendChild( el );
					}
					i ++;
				} while ( i != upTo );
			}
			// CanonicalizationMethod is always written in the XML-DSig namespace, even when it
			// holds the default code.
			SBXMLCore.TElXMLDOMElement node = Document.CreateElementNS( "http://www.w3.org/2000/09/xmldsig#", "CanonicalizationMethod" );
			node[ "Algorithm" ] = SBXMLUtils.__Global.CanonicalizationMethodToURI( FCanonicalizationMethod );
			if ( Formatter != null )
			{
				Formatter.AppendElement( result, node );
			}
			else
			{
				result.AppendChild( node );
			}
			i = 0;
			upTo = FEncapsulatedTimestamps.Count - 1;
			if ( i <= upTo )
			{
				upTo ++;
				do
				{
					// Empty entries are skipped, so the saved element can hold fewer time-stamps
					// than the list.
					if ( !FEncapsulatedTimestamps[ i ].IsEmpty() )
					{
						// The name is forced so the element is written under this exact name,
						// whatever name it was loaded or created with.
						FEncapsulatedTimestamps[ i ].FName = "EncapsulatedTimeStamp";
						if ( Formatter != null )
						{
							Formatter.AppendElement( result, FEncapsulatedTimestamps[ i ], Document );
						}
						else
						{
							SBXMLCore.TElXMLDOMElement el = FEncapsulatedTimestamps[ i ].SaveToXML( Document );
							result.AppendChild( el );
						}
					}
					i ++;
				} while ( i != upTo );
			}
			i = 0;
			upTo = FXMLTimestamps.Count - 1;
			if ( i <= upTo )
			{
				upTo ++;
				do
				{
					if ( !FXMLTimestamps[ i ].IsEmpty() )
					{
						FXMLTimestamps[ i ].FName = "XMLTimeStamp";
						if ( Formatter != null )
						{
							Formatter.AppendElement( result, FXMLTimestamps[ i ], Document );
						}
						else
						{
							SBXMLCore.TElXMLDOMElement el = FXMLTimestamps[ i ].SaveToXML( Document );
							result.AppendChild( el );
						}
					}
					i ++;
				} while ( i != upTo );
			}
			return result;
		}
		
		/// <summary>
		/// Use this method to get the information about the first time-stamp.
		/// </summary>
		
		public override SBTSPClient.TElClientTSPInfo GetTimestampInfo()
		{
			
			// Only the first encapsulated time-stamp is examined. The result is null when the list
			// is empty or when that entry does not parse as CMS.
			SBTSPClient.TElClientTSPInfo result = null;
			if ( FEncapsulatedTimestamps.Count == 0 )
			{
				return result;
			}
			result = new SBTSPClient.TElClientTSPInfo();
			if ( result.ParseCMS( FEncapsulatedTimestamps[ 0 ].Data ) != SBConstants.__Global.SB_ERROR_SUCCESS )
			{
				{
					// A parse failure frees the half-built info, and FreeAndNil leaves null in
					// result, which is then returned.
					Object tmp = result;
					SBUtils.__Global.FreeAndNil( ref tmp );
					result = tmp as SBTSPClient.TElClientTSPInfo;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Use this method to get the information about a specific time-stamp.
		/// </summary>
		
		public SBTSPClient.TElClientTSPInfo GetTimestampInfo(int Index)
		{
			
			// Unlike the override, a bad index throws, while a parse failure still returns null.
			SBTSPClient.TElClientTSPInfo result = null;
			if ( ( Index < 0 ) || ( Index >= FEncapsulatedTimestamps.Count ) )
			{
				throw new SBXMLDefs.EElXMLAdESError( String.Format( @"Index out of bounds ({0}).", Index ) );
			}
			result = new SBTSPClient.TElClientTSPInfo();
			if ( result.ParseCMS( FEncapsulatedTimestamps[ Index ].Data ) != SBConstants.__Global.SB_ERROR_SUCCESS )
			{
				{
					Object tmp = result;
					SBUtils.__Global.FreeAndNil( ref tmp );
					result = tmp as SBTSPClient.TElClientTSPInfo;
				}
			}
			{
				return result;
			}
		}
		
		/// <summary>
		/// Adds the specified byte array to the time-stamped data.
		/// </summary>
		
		public void AddTimestampData(byte[] Data)
		{
			// Hash functions are created on first use from the current TSP clients; after
			// StartTimestampCheck the single checking hash is fed instead.
			if ( FHashFuncs == null )
			{
				this.CreateHashFuncs();
			}
			// Null or empty data is ignored, but the hash functions are still created by the step
			// above.
			if ( ( Data != null ) && (( Data.Length > 0 )) )
			{
				int i = 0;
				int upTo = FHashFuncs.Count - 1;
				if ( i <= upTo )
				{
					upTo ++;
					do
					{
						(FHashFuncs[ i ] as SBHashFunction.TElHashFunction).Update( Data, 0, Data == null ? 0 : Data.Length );
						i ++;
					} while ( i != upTo );
				}
			}
		}
		
		/// <summary>
		/// Adds the specified XML node to the time-stamped data.
		/// </summary>
		
		public void AddTimestampData(SBXMLCore.TElXMLDOMNode Node)
		{
			
			byte[] EncXML;
			// Unlike the byte overload, a null node throws.
			if ( Node == null )
			{
				throw new SBXMLDefs.EElXMLAdESError( "No XML node available." );
			}
			if ( FHashFuncs == null )
			{
				this.CreateHashFuncs();
			}
			// The node is canonicalized with the current FCanonicalizationMethod and encoded as
			// UTF-8 before hashing, so changing CanonicalizationMethod between calls changes how
			// later nodes are hashed.
			String Src = Node.GetOuterXMLCanonical( FCanonicalizationMethod );
			EncXML = SBUtils.__Global.StrToUTF8( Src );
			if ( ( EncXML != null ) && (( EncXML.Length > 0 )) )
			{
				int i = 0;
				int upTo = FHashFuncs.Count - 1;
				if ( i <= upTo )
				{
					upTo ++;
					do
					{
						(FHashFuncs[ i ] as SBHashFunction.TElHashFunction).Update( EncXML, 0, EncXML == null ? 0 : EncXML.Length );
						i ++;
					} while ( i != upTo );
				}
			}
		}
		
		/// <summary>
		/// Adds the specified reference to the time-stamped data.
		/// </summary>
		
		public void AddTimestampData(SBXMLSec.TElXMLReference Ref)
		{
			
			// A null reference is ignored, but only after the hash functions have been created, as
			// in the byte overload.
			if ( FHashFuncs == null )
			{
				this.CreateHashFuncs();
			}
			if ( Ref == null )
			{
				return;
			}
			int i = 0;
			int upTo = FHashFuncs.Count - 1;
			if ( i <= upTo )
			{
				upTo ++;
				do
				{
					// The reference feeds its own processed data into each hash function.
					Ref.ProcessData( FHashFuncs[ i ] as SBHashFunction.TElHashFunction );
					i ++;
				} while ( i != upTo );
			}
		}
		
		/// <summary>
		/// Starts time-stamping for checking.
		/// </summary>
		
		public void StartTimestampCheck(SBTSPClient.TElClientTSPInfo Info)
		{
			
			// Any state from stamping or from an earlier check is discarded first. A null Info or
			// an imprint that yields algorithm 0 therefore leaves FHashFuncs null, and
			// FinishTimestampCheck returns false.
			this.FreeHashFuncs();
			if ( Info == null )
			{
				return;
			}
			// Reads the hash algorithm and the expected digest from the time-stamp info; the
			// digest lands in FSrcDigestData.
			int Alg = SBXMLAdES.__Global.ParseTimestampMessageImprint( Info, ref FSrcDigestData );
			if ( Alg == 0 )
			{
				return;
			}
			FHashFuncs = new ArrayList();
			// Checking uses exactly one hash function, whatever the configured TSP clients.
			FHashFuncs.Add( new SBHashFunction.TElHashFunction( Alg, null, FCryptoProviderManager, null ) );
		}
		
		/// <summary>
		/// Finishes time-stamping for checking.
		/// </summary>
		
		public bool FinishTimestampCheck()
		{
			
			bool Result = false;
			// Returns false when no check was started or the check setup stopped early.
			if ( FHashFuncs == null || FHashFuncs.Count <= 0)
			{
				return Result;
			}
			byte[] Digest = (FHashFuncs[ 0 ] as SBHashFunction.TElHashFunction).Finish();
			// Lengths are compared first, so a 32-byte imprint never matches a 20-byte digest, and
			// CompareContent runs only on equal lengths.
			Result = ( FSrcDigestData == null ? 0 : FSrcDigestData.Length ) == ( Digest == null ? 0 : Digest.Length ) && SBUtils.__Global.CompareContent( FSrcDigestData, Digest );
			// Releases the checking hash so a later stamping or check starts fresh.
			this.FreeHashFuncs();
			

			
			return Result;
		}
		
		/// <summary>
		/// Use this method to check whether the time-stamp is correct.
		/// </summary>
		
		public override bool CheckTimestamp(SBTSPClient.TElClientTSPInfo Info, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			
			// Verifies against the Include references only; data given through AddTimestampData
			// plays no part here.
			bool Result = false;
			if ( Info == null )
			{
				return Result;
			}
			byte[] imprint = null;
			// A return of 0 means the imprint gave no algorithm this code can use, and the check
			// fails.
			int Alg = SBXMLAdES.__Global.ParseTimestampMessageImprint( Info, ref imprint );
			if ( Alg == 0 )
			{
				return Result;
			}
			// A local hash function built with the caller's Manager and Prov, so FHashFuncs is
			// left untouched.
			SBHashFunction.TElHashFunction HashFunc = new SBHashFunction.TElHashFunction( Alg, null, Manager, Prov );
			try
			{
				
				int i = 0;
				int upTo = FIncludes.Count - 1;
				if ( i <= upTo )
				{
					upTo ++;
					do
					{
						// With no Include references nothing is fed, and the digest of empty input
						// is compared.
						FIncludes[ i ].ProcessIncludeData( FCanonicalizationMethod, HashFunc );
						i ++;
					} while ( i != upTo );
				}
				byte[] Digest = HashFunc.Finish();
				// Same length-then-content comparison as FinishTimestampCheck.
				Result = ( imprint == null ? 0 : imprint.Length ) == ( Digest == null ? 0 : Digest.Length ) && SBUtils.__Global.CompareContent( imprint, Digest );
			}
			finally
			{
				{
					// Freed in finally so an exception from include processing does not leak the
					// hash function.
					Object tmp = HashFunc;
					SBUtils.__Global.FreeAndNil( ref tmp );
					HashFunc = tmp as SBHashFunction.TElHashFunction;
				}
			}
			
			return Result;
		}
		
		/// <summary>
		/// Use this method to time-stamp the object.
		/// </summary>
		
		public int Timestamp()
		{
			
			// Stays success only if every client succeeds; otherwise it holds the first failing
			// client's code.
			int Result = SBConstants.__Global.SB_ERROR_SUCCESS;
			if ( FTSPClients.Count == 0 )
			{
				throw new SBXMLDefs.EElXMLAdESError( "No TSP Client available." );
			}
			// Data must come either from earlier AddTimestampData calls, which create FHashFuncs,
			// or from Include references.
			if ( ( FHashFuncs == null ) && (FIncludes.Count == 0 ) )
			{
				throw new SBXMLDefs.EElXMLAdESError( "Internal error: No data to hash specified." );
			}
			byte[][] Digests = null;
			try
			{
				
				int i;
				int upTo;
				int j;
				int upTo1;
				// When no data was added explicitly, every Include reference is hashed into every
				// algorithm's hash function; when data was added, the includes are not hashed.
				if ( FHashFuncs == null )
				{
					this.CreateHashFuncs();
					i = 0;
					upTo = FIncludes.Count - 1;
					if ( i <= upTo )
					{
						upTo ++;
						do
						{
							j = 0;
							upTo1 = FHashFuncs.Count - 1;
							if ( j <= upTo1 )
							{
								upTo1 ++;
								do
								{
									FIncludes[ i ].ProcessIncludeData( FCanonicalizationMethod, FHashFuncs[ j ] as SBHashFunction.TElHashFunction );
									j ++;
								} while ( j != upTo1 );
							}
							i ++;
						} while ( i != upTo );
					}
				}
				
				// One digest slot per client, indexed in the same way as FTSPClients.
				SBUtils.__Global.SetLength( ref Digests, FTSPClients.Count );
				j = 0;
				upTo1 = FHashFuncs.Count - 1;
				if ( j <= upTo1 )
				{
					upTo1 ++;
					do
					{
						// Each hash is finished once and its digest is shared by every client with
						// that algorithm. For example, clients A, B, A get digests dA, dB, dA.
						byte[] CurrentDigest = (FHashFuncs[ j ] as SBHashFunction.TElHashFunction).Finish();
						i = 0;
						upTo = FTSPClients.Count - 1;
						if ( i <= upTo )
						{
							upTo ++;
							do
							{
								if ( (FHashFuncs[ j ] as SBHashFunction.TElHashFunction).Algorithm == FTSPClients[ i ].HashAlgorithm )
								{
									Digests[ i ] = CurrentDigest;
								}
								i ++;
							} while ( i != upTo );
						}
						j ++;
					} while ( j != upTo1 );
				}
				i = 0;
				upTo = FTSPClients.Count - 1;
				if ( i <= upTo )
				{
					upTo ++;
					do
					{
						// A client with no digest had no matching hash function. This happens, for
						// example, when a client with a new algorithm was added after
						// AddTimestampData had already created FHashFuncs.
						if ( ( Digests[ i ] == null ? 0 : Digests[ i ].Length ) == 0 )
						{
							throw new SBXMLDefs.EElXMLAdESError( "Internal error: There is no HashFunction corresponds to a TSPClient." );
						}
						i ++;
					} while ( i != upTo );
				}
			}
			finally
			{
				// Hashing state is released whether or not digesting succeeded, so data must be
				// added again before the next Timestamp call.
				this.FreeHashFuncs();
			}
			{
				int i = 0;
				int upTo = FTSPClients.Count - 1;
				if ( i <= upTo )
				{
					upTo ++;
					do
					{
						int UTCTime;
						int Units;
						byte[] SignedCMS;
						// Clients are called in order, and the loop stops at the first failure;
						// time-stamps already added by earlier clients are kept.
						Result = FTSPClients[ i ].Timestamp( Digests[ i ], out UTCTime, out Units, out SignedCMS );
						if ( Result != SBConstants.__Global.SB_ERROR_SUCCESS )
						{
							break;
						}
						TElXMLEncapsulatedPKIData Data = new TElXMLEncapsulatedPKIData( FVersion, "EncapsulatedTimeStamp" );
						// The raw CMS returned by the client is stored with encoding code 1, the
						// same as in the single-client overload.
						Data.FData = SignedCMS;
						Data.FEncoding = 1;
						FEncapsulatedTimestamps.Add( Data );
						i ++;
					} while ( i != upTo );
				}
				
				return Result;
			}
		}
		
		/// <summary>
		/// Use this method to time-stamp the object with the specified TSP client.
		/// </summary>
		
		public override int Timestamp(SBTSPClient.TElCustomTSPClient TSPClient, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			
			int Result;
			
			byte[] Digest = null;
			int UTCTime, Units;
			byte[] SignedCMS;
			// This overload is only for instances with no configured TSP clients, and it needs
			// Include references to hash.
			if ( FTSPClients.Count > 0 )
			{
				throw new SBXMLDefs.EElXMLAdESError( "Internal error: Cann\'t use this method when TSPClients specified." );
			}
			if ( FIncludes.Count == 0 )
			{
				throw new SBXMLDefs.EElXMLAdESError( "Internal error: Implicit mechanism should be used." );
			}
			SBUtils.__Global.SetLength( ref Digest, 0 );
			Result = SBConstants.__Global.SB_ERROR_SUCCESS;
			// A null client returns success without stamping anything.
			if ( TSPClient == null )
			{
				return Result;
			}
			// The algorithm follows the given client, and the hash is built with the caller's
			// Manager and Prov rather than FCryptoProviderManager.
			SBHashFunction.TElHashFunction HashFunc = new SBHashFunction.TElHashFunction( TSPClient.HashAlgorithm, null, Manager, Prov );
			try
			{
				
				int i = 0;
				int upTo = FIncludes.Count - 1;
				if ( i <= upTo )
				{
					upTo ++;
					do
					{
						FIncludes[ i ].ProcessIncludeData( FCanonicalizationMethod, HashFunc );
						i ++;
					} while ( i != upTo );
				}
				Digest = HashFunc.Finish();
			}
			finally
			{
				{
					Object tmp = HashFunc;
					SBUtils.__Global.FreeAndNil( ref tmp );
					HashFunc = tmp as SBHashFunction.TElHashFunction;
				}
			}
			// Called after the hash function has been freed; only a successful call adds an
			// encapsulated time-stamp.
			Result = TSPClient.Timestamp( Digest, out UTCTime, out Units, out SignedCMS );
			if ( Result == SBConstants.__Global.SB_ERROR_SUCCESS )
			{
				TElXMLEncapsulatedPKIData Data = new TElXMLEncapsulatedPKIData( FVersion, "EncapsulatedTimeStamp" );
				Data.FData = SignedCMS;
				Data.FEncoding = 1;
				FEncapsulatedTimestamps.Add( Data );
			}
			return Result;
		}

#region MetaClass

		/// <summary>
		/// Factory that GetMetaClass returns, so callers can create this type by version and name
		/// without naming the class.
		/// </summary>
		[StructLayout( LayoutKind.Auto, CharSet = CharSet.Auto )]
		public new class MetaClass : TElXMLCustomTimestamp.MetaClass
		{
			protected internal MetaClass() {}
			
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			/// <summary>
			/// Single shared instance returned by both Instance and GetMetaClass.
			/// </summary>
			internal static readonly MetaClass instance = new MetaClass();

			public override Type ActualType { get { return typeof(TElXMLGenericTimestamp); } }

			public override Object @new( short AVersion, string AName, bool SupportedV141 )
			{
				return new TElXMLGenericTimestamp( AVersion, AName, SupportedV141 );
			}

			public Object @new( short AVersion, string AName )
			{
				return new TElXMLGenericTimestamp( AVersion, AName );
			}

			public Object @new( short AVersion )
			{
				return new TElXMLGenericTimestamp( AVersion );
			}

		}

		public override TElXMLAdESElement.MetaClass GetMetaClass() 
		{
			return TElXMLGenericTimestamp.MetaClass.instance;
		}

#endregion

		
		
		
		
		
		
		/// <summary>
		/// Counts encapsulated time-stamps only.
		/// </summary>
		public int TimestampInfoCount
		{
			get
			{
				return GetTimestampInfoCount();
			}
		}
		
		/// <summary>
		/// Returns the live list; clients added here shape the hash functions created next.
		/// </summary>
		public TElCustomTSPClientList TSPClients
		{
			get
			{
				return FTSPClients;
			}
		}
		
		/// <summary>
		/// Affects only hash functions created after it is set.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			set
			{
				FCryptoProviderManager = value;
			}
		}
		
		public String ID
		{
			get
			{
				return FID;
			}
			set
			{
				FID = value;
			}
		}
		
		/// <summary>
		/// Changing this affects later node hashing, the Algorithm URI written by SaveToXML, and
		/// include processing in Timestamp and CheckTimestamp.
		/// </summary>
		public short CanonicalizationMethod
		{
			get
			{
				return FCanonicalizationMethod;
			}
			set
			{
				FCanonicalizationMethod = value;
			}
		}
		
		public TElXMLEncapsulatedPKIDataList EncapsulatedTimestamps
		{
			get
			{
				return FEncapsulatedTimestamps;
			}
		}
		
		public TElXMLAnyTypeList XMLTimestamps
		{
			get
			{
				return FXMLTimestamps;
			}
		}
		
		public TElXMLIncludeList Includes
		{
			get
			{
				return FIncludes;
			}
		}
	}
	

	[StructLayout( LayoutKind.Auto, CharSet = CharSet.Auto )]
	[ComVisible(true)]
	public class TElXMLGenericTimestampList : TElXMLCustomTimestampList
	{
		
		/// <summary>
		/// Checks the index against Count, then casts the entry; the result is null if the stored
		/// object is of another type.
		/// </summary>
		protected TElXMLGenericTimestamp GetTimestamp(int Index)
		{
			
			TElXMLGenericTimestamp result = null;
			if ( ( Index >= 0 ) && ( Index < Count ) )
			{
				result = FTimestamps[ Index ] as TElXMLGenericTimestamp;
			}
			else
			{
				throw new SBXMLDefs.EElXMLAdESError( String.Format( @"Index out of bounds ({0}).", Index ) );
			}
			return result;
		}
		
		/// <summary>
		/// Adds an element to the end of the list.
		/// Returns the index of the added object.
		/// </summary>
		
		public int Add(TElXMLGenericTimestamp ATimestamp)
		{
			
			// A null item is not stored, and -1 is returned instead of an index.
			if ( ATimestamp != null )
			{
				return FTimestamps.Add(ATimestamp);
			}
			else
			{
				return - 1;
			}
		}
		
		/// <summary>
		/// Inserts an element into the list at the specified position.
		/// </summary>
		
		public void  Insert(int Index, TElXMLGenericTimestamp ATimestamp)
		{
			
			// Passes straight to the inner list, without the null check that Add makes.
			FTimestamps.Insert(Index, ATimestamp);
		}
		
		
		public TElXMLGenericTimestampList()
		{
		}
		
		
		
		
		/// <summary>
		/// Gives the indexer the name Timestamp, as seen by other .NET languages and COM.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Timestamp")]
		public TElXMLGenericTimestamp this[int Index]
		{
			get
			{
				return GetTimestamp(Index);
			}
		}
	}
	
	/// <summary>
	/// Represents the DigestAlgAndValue element for XAdES.
	/// </summary>
	[StructLayout( LayoutKind.Auto, CharSet = CharSet.Auto )]
	[ComVisible(true)]
	public partial class TElXMLDigestAlgAndValue : TElXMLAdESElement
	{
		
		
		/// <summary>
		/// Algorithm URI stored as read from the DigestMethod Algorithm attribute and written back
		/// unchanged.
		/// </summary>
		protected String FDigestMethod;
		
		
		
		
		
		
		
		
		
		/// <summary>
		/// Raw digest bytes, carried in XML as base64 text of DigestValue.
		/// </summary>
		protected byte[] FDigestValue;
		
		
		
		
		
		
		
		public TElXMLDigestAlgAndValue(short AVersion, String AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
		}
		
		/// <summary>
		/// Copies the properties of another object to this one.
		/// </summary>
		
		public override void  Assign(TElXMLAdESElement Source)
		{
			
			// Only another TElXMLDigestAlgAndValue can be assigned; any other type throws before
			// anything is copied.
			if (!(Source is TElXMLDigestAlgAndValue))
			{
				throw new SBXMLDefs.EElXMLAdESError("Invalid type cast");
			}
			
			base.Assign(Source);
			
			FDigestMethod = (Source as TElXMLDigestAlgAndValue).FDigestMethod;
			// The byte array is cloned so the two objects do not share one buffer; the string
			// needs no copy because strings are immutable.
			FDigestValue = SBUtils.__Global.CloneArray((Source as TElXMLDigestAlgAndValue).FDigestValue);
		}
		
		/// <summary>
		/// Clears the object.
		/// </summary>
		
		public override void  Clear()
		{
			base.Clear();
			{
				FDigestMethod = "";
				SBUtils.__Global.SetLength( ref FDigestValue, 0 );
				
			}
		}
		
		/// <summary>
		/// Use this method to check whether the object is empty.
		/// Returns true if the object is empty, otherwise it returns false.
		/// </summary>
		
		public override bool IsEmpty()
		{
			
			// Empty only when both the method and the value are null or zero-length.
			return ( FDigestMethod == null ? 0 : FDigestMethod.Length ) == 0 && ( FDigestValue == null ? 0 : FDigestValue.Length ) == 0;
		}
		
		/// <summary>
		/// Use this method to load the object from the XML element.
		/// </summary>
		
		public override void  LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			this.Clear();
			
			if (Element == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("No XML element available.");
			}
			
			if (!(Element is SBXMLCore.TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName) || Element.NamespaceURI != FNamespaceURI)
			{
				throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");
			}
			
			FXMLElement = Element;
			
			SBXMLCore.TElXMLDOMElement tmpElement;
			// Version 1 looks for children in this element's own namespace; other versions use the
			// signature-namespace helper.
			if ( FVersion == 1 )
			{
				tmpElement = SBXMLSec.__Global.FindChildElementXAdES( Element, "DigestMethod", FNamespaceURI );
			}
			else
			{
				tmpElement = SBXMLSec.__Global.FindChildElementSig( Element, "DigestMethod" );
			}
			// A missing child leaves the field as Clear set it.
			if ( tmpElement != null )
			{
				FDigestMethod = tmpElement[ "Algorithm" ];
			}
			if ( FVersion == 1 )
			{
				tmpElement = SBXMLSec.__Global.FindChildElementXAdES( Element, "DigestValue", FNamespaceURI );
			}
			else
			{
				tmpElement = SBXMLSec.__Global.FindChildElementSig( Element, "DigestValue" );
			}
			if ( tmpElement != null )
			{
				// The element's text is base64-decoded into the digest bytes.
				FDigestValue = SBXMLUtils.__Global.ConvertFromBase64String( SBXMLUtils.__Global.GetTextFromXMLElement( tmpElement ) );
			}
		}
		
		/// <summary>
		/// Use this method to save the object to the XML element with a specific formatter.
		/// </summary>
		
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			
			if (Document == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("No XML document available.");
			}
			
			SBXMLCore.TElXMLDOMElement result = Document.CreateElementNS( FNamespaceURI, FName );
			FXMLElement = result;
			SBXMLCore.TElXMLDOMElement node;
			// Picks the namespace with the same version rule that LoadFromXML uses, so a saved
			// element loads back under the same version.
			if ( FVersion == 1 )
			{
				node = Document.CreateElementNS( FNamespaceURI, "DigestMethod" );
			}
			else
			{
				node = Document.CreateElementNS( "http://www.w3.org/2000/09/xmldsig#", "DigestMethod" );
			}
			// DigestMethod is written even when it is empty.
			node[ "Algorithm" ] = FDigestMethod;
			if ( Formatter != null )
			{
				Formatter.AppendElement( result, node );
			}
			else
			{
				result.AppendChild( node );
			}
			if ( FVersion == 1 )
			{
				node = Document.CreateElementNS( FNamespaceURI, "DigestValue" );
			}
			else
			{
				node = Document.CreateElementNS( "http://www.w3.org/2000/09/xmldsig#", "DigestValue" );
			}
			// The digest is base64-encoded for the DigestValue text.
			String tmpTextToAdd = SBXMLUtils.__Global.ConvertToBase64String( FDigestValue );
			if ( Formatter != null )
			{
				// With a formatter, the text is added through AppendElementWithText; otherwise it
				// is attached to the node before appending.
				Formatter.AppendElementWithText( result, node, tmpTextToAdd, 1 );
			}
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement( tmpTextToAdd, node );
				result.AppendChild( node );
			}
			return result;
		}

#region MetaClass

		/// <summary>
		/// Factory returned by GetMetaClass for creating this type by version and name.
		/// </summary>
		[StructLayout( LayoutKind.Auto, CharSet = CharSet.Auto )]
		public new class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() {}
			
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			internal static readonly MetaClass instance = new MetaClass();

			public override Type ActualType { get { return typeof(TElXMLDigestAlgAndValue); } }

			public override Object @new( short AVersion, string AName, bool SupportedV141 )
			{
				return new TElXMLDigestAlgAndValue( AVersion, AName, SupportedV141 );
			}

			public Object @new( short AVersion, string AName )
			{
				return new TElXMLDigestAlgAndValue( AVersion, AName );
			}

			public Object @new( short AVersion )
			{
				return new TElXMLDigestAlgAndValue( AVersion );
			}

		}

		public override TElXMLAdESElement.MetaClass GetMetaClass() 
		{
			return TElXMLDigestAlgAndValue.MetaClass.instance;
		}

#endregion

		

		
		
		
		
		public String DigestMethod
		{
			get
			{
				return FDigestMethod;
			}
			set
			{
				FDigestMethod = value;
			}
		}
		
		/// <summary>
		/// Getter and setter pass the array itself without copying, unlike Assign, which clones it.
		/// </summary>
		public byte[] DigestValue
		{
			get
			{
				return FDigestValue;
			}
			set
			{
				FDigestValue = value;
			}
		}
	}
}
