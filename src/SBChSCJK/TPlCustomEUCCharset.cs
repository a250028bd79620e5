/*
 * Encodes and decodes an EUC-style multi-byte encoding made of the sub-charsets in FCharsets, each
 * chosen by its position in the table. Index 0 handles lead bytes below 0x80, and index 1 handles
 * the other high lead bytes with no prefix. Index 2 is reached through a 0x8E prefix byte and
 * index 3 through 0x8F. Both directions go through ConvertFromUCSBy and ConvertToUCSBy, so a
 * subclass can step into every sub-charset call.
 */
namespace SBChSCJK {
using System;
using System.IO;
using SBChSConvBase;


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
[System.Runtime.InteropServices.ComVisible(true)]
public class TPlCustomEUCCharset : TPlMixedCharset {


    public TPlCustomEUCCharset () 
    {
    FCount = GetCharsetsCount();
    for (var I = 0; I <= FCount - 1; I += 1)
      {
      FCharsets[I] = (TPlCharset)GetCharsetClass(I).@new( GetCharsetShift(I));
      }
    }
    
    public TPlCustomEUCCharset ( bool NoInit ) :
      base(NoInit)
    {
    }

    public TPlCustomEUCCharset ( int Shift ) :
      base(Shift)
    {
    }

    /// <summary>
    /// Tries the sub-charsets in index order, and the first one that can encode the character is
    /// used. Its position decides the prefix: 142 (0x8E) for index 2, 143 (0x8F) for index 3 and
    /// above, none below 2. The result counts the prefix plus the bytes the sub-charset wrote. For
    /// example, a character that index 3 writes as 2 bytes returns 3. The result is -1 when no
    /// sub-charset can encode it.
    /// </summary>
    public override int ConvertFromUCS (uint Char) 
    {
    var Result = -1;
    var UB = new byte[1];
    for (var I = 0; I <= FCount - 1; I += 1)
      {
      if (FCharsets[I].CanConvert(Char))
        {
        Result = 0;
        if (I == 2)
        {
          UB[0] = 142;
        } else {
        if (I > 2)
        {
          UB[0] = 143;
        } else {
        UB[0] = 0;
        } }
        if (UB[0] != 0)
          {
          // The prefix must go into the buffer before the sub-charset writes its bytes, so that it
          // precedes them in the output.
          Buffer.Put(UB,  0, 1);
          Result += 1;
          }
        Result += ConvertFromUCSBy(I, Char);
        break;
        }
      }
    return Result;
    }
    

    /// <summary>
    /// Decoding runs only when GetByte sets Eos to true. When it stays false, Char becomes 0xFFFD
    /// and the result is 0.
    /// </summary>
    public override int ConvertToUCS (Stream Stream,  out uint Char) 
    {
    bool Eos = default(bool);
    var X = Buffer.GetByte(Stream,  ref Eos);
    int Result = default(int);
    if (Eos)
      {
      // A byte below 0x80 is pushed back, because sub-charset 0 decodes the whole character, lead
      // byte included.
      if (X < 0x80)
        {
        Buffer.ReturnByte();
        Result = ConvertToUCSBy(0, Stream, out Char);
        }
      else
        {
        // The 0x8F and 0x8E prefixes are tested only when enough sub-charsets exist. The prefix
        // stays consumed and adds 1 to the count only if the sub-charset succeeds. Otherwise it is
        // pushed back.
        if ((FCount > 3) && (X == 0x8f))
          {
          Result = ConvertToUCSBy(3, Stream, out Char);
          if (Result > 0)
            Result += 1;
          else
            Buffer.ReturnByte();
          }
        else
          {
          if ((FCount > 2) && (X == 0x8e))
            {
            Result = ConvertToUCSBy(2, Stream, out Char);
            if (Result > 0)
              Result += 1;
            else
              Buffer.ReturnByte();
            }
          else
            {
            // Any other high byte is the first byte of an index-1 character, so it goes back for
            // that sub-charset to read.
            Buffer.ReturnByte();
            Result = ConvertToUCSBy(1, Stream, out Char);
            }
          }
        }
      }
    else
      {
      Char = 0xFFFD;
      Result = 0;
    }

    return Result;
    }
    

    public override TPlCharset.MetaClass GetMetaClass  ()  
     {
    return TPlCustomEUCCharset.MetaClass.instance;
    }

      protected internal virtual int ConvertFromUCSBy (int Index, uint Char) 
        {
     return FCharsets[Index].ConvertFromUCS(Char);
    }

   protected internal virtual int ConvertToUCSBy (int Index, Stream Stream,  out uint Char) 
     {
  return FCharsets[Index].ConvertToUCS(Stream, out Char);
    }

   /// <summary>
   /// Indexes 0 and 1 get shift 0, and indexes 2 and up get 0x80. A subclass such as TPlEUC_JP
   /// replaces this with its own table.
   /// </summary>
   protected internal override int GetCharsetShift (int Index) 
     {
  return Index < 2  ?  0 : 0x80;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlMixedCharset.MetaClass {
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
          return typeof(TPlCustomEUCCharset);
        }
      }

      public override Object @new (int Shift) 
       {
      return new TPlCustomEUCCharset(Shift);
        }
    

  public override Object @new (bool NoInit) 
    {
      return new TPlCustomEUCCharset(NoInit);
    }

  public override Object @new () 
    {
      return new TPlCustomEUCCharset();
    }
}
}
}
