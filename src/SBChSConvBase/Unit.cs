/*
 * Keeps the process-wide list of charset metaclasses, along with shared constants and tables for
 * the converters. Each charset's static constructor calls RegisterCharset. RegisterCharsetLibrary
 * hands every listed metaclass, with the CreateCharset factory, to a caller's callback.
 * UnregisterCharset and FinalizeCharsets call FinalizeCharset on a fresh instance. Initialize
 * forces the static fields, including the tables, to be set up.
 */
using System;
using System.Collections;
using SBUtils;
using SBChSConvBase;

namespace SBChSConvBase
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class __Global
	{
		/// <summary>
		/// 256 flags, all false.
		/// </summary>
		public static readonly BitArray cNilPrefixes = new BitArray(256, false);
		public static readonly TPlConversionTable cNilConvTable = new TPlConversionTable(0, 0, null, 0, null);
		public static TCriticalSection BackGeneratorLock = new TCriticalSection();
		
		/// <summary>
		/// Adds a metaclass once; a second registration of the same object is ignored.
		/// </summary>
		public static void RegisterCharset(TPlCharset.MetaClass CharsetClass)
		{
			if ( CharsetsList.IndexOf(CharsetClass) >= 0 )
			{
				return;
			}
			CharsetsList.Add(CharsetClass);
		}
		
		/// <summary>
		/// Creates an instance with NoInit false, calls FinalizeCharset on it, then removes the
		/// entry; an unlisted metaclass is ignored.
		/// </summary>
		public static void UnregisterCharset(TPlCharset.MetaClass CharsetClass)
		{
			int Index = CharsetsList.IndexOf(CharsetClass);
			if ( Index >= 0 )
			{
				TPlCharset Charset = (TPlCharset) ((TPlCharset.MetaClass)CharsetsList[Index]).@new(false);
				Charset.FinalizeCharset();
				CharsetsList.RemoveAt(Index);
			}
		}
		
		/// <summary>
		/// Goes through the list in registration order. Each instance is created with NoInit true
		/// only to read its category, description and aliases, which are passed with the metaclass
		/// and CreateCharset.
		/// </summary>
		public static void RegisterCharsetLibrary(TCharsetLibraryRegProc RegistrationProc)
		{
			for (int i = 0; i <= CharsetsList.Count - 1; i++)
			{
				TPlCharset Charset = (TPlCharset) ((TPlCharset.MetaClass)CharsetsList[i]).@new(true);
				RegistrationProc(Charset.GetCategory(), Charset.GetDescription(), Charset.GetAliases(), 
				                 (TPlCharset.MetaClass)CharsetsList[i], CreateCharset);
			}
		}
		
		public static void Initialize()
		{
			// Makes the runtime run __Global's static initializers now; the runtime runs them at
			// most once.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(__Global).TypeHandle);
		}
		
		public static readonly byte[] cNilHiBytes = new byte[]{};

		/// <summary>
		/// Number of Unicode code points, U+0000 through U+10FFFF.
		/// </summary>
		public const int UCS_Count  = 0x110000;
		public const int UCSCharByteOrderLE32 = 0xFEFF;
		public const UInt32 UCSCharByteOrderBE32 = 0xFFFE0000;
		public const int UCSCharByteOrderLE16 = 0xFEFF;
		public const int UCSCharByteOrderBE16 = 0xFFFE;
		
		//                                UCS Char
		public const int UCSCharIgnore     = 0xFFFF; 
		public const int UCSCharIllegal    = 0xFFFD; // used for default character in convert functions
		
		/// <summary>
		/// Metaclass objects in registration order; RegisterCharset, UnregisterCharset,
		/// RegisterCharsetLibrary and FinalizeCharsets work on it.
		/// </summary>
		internal static ArrayList CharsetsList = new ArrayList();
		internal static Hashtable ConversionTablesHashTable;
		
		/// <summary>
		/// Messages for the exceptions thrown by TElNativeStreamHelper.WriteBuffer and ReadBuffer.
		/// </summary>
		public const string rsWriteError = "Stream write error";
		public const string rsReadError = "Stream read error";
		public const string cBaseResNameSpace = "MivaZo.SecureBlackbox.Unicode";
		
		/// <summary>
		/// Calls FinalizeCharset on a new NoInit-false instance of each listed metaclass and drops
		/// the conversion table hashtable; the list itself keeps its entries.
		/// </summary>
		internal static void FinalizeCharsets()
		{
			for (int i = 0; i <= CharsetsList.Count - 1; i++)
			{
				TPlCharset Charset = (TPlCharset) ((TPlCharset.MetaClass)CharsetsList[i]).@new(false);
				Charset.FinalizeCharset();
			}
			if (ConversionTablesHashTable != null)
			{
				ConversionTablesHashTable = null;
			}
		}
		
		internal static IPlCharset CreateCharset(TPlCharset.MetaClass Handle)
		{
		    return Handle != null ? (TPlCharset) Handle.@new() : null;
		}
		
		internal const string rsAbstractNotImplemented = "Abstract Error: not implemented method \"{0}.{1}\"";
		
		/// <summary>
		/// Always throws; the message has ClassName and Method filled in as ClassName.Method in
		/// quotes.
		/// </summary>
		public static  void AbstractError(String ClassName, String Method)
		{
			throw new Exception(String.Format(rsAbstractNotImplemented, ClassName, Method));
		}
		
		/// <summary>
		/// Built from concatenated three-character groups, so its length is a multiple of three.
		/// </summary>
		internal static TBufferTypeConst ASCIIAdditionalFromUCS = (TBufferTypeConst)("\u00A0\u0000\u0020" +
		  		                                                                      "\u00A1\u0000\u0021" +
		  		                                                                      "\u00A2\u0000\u0063" +
		  		                                                                      "\u00A4\u0000\u0024" +
		  		                                                                      "\u00A5\u0000\u0059" +
		  		                                                                      "\u00A6\u0000\u007C" +
		  		                                                                      "\u00A9\u0000\u0043" +
		  		                                                                      "\u00AA\u0000\u0061" +
		  		                                                                      "\u00AB\u0000\u003C" +
		  		                                                                      "\u00AD\u0000\u002D" +
		  		                                                                      "\u00AE\u0000\u0052" +
		  		                                                                      "\u00B2\u0000\u0032" +
		  		                                                                      "\u00B3\u0000\u0033" +
		  		                                                                      "\u00B7\u0000\u002E" +
		  		                                                                      "\u00B8\u0000\u002C" +
		  		                                                                      "\u00B9\u0000\u0031" +
		  		                                                                      "\u00BA\u0000\u006F" +
		  		                                                                      "\u00BB\u0000\u003E" +
		  		                                                                      "\u00C0\u0000\u0041" +
		  		                                                                      "\u00C1\u0000\u0041" +
		  		                                                                      "\u00C2\u0000\u0041" +
		  		                                                                      "\u00C3\u0000\u0041" +
		  		                                                                      "\u00C4\u0000\u0041" +
		  		                                                                      "\u00C5\u0000\u0041" +
		  		                                                                      "\u00C6\u0000\u0041" +
		  		                                                                      "\u00C7\u0000\u0043" +
		  		                                                                      "\u00C8\u0000\u0045" +
		  		                                                                      "\u00C9\u0000\u0045" +
		  		                                                                      "\u00CA\u0000\u0045" +
		  		                                                                      "\u00CB\u0000\u0045" +
		  		                                                                      "\u00CC\u0000\u0049" +
		  		                                                                      "\u00CD\u0000\u0049" +
		  		                                                                      "\u00CE\u0000\u0049" +
		  		                                                                      "\u00CF\u0000\u0049" +
		  		                                                                      "\u00D0\u0000\u0044" +
		  		                                                                      "\u00D1\u0000\u004E" +
		  		                                                                      "\u00D2\u0000\u004F" +
		  		                                                                      "\u00D3\u0000\u004F" +
		  		                                                                      "\u00D4\u0000\u004F" +
		  		                                                                      "\u00D5\u0000\u004F" +
		  		                                                                      "\u00D6\u0000\u004F" +
		  		                                                                      "\u00D8\u0000\u004F" +
		  		                                                                      "\u00D9\u0000\u0055" +
		  		                                                                      "\u00DA\u0000\u0055" +
		  		                                                                      "\u00DB\u0000\u0055" +
		  		                                                                      "\u00DC\u0000\u0055" +
		  		                                                                      "\u00DD\u0000\u0059" +
		  		                                                                      "\u00E0\u0000\u0061" +
		  		                                                                      "\u00E1\u0000\u0061" +
		  		                                                                      "\u00E2\u0000\u0061" +
		  		                                                                      "\u00E3\u0000\u0061" +
		  		                                                                      "\u00E4\u0000\u0061" +
		  		                                                                      "\u00E5\u0000\u0061" +
		  		                                                                      "\u00E6\u0000\u0061" +
		  		                                                                      "\u00E7\u0000\u0063" +
		  		                                                                      "\u00E8\u0000\u0065" +
		  		                                                                      "\u00E9\u0000\u0065" +
		  		                                                                      "\u00EA\u0000\u0065" +
		  		                                                                      "\u00EB\u0000\u0065" +
		  		                                                                      "\u00EC\u0000\u0069" +
		  		                                                                      "\u00ED\u0000\u0069" +
		  		                                                                      "\u00EE\u0000\u0069" +
		  		                                                                      "\u00EF\u0000\u0069" +
		  		                                                                      "\u00F1\u0000\u006E" +
		  		                                                                      "\u00F2\u0000\u006F" +
		  		                                                                      "\u00F3\u0000\u006F" +
		  		                                                                      "\u00F4\u0000\u006F" +
		  		                                                                      "\u00F5\u0000\u006F" +
		  		                                                                      "\u00F6\u0000\u006F" +
		  		                                                                      "\u00F8\u0000\u006F" +
		  		                                                                      "\u00F9\u0000\u0075" +
		  		                                                                      "\u00FA\u0000\u0075" +
		  		                                                                      "\u00FB\u0000\u0075" +
		  		                                                                      "\u00FC\u0000\u0075" +
		  		                                                                      "\u00FD\u0000\u0079" +
		  		                                                                      "\u00FF\u0000\u0079" +
		  		                                                                      "\u0000\u0001\u0041" +
		  		                                                                      "\u0001\u0001\u0061" +
		  		                                                                      "\u0002\u0001\u0041" +
		  		                                                                      "\u0003\u0001\u0061" +
		  		                                                                      "\u0004\u0001\u0041" +
		  		                                                                      "\u0005\u0001\u0061" +
		  		                                                                      "\u0006\u0001\u0043" +
		  		                                                                      "\u0007\u0001\u0063" +
		  		                                                                      "\u0008\u0001\u0043" +
		  		                                                                      "\u0009\u0001\u0063" +
		  		                                                                      "\u000A\u0001\u0043" +
		  		                                                                      "\u000B\u0001\u0063" +
		  		                                                                      "\u000C\u0001\u0043" +
		  		                                                                      "\u000D\u0001\u0063" +
		  		                                                                      "\u000E\u0001\u0044" +
		  		                                                                      "\u000F\u0001\u0064" +
		  		                                                                      "\u0010\u0001\u0044" +
		  		                                                                      "\u0011\u0001\u0064" +
		  		                                                                      "\u0012\u0001\u0045" +
		  		                                                                      "\u0013\u0001\u0065" +
		  		                                                                      "\u0014\u0001\u0045" +
		  		                                                                      "\u0015\u0001\u0065" +
		  		                                                                      "\u0016\u0001\u0045" +
		  		                                                                      "\u0017\u0001\u0065" +
		  		                                                                      "\u0018\u0001\u0045" +
		  		                                                                      "\u0019\u0001\u0065" +
		  		                                                                      "\u001A\u0001\u0045" +
		  		                                                                      "\u001B\u0001\u0065" +
		  		                                                                      "\u001C\u0001\u0047" +
		  		                                                                      "\u001D\u0001\u0067" +
		  		                                                                      "\u001E\u0001\u0047" +
		  		                                                                      "\u001F\u0001\u0067" +
		  		                                                                      "\u0020\u0001\u0047" +
		  		                                                                      "\u0021\u0001\u0067" +
		  		                                                                      "\u0022\u0001\u0047" +
		  		                                                                      "\u0023\u0001\u0067" +
		  		                                                                      "\u0024\u0001\u0048" +
		  		                                                                      "\u0025\u0001\u0068" +
		  		                                                                      "\u0026\u0001\u0048" +
		  		                                                                      "\u0027\u0001\u0068" +
		  		                                                                      "\u0028\u0001\u0049" +
		  		                                                                      "\u0029\u0001\u0069" +
		  		                                                                      "\u002A\u0001\u0049" +
		  		                                                                      "\u002B\u0001\u0069" +
		  		                                                                      "\u002C\u0001\u0049" +
		  		                                                                      "\u002D\u0001\u0069" +
		  		                                                                      "\u002E\u0001\u0049" +
		  		                                                                      "\u002F\u0001\u0069" +
		  		                                                                      "\u0030\u0001\u0049" +
		  		                                                                      "\u0031\u0001\u0069" +
		  		                                                                      "\u0034\u0001\u004A" +
		  		                                                                      "\u0035\u0001\u006A" +
		  		                                                                      "\u0036\u0001\u004B" +
		  		                                                                      "\u0037\u0001\u006B" +
		  		                                                                      "\u0039\u0001\u004C" +
		  		                                                                      "\u003A\u0001\u006C" +
		  		                                                                      "\u003B\u0001\u004C" +
		  		                                                                      "\u003C\u0001\u006C" +
		  		                                                                      "\u003D\u0001\u004C" +
		  		                                                                      "\u003E\u0001\u006C" +
		  		                                                                      "\u0041\u0001\u004C" +
		  		                                                                      "\u0042\u0001\u006C" +
		  		                                                                      "\u0043\u0001\u004E" +
		  		                                                                      "\u0044\u0001\u006E" +
		  		                                                                      "\u0045\u0001\u004E" +
		  		                                                                      "\u0046\u0001\u006E" +
		  		                                                                      "\u0047\u0001\u004E" +
		  		                                                                      "\u0048\u0001\u006E" +
		  		                                                                      "\u004C\u0001\u004F" +
		  		                                                                      "\u004D\u0001\u006F" +
		  		                                                                      "\u004E\u0001\u004F" +
		  		                                                                      "\u004F\u0001\u006F" +
		  		                                                                      "\u0050\u0001\u004F" +
		  		                                                                      "\u0051\u0001\u006F" +
		  		                                                                      "\u0052\u0001\u004F" +
		  		                                                                      "\u0053\u0001\u006F" +
		  		                                                                      "\u0054\u0001\u0052" +
		  		                                                                      "\u0055\u0001\u0072" +
		  		                                                                      "\u0056\u0001\u0052" +
		  		                                                                      "\u0057\u0001\u0072" +
		  		                                                                      "\u0058\u0001\u0052" +
		  		                                                                      "\u0059\u0001\u0072" +
		  		                                                                      "\u005A\u0001\u0053" +
		  		                                                                      "\u005B\u0001\u0073" +
		  		                                                                      "\u005C\u0001\u0053" +
		  		                                                                      "\u005D\u0001\u0073" +
		  		                                                                      "\u005E\u0001\u0053" +
		  		                                                                      "\u005F\u0001\u0073" +
		  		                                                                      "\u0060\u0001\u0053" +
		  		                                                                      "\u0061\u0001\u0073" +
		  		                                                                      "\u0062\u0001\u0054" +
		  		                                                                      "\u0063\u0001\u0074" +
		  		                                                                      "\u0064\u0001\u0054" +
		  		                                                                      "\u0065\u0001\u0074" +
		  		                                                                      "\u0066\u0001\u0054" +
		  		                                                                      "\u0067\u0001\u0074" +
		  		                                                                      "\u0068\u0001\u0055" +
		  		                                                                      "\u0069\u0001\u0075" +
		  		                                                                      "\u006A\u0001\u0055" +
		  		                                                                      "\u006B\u0001\u0075" +
		  		                                                                      "\u006C\u0001\u0055" +
		  		                                                                      "\u006D\u0001\u0075" +
		  		                                                                      "\u006E\u0001\u0055" +
		  		                                                                      "\u006F\u0001\u0075" +
		  		                                                                      "\u0070\u0001\u0055" +
		  		                                                                      "\u0071\u0001\u0075" +
		  		                                                                      "\u0072\u0001\u0055" +
		  		                                                                      "\u0073\u0001\u0075" +
		  		                                                                      "\u0074\u0001\u0057" +
		  		                                                                      "\u0075\u0001\u0077" +
		  		                                                                      "\u0076\u0001\u0059" +
		  		                                                                      "\u0077\u0001\u0079" +
		  		                                                                      "\u0078\u0001\u0059" +
		  		                                                                      "\u0079\u0001\u005A" +
		  		                                                                      "\u007A\u0001\u007A" +
		  		                                                                      "\u007B\u0001\u005A" +
		  		                                                                      "\u007C\u0001\u007A" +
		  		                                                                      "\u007D\u0001\u005A" +
		  		                                                                      "\u007E\u0001\u007A" +
		  		                                                                      "\u0080\u0001\u0062" +
		  		                                                                      "\u0089\u0001\u0044" +
		  		                                                                      "\u0091\u0001\u0046" +
		  		                                                                      "\u0092\u0001\u0066" +
		  		                                                                      "\u0097\u0001\u0049" +
		  		                                                                      "\u009A\u0001\u006C" +
		  		                                                                      "\u009F\u0001\u004F" +
		  		                                                                      "\u00A0\u0001\u004F" +
		  		                                                                      "\u00A1\u0001\u006F" +
		  		                                                                      "\u00AB\u0001\u0074" +
		  		                                                                      "\u00AE\u0001\u0054" +
		  		                                                                      "\u00AF\u0001\u0055" +
		  		                                                                      "\u00B0\u0001\u0075" +
		  		                                                                      "\u00B6\u0001\u007A" +
		  		                                                                      "\u00CD\u0001\u0041" +
		  		                                                                      "\u00CE\u0001\u0061" +
		  		                                                                      "\u00CF\u0001\u0049" +
		  		                                                                      "\u00D0\u0001\u0069" +
		  		                                                                      "\u00D1\u0001\u004F" +
		  		                                                                      "\u00D2\u0001\u006F" +
		  		                                                                      "\u00D3\u0001\u0055" +
		  		                                                                      "\u00D4\u0001\u0075" +
		  		                                                                      "\u00D5\u0001\u0055" +
		  		                                                                      "\u00D6\u0001\u0075" +
		  		                                                                      "\u00D7\u0001\u0055" +
		  		                                                                      "\u00D8\u0001\u0075" +
		  		                                                                      "\u00D9\u0001\u0055" +
		  		                                                                      "\u00DA\u0001\u0075" +
		  		                                                                      "\u00DB\u0001\u0055" +
		  		                                                                      "\u00DC\u0001\u0075" +
		  		                                                                      "\u00DE\u0001\u0041" +
		  		                                                                      "\u00DF\u0001\u0061" +
		  		                                                                      "\u00E4\u0001\u0047" +
		  		                                                                      "\u00E5\u0001\u0067" +
		  		                                                                      "\u00E6\u0001\u0047" +
		  		                                                                      "\u00E7\u0001\u0067" +
		  		                                                                      "\u00E8\u0001\u004B" +
		  		                                                                      "\u00E9\u0001\u006B" +
		  		                                                                      "\u00EA\u0001\u004F" +
		  		                                                                      "\u00EB\u0001\u006F" +
		  		                                                                      "\u00EC\u0001\u004F" +
		  		                                                                      "\u00ED\u0001\u006F" +
		  		                                                                      "\u00F0\u0001\u006A" +
		  		                                                                      "\u0061\u0002\u0067" +
		  		                                                                      "\u00B9\u0002\u0027" +
		  		                                                                      "\u00BA\u0002\u0022" +
		  		                                                                      "\u00BC\u0002\u0027" +
		  		                                                                      "\u00C4\u0002\u005E" +
		  		                                                                      "\u00C6\u0002\u005E" +
		  		                                                                      "\u00C8\u0002\u0027" +
		  		                                                                      "\u00CB\u0002\u0060" +
		  		                                                                      "\u00CD\u0002\u005F" +
		  		                                                                      "\u00DC\u0002\u007E" +
		  		                                                                      "\u0000\u0003\u0060" +
		  		                                                                      "\u0002\u0003\u005E" +
		  		                                                                      "\u0003\u0003\u007E" +
		  		                                                                      "\u000E\u0003\u0022" +
		  		                                                                      "\u0031\u0003\u005F" +
		  		                                                                      "\u0032\u0003\u005F" +
		  		                                                                      "\u0000\u0020\u0020" +
		  		                                                                      "\u0001\u0020\u0020" +
		  		                                                                      "\u0002\u0020\u0020" +
		  		                                                                      "\u0003\u0020\u0020" +
		  		                                                                      "\u0004\u0020\u0020" +
		  		                                                                      "\u0005\u0020\u0020" +
		  		                                                                      "\u0006\u0020\u0020" +
		  		                                                                      "\u0010\u0020\u002D" +
		  		                                                                      "\u0011\u0020\u002D" +
		  		                                                                      "\u0013\u0020\u002D" +
		  		                                                                      "\u0014\u0020\u002D" +
		  		                                                                      "\u0018\u0020\u0027" +
		  		                                                                      "\u0019\u0020\u0027" +
		  		                                                                      "\u001A\u0020\u002C" +
		  		                                                                      "\u001C\u0020\u0022" +
		  		                                                                      "\u001D\u0020\u0022" +
		  		                                                                      "\u001E\u0020\u0022" +
		  		                                                                      "\u0022\u0020\u002E" +
		  		                                                                      "\u0026\u0020\u002E" +
		  		                                                                      "\u0032\u0020\u0027" +
		  		                                                                      "\u0035\u0020\u0060" +
		  		                                                                      "\u0039\u0020\u003C" +
		  		                                                                      "\u003A\u0020\u003E" +
		  		                                                                      "\u0022\u0021\u0054" +
		  		                                                                      "\u0001\u00FF\u0021" +
		  		                                                                      "\u0002\u00FF\u0022" +
		  		                                                                      "\u0003\u00FF\u0023" +
		  		                                                                      "\u0004\u00FF\u0024" +
		  		                                                                      "\u0005\u00FF\u0025" +
		  		                                                                      "\u0006\u00FF\u0026" +
		  		                                                                      "\u0007\u00FF\u0027" +
		  		                                                                      "\u0008\u00FF\u0028" +
		  		                                                                      "\u0009\u00FF\u0029" +
		  		                                                                      "\u000A\u00FF\u002A" +
		  		                                                                      "\u000B\u00FF\u002B" +
		  		                                                                      "\u000C\u00FF\u002C" +
		  		                                                                      "\u000D\u00FF\u002D" +
		  		                                                                      "\u000E\u00FF\u002E" +
		  		                                                                      "\u000F\u00FF\u002F" +
		  		                                                                      "\u0010\u00FF\u0030" +
		  		                                                                      "\u0011\u00FF\u0031" +
		  		                                                                      "\u0012\u00FF\u0032" +
		  		                                                                      "\u0013\u00FF\u0033" +
		  		                                                                      "\u0014\u00FF\u0034" +
		  		                                                                      "\u0015\u00FF\u0035" +
		  		                                                                      "\u0016\u00FF\u0036" +
		  		                                                                      "\u0017\u00FF\u0037" +
		  		                                                                      "\u0018\u00FF\u0038" +
		  		                                                                      "\u0019\u00FF\u0039" +
		  		                                                                      "\u001A\u00FF\u003A" +
		  		                                                                      "\u001B\u00FF\u003B" +
		  		                                                                      "\u001C\u00FF\u003C" +
		  		                                                                      "\u001D\u00FF\u003D" +
		  		                                                                      "\u001E\u00FF\u003E" +
		  		                                                                      "\u0020\u00FF\u0040" +
		  		                                                                      "\u0021\u00FF\u0041" +
		  		                                                                      "\u0022\u00FF\u0042" +
		  		                                                                      "\u0023\u00FF\u0043" +
		  		                                                                      "\u0024\u00FF\u0044" +
		  		                                                                      "\u0025\u00FF\u0045" +
		  		                                                                      "\u0026\u00FF\u0046" +
		  		                                                                      "\u0027\u00FF\u0047" +
		  		                                                                      "\u0028\u00FF\u0048" +
		  		                                                                      "\u0029\u00FF\u0049" +
		  		                                                                      "\u002A\u00FF\u004A" +
		  		                                                                      "\u002B\u00FF\u004B" +
		  		                                                                      "\u002C\u00FF\u004C" +
		  		                                                                      "\u002D\u00FF\u004D" +
		  		                                                                      "\u002E\u00FF\u004E" +
		  		                                                                      "\u002F\u00FF\u004F" +
		  		                                                                      "\u0030\u00FF\u0050" +
		  		                                                                      "\u0031\u00FF\u0051" +
		  		                                                                      "\u0032\u00FF\u0052" +
		  		                                                                      "\u0033\u00FF\u0053" +
		  		                                                                      "\u0034\u00FF\u0054" +
		  		                                                                      "\u0035\u00FF\u0055" +
		  		                                                                      "\u0036\u00FF\u0056" +
		  		                                                                      "\u0037\u00FF\u0057" +
		  		                                                                      "\u0038\u00FF\u0058" +
		  		                                                                      "\u0039\u00FF\u0059" +
		  		                                                                      "\u003A\u00FF\u005A" +
		  		                                                                      "\u003B\u00FF\u005B" +
		  		                                                                      "\u003C\u00FF\u005C" +
		  		                                                                      "\u003D\u00FF\u005D" +
		  		                                                                      "\u003E\u00FF\u005E" +
		  		                                                                      "\u003F\u00FF\u005F" +
		  		                                                                      "\u0040\u00FF\u0060" +
		  		                                                                      "\u0041\u00FF\u0061" +
		  		                                                                      "\u0042\u00FF\u0062" +
		  		                                                                      "\u0043\u00FF\u0063" +
		  		                                                                      "\u0044\u00FF\u0064" +
		  		                                                                      "\u0045\u00FF\u0065" +
		  		                                                                      "\u0046\u00FF\u0066" +
		  		                                                                      "\u0047\u00FF\u0067" +
		  		                                                                      "\u0048\u00FF\u0068" +
		  		                                                                      "\u0049\u00FF\u0069" +
		  		                                                                      "\u004A\u00FF\u006A" +
		  		                                                                      "\u004B\u00FF\u006B" +
		  		                                                                      "\u004C\u00FF\u006C" +
		  		                                                                      "\u004D\u00FF\u006D" +
		  		                                                                      "\u004E\u00FF\u006E" +
		  		                                                                      "\u004F\u00FF\u006F" +
		  		                                                                      "\u0050\u00FF\u0070" +
		  		                                                                      "\u0051\u00FF\u0071" +
		  		                                                                      "\u0052\u00FF\u0072" +
		  		                                                                      "\u0053\u00FF\u0073" +
		  		                                                                      "\u0054\u00FF\u0074" +
		  		                                                                      "\u0055\u00FF\u0075" +
		  		                                                                      "\u0056\u00FF\u0076" +
		  		                                                                      "\u0057\u00FF\u0077" +
		  		                                                                      "\u0058\u00FF\u0078" +
		  		                                                                      "\u0059\u00FF\u0079" +
		  		                                                                      "\u005A\u00FF\u007A" +
		  		                                                                      "\u005B\u00FF\u007B" +
		  		                                                                      "\u005C\u00FF\u007C" +
		  		                                                                      "\u005D\u00FF\u007D" +
		  		                                                                      "\u005E\u00FF\u007E");
		internal const int cToMultiByteSize = 2;
		internal const int cToMultiByte_Page_Offset = 0;
		internal const int cToMultiByte_Char_Offset = 1;
		internal static readonly TPlConversionTable ISO_8859_1ConversionTable = new TPlConversionTable(
		  		                                                                     0xFF,
		  		                                                                     0,
		  		                                                                     null,
		  		                                                                     0,
		  		                                                                     null);

	}

}

namespace SBChSConvBase
{
	/// <summary>
	/// Adds nothing to __Global; its public static members can also be reached through the name
	/// Unit.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class Unit : __Global
	{
		public Unit() : base() {}
	} // Unit
	
}
