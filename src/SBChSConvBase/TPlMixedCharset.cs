/*
 * Combines up to 16 sub-charsets into one charset. The subclass reports their count, classes and
 * shifts, and the constructor builds FCharsets from these. CanConvert is true when any sub-charset
 * can handle the character. Decoding tries each sub-charset in order until one consumes bytes and
 * returns a real character. SetBuffer gives every sub-charset the same buffer, so they all read
 * and write one shared stream.
 */
namespace SBChSConvBase {
using System;
using System.IO;


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
[System.Runtime.InteropServices.ComVisible(true)]
public partial class TPlMixedCharset : TPlCharset {


    /// <summary>
    /// The virtual getters run before any subclass constructor body, so overrides must rely on
    /// static data, as TPlEUC_JP's tables do.
    /// </summary>
    public TPlMixedCharset () 
    {
    FCount = GetCharsetsCount();
    for (var I = 0; I <= FCount - 1; I += 1)
      {
      FCharsets[I] = (TPlCharset)GetCharsetClass(I).@new( GetCharsetShift(I));
      }
    }
    
    public TPlMixedCharset ( bool NoInit ) :
      base(NoInit)
    {
    }

    public override bool CanConvert (uint Char) 
    {
    var I = 0;
    var Result = false;
    // Stops at the first sub-charset that reports true.
    while (!(I >= FCount || Result))
      { 
      Result = FCharsets[I].CanConvert(Char);
      I += 1;
      }
    return Result;
    }
    



    /// <summary>
    /// Uses the first sub-charset that can encode the character, so table order sets priority.
    /// Returns -1 when none can.
    /// </summary>
    public override int ConvertFromUCS (uint Char) 
    {
    var I = 0;
    var X = -1;
    while (I < FCount)
      {
      if (FCharsets[I].CanConvert(Char))
        {
        X = FCharsets[I].ConvertFromUCS(Char);
        break;
        }
        I += 1;
      }
    return X;
    }
    

    /// <summary>
    /// After a failure the loop moves on. A retry works only if the failed sub-charset restored the
    /// bytes it read, as TPlConvertingCharset does. If none succeeds, the last sub-charset's result
    /// and Char are returned.
    /// </summary>
    public override int ConvertToUCS (Stream Stream,  out uint Char) 
    {
    var I = 0;
    var Result = 0;
    Char = 0xFFFD;
    while (I < FCount)
      {
      Result = FCharsets[I].ConvertToUCS(Stream, out Char);
      if (Result > 0 && Char != 0xFFFD)
        break;
      I += 1;
      }
    return Result;
    }
    

    public override TPlCharset.MetaClass GetMetaClass  ()  
     {
    return TPlMixedCharset.MetaClass.instance;
    }

     
   /// <summary>
   /// Reads the metaclass flag, which this metaclass sets to true.
   /// </summary>
   protected internal static bool AllowSerializationData () 
     {
  return TPlMixedCharset.MetaClass.instance.AllowSerializationData();
    }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlCharset.MetaClass {
      protected internal MetaClass () 
       {
  }

        public static MetaClass Instance {
          get {
            return instance;
          }
        }
        
      internal static readonly MetaClass instance = new MetaClass();

      public override Type ActualType  {
        get {
          return typeof(TPlMixedCharset);
        }
      }

      public override Object @new (bool NoInit) 
       {
      return new TPlMixedCharset(NoInit);
        }
    


  public override Object @new (int Shift) 
    {
      return new TPlMixedCharset(Shift);
    }

  public override Object @new () 
    {
      return new TPlMixedCharset();
    }

     
   protected internal override bool AllowSerializationData () 
     {
  return  true;
    }
}


    /// <summary>
    /// Fixed at 16 entries, so GetCharsetsCount must not exceed 16.
    /// </summary>
    protected internal TPlCharset[] FCharsets = new TPlCharset[16];
       /// <summary>
       /// Returns null, so any subclass reporting a nonzero count must override this.
       /// </summary>
       protected internal virtual TPlCharset.MetaClass GetCharsetClass (int Index) 
         {
  return null;
    }
    


   protected internal virtual int GetCharsetsCount () 
     {
  return 0;
    }

   protected internal virtual int GetCharsetShift (int Index) 
     {
  return 0;
    }

    protected internal override void SetBuffer (IPlConvBuffer Value) 
      {
    base.SetBuffer(Value);
    for (var I = 0; I <= FCount - 1; I += 1)
      {
      FCharsets[I].Buffer = Value;
      }
    }

   /// <summary>
   /// Number of FCharsets entries in use. It stays 0 after the NoInit constructor.
   /// </summary>
   protected internal int FCount;
}
   } // namespace SBChSConvBase
